/*
 * Builds a command buffer on its camera that draws every registered dark zone after transparent
 * geometry. Changes to the zone list or to the on/off state only set NeedRefresh. The buffer is
 * rebuilt just before the next render. A static instance lets zones register without holding a
 * reference.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Rendering;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class DarkZoneRenderer : MonoBehaviour
{
    static public DarkZoneRenderer instance { get; private set; }

    static public void Add(GameObject _obj)
    {
        // Add and Rem do nothing until a renderer has run Awake.
        if (instance)
        {
            instance.AddObj(_obj);
        }
    }

    static public void Rem(GameObject _obj)
    {
        if (instance)
        {
            instance.RemObj(_obj);
        }
    }

    public bool UseZ;
    public float BlurSize = 2.0f;
    public Material LightMask;
    [HideInInspector]
    public bool NeedRefresh;

    CommandBuffer m_CommandBuffer;
    Material m_BlurMaterial;
    List<GameObject> m_Objects = new List<GameObject>();
    bool m_Enable = true;

    public void Enable(bool enable)
    {
        m_Enable = enable;
        NeedRefresh = true;
    }

    void AddObj(GameObject _obj)
    {
        // Duplicates are rejected because a zone may call Show more than once.
        if (m_Objects.Contains(_obj))
            return;

        m_Objects.Add(_obj);
        NeedRefresh = true;
    }

    void RemObj(GameObject _obj)
    {
        m_Objects.Remove(_obj);
        NeedRefresh = true;
    }

    void Awake()
    {
        DarkZoneRenderer.instance = this;
    }

    void Start()
    {
    }

    void Update()
    {
        // In debug builds, the X key switches dark zones on and off.
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.X))
        {
            m_Enable = !m_Enable;
            NeedRefresh = true;
        }
    }

    void Refresh()
    {
        // The buffer is attached to the camera only once. Later refreshes clear it and refill it.
        if (m_CommandBuffer == null)
        {
            m_CommandBuffer = new CommandBuffer();
            m_CommandBuffer.name = "DarkZone";
            GetComponent<Camera>().AddCommandBuffer(CameraEvent.AfterForwardAlpha, m_CommandBuffer);
        }
        else
        {
            m_CommandBuffer.Clear();
        }

        // When disabled, the cleared buffer is left empty, so no dark zones are drawn.
        if (!m_Enable)
            return;  

        if (m_BlurMaterial == null)
        {
            m_BlurMaterial = new Material(Shader.Find("Hidden/SeparableGlassBlur"));
        }

        var commandBuffer = m_CommandBuffer;
        int tempBufferId = Shader.PropertyToID("_DarkZoneTemp");
        // A size of -1, -1 gives a temporary target the size of the camera's pixel dimensions.
        commandBuffer.GetTemporaryRT(tempBufferId, -1, -1);

        if (UseZ)
        {
            // With UseZ, the camera's current depth buffer is bound, so light zones are
            // depth-tested against the scene.
            commandBuffer.SetRenderTarget(tempBufferId, BuiltinRenderTextureType.CurrentActive);
        }
        else
        {
            commandBuffer.SetRenderTarget(tempBufferId);
        } 

        // The temporary target is cleared to white before every child renderer named "light_zone"
        // is drawn into it with LightMask.
        commandBuffer.ClearRenderTarget(false, true, Color.white);

        foreach (var obj in m_Objects)
        {
            var meshes = obj.GetComponentsInChildren<MeshRenderer>();
            foreach (var mesh in meshes)
            {
                if (mesh.name == "light_zone")
                {
                    commandBuffer.DrawRenderer(mesh, LightMask);
                }
            }
        }

        // The second pass draws each zone's mesh on the camera target. The mesh is placed at the
        // zone's position plus the collider centre and scaled by the collider size. Objects
        // without a BoxCollider are skipped.
        commandBuffer.SetRenderTarget(BuiltinRenderTextureType.CurrentActive);

        foreach (var obj in m_Objects)
        {
            var collider = obj.GetComponent<BoxCollider>();
            if (collider)
            {
                commandBuffer.DrawMesh(obj.GetComponent<MeshFilter>().sharedMesh,
                    Matrix4x4.TRS(
                        obj.transform.position + collider.center, 
                        obj.transform.rotation, 
                        collider.size
                    ),
                    obj.GetComponent<MeshRenderer>().sharedMaterial
                );
            }
        }

        commandBuffer.ReleaseTemporaryRT(tempBufferId);
    }

    void OnPreRender()
    {
        // The flag is cleared before rebuilding, so several changes in one frame cost a single
        // rebuild.
        if (NeedRefresh)
        {
            NeedRefresh = false;
            Refresh();
        }
    }
}
