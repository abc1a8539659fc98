// Stand-in for the Unity engine (UnityEngine): particle systems, text meshes, the handheld device, quality settings,
// the profiler, gizmos and the immediate-mode GUI (nothing is drawn; settings are kept and read back).
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        // Seconds simulated so far.
        public float time { get; set; }

        public void Simulate(float t, bool withChildren, bool restart)
        {
            if (restart) time = 0f;
            time += t;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

    // No device is behind these: a movie ends at once, caches and vibration do nothing.
    public static class Handheld
    {
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) => true;
        public static void ClearShaderCache() { }
    }

    public static class QualitySettings
    {
        static string[] s_Names = { "Low", "Medium", "High", "Ultra" };
        static int s_Level = 3;

        // Stand-in: the project's quality levels; the current level is kept within them.
        public static string[] names
        {
            get => (string[])s_Names.Clone();
            set { s_Names = (string[])value.Clone(); s_Level = Mathf.Clamp(s_Level, 0, Math.Max(0, s_Names.Length - 1)); }
        }

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => s_Level = Mathf.Clamp(index, 0, Math.Max(0, s_Names.Length - 1));
        public static void IncreaseLevel() => SetQualityLevel(s_Level + 1);
        public static void DecreaseLevel() => SetQualityLevel(s_Level - 1);
    }

    public static class Profiler
    {
        public static long GetTotalAllocatedMemory() => GC.GetTotalMemory(false);
    }

    // Editor drawing: OnDrawGizmos never runs here, the calls are accepted and ignored.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class GUIContent
    {
        public string text { get; set; }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
        }

        public GUIStyleState normal { get; } = new GUIStyleState();
        internal int fontSize { get; set; } = 12;

        // A plain estimate from the font size (no font is loaded): single line, half an em per character.
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content.text ?? "").Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.25f);
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void FocusControl(string name) { }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8 }

    // The GUI event being handled; the loop (or a test) sets `current` before OnGUI runs.
    public class Event
    {
        public static Event current { get; set; } = new Event { type = EventType.Layout };

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public int button { get; set; }

        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;
        public bool isMouse => type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag;
    }
}
