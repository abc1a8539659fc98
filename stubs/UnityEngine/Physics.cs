// Stand-in for the Unity engine (UnityEngine): colliders as world boxes and queries against those boxes (rays, lines,
// spheres, boxes), layers and trigger messages from box overlaps. No physics simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct LayerMask
    {
        // Built-in layers; the project's own layers are named through DefineLayer.
        static readonly string[] s_Names = new string[32];
        static LayerMask() { ResetLayers(); }

        int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int value) => new LayerMask { m_Mask = value };

        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < 32; i++)
                if (s_Names[i] != null && s_Names[i] == layerName) return i;
            return -1;
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }

        // Stand-in: names a user layer (what the project's tag manager holds).
        public static void DefineLayer(int layer, string name) => s_Names[layer] = name;

        // Stand-in: back to the built-in layers only.
        public static void ResetLayers()
        {
            Array.Clear(s_Names, 0, 32);
            s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // World box of the collider; a plain collider is a point at its transform.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldSpace.TransformBounds(transform, center, size);
    }

    // Stand-in: marks a moving body; as in Unity, trigger messages need one on either side of a contact.
    public class Rigidbody : Component
    {
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        public virtual Bounds bounds => new Bounds(transform.position + (Vector3)offset, Vector3.zero);

        public bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds
        {
            get
            {
                Bounds b = WorldSpace.TransformBounds(transform, offset, size);
                return new Bounds(new Vector3(b.center.x, b.center.y, transform.position.z), new Vector3(b.size.x, b.size.y, 0f));
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int AllLayers = ~0;

        // Enabled colliders on active objects whose layer is in the mask.
        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers)
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
                if (c.isTrigger && triggers == QueryTriggerInteraction.Ignore) continue;
                list.Add(c);
            }
            return list;
        }

        static bool Cast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hit = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (Collider c in Candidates(layerMask, triggers))
            {
                float d = c.bounds.IntersectRayDistance(ray);
                if (d < 0f || d > maxDistance || d >= best) continue;
                best = d;
                hit = new RaycastHit { collider = c, point = ray.GetPoint(d) };
            }
            return hit.collider != null;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Cast(ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
            => Cast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Cast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            var found = new List<Collider>();
            foreach (Collider c in Candidates(AllLayers, QueryTriggerInteraction.UseGlobal))
            {
                Bounds b = c.bounds;
                Vector3 nearest = Vector3.Max(b.min, Vector3.Min(b.max, position));
                if ((nearest - position).sqrMagnitude <= radius * radius) found.Add(c);
            }
            return found.ToArray();
        }

        // The box is taken axis-aligned (the orientation is not applied).
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            var box = new Bounds(center, halfExtents * 2f);
            return Candidates(layerMask, QueryTriggerInteraction.UseGlobal).FindAll(c => c.bounds.Intersects(box)).ToArray();
        }

        // Current contacts by the two colliders' instance ids (smaller first).
        static readonly Dictionary<(int, int), (Collider, Collider)> s_Contacts = new Dictionary<(int, int), (Collider, Collider)>();

        // Stand-in: one trigger pass, run by the loop after FixedUpdate. Pairs of enabled colliders on active objects
        // whose boxes overlap, at least one a trigger and one with a Rigidbody, get OnTriggerEnter on the first pass
        // of the contact, OnTriggerStay on later ones and OnTriggerExit when the boxes part (both objects are told).
        // A pair that stops existing (destroyed, disabled, deactivated) is dropped without messages, as in Unity.
        internal static void UpdateTriggers()
        {
            var all = new List<Collider>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled) all.Add(c);
            var bounds = new Bounds[all.Count];
            var moving = new bool[all.Count];
            for (int i = 0; i < all.Count; i++) { bounds[i] = all[i].bounds; moving[i] = all[i].attachedRigidbody != null; }

            var now = new List<KeyValuePair<(int, int), (Collider, Collider)>>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (!moving[i] && !moving[j]) continue;
                    if (ReferenceEquals(a.gameObject, b.gameObject) || !bounds[i].Intersects(bounds[j])) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider t = a; a = b; b = t; }
                    now.Add(new KeyValuePair<(int, int), (Collider, Collider)>((a.GetInstanceID(), b.GetInstanceID()), (a, b)));
                }

            var before = new Dictionary<(int, int), (Collider, Collider)>(s_Contacts);
            s_Contacts.Clear();
            foreach (var kv in now) s_Contacts[kv.Key] = kv.Value;

            foreach (var kv in before)
                if (!s_Contacts.ContainsKey(kv.Key) && Alive(kv.Value.Item1) && Alive(kv.Value.Item2)) Tell(kv.Value, "OnTriggerExit");
            foreach (var kv in now)
                if (Alive(kv.Value.Item1) && Alive(kv.Value.Item2)) Tell(kv.Value, before.ContainsKey(kv.Key) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        internal static void ResetTriggers() => s_Contacts.Clear();

        static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Tell((Collider, Collider) pair, string message)
        {
            pair.Item1.gameObject.SendMessage(message, pair.Item2, SendMessageOptions.DontRequireReceiver);
            if (Alive(pair.Item1) && Alive(pair.Item2))
                pair.Item2.gameObject.SendMessage(message, pair.Item1, SendMessageOptions.DontRequireReceiver);
        }
    }
}
