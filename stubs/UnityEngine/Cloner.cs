// Stand-in for the Unity engine (UnityEngine): what Object.Instantiate copies. A GameObject hierarchy is rebuilt with
// new components whose serialized fields (public or [SerializeField]; for the stand-in libraries' own types, all
// their fields) are deep-copied as Unity serializes them; references into the copied hierarchy point into the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        const int MaxDepth = 10;

        internal static Object Clone(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component c) return CloneHierarchy(c.m_GameObject)[c];
            if (original is GameObject go) return CloneHierarchy(go)[go];
            return CloneAsset(original);
        }

        // The clone is a root of the current scene at the original's world position.
        static Dictionary<Object, Object> CloneHierarchy(GameObject src)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(src, map, pairs);
            // Serialization callbacks run only on the copied components here; Unity also calls
            // them on nested serializable class instances within those components.
            foreach (var p in pairs)
                if (p.Key is ISerializationCallbackReceiver r) Callback(p.Key, r.OnBeforeSerialize);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, p.Key.GetType(), map, 0);
            foreach (var p in pairs)
                if (p.Value is ISerializationCallbackReceiver r) Callback(p.Value, r.OnAfterDeserialize);
            root.name = src.name + "(Clone)";

            SceneManager.AddRoot(root);
            root.m_Transform.localPosition = src.m_Transform.position;
            root.m_Transform.localRotation = src.m_Transform.rotation;
            Engine.ActivateTree(root);
            return map;
        }

        static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var g = new GameObject(s.name, false);
            g.m_ActiveSelf = s.m_ActiveSelf;
            g.tag = s.tag;
            g.layer = s.layer;
            g.isStatic = s.isStatic;
            map[s] = g;
            foreach (Component c in s.m_Components)
            {
                if (c.m_Destroyed) continue;
                var n = (Component)NewInstance(c.GetType());
                if (n is Transform nt) nt.CopyLocalFrom((Transform)c);
                else pairs.Add(new KeyValuePair<Component, Component>(c, n));
                if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
                Engine.AttachComponent(g, n);
                map[c] = n;
            }
            foreach (Transform child in s.m_Transform.m_Children)
            {
                GameObject cg = CopyTree(child.m_GameObject, map, pairs);
                cg.m_Transform.m_Parent = g.m_Transform;
                g.m_Transform.m_Children.Add(cg.m_Transform);
            }
            return g;
        }

        static void Callback(Object target, Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e, target); }
        }

        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            var copy = (Object)NewInstance(type);
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, type, map, 0);
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so) Engine.InitScriptableObject(so);
            return copy;
        }

        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException)
            {
                object o = RuntimeHelpers.GetUninitializedObject(t);
                if (o is Object u && !(u is Component)) Engine.Register(u);
                return o;
            }
        }

        static bool IsStandIn(Type t) { return t.Assembly == typeof(Object).Assembly && !Engine.IsEngineBase(t); }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            if (typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) return true;
            return IsStandIn(f.DeclaringType);
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = type; t != null && !Engine.IsEngineBase(t) && t != typeof(ValueType); t = t.BaseType)
            {
                if (t == typeof(Transform) || t == typeof(RectTransform)) break;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    if (TryCopy(f.GetValue(src), map, depth, out object v)) f.SetValue(dst, v);
                }
            }
        }

        // false: Unity would not serialize this value, the clone keeps its own.
        static bool TryCopy(object v, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = v;
            // Null stays null here, whereas Unity's serializer gives a null field of a
            // serializable class type a fresh instance in the clone.
            if (v == null) return true;
            if (v is Object o)
            {
                if (map.TryGetValue(o, out Object m)) result = m;
                return true;
            }
            Type t = v.GetType();
            // Any struct is kept whole here, private fields included, and object references inside
            // it still point at the original; Unity copies only a serializable struct's serialized
            // fields and remaps its references into the clone.
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string) return true;
            if (v is Delegate) return false;
            if (depth >= MaxDepth) return true;
            if (t.IsArray)
            {
                var a = (Array)v;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    na.SetValue(TryCopy(a.GetValue(i), map, depth + 1, out object e) ? e : a.GetValue(i), i);
                result = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                if (!typeof(Delegate).IsAssignableFrom(t.GetGenericArguments()[0]))
                    foreach (object e in (IList)v) nl.Add(TryCopy(e, map, depth + 1, out object ce) ? ce : e);
                result = nl;
                return true;
            }
            // A dictionary is deep-copied into the clone here, though Unity does not serialize
            // dictionaries and the clone would keep its own.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in (IDictionary)v)
                {
                    object k = TryCopy(e.Key, map, depth + 1, out object ck) ? ck : e.Key;
                    nd[k] = TryCopy(e.Value, map, depth + 1, out object cv) ? cv : e.Value;
                }
                result = nd;
                return true;
            }
            if (t.Assembly == typeof(object).Assembly) return false;
            if (t.IsClass && ((t.Attributes & TypeAttributes.Serializable) != 0 || IsStandIn(t)))
            {
                object n = NewInstance(t);
                CopyFields(v, n, t, map, depth + 1);
                result = n;
                return true;
            }
            return false;
        }
    }
}
