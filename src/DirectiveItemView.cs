/*
 * Fills one icon cell of a directive's forbidden list from either a forbidden object or a
 * forbidden action, and sets the tooltip text only when a tooltip is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectiveItemView : MonoBehaviour 
{
	public Image m_Icon;
    public ToolTip m_Tooltip;

    public Sprite[] m_ObjectSprites;
    public Sprite[] m_ActionSprites;

	public float m_ActionScale = 0.9f;

	public void UpdateObject(Directive.ForbiddenObject obj)
    {
        m_Icon.sprite = obj.Object.icon;
        if (m_Tooltip)
        {
            m_Tooltip.text = LC.T(obj.Object.Name);
        }
    }

	public void UpdateAction(Directive.ForbiddenAction action)
	{
		m_Icon.sprite = action.Action.GetBubbleIcon();
		// Only action icons are rescaled; UpdateObject never resets the scale.
		m_Icon.transform.localScale = new Vector3(m_ActionScale, m_ActionScale, m_ActionScale);
        if (m_Tooltip)
        {
            m_Tooltip.text = LC.T(action.Action.Name);
        }
	}
}
