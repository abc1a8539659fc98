/*
 * Reusable message dialog. The static Show overloads find the scene's message_box object, set its
 * text, stack it, link its outline to the current closeable and raise the GUI layer. Close records
 * the result, unstacks and hides the box, then passes the result to the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class MessageBox : MonoBehaviour
{
    private System.Action<bool> m_CloseCallback;

    private bool m_Result;

    public Text m_Text;
    public GameObject m_CloseButton;
    public WindowOutline m_WindowOutline;

    public static MessageBox Show(string text)
    {
        MessageBox box = BehaviourSingleton<SceneGui>.instance.FindChildObject("message_box").GetComponent<MessageBox>();

        box.m_Text.text = text;
        // The close button is hidden by default, and only the Action<bool> overload shows it.
        box.m_CloseButton.SetActive(false);
        box.gameObject.SetActive(true);

        box.GetComponent<CloseableWindow>().AddToStack();

        if (GuiManager.instance.m_Closeable.Count > 0)
        {
            // Nests this box's outline under whichever closeable is on top.
            box.m_WindowOutline.ParentOutline = GuiManager.instance.m_Closeable.Peek();
        }

        GuiManager.instance.IncLayer();
        GuiManager.instance.FocusCenter(box.m_WindowOutline, true, true);

        return box;
    }

    public static MessageBox Show(string text, Action<bool> closeCallback)
    {
        var messageBox = Show(text);
        messageBox.m_CloseButton.SetActive(true);
        messageBox.m_CloseCallback = closeCallback;
        return messageBox;
    }

    public static MessageBox Show(string text, Action closeCallback)
    {
        var messageBox = Show(text);
        // Wraps a parameterless callback, so the result is discarded and the close button stays
        // hidden.
        messageBox.m_CloseCallback = ok => closeCallback();
        return messageBox;
    }

    /// <summary>
    /// Instance variant that skips the layer and focus steps of the static Show, with the close
    /// button ending up visible.
    /// </summary>
    public void ShowMessage(string text, Action<bool> closeCallback)
    {
        m_Text.text = text;
        m_CloseButton.SetActive(false);
        this.gameObject.SetActive(true);

        this.GetComponent<CloseableWindow>().AddToStack();

        m_CloseButton.SetActive(true);
        m_CloseCallback = closeCallback;
    }

    public void Close(bool ok)
    {
        m_Result = ok;

        this.GetComponent<CloseableWindow>().RemoveFromStack();
        GuiManager.instance.CloseMiddle();

        gameObject.SetActive(false);
        OnClose();
    }

    void OnEnable()
    {
        // Each showing starts with a false result until Close sets it.
        m_Result = false;
    }

    private void OnClose()
    {
        if (m_CloseCallback != null)
        {
            var callback = m_CloseCallback;
            callback(m_Result);
            // The callback is cleared only if it did not install a new one, for example by showing
            // the box again from inside the callback.
            if (callback.Equals(m_CloseCallback))
            {
                m_CloseCallback = null;
            }
        }
    }
}
