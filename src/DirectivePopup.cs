/*
 * Popup view that activates only for Directive events and, when clicked while holding one, opens
 * the book at its directives page.
 */
using UnityEngine;
using UnityEngine.UI;

public class DirectivePopup : PopupView
{
	//--- Private Variables -----------------------------------------
	private Directive m_Directive;

	public override void OnMouseDown()
	{
		if (m_Directive != null)
		{
			BehaviourSingleton<Book>.instance.OpenDirectivesPage();
			BehaviourSingleton<Book>.instance.Show(true);
		}
	}

	public override void OnNewEvent(object o)
	{
		if (o is Directive)
		{
			gameObject.SetActive(true);
			m_Directive = o as Directive;
		}
		else
		{
			// Clearing the field makes a click do nothing while another view holds the event.
			m_Directive = null;
			gameObject.SetActive(false);
		}
	}

	public override void OnShown()
	{}
}
