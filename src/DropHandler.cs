/*
 * Base for drop targets. Each frame, Update tracks whether the mouse is over m_Collider; on
 * entering or leaving, it calls OnDragEnter or OnDragExit, but only if CanDrop accepts the current
 * draggingItem. Drop applies OnDrop to an accepted item, then always calls OnDragExit and returns
 * whether the item was accepted. Because draggingItem is static, all handlers of the same T share
 * one value.
 */
using UnityEngine;

public abstract class DropHandler<T> : BaseBehaviour
{
    public Collider2D m_Collider;
    private bool m_OverlapMouse;

    public static T draggingItem;        

    protected abstract void OnDrop(T item);

    protected abstract bool CanDrop(T item);

    public bool Drop(T item)
    {
        bool dropResult = false;
        if ((item != null) && CanDrop(item))
        {
            OnDrop(item);
            dropResult = true;
        }
        OnDragExit();
        return dropResult;
    }

    protected virtual void OnDragEnter()
    {
    }

    protected virtual void OnDragExit()
    {
    }

    void Update()
    {
        if (m_Collider != null)
        {
            if (m_Collider.OverlapPoint(Input.mousePosition))
            {
                // Only the frame that crosses the collider's edge fires a callback; staying over
                // it does nothing more.
                if (!m_OverlapMouse)
                {
                    m_OverlapMouse = true;
                    if ((draggingItem != null) && CanDrop(draggingItem))
                    {
                        OnDragEnter();
                    }
                }
            }
            else if (m_OverlapMouse)
            {
                m_OverlapMouse = false;
                if ((draggingItem != null) && CanDrop(draggingItem))
                {
                    OnDragExit();
                }
            }
        }
    }
}
