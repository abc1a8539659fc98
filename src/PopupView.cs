/*
 * Base for popup panels: Popup forwards each event, show and click, and sizes itself to size.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class PopupView : MonoBehaviour
{
	public Vector2 size {
		get {
			return GetComponent<RectTransform>().sizeDelta;
		}
	}
	public abstract void OnShown();
	public abstract void OnMouseDown();
	public abstract void OnNewEvent(object o);
}
