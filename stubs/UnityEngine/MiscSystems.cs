// Stand-in for the Unity engine (UnityEngine): the per-frame work of the built-in components (navigation, audio
// play time, trigger contacts), for the loop to call.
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
        }
    }
}
