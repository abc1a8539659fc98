// Stand-in for ProBuilder (pb_Object, pb_Shape_Generator): a cube's vertices, shared-position groups and vertex colours; no mesh is built.
using System.Collections.Generic;
using UnityEngine;

public class pb_IntArray
{
    public int[] array;

    public pb_IntArray(int[] array)
    {
        this.array = array;
    }
}

public class pb_Object : MonoBehaviour
{
    Vector3[] m_Vertices = new Vector3[0];

    public pb_IntArray[] sharedIndices { get; private set; } = new pb_IntArray[0];

    public Color[] colors { get; private set; } = new Color[0];

    internal void SetVertices(Vector3[] vertices)
    {
        m_Vertices = vertices;
        List<Vector3> positions = new List<Vector3>();
        List<List<int>> groups = new List<List<int>>();
        for (int i = 0; i < vertices.Length; i++)
        {
            Vector3 v = vertices[i];
            int g = positions.FindIndex(p => p.x == v.x && p.y == v.y && p.z == v.z);
            if (g < 0)
            {
                positions.Add(v);
                groups.Add(new List<int>());
                g = groups.Count - 1;
            }
            groups[g].Add(i);
        }
        sharedIndices = groups.ConvertAll(l => new pb_IntArray(l.ToArray())).ToArray();
        colors = new Color[vertices.Length];
        for (int i = 0; i < colors.Length; i++)
            colors[i] = new Color(1f, 1f, 1f, 1f);
    }

    public void SetColors(Color[] newColors)
    {
        colors = (Color[])newColors.Clone();
    }

    /// <summary>
    /// This does nothing here, while ProBuilder's Refresh rebuilds the mesh's UVs, colours,
    /// normals, tangents and collisions from the object's data.
    /// </summary>
    public void Refresh()
    {
    }
}

public static class pb_Shape_Generator
{
    // Four corners per face, six faces: corners are shared by three faces each.
    public static pb_Object CubeGenerator(Vector3 size)
    {
        float x = size.x / 2f, y = size.y / 2f, z = size.z / 2f;
        float[,] faces =
        {
            { -1, -1,  1,   1, -1,  1,   1,  1,  1,  -1,  1,  1 },
            {  1, -1, -1,  -1, -1, -1,  -1,  1, -1,   1,  1, -1 },
            {  1, -1,  1,   1, -1, -1,   1,  1, -1,   1,  1,  1 },
            { -1, -1, -1,  -1, -1,  1,  -1,  1,  1,  -1,  1, -1 },
            { -1,  1,  1,   1,  1,  1,   1,  1, -1,  -1,  1, -1 },
            { -1, -1, -1,   1, -1, -1,   1, -1,  1,  -1, -1,  1 },
        };
        Vector3[] vertices = new Vector3[24];
        for (int f = 0; f < 6; f++)
            for (int c = 0; c < 4; c++)
                vertices[f * 4 + c] = new Vector3(faces[f, c * 3] * x, faces[f, c * 3 + 1] * y, faces[f, c * 3 + 2] * z);
        pb_Object pb = new GameObject("Cube").AddComponent<pb_Object>();
        pb.SetVertices(vertices);
        return pb;
    }
}
