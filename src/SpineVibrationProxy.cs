/*
 * Listens to the SkeletonAnimation on the same object and vibrates the gamepad for m_Duration
 * seconds each time an animation fires an event named "vibration". Other events are ignored.
 */
using Spine;
using UnityEngine;

[RequireComponent(typeof(GamepadVibration ))]
[RequireComponent(typeof(SkeletonAnimation))]
public class SpineVibrationProxy : MonoBehaviour
{
    const string EVENT_NAME = "vibration";

    [SerializeField]
    private float m_Duration = 0.3f;

    GamepadVibration m_Vibro;

    private void Start()
    {
        m_Vibro = GetComponent<GamepadVibration>();
        var skeleton = GetComponent<SkeletonAnimation>();
        // Subscribed in Start, so the skeleton's animation state must already exist by then.
        skeleton.state.Event += OnEvent;

    }

    void OnEvent (Spine.AnimationState state, int idx, Spine.Event e)
    {
        if (EVENT_NAME.Equals(e.Data.Name))
        {
            m_Vibro.VibrateDuration(m_Duration);
        }
    }
}
