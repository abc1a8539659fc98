/*
 * Asks for confirmation before leaving. Show and Close push and pop the window on the stack and
 * move GUI focus, while the two exit methods return to the main menu or quit the application.
 */
using UnityEngine;

public class ExitConfirmationWindow : MonoBehaviour
{
    private WindowOutline m_WindowOutline;
    /// <summary>
    /// When this is false, Show and Close leave game time untouched.
    /// </summary>
    public bool m_IsPause = true;

    void Awake()
    {
        m_WindowOutline = GetComponent<WindowOutline>();
    }

    void Update()
    {
    }

    public void Show()
    {
        gameObject.SetActive(true);
        if (m_IsPause)
        {
            BehaviourSingleton<TimeManager>.instance.Pause(true);
        }
        GetComponent<CloseableWindow>().AddToStack();
        GuiManager.instance.FocusCenter(m_WindowOutline, true, true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        if (m_IsPause)
        {
            BehaviourSingleton<TimeManager>.instance.Pause(false);
        }
        GetComponent<CloseableWindow>().RemoveFromStack();
        GuiManager.instance.CloseMiddle(m_WindowOutline);
    }

    public void ExitToMainMenu()
    {
        GuiManager.instance.CloseMiddle(m_WindowOutline);
        // Unpauses regardless of m_IsPause before handing over to Level.ApplicationQuit.
        BehaviourSingleton<TimeManager>.instance.Pause(false);
        BehaviourSingleton<Level>.instance.ApplicationQuit();
    }

    public void ExitFromGame()
    {
        Application.Quit();
    }
}
