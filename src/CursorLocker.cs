/*
 * Hides and locks the mouse cursor while a gamepad drives the game. CursorDisabled tells the
 * callers that there is no cursor, so a raycast from the mouse position means nothing. The
 * instance is looked up in the scene, or made when the scene has none, since callers use it
 * without a null check.
 */
using UnityEngine;

public class CursorLocker : MonoBehaviour
{
    private static CursorLocker m_Instance;

    private bool m_Locked;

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

    void Update()
    {
        bool locked = CursorDisabled;
        if (locked != m_Locked)
        {
            m_Locked = locked;
            Cursor.visible = !locked;
            Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        }
    }
}
