/*
 * Scales the EventSystem drag threshold by Screen.dpi over referenceDPI once at start: with 300
 * dpi and a reference of 100, a threshold of 10 becomes 30.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventSystem))]
public class AdaptiveEventSystemTreshold : MonoBehaviour
{
    public int referenceDPI = 100;

    void Start()
    {
        EventSystem eventSystem = GetComponent<EventSystem>();
        eventSystem.pixelDragThreshold = Mathf.RoundToInt((Screen.dpi / (float)referenceDPI) * eventSystem.pixelDragThreshold);
    }
}
