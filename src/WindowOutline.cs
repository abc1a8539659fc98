/*
 * Highlight frame for a window, shown only when the gamepad is the active input. GamepadClose
 * hides it, runs the window's CloseableWindow escape action when one exists, and then always
 * raises OnGamepadClose.
 */
using System;
using UnityEngine;
public class WindowOutline : MonoBehaviour
{
    public GameObject Outline;
    public bool IsModal;
    public bool NeedSave;
    public WindowOutline ParentOutline;

    /// <summary>
    /// Starts with an empty handler so Invoke never meets a null delegate.
    /// </summary>
    public event Action OnGamepadClose = () => {};
    public void Show()
    {
        if (Outline && InputService.IsGamepad())
        {
            Outline.SetActive(true);
        }
    }

    public void Hide ()
    {
        if (Outline)
        {
            Outline.SetActive(false);
        }
    }

    public void GamepadClose()
    {
        var closeable = GetComponent<CloseableWindow>();
        if (closeable != null)
        {
            if (Outline)
            {
                Outline.SetActive(false);
            }
            // Runs the same action the window uses for Escape.
            closeable.OnEscape.Invoke();
        }

        OnGamepadClose.Invoke();
    }
}
