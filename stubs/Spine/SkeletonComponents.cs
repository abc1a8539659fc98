// Stand-in for the Spine Unity runtime (global namespace, as the game's scripts name it, plus Spine.Unity): skeleton
// components that keep their data asset, animation name, loop, time scale and tracks, and advance the tracks in
// Update with scaled or unscaled time. Nothing is drawn.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public static class SkeletonTime
    {
        public static float DeltaTime(bool unscaledTime) { return unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime; }
    }
}

public class SkeletonDataAsset : ScriptableObject
{
    [NonSerialized] Spine.SkeletonData data;

    // The skeleton has no slots and no animations of its own (animations play with Spine.AnimationState.DefaultDuration).
    public Spine.SkeletonData GetSkeletonData(bool quiet)
    {
        if (data == null)
            data = new Spine.SkeletonData();
        return data;
    }
}

[AttributeUsage(AttributeTargets.Field)]
public class SpineAnimation : Attribute
{
    public SpineAnimation(string startsWith, string dataField) { }
}

public class SkeletonRenderer : MonoBehaviour
{
    public SkeletonDataAsset skeletonDataAsset;
    public bool renderMeshes = true;
    // Studio addition: while above 0 the component does not update (counted, as several callers pause it).
    public int pauseUpdate;

    [NonSerialized] Spine.Skeleton _skeleton;

    public Spine.Skeleton skeleton
    {
        get
        {
            if (_skeleton == null)
                Initialize(false);
            return _skeleton;
        }
    }

    protected bool valid { get { return _skeleton != null; } }

    // Builds the skeleton from skeletonDataAsset on first use (so fields set after AddComponent count); with
    // overwrite it is rebuilt even if it exists.
    public virtual void Initialize(bool overwrite)
    {
        if (valid && !overwrite)
            return;
        var data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new Spine.SkeletonData();
        _skeleton = new Spine.Skeleton(data);
    }

    public virtual void Reset() { Initialize(true); }

    // The mesh would be rebuilt here; nothing is drawn.
    public virtual void LateUpdate() { }
}

public class SkeletonAnimation : SkeletonRenderer
{
    public bool loop;
    public float timeScale = 1f;
    // Studio additions: run on unscaled time; while pauseApplyState is above 0 the tracks advance but are not
    // applied (no events).
    public bool UnscaledTime;
    public int pauseApplyState;

    [SerializeField] string _animationName;
    [NonSerialized] Spine.AnimationState _state;

    public Spine.AnimationState state
    {
        get
        {
            if (_state == null)
                Initialize(false);
            return _state;
        }
    }

    // A new state drops the old tracks and event handlers; the last animation name set plays again on track 0.
    public override void Initialize(bool overwrite)
    {
        if (valid && _state != null && !overwrite)
            return;
        base.Initialize(true);
        _state = new Spine.AnimationState(skeleton.Data);
        if (!string.IsNullOrEmpty(_animationName))
            _state.SetAnimation(0, _animationName, loop);
    }

    public string AnimationName
    {
        get
        {
            var entry = state.GetCurrent(0);
            return entry == null ? null : entry.Animation.name;
        }
        set
        {
            if (_animationName == value)
                return;
            _animationName = value;
            if (string.IsNullOrEmpty(value))
                state.ClearTrack(0);
            else
                state.SetAnimation(0, value, loop);
        }
    }

    // Studio addition (name as the callers spell it): the animation on track 0, else the last name set.
    public string GetLastAnimtaion()
    {
        var entry = state.GetCurrent(0);
        return entry != null ? entry.Animation.name : _animationName;
    }

    public void Update()
    {
        if (pauseUpdate > 0)
            return;
        Update(Spine.Unity.SkeletonTime.DeltaTime(UnscaledTime));
    }

    public void Update(float deltaTime)
    {
        deltaTime *= timeScale;
        skeleton.Update(deltaTime);
        state.Update(deltaTime);
        if (pauseApplyState == 0)
            state.Apply(skeleton);
    }
}
