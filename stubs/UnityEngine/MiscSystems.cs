// Stand-in for the Unity engine (UnityEngine): the per-frame work of the built-in components (navigation, audio
// play time, trigger contacts), the GUI events and the plugins' answers for the game thread, for the loop to call.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class BuiltinSystems
    {
        // After the FixedUpdate messages of each fixed step.
        internal static void FixedStep() => Physics.UpdateTriggers();

        static readonly ConcurrentQueue<Action> s_GameThread = new ConcurrentQueue<Action>();

        // A plugin's answer, from any thread, for the game thread at the start of the next frame.
        internal static void RunOnGameThread(Action action) => s_GameThread.Enqueue(action);

        // At the start of each frame, before its Start and Update messages.
        internal static void FrameStart()
        {
            for (int n = s_GameThread.Count; n > 0 && s_GameThread.TryDequeue(out Action action); n--)
                Engine.Safe(action);
        }

        // After the Update messages of each frame.
        internal static void FrameStep()
        {
            NavMeshAgent.StepAll();
            AudioSource.StepAll();
        }

        // With the engine's reset (tests).
        internal static void Reset()
        {
            s_GameThread.Clear();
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
