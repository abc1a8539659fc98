/*
 * Pointer enter selects this object for the outline effect, and pointer exit or disabling the
 * component clears the selection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MeshSelection : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IEventSystemHandler
{
	void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
	{
		OutlineSpriteRenderer.Select(base.gameObject);
	}

	void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
	{
		OutlineSpriteRenderer.Unselect(base.gameObject);
	}

	private void OnDisable()
	{
		OutlineSpriteRenderer.Unselect(base.gameObject);
	}
}
