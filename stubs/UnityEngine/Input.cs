// Stand-in for the Unity engine (UnityEngine): Input, KeyCode, Touch. No device: the host sets what is held
// (Input.SetKey / SetMouseButton / TapKey / SetMousePosition / SetMouseScrollDelta / SetTouches); each Engine.Step
// takes that state for its frame, and GetKeyDown/GetKeyUp report the change from the previous frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Taps = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Current = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_Previous = new HashSet<KeyCode>();
        static Vector3 s_MousePosition, s_PendingMousePosition;
        static Vector2 s_ScrollDelta, s_PendingScrollDelta;
        static Touch[] s_Touches = new Touch[0], s_PendingTouches = new Touch[0];

        // ---------------- host side ----------------

        public static void SetKey(KeyCode key, bool held)
        {
            if (held) s_Held.Add(key);
            else s_Held.Remove(key);
        }

        public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

        // Held for the next frame only, released the frame after.
        public static void TapKey(KeyCode key) { s_Taps.Add(key); }

        public static void SetMousePosition(Vector3 position) { s_PendingMousePosition = position; }

        // Scroll for the next frame only.
        public static void SetMouseScrollDelta(Vector2 delta) { s_PendingScrollDelta = delta; }

        public static void SetTouches(params Touch[] touches) { s_PendingTouches = touches ?? new Touch[0]; }

        internal static void BeginFrame()
        {
            s_Previous = s_Current;
            s_Current = new HashSet<KeyCode>(s_Held);
            s_Current.UnionWith(s_Taps);
            s_Taps.Clear();
            s_MousePosition = s_PendingMousePosition;
            s_ScrollDelta = s_PendingScrollDelta;
            s_PendingScrollDelta = new Vector2(0f, 0f);
            s_Touches = s_PendingTouches;
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_Taps.Clear();
            s_Current = new HashSet<KeyCode>();
            s_Previous = new HashSet<KeyCode>();
            s_MousePosition = s_PendingMousePosition = new Vector3(0f, 0f, 0f);
            s_ScrollDelta = s_PendingScrollDelta = new Vector2(0f, 0f);
            s_Touches = s_PendingTouches = new Touch[0];
        }

        // ---------------- game side ----------------

        public static bool GetKey(KeyCode key) { return s_Current.Contains(key); }

        public static bool GetKeyDown(KeyCode key) { return s_Current.Contains(key) && !s_Previous.Contains(key); }

        public static bool GetKeyUp(KeyCode key) { return !s_Current.Contains(key) && s_Previous.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static bool anyKey { get { return s_Current.Count > 0; } }

        // The keys and mouse buttons pressed this frame (down now, up the frame before): the GUI events of the frame.
        internal static IEnumerable<KeyCode> PressedThisFrame()
        {
            foreach (KeyCode k in s_Current)
                if (!s_Previous.Contains(k)) yield return k;
        }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in s_Current)
                    if (!s_Previous.Contains(k)) return true;
                return false;
            }
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static Vector2 mouseScrollDelta { get { return s_ScrollDelta; } }

        public static Touch[] touches { get { return (Touch[])s_Touches.Clone(); } }

        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch GetTouch(int index) { return s_Touches[index]; }

        /// <summary>
        /// This is fixed at false, while Unity reports whether the current device measures touch
        /// pressure.
        /// </summary>
        public static bool touchPressureSupported { get { return false; } }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
    }

    // The keyboard and mouse keys (Unity's values); any of them can be bound by the player.
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
        Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
        Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}
