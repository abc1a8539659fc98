/*
 * Base for Behaviour Machine states whose fields are serialized by Full Inspector's
 * FullSerializer. The serialized state is kept in three Unity-serialized lists: object references,
 * keys and values. Unity's serialize and deserialize callbacks and Awake are handed to
 * fiSerializationManager. The static constructor registers the serializer mapping before any
 * instance is used. In the editor, OnValidate restores state that is not yet restored, and context
 * menu entries save or restore state on demand.
 */
using System;
using System.Collections.Generic;
using BehaviourMachine;
using FullInspector;
using UnityEngine;
using Object = UnityEngine.Object;
using Internal = FullInspector.Internal;


public abstract class fiStateBehaviour : StateBehaviour, ISerializationCallbackReceiver, ISerializedObject
{
    static fiStateBehaviour() {
        // fiStateBehaviour uses FullSerializerSerializer, so FullSerializerSerializer should
        // be used as the default serializer for fiStateBehaviour and the states derived from it.
        Internal.BehaviorTypeToSerializerTypeMap.Register
            (typeof(fiStateBehaviour), typeof(FullSerializerSerializer))
        ;
    }

    #region Serialized Fields

    /// <summary>
    /// NotSerialized keeps FullSerializer away from these lists, while SerializeField lets Unity
    /// store them; they are the storage the interface properties expose.
    /// </summary>
    [HideInInspector, NotSerialized, SerializeField]
    List<Object> _objectReferences;
    List<Object> ISerializedObject.SerializedObjectReferences {
        get { return _objectReferences; }
        set { _objectReferences = value; }
    }

    [HideInInspector, SerializeField, NotSerialized]
    List<string> _serializedStateKeys;
    List<string> ISerializedObject.SerializedStateKeys {
        get { return _serializedStateKeys; }
        set { _serializedStateKeys = value; }
    }

    [SerializeField, NotSerialized, HideInInspector]
    List<string> _serializedStateValues;
    List<string> ISerializedObject.SerializedStateValues {
        get { return _serializedStateValues; }
        set { _serializedStateValues = value; }
    }

    bool ISerializedObject.IsRestored { get; set; }

    void ISerializationCallbackReceiver.OnAfterDeserialize() {
        ((ISerializedObject) this).IsRestored = false;
        Internal.fiSerializationManager.OnUnityObjectDeserialize<FullSerializerSerializer>(this);
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize() {
        Internal.fiSerializationManager.OnUnityObjectSerialize<FullSerializerSerializer>(this);
    }

    #endregion


    protected virtual void Awake() {
        Internal.fiSerializationManager.OnUnityObjectAwake<FullSerializerSerializer>(this);
    }

    public override void OnValidate() {
        base.OnValidate();

        // no need to restore state if we're in play mode and we're already restored
        if (!Application.isPlaying && !((ISerializedObject) this).IsRestored) {
            RestoreState();
        }
    }

    [ContextMenu("Save Current State")]
    public void SaveState() {
        Internal.fiISerializedObjectUtility.SaveState<FullSerializerSerializer>(this);
    }

    [ContextMenu("Restore Saved State")]
    public void RestoreState() {
        Internal.fiISerializedObjectUtility.RestoreState<FullSerializerSerializer>(this);
    }
}
