/*
 * Keeps game time paused for as long as this object is active.
 */
using UnityEngine;

public class DemoCompleteWindow : MonoBehaviour
{
    private void OnEnable()
    {
        BehaviourSingleton<TimeManager>.instance.Pause(true);
    }

    private void OnDisable()
    {
        BehaviourSingleton<TimeManager>.instance.Pause(false);
    }
}
