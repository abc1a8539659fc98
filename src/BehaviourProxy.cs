/*
 * Forwards Unity's mouse and trigger messages on this GameObject to public Action fields, so other
 * code can subscribe without its own MonoBehaviour; a field left null is skipped. The mouse
 * messages need a collider on this object, and the trigger messages need a trigger collider and a
 * Rigidbody in the contact.
 */
using System;
using UnityEngine;

public class BehaviourProxy : MonoBehaviour
{
    public Action MouseUpAsButtonEvent;
    public Action MouseEnterEvent;
    public Action MouseExitEvent;

    public Action<Collider> TriggerEnterEvent;
    public Action<Collider> TriggerExitEvent;

    private void OnMouseUpAsButton()
    {
        if (MouseUpAsButtonEvent != null)
        {
            MouseUpAsButtonEvent();
        }
    }

    private void OnMouseEnter()
    {
        if (MouseEnterEvent != null)
        {
            MouseEnterEvent();
        }
    }

    private void OnMouseExit()
    {
        if (MouseExitEvent != null)
        {
            MouseExitEvent();
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (TriggerEnterEvent != null)
        {
            TriggerEnterEvent(col);
        }
    }

    private void OnTriggerExit(Collider col)
    {
        if (TriggerExitEvent != null)
        {
            TriggerExitEvent(col);
        }
    }
}
