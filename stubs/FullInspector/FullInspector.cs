// Stand-in for Full Inspector: the base classes, the inspector attributes src/FullInspector does not hold, and the
// saved-state machinery fiStateBehaviour calls (member state kept as JSON through the FullSerializer stand-in).
using System;
using System.Collections.Generic;
using FullSerializer;
using UnityEngine;

namespace FullInspector
{
    public enum fiLogicalOperator { AND, OR }

    public interface IInspectorAttributeOrder
    {
        double Order { get; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorRangeAttribute : Attribute
    {
        public float Min, Max;
        public InspectorRangeAttribute(float min, float max) { Min = min; Max = max; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorHeaderAttribute : Attribute
    {
        public string Header;
        public InspectorHeaderAttribute(string header) { Header = header; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorMarginAttribute : Attribute
    {
        /// <summary>
        /// This stub drops the margin argument. Full Inspector's attribute keeps it in a Margin
        /// field.
        /// </summary>
        public InspectorMarginAttribute(int margin) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorCommentAttribute : Attribute
    {
        public string Comment;
        public InspectorCommentAttribute(string comment) { Comment = comment; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InspectorDisabledAttribute : Attribute { }

    public interface ISerializedObject
    {
        List<UnityEngine.Object> SerializedObjectReferences { get; set; }
        List<string> SerializedStateKeys { get; set; }
        List<string> SerializedStateValues { get; set; }
        bool IsRestored { get; set; }
    }

    // Turns one member value into JSON and back; Unity objects go to the reference list.
    public class FullSerializerSerializer
    {
        internal string Serialize(Type storageType, object value, List<UnityEngine.Object> references)
        {
            var serializer = new fsSerializer { References = references };
            serializer.TrySerialize(storageType, value, out fsData data).AssertSuccess();
            return fsJsonPrinter.CompressedJson(data);
        }

        internal object Deserialize(Type storageType, string json, object existing, List<UnityEngine.Object> references)
        {
            var serializer = new fsSerializer { References = references ?? new List<UnityEngine.Object>() };
            serializer.TryDeserialize(fsJsonParser.Parse(json), storageType, ref existing).AssertSuccess();
            return existing;
        }
    }

    public class BaseScriptableObject : ScriptableObject
    {
        protected virtual void OnEnable() { }
        protected virtual void OnValidate() { }
    }

    public class BaseBehavior<TSerializer> : MonoBehaviour where TSerializer : FullSerializerSerializer
    {
        /// <summary>
        /// In this stub Awake is empty and the class does not implement ISerializedObject, so
        /// deriving from it neither saves nor restores any member state. Full Inspector's
        /// BaseBehavior implements ISerializedObject and restores its saved state when it awakes.
        /// </summary>
        protected virtual void Awake() { }
    }

    public class BaseBehavior : BaseBehavior<FullSerializerSerializer> { }
}

namespace FullInspector.Internal
{
    public static class BehaviorTypeToSerializerTypeMap
    {
        private static readonly Dictionary<Type, Type> s_Map = new Dictionary<Type, Type>();

        public static void Register(Type behaviorType, Type serializerType)
        {
            lock (s_Map) s_Map[behaviorType] = serializerType;
        }
    }

    public static class fiSerializationManager
    {
        public static void OnUnityObjectAwake<TSerializer>(ISerializedObject obj) where TSerializer : FullSerializerSerializer, new()
        {
            if (!obj.IsRestored) fiISerializedObjectUtility.RestoreState<TSerializer>(obj);
        }

        public static void OnUnityObjectDeserialize<TSerializer>(ISerializedObject obj) where TSerializer : FullSerializerSerializer, new()
        {
            fiISerializedObjectUtility.RestoreState<TSerializer>(obj);
        }

        public static void OnUnityObjectSerialize<TSerializer>(ISerializedObject obj) where TSerializer : FullSerializerSerializer, new()
        {
            fiISerializedObjectUtility.SaveState<TSerializer>(obj);
        }
    }

    // Saves the object's own serializable members (those its game classes declare, not the engine, state-machine or
    // Full Inspector bases) as key/JSON pairs, and restores them from those pairs.
    public static class fiISerializedObjectUtility
    {
        public static bool SaveState<TSerializer>(ISerializedObject obj) where TSerializer : FullSerializerSerializer, new()
        {
            var serializer = new TSerializer();
            var references = new List<UnityEngine.Object>();
            var keys = new List<string>();
            var values = new List<string>();
            foreach (fsMember m in fsMetaType.Get(obj.GetType()).Members)
            {
                if (!IsStateMember(m)) continue;
                keys.Add(m.Name);
                values.Add(serializer.Serialize(m.Type, m.GetValue(obj), references));
            }
            obj.SerializedObjectReferences = references;
            obj.SerializedStateKeys = keys;
            obj.SerializedStateValues = values;
            return true;
        }

        public static bool RestoreState<TSerializer>(ISerializedObject obj) where TSerializer : FullSerializerSerializer, new()
        {
            List<string> keys = obj.SerializedStateKeys, values = obj.SerializedStateValues;
            if (keys != null && values != null)
            {
                var serializer = new TSerializer();
                fsMetaType meta = fsMetaType.Get(obj.GetType());
                for (int i = 0; i < keys.Count && i < values.Count; i++)
                {
                    if (!meta.ByName.TryGetValue(keys[i], out fsMember m) || !IsStateMember(m)) continue;
                    m.SetValue(obj, serializer.Deserialize(m.Type, values[i], m.GetValue(obj), obj.SerializedObjectReferences));
                }
            }
            obj.IsRestored = true;
            return true;
        }

        private static bool IsStateMember(fsMember m)
        {
            string ns = m.DeclaringType.Namespace;
            return ns != "BehaviourMachine" && ns != "FullInspector" && ns != "FullInspector.Internal";
        }
    }
}
