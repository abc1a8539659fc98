// Stand-in for the Unity engine (UnityEngine): Time, advanced by Engine.Step (simulated time, no wall clock).
namespace UnityEngine
{
    public static class Time
    {
        internal static double s_Time, s_UnscaledTime, s_Realtime;
        internal static bool s_InFixedUpdate;
        static float s_Delta, s_UnscaledDelta, s_TimeScale = 1f, s_FixedDelta = 0.02f;
        static int s_Frame;

        /// <summary>
        /// Inside FixedUpdate this still gives the frame's time, while Unity gives fixedTime there.
        /// </summary>
        public static float time { get { return (float)s_Time; } }

        public static float deltaTime { get { return s_InFixedUpdate ? s_FixedDelta : s_Delta; } }

        public static float unscaledTime { get { return (float)s_UnscaledTime; } }

        public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDelta; }
            set { s_FixedDelta = value; }
        }

        public static int frameCount { get { return s_Frame; } }

        public static float realtimeSinceStartup { get { return (float)s_Realtime; } }

        internal static void BeginFrame(float dt)
        {
            s_UnscaledDelta = dt;
            // Any dt is taken as is, while Unity caps deltaTime at maximumDeltaTime.
            s_Delta = dt * s_TimeScale;
            s_Time += s_Delta;
            s_UnscaledTime += dt;
            s_Realtime += dt;
            s_Frame++;
        }

        internal static void Reset()
        {
            s_Time = s_UnscaledTime = s_Realtime = 0;
            s_Delta = s_UnscaledDelta = 0f;
            s_TimeScale = 1f;
            s_FixedDelta = 0.02f;
            s_Frame = 0;
            s_InFixedUpdate = false;
        }
    }
}
