/*
 * Drives a window's show and hide through the Animator bool "visible", and turns animation state
 * notifications into four events. Show switches the bool only on a real change, and activates the
 * animator's object first so the show animation can play. Deactivation is left to subscribers, for
 * example on OnHidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class ToggleAnimationController : MonoBehaviour, IAnimationController
{
    public Animator m_Animator;

    public delegate void StateEventHandler();

    public event StateEventHandler OnStartShow;
    public event StateEventHandler OnShown;
    public event StateEventHandler OnStartHide;
    public event StateEventHandler OnHidden;

    private static readonly Dictionary<string, int> m_States = new Dictionary<string, int>
    {
        {"window_show", Animator.StringToHash("Base Layer.window_show")},
        {"animation_idle", Animator.StringToHash("Base Layer.animation_idle")},
        {"window_hide", Animator.StringToHash("Base Layer.window_hide")}
    };

    public void Show(bool show)
    {
        // Does nothing when the requested state matches the current target, so an animation in
        // progress is not restarted.
        if (IsVisible() != show)
        {
            if (show)
            {
                m_Animator.gameObject.SetActive(true);
            }
            m_Animator.SetBool("visible", show);
        }
    }

    public void NotifyAnimationState(string stateId)
    {
        // Unknown ids fall through the switch and raise nothing.
        switch (stateId)
        {
            case "start_show":
                OnStartShowEvent();
                break;
            case "end_show":
                OnShownEvent();
                break;
            case "start_hide":
                OnStartHideEvent();
                break;
            case "end_hide":
                OnHiddenEvent();
                break;
        }
    }

    public bool IsVisible()
    {
        // This reports the requested target state, not whether the animation has finished. It is
        // already true right after Show(true), while the show animation is still playing.
        return m_Animator.GetBool("visible");
    }

    protected void OnStartShowEvent()
    {
        if(OnStartShow != null) OnStartShow.Invoke();
    }

    protected void OnShownEvent()
    {
        if (OnShown != null) OnShown.Invoke();
    }

    protected void OnStartHideEvent()
    {
        if (OnStartHide != null) OnStartHide.Invoke();
    }

    protected void OnHiddenEvent()
    {
        if (OnHidden != null) OnHidden.Invoke();
    }
}
