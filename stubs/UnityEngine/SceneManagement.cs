// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are built by code. The host registers a builder
// per scene name (SceneManager.RegisterBuilder); loading a scene runs it at the start of the next Engine.Step
// (an unknown name gives an empty scene); LoadSceneAsync first takes a few frames. Objects created by a builder get
// Awake/OnEnable after the builder returns.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data) { m_Data = data; }

        public string name { get { return m_Data?.name; } }

        public int buildIndex { get { return m_Data == null ? -1 : m_Data.buildIndex; } }

        public bool isLoaded { get { return m_Data != null && m_Data.isLoaded; } }

        public int rootCount { get { return m_Data == null ? 0 : m_Data.roots.Count; } }

        public bool IsValid() { return m_Data != null && m_Data.isLoaded; }

        public static bool operator ==(Scene a, Scene b) { return ReferenceEquals(a.m_Data, b.m_Data); }

        public static bool operator !=(Scene a, Scene b) { return !ReferenceEquals(a.m_Data, b.m_Data); }

        public override bool Equals(object other) { return other is Scene s && this == s; }

        public override int GetHashCode() { return m_Data == null ? 0 : m_Data.GetHashCode(); }
    }

    public static class SceneManager
    {
        sealed class PendingLoad
        {
            public string name;
            public LoadSceneMode mode;
            public AsyncOperation operation;
        }

        static readonly Dictionary<string, Action> s_Builders = new Dictionary<string, Action>();
        static readonly List<string> s_BuildOrder = new List<string>();
        static readonly List<SceneData> s_Loaded = new List<SceneData>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static SceneData s_Active, s_DontDestroy, s_Building, s_Target;

        static SceneManager() { Reset(); }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        // The host's scene: build runs when a scene of that name loads (it creates the scene's objects).
        // The registration order gives the build index. Registering a name again replaces its builder.
        public static void RegisterBuilder(string sceneName, Action build)
        {
            if (!s_Builders.ContainsKey(sceneName)) s_BuildOrder.Add(sceneName);
            s_Builders[sceneName] = build;
        }

        public static Scene GetActiveScene() { return new Scene(s_Active); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.IsValid() || !s_Loaded.Contains(scene.m_Data)) return false;
            s_Active = scene.m_Data;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            for (int i = s_Loaded.Count - 1; i >= 0; i--)
                if (s_Loaded[i].name == name) return new Scene(s_Loaded[i]);
            return default(Scene);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            s_Pending.Add(new PendingLoad { name = sceneName, mode = mode });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            s_Pending.Add(new PendingLoad { name = sceneName, mode = mode, operation = op });
            return op;
        }

        // ---------------- engine side ----------------

        internal static void ProcessPending()
        {
            if (s_Pending.Count == 0) return;
            foreach (PendingLoad p in s_Pending.ToArray())
            {
                // An async load reads for a few frames (progress up to 0.9) before its scene is built, as Unity's does.
                if (p.operation != null && p.operation.progress < 0.9f)
                {
                    p.operation.progress = Mathf.Min(0.9f, p.operation.progress + 0.3f);
                    return;
                }
                s_Pending.Remove(p);
                LoadNow(p.name, p.mode);
                p.operation?.Complete();
            }
        }

        static void LoadNow(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (SceneData old in s_Loaded.ToArray()) Unload(old);
            var data = new SceneData { name = sceneName, buildIndex = s_BuildOrder.IndexOf(sceneName), isLoaded = true };
            s_Loaded.Add(data);
            if (mode == LoadSceneMode.Single || s_Active == null) s_Active = data;

            SceneData previousTarget = s_Target, previousBuilding = s_Building;
            s_Target = data;
            s_Building = data;
            try
            {
                // A name with no builder still makes a loaded, empty scene and fires sceneLoaded,
                // where Unity logs an error and loads nothing.
                if (s_Builders.TryGetValue(sceneName, out Action build)) build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Building = previousBuilding;
            }
            foreach (GameObject root in data.roots.ToArray()) Engine.ActivateTree(root);
            s_Target = previousTarget;
            sceneLoaded?.Invoke(new Scene(data), mode);
        }

        static void Unload(SceneData data)
        {
            foreach (GameObject root in data.roots.ToArray()) Engine.DestroyNow(root);
            data.roots.Clear();
            data.isLoaded = false;
            s_Loaded.Remove(data);
            if (s_Active == data) s_Active = s_Loaded.Count > 0 ? s_Loaded[0] : null;
            sceneUnloaded?.Invoke(new Scene(data));
        }

        static SceneData Target
        {
            get
            {
                if (s_Target != null && s_Target.isLoaded) return s_Target;
                if (s_Active == null)
                {
                    s_Active = new SceneData { name = "Untitled", buildIndex = -1, isLoaded = true };
                    s_Loaded.Add(s_Active);
                }
                return s_Active;
            }
        }

        internal static void AddRoot(GameObject go) { AddRootTo(go, null); }

        internal static void AddRootTo(GameObject go, SceneData data)
        {
            if (data == null || !data.isLoaded) data = Target;
            go.m_Scene = data;
            if (!data.roots.Exists(r => ReferenceEquals(r, go))) data.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.m_Scene?.roots.RemoveAll(r => ReferenceEquals(r, go));
        }

        internal static void MoveToDontDestroy(GameObject root)
        {
            // A child or an asset is left as it is without any message, whereas Unity logs a
            // warning when DontDestroyOnLoad gets a non-root object.
            if (root.IsAsset || root.transform.m_Parent != null) return;
            RemoveRoot(root);
            if (s_DontDestroy == null) s_DontDestroy = new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            root.m_Scene = s_DontDestroy;
            s_DontDestroy.roots.Add(root);
        }

        // Objects of a scene whose builder is still running wait for their Awake until it returns.
        internal static bool IsDeferred(GameObject go)
        {
            if (s_Building == null) return false;
            return ReferenceEquals(go.transform.root.m_GameObject.m_Scene, s_Building);
        }

        internal static IEnumerable<GameObject> AllRoots()
        {
            var all = new List<GameObject>();
            foreach (SceneData s in s_Loaded) all.AddRange(s.roots);
            if (s_DontDestroy != null) all.AddRange(s_DontDestroy.roots);
            return all;
        }

        internal static int RootIndex(GameObject go)
        {
            return go.m_Scene == null ? 0 : go.m_Scene.roots.FindIndex(r => ReferenceEquals(r, go));
        }

        internal static void SetRootIndex(GameObject go, int index)
        {
            if (go.m_Scene == null) return;
            List<GameObject> roots = go.m_Scene.roots;
            roots.RemoveAll(r => ReferenceEquals(r, go));
            roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
        }

        internal static void Reset()
        {
            s_Builders.Clear();
            s_BuildOrder.Clear();
            s_Loaded.Clear();
            s_Pending.Clear();
            s_Active = s_DontDestroy = s_Building = s_Target = null;
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
