/*
 * Implements the pointer enter and exit interfaces with two inspector-set UnityEvents, and turns
 * its own component off in Awake.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class PointerEnterHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public UnityEvent m_EnterEvent;
	public UnityEvent m_ExitEvent;

	public void OnPointerEnter(PointerEventData eventData)
	{
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}

	private void Awake()
	{
		enabled = false;
	}
}
