// Stand-in for the Unity engine (UnityEngine): the per-frame work of the built-in components (navigation, audio
// play time, trigger contacts) and the GUI events, for the loop to call.
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class BuiltinSystems
    {
        // After the FixedUpdate messages of each fixed step.
        internal static void FixedStep() => Physics.UpdateTriggers();

        // After the Update messages of each frame.
        internal static void FrameStep()
        {
            NavMeshAgent.StepAll();
            AudioSource.StepAll();
        }

        // With the engine's reset (tests).
        internal static void Reset()
        {
            NavMeshAgent.ResetAll();
            AudioSource.ResetAll();
            Physics.ResetTriggers();
            Event.current = new Event { type = EventType.Layout };
        }

        // The GUI events of a frame, for OnGUI: a Layout event, then one KeyDown / MouseDown per key or mouse button
        // pressed this frame (KeyCode.Mouse0.. give the button number). The loop sets Event.current to each in turn
        // and sends OnGUI, then leaves a Layout event as current.
        internal static List<Event> GuiEvents(IEnumerable<KeyCode> pressedThisFrame)
        {
            var events = new List<Event> { new Event { type = EventType.Layout } };
            foreach (KeyCode k in pressedThisFrame)
            {
                if (k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6)
                    events.Add(new Event { type = EventType.MouseDown, button = k - KeyCode.Mouse0 });
                else
                    events.Add(new Event { type = EventType.KeyDown, keyCode = k });
            }
            return events;
        }
    }
}
