/*
 * Base for objects clicked through the EventSystem: a left release within pixelDragThreshold of
 * the press calls OnClick with the press raycast's world point. The empty OnPointerDown makes this
 * object the press target, which lets OnPointerUp reach it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BaseBehaviour : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    #region IPointerDownHandler implementation

    void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
    {
    }

    #endregion

    #region IPointerUpHandler implementation

    void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (Vector2.Distance(eventData.position, eventData.pressPosition) < EventSystem.current.pixelDragThreshold)
            {
                OnClick(eventData.pointerPressRaycast.worldPosition);
            }
        }
    }

    #endregion

    protected virtual void OnClick(Vector3 pos)
    {
    }
}
