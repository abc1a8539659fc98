/*
 * Forwards EventSystem select and deselect notifications for this object to two inspector-assigned
 * UnityEvents.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class SelectionHandler : MonoBehaviour, 
    ISelectHandler,
    IDeselectHandler
{
    public UnityEvent m_SelectEvent;
    public UnityEvent m_DeselectEvent;

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        m_SelectEvent.Invoke();
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        m_DeselectEvent.Invoke();
    }

    private void Awake()
    {
        // Guarantees both events exist, so the handlers can invoke them even when nothing was
        // assigned.
        if(m_SelectEvent == null) m_SelectEvent = new UnityEvent();
        if(m_DeselectEvent == null) m_DeselectEvent = new UnityEvent();
    }
}
