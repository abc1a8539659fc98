/*
 * Lets a button rebind one KB action: a click shows a prompt and takes a static lock, and the next
 * key or mouse event in OnGUI releases the lock and binds the input if it matches this binder's
 * type. Only one binder can wait at a time, and while it waits buttons are disabled and window
 * closing is blocked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class KeyBinder : MonoBehaviour
{
    private static string PressButton = "$13644";

    public KB.KeyTypes Type;
    public KB.InputType InputType;

    private Button m_Button;
    private Text m_Text;

    void Start()
    {
        m_Button = GetComponent<Button>();
        m_Text = GetComponentInChildren<Text>();

        m_Button.onClick.AddListener(RebindKey);
        m_Text.text = KB.KC(Type).ToString();
    }
    static KeyBinder m_Lock;
    void OnGUI()
    {
        if (m_Lock == this)
        {
            if (Event.current.isKey)
            {
                m_Lock = null;
                // Escape cancels; the lock is already cleared, so the label reverts on the next
                // GUI pass.
                if (Event.current.keyCode == KeyCode.Escape)
                {
                    return;
                }
                if (InputType == KB.InputType.Keyboard)
                {
                    KB.BindKey(Type, Event.current.keyCode);
                }
            }
            else if (Event.current.isMouse)
            {
                m_Lock = null;
                if (InputType == KB.InputType.Mouse)
                {
                    KB.BindMouse(Type, Event.current.button);
                }
            }
        }
        else
        {
            m_Text.text = KB.KC(Type).ToString();
        }
    }

    void OnDisable()
    {
        m_Lock = null;
        m_Button.interactable = true;
        CloseableWindowsStack.DontClose = false;
    }

    void LateUpdate()
    {
        // Runs only while no key or mouse button is held, so buttons stay disabled until the input
        // that ended rebinding is released.
        if (!Input.anyKey)
        {
            m_Button.interactable = m_Lock == null;
            CloseableWindowsStack.DontClose = m_Lock != null;
        }
    }

    private void RebindKey()
    {
        m_Text.text = LC.T(PressButton);
        m_Lock = this;
    }
}
