/*
 * CursorDisabled tells the callers that a gamepad drives the game and there is no cursor, so a
 * raycast from the mouse position means nothing. The
 * instance is looked up in the scene, or made when the scene has none, since callers use it
 * without a null check.
 */
using UnityEngine;

public class CursorLocker : MonoBehaviour
{
    private static CursorLocker m_Instance;

    public static CursorLocker instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<CursorLocker>();
                if (m_Instance == null)
                {
                    m_Instance = new GameObject("CursorLocker").AddComponent<CursorLocker>();
                }
            }
            return m_Instance;
        }
    }

    public bool CursorDisabled
    {
        get { return InputService.IsGamepad(); }
    }
}
