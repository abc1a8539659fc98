// Stand-in for the Unity engine (UnityEngine): GameObject (components, hierarchy activity, tags, scene, messages).
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_Destroying;
        internal bool m_IsAssetRoot;
        internal SceneData m_Scene;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.AttachComponent(this, new Transform());
            SceneManager.AddRoot(this);
        }

        // A bare object for cloning and prefabs: a Transform, not yet in any scene.
        internal GameObject(string name, bool withTransform)
        {
            this.name = name;
            if (withTransform) Engine.AttachComponent(this, new Transform());
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }

        internal bool IsAsset
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null) t = t.m_Parent;
                return t.m_GameObject.m_IsAssetRoot;
            }
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was && !now) Engine.DeactivateTree(this);
            else if (!was && now) Engine.ActivateTree(this);
        }

        public string tag
        {
            get { return m_Tag; }
            // Any string is stored here, while Unity rejects a tag that is not defined in the
            // project's tag list.
            set { m_Tag = value; }
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined just gives false; Unity
        /// reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        public bool isStatic { get; set; }

        public Scene scene
        {
            get
            {
                Transform t = m_Transform;
                while (t.m_Parent != null) t = t.m_Parent;
                return new Scene(t.m_GameObject.m_IsAssetRoot ? null : t.m_GameObject.m_Scene);
            }
        }

        // ---------------- components ----------------

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        internal Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(m_Transform is RectTransform))
                {
                    var rt = new RectTransform();
                    rt.CopyLocalFrom(m_Transform);
                    m_Transform.ReplaceWith(rt);
                    return rt;
                }
                // Asking for a plain Transform hands back the existing one, while Unity refuses to
                // add a second Transform, logs an error and returns null.
                return m_Transform;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Engine.AttachComponent(this, c);
            foreach (Type required in RequireComponent.RequiredBy(componentType))
                if (GetComponent(required) == null && !required.IsInterface && !required.IsAbstract) AddComponent(required);
            if (c is MonoBehaviour mb && activeInHierarchy && !Engine.IsDeferred(this)) Engine.ActivateBehaviour(mb);
            return c;
        }

        internal static bool Matches(Component c, Type type) { return !c.m_Destroyed && type.IsInstanceOfType(c); }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) return t;
            return default(T);
        }

        internal Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (Matches(c, type)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_Components)
                if (!c.m_Destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(this, list, includeInactive, true);
            return list.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, List<T> into, bool includeInactive, bool isRoot)
        {
            if (!isRoot && !includeInactive && !go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components)
                if (!c.m_Destroyed && c is T t) into.Add(t);
            foreach (Transform child in go.m_Transform.m_Children)
                CollectInChildren(child.m_GameObject, into, includeInactive, false);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive objects on the way up are searched too, while Unity's overload without
            // includeInactive returns only components on active objects.
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                T found = t.m_GameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // ---------------- messages ----------------

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && Engine.SendMessageTo(mb, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var all = new List<MonoBehaviour>();
            CollectInChildren(this, all, false, false);
            bool received = false;
            foreach (MonoBehaviour mb in all)
                if (!mb.m_Destroyed && Engine.SendMessageTo(mb, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // ---------------- finding ----------------

        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in SceneManager.AllRoots())
                {
                    if (root.name != parts[0] || !root.activeInHierarchy) continue;
                    if (parts.Length == 1) return root;
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.m_GameObject.activeInHierarchy) return t.m_GameObject;
                }
                return null;
            }
            foreach (Object o in Engine.LiveObjects())
                if (o is GameObject g && g.name == name && Engine.IsFindable(g)) return g;
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            foreach (Object o in Engine.LiveObjects())
                if (o is GameObject g && g.m_Tag == tag && Engine.IsFindable(g)) return g;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (Object o in Engine.LiveObjects())
                if (o is GameObject g && g.m_Tag == tag && Engine.IsFindable(g)) list.Add(g);
            return list.ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
