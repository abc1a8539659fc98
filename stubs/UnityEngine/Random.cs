// Stand-in for the Unity engine (UnityEngine): Random (seeded from the clock; Engine.Reset reseeds it with 0 for tests).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_Random = new System.Random();

        public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }

        public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }

        internal static void Reset() { s_Random = new System.Random(0); }
    }
}
