/*
 * Lets a SkeletonAnimation switch among several SkeletonDataAsset entries by index and keeps that
 * index in saves. The component registers with SaveLoadManager in Awake. On load it applies the
 * saved index and then runs the onLoad callback. The onLoad setter runs a newly assigned callback
 * at once when loading has already finished, so code that attaches after the load still gets it.
 */
using Spine.Unity;
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UniqueId))]
[RequireComponent(typeof(SkeletonAnimation))]
public class SkeletonDataSwitcher : MonoBehaviour, SaveLoadHandler {
    public SkeletonDataAsset[] Assets;

    /// <summary>
    /// Becomes true only after OnLoad has switched the data and run the callback.
    /// </summary>
    private bool m_Loaded = false;
    private int m_Index;
    private SkeletonAnimation m_Skeleton;

    /// <summary>
    /// Starts as an empty action so the callback can be invoked even if none is assigned.
    /// </summary>
    private Action _onLoad = () => { };

    void SaveLoadHandler.OnSave(Queue<object> data) {
        data.Enqueue(m_Index);
    }

    void SaveLoadHandler.OnLoad(Queue<object> data) {
        SwitchData((int)data.Dequeue());
        onLoad();
        m_Loaded = true;
    }

    string SaveLoadHandler.HandlerID() {
        return SaveLoadManager.GetUID(gameObject);
    }

    public Action onLoad {
        get { return _onLoad; }
        set {
            // Replaces the previous callback rather than adding to it.
            _onLoad = value;
            if (m_Loaded) _onLoad();
        }
    }

    private void Awake() {        
        SaveLoadManager.Handle(this);
    }

    // Use this for initialization
    private void Start() {
        m_Skeleton = GetComponentInChildren<SkeletonAnimation>();
    }

    // Update is called once per frame
    private void Update() {
        if (SaveLoadManager.IsLoadInProgress)
            return;
    }

    /// <summary>
    /// Uses m_Skeleton, which Start assigns. An index outside Assets throws.
    /// </summary>
    public void SwitchData(int _idx) {
        m_Index = _idx;
        m_Skeleton.skeletonDataAsset = Assets[m_Index];
        // Reset rebuilds the skeleton from the newly assigned data asset.
        m_Skeleton.Reset();
    }
}
