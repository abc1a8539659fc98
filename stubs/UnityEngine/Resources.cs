// Stand-in for the Unity engine (UnityEngine): Resources and TextAsset. Assets come from the live objects (those the host
// created, prefabs included) or from files in the Resources folder beside the running program: text assets from
// <path>.xml/.txt/.json/.bytes, other asset types (ScriptableObjects) from <path>.json through the FullSerializer stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FullSerializer;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }

        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }

        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return m_Bytes; } }

        public override string ToString() { return text; }
    }

    public static class Resources
    {
        static readonly string[] s_TextExtensions = { ".xml", ".txt", ".json", ".bytes" };
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        static string Root { get { return Path.Combine(Application.dataPath, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        internal static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = type.FullName + ":" + path;
            if (s_Loaded.TryGetValue(key, out Object cached) && cached != null) return cached;

            Object found = null;
            if (type.IsAssignableFrom(typeof(TextAsset)))
                found = LoadText(path);
            if (found == null)
                found = FindLiveAsset(path, type);
            if (found == null && !type.IsAssignableFrom(typeof(TextAsset)) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                found = LoadJsonAsset(path, type);
            if (found != null) s_Loaded[key] = found;
            return found;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string dir = Path.Combine(Root, path ?? "");
            if (!Directory.Exists(dir)) return new T[0];
            var result = new List<T>();
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                string rel = string.IsNullOrEmpty(path) ? name : path.TrimEnd('/') + "/" + name;
                if (Load(rel, typeof(T)) is T t && !result.Contains(t)) result.Add(t);
            }
            return result.ToArray();
        }

        // Every live object of the type: inactive ones, prefabs and ScriptableObjects included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Engine.LiveObjects())
                if (o is T t) list.Add(t);
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            // The operation is finished before it is returned and nothing is unloaded, whereas
            // Unity's runs over later frames and frees assets that nothing references.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }

        internal static void Reset() { s_Loaded.Clear(); }

        static string FindFile(string path, string[] extensions)
        {
            string full = Path.Combine(Root, path);
            foreach (string ext in extensions)
                if (File.Exists(full + ext)) return full + ext;
            string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string ext in extensions)
                foreach (string f in Directory.GetFiles(dir))
                    if (string.Equals(Path.GetFileName(f), name + ext, StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        static TextAsset LoadText(string path)
        {
            string file = FindFile(path, s_TextExtensions);
            if (file == null) return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
        }

        static Object FindLiveAsset(string path, Type type)
        {
            string name = Path.GetFileName(path);
            foreach (Object o in Engine.LiveObjects())
            {
                if (!type.IsInstanceOfType(o) || o.name != name) continue;
                if (o is GameObject g && !g.IsAsset) continue;
                if (o is Component c && !c.m_GameObject.IsAsset) continue;
                return o;
            }
            return null;
        }

        static Object LoadJsonAsset(string path, Type type)
        {
            string file = FindFile(path, new[] { ".json" });
            if (file == null) return null;
            var serializer = new fsSerializer { ResolveReference = (n, t) => Load(n, t ?? typeof(Object)) };
            object result = null;
            fsResult r;
            try { r = serializer.TryDeserialize(fsJsonParser.Parse(File.ReadAllText(file)), type, ref result); }
            catch (Exception e)
            {
                Debug.LogError("Resources.Load: cannot read " + file + ": " + e.Message);
                return null;
            }
            if (r.Failed)
            {
                Debug.LogError("Resources.Load: cannot read " + file + ": " + r.FormattedMessages);
                return null;
            }
            var obj = result as Object;
            if (obj != null && string.IsNullOrEmpty(obj.name)) obj.name = Path.GetFileNameWithoutExtension(file);
            foreach (Object created in serializer.CreatedObjects)
            {
                Engine.Register(created);
                if (created is ScriptableObject so) Engine.InitScriptableObject(so);
            }
            if (obj is ScriptableObject top) Engine.InitScriptableObject(top);
            return obj;
        }
    }
}
