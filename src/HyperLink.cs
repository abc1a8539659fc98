/*
 * Turns a text element into a link: hovering recolours the text, can show an underline image and
 * sets a game cursor; leaving or disabling undoes all three, and a click invokes OnClick. The
 * handlers use the Text cached in Start.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Update also runs in the editor, so the underline width follows the text while editing.
/// </summary>
[ExecuteInEditMode]
public class HyperLink : MonoBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public Image m_Line;
    public bool m_ShowLine;
    public UnityEvent OnClick;
    public Color m_OverColor = Color.white;
    public GameCursors.Types m_CursorType;

    private RectTransform m_TextRectTransform;

    private RectTransform m_LineRectTransform;

    private Text m_Text;

    private Color m_OriginalColor;

    private bool m_Overed;

    /// <summary>
    /// Exit shares OnDisable's restore path, so leaving and disabling undo the hover in the same
    /// way.
    /// </summary>
    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        OnDisable();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (m_Line != null)
        {
            m_Line.gameObject.SetActive(m_ShowLine);
        }
        m_Text.color = m_OverColor;
        GameCursors.instance.SetCursor(m_CursorType);
        m_Overed = true;
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        OnClick.Invoke();
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
    }

    private void Start()
    {
        m_TextRectTransform = GetComponent<RectTransform>();
        m_Text = GetComponent<Text>();
        // Captured once here, so a colour set on the text after Start is overwritten by this value
        // on exit.
        m_OriginalColor = m_Text.color;
        if (m_Line != null)
        {
            m_LineRectTransform = m_Line.GetComponent<RectTransform>();
            m_Line.color = m_OverColor;
            m_Line.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        if (m_LineRectTransform != null)
        {
            // The width copies the text's width, and the line keeps its own height.
            Vector2 sizeDelta = new Vector2(m_TextRectTransform.sizeDelta.x, m_LineRectTransform.sizeDelta.y);
            m_LineRectTransform.sizeDelta = sizeDelta;
        }
    }

    private void OnDisable()
    {
        // The flag stops a disable with no prior hover from resetting the cursor.
        if (m_Overed)
        {
            if (m_Line != null)
            {
                m_Line.gameObject.SetActive(false);
            }
            m_Text.color = m_OriginalColor;
            GameCursors.instance.SetCursor(GameCursors.Types.Default);
            m_Overed = false;
        }
    }
}
