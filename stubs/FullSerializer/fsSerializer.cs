// Stand-in for FullSerializer: fsSerializer, a reflection serializer between .NET objects and fsData (JSON).
// A value whose runtime type differs from the declared slot type (object, a base class) carries "$type", so
// boxed ints stay ints, floats floats, subclasses their subclass. Unity objects nested in data are written as
// their name (or as "$ref" into a reference list, for FullInspector's saved state).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
    public class fsSerializer
    {
        private const string TypeKey = "$type";
        private const string ContentKey = "$content";
        /// <summary>
        /// Here "$ref" is an index into the References list of Unity objects. In FullSerializer,
        /// "$ref" names the "$id" of an object written earlier, for shared and cyclic references.
        /// </summary>
        private const string RefKey = "$ref";

        // Resolves a Unity object written by name (the engine's Resources.Load sets it); null gives null references.
        public Func<string, Type, UnityEngine.Object> ResolveReference { get; set; }

        // Unity objects (ScriptableObjects ...) this serializer constructed while reading, in creation order.
        // They were built with their plain constructor and filled; the caller registers them / sends OnEnable.
        public List<UnityEngine.Object> CreatedObjects { get; } = new List<UnityEngine.Object>();

        // When set, Unity objects are written and read as {"$ref": index} into this list.
        internal List<UnityEngine.Object> References { get; set; }

        private List<string> m_Warnings = new List<string>();

        public fsResult TrySerialize<T>(T instance, out fsData data) => TrySerialize(typeof(T), instance, out data);

        public fsResult TrySerialize(Type storageType, object instance, out fsData data)
        {
            try
            {
                data = Write(instance, storageType, References == null);
                return fsResult.Success;
            }
            catch (Exception e)
            {
                data = new fsData();
                return fsResult.Fail(e.ToString());
            }
        }

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object result = instance;
            fsResult r = TryDeserialize(data, typeof(T), ref result);
            if (r.Succeeded) instance = result == null ? default(T) : (T)result;
            return r;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result)
        {
            m_Warnings = new List<string>();
            try
            {
                result = Read(data, storageType, result);
            }
            catch (Exception e)
            {
                return fsResult.Fail(e.ToString());
            }
            return new fsResult(true, m_Warnings);
        }

        // ---- writing ----

        private fsData Write(object value, Type declared, bool inlineUnityObject)
        {
            if (value == null) return new fsData();
            if (value is UnityEngine.Object uo && !inlineUnityObject) return WriteReference(uo);

            Type type = value.GetType();
            fsData data = WriteValue(value, type);
            if (type == declared || Nullable.GetUnderlyingType(declared) == type) return data;

            var typed = new Dictionary<string, fsData> { [TypeKey] = new fsData(fsTypeNames.Name(type)) };
            if (data.IsDictionary && IsObjectPath(type))
                foreach (KeyValuePair<string, fsData> kv in data.AsDictionary) typed[kv.Key] = kv.Value;
            else
                typed[ContentKey] = data;
            return new fsData(typed);
        }

        private fsData WriteReference(UnityEngine.Object uo)
        {
            if (uo == null) return new fsData();
            if (References == null) return new fsData(uo.name);
            int index = References.IndexOf(uo);
            if (index < 0)
            {
                index = References.Count;
                References.Add(uo);
            }
            return new fsData(new Dictionary<string, fsData> { [RefKey] = new fsData((long)index) });
        }

        private fsData WriteValue(object value, Type type)
        {
            if (value is bool b) return new fsData(b);
            if (value is string s) return new fsData(s);
            if (type.IsEnum) return new fsData(value.ToString());
            if (value is char c) return new fsData(c.ToString());
            if (value is float f) return new fsData(double.Parse(f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            if (value is double || value is decimal) return new fsData(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            if (type.IsPrimitive) return new fsData(Convert.ToInt64(value, CultureInfo.InvariantCulture));

            // Every dictionary is written as a JSON object, with its keys turned into strings.
            // FullSerializer writes a dictionary whose keys do not serialize to strings as an
            // array of key/value entries instead.
            if (value is IDictionary dictionary)
            {
                Type valueType = GenericArgument(type, typeof(IDictionary<,>), 1) ?? typeof(object);
                var dict = new Dictionary<string, fsData>();
                foreach (DictionaryEntry entry in dictionary)
                    dict[KeyToString(entry.Key)] = Write(entry.Value, valueType, false);
                return new fsData(dict);
            }

            if (value is IEnumerable enumerable)
            {
                Type elementType = type.IsArray ? type.GetElementType() : GenericArgument(type, typeof(IEnumerable<>), 0) ?? typeof(object);
                var list = new List<fsData>();
                foreach (object item in enumerable) list.Add(Write(item, elementType, false));
                return new fsData(list);
            }

            var members = new Dictionary<string, fsData>();
            if (value is UnityEngine.Object uo) members["name"] = new fsData(uo.name);
            foreach (fsMember m in fsMetaType.Get(type).Members)
                members[m.Name] = Write(m.GetValue(value), m.Type, false);
            return new fsData(members);
        }

        // ---- reading ----

        private object Read(fsData data, Type type, object existing)
        {
            if (data == null || data.IsNull)
                return type.IsValueType ? Activator.CreateInstance(type) : null;

            if (data.IsDictionary && data.AsDictionary.TryGetValue(TypeKey, out fsData typeName) && typeName.IsString)
            {
                Type actual = fsTypeNames.Resolve(typeName.AsString);
                if (actual == null) m_Warnings.Add("Unknown $type " + typeName.AsString + ", read as " + type);
                else if (type.IsAssignableFrom(actual) || Nullable.GetUnderlyingType(type) == actual) type = actual;
                else m_Warnings.Add("$type " + actual + " does not fit " + type);
                if (data.AsDictionary.TryGetValue(ContentKey, out fsData content)) data = content;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;

            if (type == typeof(object)) return Infer(data);
            if (type == typeof(string)) return data.IsString ? data.AsString : Convert.ToString(data.RawValue, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return data.IsString ? bool.Parse(data.AsString) : data.AsBool;
            if (type.IsEnum)
                return data.IsString ? Enum.Parse(type, data.AsString) : Enum.ToObject(type, data.AsInt64);
            if (type.IsPrimitive || type == typeof(decimal))
                return Convert.ChangeType(data.RawValue, type, CultureInfo.InvariantCulture);

            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return ReadUnityObject(data, type, existing);

            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                List<fsData> items = ExpectList(data, type);
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(Read(items[i], elementType, null), i);
                return array;
            }

            Type keyType = GenericArgument(type, typeof(IDictionary<,>), 0);
            if (keyType != null)
            {
                Type valueType = GenericArgument(type, typeof(IDictionary<,>), 1);
                Type concrete = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type;
                var dict = (IDictionary)Activator.CreateInstance(concrete);
                if (!data.IsDictionary) throw new FormatException("Expected a JSON object for " + type + ", got " + data);
                foreach (KeyValuePair<string, fsData> kv in data.AsDictionary)
                    dict[KeyFromString(kv.Key, keyType)] = Read(kv.Value, valueType, null);
                return dict;
            }

            Type itemType = GenericArgument(type, typeof(IEnumerable<>), 0);
            if (itemType != null)
            {
                Type concrete = type.IsInterface ? typeof(List<>).MakeGenericType(itemType) : type;
                object collection = Activator.CreateInstance(concrete);
                MethodInfo add = concrete.GetMethod("Add", new[] { itemType }) ?? concrete.GetMethod("Enqueue", new[] { itemType });
                if (add == null) throw new NotSupportedException("Cannot fill collection " + type);
                foreach (fsData item in ExpectList(data, type)) add.Invoke(collection, new[] { Read(item, itemType, null) });
                return collection;
            }

            if (!data.IsDictionary) throw new FormatException("Expected a JSON object for " + type + ", got " + data);
            object target = existing != null && type.IsInstanceOfType(existing) ? existing : Construct(type);
            Fill(target, data.AsDictionary);
            return target;
        }

        private object ReadUnityObject(fsData data, Type type, object existing)
        {
            if (data.IsString) return ResolveReference?.Invoke(data.AsString, type);
            if (!data.IsDictionary) throw new FormatException("Expected a name or a JSON object for " + type + ", got " + data);
            Dictionary<string, fsData> dict = data.AsDictionary;
            if (dict.TryGetValue(RefKey, out fsData index))
                return References != null && index.AsInt64 < References.Count ? References[(int)index.AsInt64] : null;

            object target = existing != null && type.IsInstanceOfType(existing) ? existing : null;
            if (target == null)
            {
                if (type.IsAbstract || typeof(UnityEngine.Component).IsAssignableFrom(type) || type == typeof(UnityEngine.GameObject))
                {
                    m_Warnings.Add("Cannot create " + type + " from JSON; left null");
                    return null;
                }
                target = Activator.CreateInstance(type, true);
                CreatedObjects.Add((UnityEngine.Object)target);
            }
            Fill(target, dict);
            return target;
        }

        private void Fill(object target, Dictionary<string, fsData> dict)
        {
            fsMetaType meta = fsMetaType.Get(target.GetType());
            foreach (KeyValuePair<string, fsData> kv in dict)
            {
                if (kv.Key.StartsWith("$")) continue;
                if (meta.ByName.TryGetValue(kv.Key, out fsMember m))
                    m.SetValue(target, Read(kv.Value, m.Type, m.GetValue(target)));
                else if (kv.Key == "name" && target is UnityEngine.Object uo)
                    uo.name = kv.Value.IsString ? kv.Value.AsString : null;
                else
                    m_Warnings.Add("No member " + kv.Key + " in " + target.GetType());
            }
        }

        private static object Construct(Type type)
        {
            if (type.IsAbstract || type.IsInterface) throw new NotSupportedException("Cannot create abstract " + type + " without $type");
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(type, true);
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // An object slot without "$type" (hand-written JSON): the plainest .NET value.
        private static object Infer(fsData data)
        {
            if (data.IsInt64) return data.AsInt64 >= int.MinValue && data.AsInt64 <= int.MaxValue ? (object)(int)data.AsInt64 : data.AsInt64;
            if (data.IsList) return data.AsList.Select(Infer).ToList();
            if (data.IsDictionary) return data.AsDictionary.ToDictionary(kv => kv.Key, kv => Infer(kv.Value));
            return data.RawValue;
        }

        private static List<fsData> ExpectList(fsData data, Type type)
        {
            if (!data.IsList) throw new FormatException("Expected a JSON array for " + type + ", got " + data);
            return data.AsList;
        }

        private static string KeyToString(object key)
        {
            if (key is IFormattable formattable && !(key is Enum)) return formattable.ToString(null, CultureInfo.InvariantCulture);
            return key.ToString();
        }

        private static object KeyFromString(string key, Type keyType)
        {
            if (keyType == typeof(string) || keyType == typeof(object)) return key;
            if (keyType.IsEnum) return Enum.Parse(keyType, key);
            return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
        }

        private static bool IsObjectPath(Type type) =>
            !type.IsPrimitive && !type.IsEnum && type != typeof(string) && type != typeof(decimal) && !typeof(IEnumerable).IsAssignableFrom(type);

        private static Type GenericArgument(Type type, Type openInterface, int index)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == openInterface) return type.GetGenericArguments()[index];
            foreach (Type i in type.GetInterfaces())
                if (i.IsGenericType && i.GetGenericTypeDefinition() == openInterface) return i.GetGenericArguments()[index];
            return null;
        }
    }

    // One serialized member: a field, or the backing field of an auto-property (named as the property).
    internal sealed class fsMember
    {
        public readonly string Name;
        public readonly FieldInfo Field;
        public Type Type => Field.FieldType;
        public Type DeclaringType => Field.DeclaringType;

        public fsMember(string name, FieldInfo field)
        {
            Name = name;
            Field = field;
        }

        public object GetValue(object target) => Field.GetValue(target);
        public void SetValue(object target, object value) => Field.SetValue(target, value);
    }

    // The members written for a type: public fields, non-public [SerializeField] fields (readonly included) and
    // auto-properties with a public getter (any setter); [fsIgnore], [NonSerialized], [NotSerialized] are skipped.
    // Members of the engine's own object classes (Object, Component, MonoBehaviour, ScriptableObject) are not walked.
    internal sealed class fsMetaType
    {
        private static readonly ConcurrentDictionary<Type, fsMetaType> s_Cache = new ConcurrentDictionary<Type, fsMetaType>();

        public readonly List<fsMember> Members = new List<fsMember>();
        public readonly Dictionary<string, fsMember> ByName = new Dictionary<string, fsMember>();

        public static fsMetaType Get(Type type) => s_Cache.GetOrAdd(type, t => new fsMetaType(t));

        private fsMetaType(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(object) && !IsEngineObjectType(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    string name = f.Name;
                    MemberInfo attributes = f;
                    bool visible = f.IsPublic;
                    if (name.StartsWith("<"))
                    {
                        if (!name.EndsWith(">k__BackingField")) continue;
                        name = name.Substring(1, name.IndexOf('>') - 1);
                        PropertyInfo p = t.GetProperty(name, flags);
                        if (p == null) continue;
                        attributes = p;
                        visible = p.GetMethod != null && p.GetMethod.IsPublic;
                    }
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (attributes.IsDefined(typeof(fsIgnoreAttribute), true) || HasAttributeNamed(attributes, "NotSerializedAttribute")) continue;
                    if (!visible && !f.IsDefined(typeof(UnityEngine.SerializeField), true)) continue;
                    if (ByName.ContainsKey(name)) continue;
                    var member = new fsMember(name, f);
                    Members.Add(member);
                    ByName[name] = member;
                }
            }
        }

        private static bool IsEngineObjectType(Type t) =>
            typeof(UnityEngine.Object).IsAssignableFrom(t) && t.Namespace != null &&
            (t.Namespace == "UnityEngine" || t.Namespace.StartsWith("UnityEngine."));

        private static bool HasAttributeNamed(MemberInfo member, string name) =>
            member.GetCustomAttributes(true).Any(a => a.GetType().Name == name);
    }

    // "$type" names: full names, generic arguments in [[...]], resolved across the loaded assemblies.
    internal static class fsTypeNames
    {
        private static readonly ConcurrentDictionary<Type, string> s_Names = new ConcurrentDictionary<Type, string>();
        private static readonly ConcurrentDictionary<string, Type> s_Types = new ConcurrentDictionary<string, Type>();

        public static string Name(Type type) => s_Names.GetOrAdd(type, Build);

        private static string Build(Type t)
        {
            if (t.IsArray) return Build(t.GetElementType()) + "[" + new string(',', t.GetArrayRank() - 1) + "]";
            if (t.IsGenericType && !t.IsGenericTypeDefinition)
                return t.GetGenericTypeDefinition().FullName + "[" + string.Join(",", t.GetGenericArguments().Select(a => "[" + Build(a) + "]")) + "]";
            return t.FullName;
        }

        public static Type Resolve(string name)
        {
            if (s_Types.TryGetValue(name, out Type type)) return type;
            type = Type.GetType(name, null, (assembly, simple, ignoreCase) => Find(simple), false);
            if (type != null) s_Types[name] = type;
            return type;
        }

        private static Type Find(string name)
        {
            Type t = Type.GetType(name, false);
            if (t != null) return t;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = assembly.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }
    }
}
