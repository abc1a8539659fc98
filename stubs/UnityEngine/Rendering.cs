// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): renderers, meshes, materials, shaders, textures,
// sprites, cameras (plain projection math, nothing is drawn) and command buffers (accepted, never executed).
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    // World boxes for stand-in components.
    internal static class WorldSpace
    {
        // World axis-aligned box around a box given in the object's own space.
        public static Bounds TransformBounds(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 half = Vector3.Scale(t.lossyScale, size) * 0.5f;
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(half.x, 0f, 0f), ay = r * new Vector3(0f, half.y, 0f), az = r * new Vector3(0f, 0f, half.z);
            var ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(center), ext * 2f);
        }
    }

    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        // Like Unity, the first read of `material` gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
                if (!ReferenceEquals(m_Materials[0].m_Owner, this))
                    m_Materials[0] = new Material(m_Materials[0]) { name = m_Materials[0].name + " (Instance)", m_Owner = this };
                return m_Materials[0];
            }
            set { sharedMaterial = value; if (value != null) value.m_Owner = this; }
        }

        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh != null) return WorldSpace.TransformBounds(transform, mesh.bounds.center, mesh.bounds.size);
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        // Seen by some enabled camera: a corner or the centre of the bounds projects inside its viewport, in front of it.
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                {
                    if (!cam.enabled) continue;
                    if (cam.Sees(b.center)) return true;
                    for (int i = 0; i < 8; i++)
                    {
                        var c = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                        if (cam.Sees(c)) return true;
                    }
                }
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        int[] m_Triangles = new int[0];

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        /// <summary>
        /// Unlike Unity, where assigning triangles recalculates the mesh bounds, neither setter
        /// here touches bounds, so they stay as last set by RecalculateBounds.
        /// </summary>
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
        internal Vector3[] normals { get; private set; } = new Vector3[0];
        public Bounds bounds { get; private set; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex normal is the normalised sum of the normals of the triangles that use it.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face; n[b] += face; n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_Properties = new Dictionary<string, object>();
        [NonSerialized] internal Renderer m_Owner;   // the renderer this material instance belongs to, if any

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source.m_Properties) m_Properties[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string name, Color value) => m_Properties[name] = value;
        internal Color GetColor(string name) => m_Properties.TryGetValue(name, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        public void SetVector(string name, Vector4 value) => m_Properties[name] = value;
        internal void SetTexture(string name, Texture value) => m_Properties[name] = value;
        internal Texture GetTexture(string name) => m_Properties.TryGetValue(name, out object v) ? v as Texture : null;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        // No shader sources exist here: Find gives one named shader object per name.
        public static Shader Find(string name)
        {
            // Unlike Unity, which returns null for a name it has no shader for, any name gives a
            // shader here, and the same object on every later call with that name.
            if (!s_Shaders.TryGetValue(name, out Shader s) || s == null) s_Shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out int id)) s_PropertyIds[name] = id = s_PropertyIds.Count + 1;
            return id;
        }
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;

        Texture2D() : this(0, 0) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain arguments do not change storage: every pixel is kept as a full
        /// Color and no mip levels exist, so any format reads back exactly what SetPixel wrote.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            m_Pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        public TextureFormat format { get; }

        Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return m_Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = color;
        }

        // Bilinear sample between pixel centres at normalised coordinates, clamped at the edges.
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        /// <summary>
        /// Empty here: with no GPU copy, SetPixel changes are already what sampling reads, whereas
        /// Unity needs Apply to upload them before they render.
        /// </summary>
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height)
        {
            this.width = width > 0 ? width : Screen.width;
            this.height = height > 0 ? height : Screen.height;
        }

        /// <summary>
        /// GetTemporary always makes a new texture and ReleaseTemporary does nothing, while Unity
        /// hands out released temporaries again from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
    }

    public static class Graphics
    {
        /// <summary>
        /// These do nothing: no pixels are copied into dest and no buffer commands run, unlike
        /// Unity, which renders them.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        float m_Aspect = -1f;
        List<KeyValuePair<CameraEvent, CommandBuffer>> m_CommandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        // The enabled camera tagged "MainCamera" among active objects, else null.
        public static Camera main
        {
            get
            {
                foreach (Camera c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        internal float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public DepthTextureMode depthTextureMode { get; set; }

        /// <summary>
        /// The pixel size is always the screen size, as if every camera filled the screen; Unity
        /// uses the camera's viewport rect and target texture instead.
        /// </summary>
        int pixelWidth => Screen.width;
        int pixelHeight => Screen.height;
        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            set => m_Aspect = value;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_CommandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));

        // Half height of the view at distance 1.
        float HalfHeight => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float hh = HalfHeight, hw = hh * aspect;
            float d = local.z;
            if (Math.Abs(d) < 1e-12f) d = 1e-12f;
            float vx = 0.5f + local.x / (d * hw) * 0.5f, vy = 0.5f + local.y / (d * hh) * 0.5f;
            return new Vector3(vx * pixelWidth, vy * pixelHeight, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
            => new Vector3(pixelWidth > 0 ? position.x / pixelWidth : 0f, pixelHeight > 0 ? position.y / pixelHeight : 0f, position.z);

        // The ray starts on the near plane under the screen point and goes away from the camera.
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 v = ScreenToViewportPoint(position);
            float hh = HalfHeight, hw = hh * aspect;
            float sx = (v.x * 2f - 1f) * hw, sy = (v.y * 2f - 1f) * hh;
            Quaternion r = transform.rotation;
            var dir = new Vector3(sx, sy, 1f);
            return new Ray(transform.position + r * (dir * nearClipPlane), r * dir);
        }

        internal bool Sees(Vector3 world)
        {
            if (!gameObject.activeInHierarchy) return false;
            Vector3 s = WorldToScreenPoint(world);
            return s.z >= nearClipPlane && s.z <= farClipPlane && s.x >= 0f && s.x <= pixelWidth && s.y >= 0f && s.y <= pixelHeight;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType { CurrentActive = 1, CameraTarget = 2 }

    public enum CameraEvent { AfterForwardAlpha = 6 }

    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

    public struct RenderTargetIdentifier
    {
        readonly BuiltinRenderTextureType m_Type;
        readonly int m_NameId;
        RenderTargetIdentifier(BuiltinRenderTextureType type, int nameId) { m_Type = type; m_NameId = nameId; }
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type, -1);
        public static implicit operator RenderTargetIdentifier(int nameId) => new RenderTargetIdentifier(0, nameId);
    }

    // Nothing renders the commands given to it.
    public class CommandBuffer
    {
        public string name { get; set; } = "";

        public void Clear() { }
        public void GetTemporaryRT(int nameID, int width, int height) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public void DrawRenderer(Renderer renderer, Material material) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex, int shaderPass) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) { }
        public void SetGlobalFloat(string name, float value) { }
    }
}
