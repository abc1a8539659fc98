// Stand-in for the Unity engine (UnityEngine): Cursor (no pointer device: nothing is shown).
namespace UnityEngine
{
    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }
}
