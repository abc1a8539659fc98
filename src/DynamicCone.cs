using UnityEngine;

/// <summary>
/// Creates a cone-shaped fan mesh, in play mode and in the editor. The apex sits at the object's
/// origin, and Count rim points surround it. Any rim point that falls outside a WidthX by WidthZ
/// box is pulled back to the box edge and raised, which bends the cone into a box. Init adds the
/// missing MeshFilter and MeshRenderer and creates the mesh. UpdateCone rebuilds its geometry
/// whenever values change in the inspector.
/// </summary>
[ExecuteInEditMode]
public class DynamicCone : MonoBehaviour 
{
    public float ShiftX = 0.0f;
    public float ShiftZ = 0.0f;
    public float CenterX = 0.0f;
    public float CenterZ = 0.0f;
    [Header("Border:")]
    public float WidthX = 2.0f;
    public float WidthZ = 2.0f;
    public float Height = 1.0f;
    public float Radius = 1.0f;
    [Header("")]
    public int Count = 16;
    public Material Material;

    MeshFilter m_Filter;
    MeshRenderer m_Renderer;
    Mesh m_Mesh;

	void Start()
    {
        Init();
	}

    void Init()
    {
        m_Filter = gameObject.GetComponent<MeshFilter>();
        m_Renderer = gameObject.GetComponent<MeshRenderer>();

        if (!m_Filter)
        {
            m_Filter = gameObject.AddComponent<MeshFilter>();
        }
        if (!m_Renderer)
        {
            m_Renderer = gameObject.AddComponent<MeshRenderer>();
        }

        m_Renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        if (!m_Mesh)
        {
            m_Mesh = new Mesh();
            m_Mesh.name = "dynamic_cone";
        }

        m_Renderer.material = Material;
        m_Filter.sharedMesh = m_Mesh;
        UpdateCone();
    }

    void UpdateCone()
    {
        // Before Init has run there is no mesh, so OnValidate edits do nothing.
        if (m_Mesh == null)
        {
            return;
        }

        if (Count < 3)
        {
            Count = 3;
        }

        // Triangles are cleared before the new vertex array is assigned. Otherwise a shorter array
        // would leave old indices out of range.
        m_Mesh.triangles = null;

        Vector3[] verts = new Vector3[Count + 1];
        int[] triangles = new int[Count * 3];

        float angle = 360.0f / Count;

        for (int i = 0; i < Count; i++)
        {
            // Rim point i sits at angle i * 360 / Count, at Radius and Height below the apex,
            // shifted by ShiftX and ShiftZ.
            Vector3 point = (Quaternion.Euler(0, angle * i, 0) * new Vector3(Radius, -Height, 0)) + new Vector3(ShiftX, 0.0f, ShiftZ);
            float newX = Mathf.Clamp(point.x, -WidthX / 2.0f + CenterX, WidthX / 2.0f + CenterX);
            float newZ = Mathf.Clamp(point.z, -WidthZ / 2.0f + CenterZ, WidthZ / 2.0f + CenterZ);
            // Clamped points are raised by the distance they were moved. Example: Radius 1, Height
            // 1, WidthX 1, CenterX 0, i = 0. The point is (1, -1, 0), newX is 0.5 and newHeight is
            // -0.5.
            float newHeight = point.y + Mathf.Abs(point.x - newX) + Mathf.Abs(point.z - newZ);

            verts[i] = new Vector3(newX, newHeight, newZ);
        }

        verts[Count] = new Vector3(0.0f, 0.0f, 0.0f);

        int index = 0;

        for (int i = 0; i < triangles.Length; i += 3)
        {
            // Each triangle joins rim point i, rim point i + 1 and the apex at index Count.
            triangles[i] = index;
            triangles[i + 1] = index + 1;
            triangles[i + 2] = Count;
            index++;
        }

        // The last triangle would point at the apex twice. Setting its middle index to 0 joins the
        // last rim point back to the first.
        triangles[triangles.Length - 2] = 0;

        m_Mesh.vertices = verts;
        m_Mesh.triangles = triangles;

        m_Mesh.RecalculateNormals();
        m_Mesh.RecalculateBounds();
    }

    void OnValidate()
    {
        UpdateCone();
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // The gizmo outlines the clamp box from the apex down to -Height.
        Gizmos.DrawWireCube(transform.position + new Vector3(CenterX, -Height / 2.0f, CenterZ), new Vector3(WidthX, Height, WidthZ));
    }
}
