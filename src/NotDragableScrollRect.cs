/*
 * Scroll rect that ignores pointer drags: the three drag handlers are overridden with empty
 * bodies, so scrolling comes only from the wheel or scrollbars.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NotDragableScrollRect : ScrollRect
{
	public override void OnBeginDrag(PointerEventData eventData)
	{ /*Introducing an empty code spot here to disable input for Drag Event*/ }

	public override void OnDrag(PointerEventData eventData)
	{ /*Introducing an empty code spot here to disable input for Drag Event*/ }

	public override void OnEndDrag(PointerEventData eventData)
	{ /*Introducing an empty code spot here to disable input for Drag Event*/ }
}
