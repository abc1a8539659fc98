/*
 * Renders one directive: a numbered header, a date line whose layout depends on the active
 * language, the directive text, and one DirectiveItemView per forbidden object and action.
 * UpdateState must run before UpdateBack, since UpdateBack compares against the directive stored
 * there.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectiveView : MonoBehaviour 
{
    public Text m_Header1;
    public Text m_Header2;
    public Image m_BackImage;
    public Text m_Text;
	public ListView m_IconsList;
	public GameObject m_ItemPrefab;

	Directive m_Directive;

    public void UpdateState(Directive directive)
    {
        m_Directive = directive;
        var date = directive.Date;
        m_Header1.text = string.Format(LC.T(MyStrings.Keys.QUEST_DIRECTIVE_HEADER_TOP), directive.number);
        // With language code "ko" the date is built year first, with a suffix after the year, and
        // passed through a format string; any other language gets day, month name, year.
        if (BehaviourSingleton<Localization>.instance.m_Settings.lang.Sre == "ko")
        {
            m_Header2.text = string.Format(LC.T(MyStrings.Keys.QUEST_DIRECTIVE_HEADER_DATE), date.Year + "년 " + Misc.MonthToString(date.Month) + " " + date.Day);
        }
        else
        {
            m_Header2.text = date.Day + " " + Misc.MonthToString(date.Month) + " " + date.Year;
        }
        m_Text.text = LC.T(directive.Text);

        // Icons are rebuilt each call; a null array adds nothing, and objects are listed before
        // actions.
        m_IconsList.Clear();
        int count = 0;
        if (directive.ForbiddenObjects != null)
        {
            count += directive.ForbiddenObjects.Length;
            foreach (var obj in directive.ForbiddenObjects)
            {
				m_IconsList.CreateItem<DirectiveItemView>(m_ItemPrefab).UpdateObject(obj);
            }
        }
        if (directive.ForbiddenActions != null)
        {
            count += directive.ForbiddenActions.Length;
            foreach (var action in directive.ForbiddenActions)
            {
				m_IconsList.CreateItem<DirectiveItemView>(m_ItemPrefab).UpdateAction(action);
			}
        }
		

    }

	public void UpdateBack(Directive topDirective)
	{
		if (m_BackImage != null)
		{
			// The back image is shown only on the view whose directive equals topDirective.
			m_BackImage.enabled = topDirective.Equals(m_Directive);
		}
	}
}
