// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (hierarchy, plain position/rotation/scale values).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = new Quaternion { w = 1f };
        Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);

        internal Transform() { }

        // ---------------- hierarchy ----------------

        public Transform parent
        {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            if (p != null && (ReferenceEquals(p, this) || p.IsChildOf(this)))
            {
                Debug.LogError("Cannot make a transform a child of itself or of one of its children.");
                return;
            }
            GameObject go = m_GameObject;
            bool was = go.activeInHierarchy;
            Vector3 wp = position;
            Quaternion wr = rotation;
            Vector3 ws = lossyScale;
            SceneData scene = root.m_GameObject.m_Scene;
            // No OnTransformParentChanged or OnTransformChildrenChanged message is sent on this
            // relink, while Unity sends them when a parent changes.
            LinkParent(p);
            if (p == null)
            {
                go.m_Scene = scene;
                SceneManager.AddRootTo(go, scene);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                m_LocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            bool now = go.activeInHierarchy;
            if (was && !now) Engine.DeactivateTree(go);
            else if (!was && now) Engine.ActivateTree(go);
        }

        // Raw relinking without messages or position changes (cloning, prefabs).
        internal void LinkParent(Transform p)
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else SceneManager.RemoveRoot(m_GameObject);
            m_Parent = p;
            if (p != null) p.m_Children.Add(this);
        }

        internal void UnlinkParent()
        {
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }

        internal void ReplaceWith(Transform t)
        {
            t.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
            t.m_Children = m_Children;
            foreach (Transform c in m_Children) c.m_Parent = t;
            m_Children = new List<Transform>();
            m_Parent = null;
            GameObject go = m_GameObject;
            int i = go.m_Components.IndexOf(this);
            go.m_Components[i] = t;
            go.m_Transform = t;
            t.m_GameObject = go;
            Engine.Register(t);
            Engine.Forget(this);
        }

        internal virtual void CopyLocalFrom(Transform t)
        {
            m_LocalPosition = t.m_LocalPosition;
            m_LocalRotation = t.m_LocalRotation;
            m_LocalScale = t.m_LocalScale;
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount { get { return m_Children.Count; } }

        public Transform GetChild(int index) { return m_Children[index]; }

        internal bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_Children)
                    if (c.m_GameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n) { return Find(n); }

        public int GetSiblingIndex()
        {
            return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : SceneManager.RootIndex(m_GameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) { SceneManager.SetRootIndex(m_GameObject, index); return; }
            List<Transform> s = m_Parent.m_Children;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>
        /// Walks a copy of the child list, so children moved or destroyed during a foreach are
        /// still visited. Unity's enumerator reads GetChild by index as it goes, so reparenting
        /// inside the loop skips children there.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }

        // ---------------- values ----------------

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : Mul(m_Parent.rotation, m_LocalRotation); }
            set { m_LocalRotation = m_Parent == null ? value : Mul(Inverse(m_Parent.rotation), value); }
        }

        public Vector3 eulerAngles
        {
            get { return ToEuler(rotation); }
            set { rotation = FromEuler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return ToEuler(m_LocalRotation); }
            set { m_LocalRotation = FromEuler(value); }
        }

        public Vector3 lossyScale
        {
            get
            {
                // Multiplies local scales axis by axis and ignores rotations, while Unity derives
                // lossyScale from the world matrix, so results differ under rotated parents with
                // non-uniform scale.
                Vector3 s = m_LocalScale;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                    s = new Vector3(s.x * t.m_LocalScale.x, s.y * t.m_LocalScale.y, s.z * t.m_LocalScale.z);
                return s;
            }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = Rotate(m_LocalRotation, new Vector3(p.x * m_LocalScale.x, p.y * m_LocalScale.y, p.z * m_LocalScale.z));
            v = new Vector3(v.x + m_LocalPosition.x, v.y + m_LocalPosition.y, v.z + m_LocalPosition.z);
            return m_Parent == null ? v : m_Parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent == null ? p : m_Parent.InverseTransformPoint(p);
            v = Rotate(Inverse(m_LocalRotation), new Vector3(v.x - m_LocalPosition.x, v.y - m_LocalPosition.y, v.z - m_LocalPosition.z));
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        // ---------------- quaternion helpers (Unity's Z, X, Y rotation order) ----------------

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
            float xx = q.x * x, yy = q.y * y, zz = q.z * z, xy = q.x * y, xz = q.x * z, yz = q.y * z;
            float wx = q.w * x, wy = q.w * y, wz = q.w * z;
            return new Vector3(
                (1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
                (xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
                (xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
        }

        internal static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion
            {
                w = a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z,
                x = a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                y = a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                z = a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x
            };
        }

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0f) return new Quaternion { w = 1f };
            return new Quaternion { x = -q.x / n, y = -q.y / n, z = -q.z / n, w = q.w / n };
        }

        internal static Quaternion FromEuler(Vector3 e)
        {
            const float h = (float)(Math.PI / 360.0);
            var qx = new Quaternion { x = (float)Math.Sin(e.x * h), w = (float)Math.Cos(e.x * h) };
            var qy = new Quaternion { y = (float)Math.Sin(e.y * h), w = (float)Math.Cos(e.y * h) };
            var qz = new Quaternion { z = (float)Math.Sin(e.z * h), w = (float)Math.Cos(e.z * h) };
            return Mul(Mul(qy, qx), qz);
        }

        internal static Vector3 ToEuler(Quaternion q)
        {
            double sinX = Math.Max(-1.0, Math.Min(1.0, 2.0 * (q.w * q.x - q.y * q.z)));
            double ex = Math.Asin(sinX), ey, ez;
            if (Math.Abs(sinX) < 0.99999)
            {
                ey = Math.Atan2(2.0 * (q.x * q.z + q.w * q.y), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
                ez = Math.Atan2(2.0 * (q.x * q.y + q.w * q.z), 1.0 - 2.0 * (q.x * q.x + q.z * q.z));
            }
            else
            {
                ey = Math.Atan2(-2.0 * (q.x * q.z - q.w * q.y), 1.0 - 2.0 * (q.y * q.y + q.z * q.z));
                ez = 0.0;
            }
            return new Vector3(Deg(ex), Deg(ey), Deg(ez));
        }

        static float Deg(double rad)
        {
            double d = rad * 180.0 / Math.PI % 360.0;
            if (d < 0) d += 360.0;
            if (d >= 359.9999) d = 0;
            return (float)d;
        }
    }

    public enum Space { World, Self }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        Vector2 ParentSize()
        {
            if (!(m_Parent is RectTransform p)) return new Vector2(0f, 0f);
            Rect r = p.rect;
            return new Vector2(r.width, r.height);
        }

        // Where anchoredPosition is measured from, in the parent's local space.
        Vector2 AnchorReference()
        {
            if (!(m_Parent is RectTransform p)) return new Vector2(0f, 0f);
            Rect r = p.rect;
            float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
            float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
            return new Vector2(r.x + r.width * ax, r.y + r.height * ay);
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 a = AnchorReference();
                Vector3 lp = localPosition;
                return new Vector2(lp.x - a.x, lp.y - a.y);
            }
            set
            {
                Vector2 a = AnchorReference();
                localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                Vector2 p = anchoredPosition;
                return new Vector3(p.x, p.y, localPosition.z);
            }
            set
            {
                Vector2 a = AnchorReference();
                localPosition = new Vector3(a.x + value.x, a.y + value.y, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize();
                float w = sizeDelta.x + ps.x * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + ps.y * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize();
            Vector2 d = sizeDelta;
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size - ps.x * (anchorMax.x - anchorMin.x), d.y);
            else sizeDelta = new Vector2(d.x, size - ps.y * (anchorMax.y - anchorMin.y));
        }

        internal override void CopyLocalFrom(Transform t)
        {
            base.CopyLocalFrom(t);
            if (t is RectTransform r)
            {
                sizeDelta = r.sizeDelta;
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
            }
        }
    }
}
