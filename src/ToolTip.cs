/*
 * A tooltip panel: text is shown in m_Text, Show and Hide switch the panel's GameObject on and off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToolTip : MonoBehaviour
{
    public Text m_Text;

    private string m_Value = string.Empty;

    public string text
    {
        get { return m_Value; }
        set
        {
            m_Value = value;
            if (m_Text != null) m_Text.text = value;
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
