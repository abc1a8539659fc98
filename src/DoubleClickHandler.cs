/*
 * Invokes m_Event when the EventSystem reports a second click on this object. The empty down and
 * up handlers let the object take the press so that OnPointerClick reaches it. Awake creates the
 * event when none was serialized.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class DoubleClickHandler : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public UnityEvent m_Event;

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        if (eventData.clickCount == 2)
        {
            m_Event.Invoke();
        }
    }

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
    }

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
    }

    void Awake()
    {
        if (m_Event == null)
        {
            m_Event = new UnityEvent();
        }
    }
}
