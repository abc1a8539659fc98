/*
 * The mouse cursor shapes of the game. SetCursor switches the cursor to the texture set for the
 * type (the system cursor when none is set). The instance is looked up in the scene, or made when
 * the scene has none, since callers use it without a null check.
 */
using System;
using UnityEngine;

public class GameCursors : MonoBehaviour
{
    public enum Types
    {
        Default,
        Dialogue,
        HandWrapped,
        Magnifier
    }

    [Serializable]
    public class CursorData
    {
        public Types type;
        public Texture2D texture;
        public Vector2 hotspot;
    }

    public CursorData[] m_Cursors = new CursorData[0];

    private static GameCursors m_Instance;

    private Types m_Current = Types.Default;

    public static GameCursors instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<GameCursors>();
                if (m_Instance == null)
                {
                    m_Instance = new GameObject("GameCursors").AddComponent<GameCursors>();
                }
            }
            return m_Instance;
        }
    }

    public void SetCursor(Types type)
    {
        if (type == m_Current)
        {
            return;
        }
        m_Current = type;

        CursorData data = Array.Find(m_Cursors, c => c.type == type);
        if (data != null)
        {
            Cursor.SetCursor(data.texture, data.hotspot, CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
    }
}
