// Stand-in for the Unity engine (UnityEngine): Object (identity, Unity null semantics, Instantiate, Destroy, Find*).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal bool m_Destroyed;
        internal readonly int m_InstanceId;
        string m_Name = "";

        public Object()
        {
            m_InstanceId = ++s_NextId;
            if (!(this is Component)) Engine.Register(this);
        }

        public string name
        {
            get { return this is Component c && (object)c.m_GameObject != null ? c.m_GameObject.name : m_Name; }
            set { if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject.name = value; else m_Name = value; }
        }

        public int GetInstanceID() { return m_InstanceId; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return m_InstanceId; }

        static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        // --- Instantiate ---
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }

        // --- Destroy ---
        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            // This stub moves the child's whole root hierarchy to the don't-destroy scene. Unity
            // instead warns that DontDestroyOnLoad only works for root GameObjects or components
            // on them, and leaves a child where it is.
            SceneManagement.SceneManager.MoveToDontDestroy(go.transform.root.gameObject);
        }

        // --- Find ---
        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        internal static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Engine.LiveObjects())
                if (type.IsInstanceOfType(o) && Engine.IsFindable(o)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        internal static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (Object o in Engine.LiveObjects())
                if (type.IsInstanceOfType(o) && Engine.IsFindable(o)) list.Add(o);
            return list.ToArray();
        }
    }
}
