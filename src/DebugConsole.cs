using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs an on-screen log panel that the D key shows and hides. Each static Log call clones a
/// template Text into the template's parent under the scroll view. Header overloads join as
/// "header: message", and white is the default colour.
/// </summary>
public class DebugConsole : MonoBehaviour 
{
    static DebugConsole m_This;

    public Text TextElement;
    public ScrollRect Scroll;

    Image m_Back;
    bool m_Show;

    public static void Log(string _header, string _message)
    {
        Log(_header, _message, Color.white);
    }

    public static void Log(string _header, string _message, Color _color)
    {
        Log(_header + ": " + _message, _color);
    }

    public static void Log(string _message)
    {
        Log(_message, Color.white);
    }

    public static void Log(string _message, Color _color)
    {
        // m_This is set in Start, so Log needs a console that has already started.
        Text txt = Instantiate<Text>(m_This.TextElement);
        txt.transform.SetParent(m_This.TextElement.transform.parent);
        txt.transform.localScale = Vector3.one;
        txt.text = _message;
        txt.color = _color;
        // The clone is activated explicitly, so the template can stay inactive.
        txt.gameObject.SetActive(true);
    }

    void Start()
    {
        m_Show = false;
        m_This = this;
        // Starts the scroll view at its top.
        Scroll.verticalNormalizedPosition = 1.0f;
        m_Back = GetComponent<Image>();
        UpdateVisibility();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.D))
        {
            m_Show = !m_Show;
            UpdateVisibility();
        }
    }

    void UpdateVisibility()
    {
        m_Back.enabled = m_Show;
        Scroll.gameObject.SetActive(m_Show);
    }
}
