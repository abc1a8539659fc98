/*
 * Shows a text popup for CommonPopupData passed to OnNewEvent, hides it for any other object, and
 * runs the stored click action on mouse down.
 */
using UnityEngine;
using UnityEngine.UI;


public class CommonPopupData
{
    public string Text;
    public System.Action ClickAction;
}

public class CommonPopup : PopupView
{
    public Text m_Text;
    System.Action m_ClickAction;

	public override void OnShown()
	{

	}

	public override void OnMouseDown()
	{ 
		if (m_ClickAction != null)
			m_ClickAction();
	}

	public override void OnNewEvent(object o)
	{
		if(o is CommonPopupData)
		{
			gameObject.SetActive(true);
			var data = o as CommonPopupData;
			m_Text.text = data.Text;
			m_ClickAction = data.ClickAction;
		}
		else
		{
			// Any other event object, null included, hides the popup but keeps the previous click
			// action.
			gameObject.SetActive(false);
		}
	}
}
