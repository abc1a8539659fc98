/*
 * Draws an outline on this object while the pointer hovers it or after Select is called, and
 * removes it on pointer exit, Deselect or disable.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SelectableBehaviour : BaseBehaviour,
    IPointerEnterHandler,
    IPointerExitHandler
{
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        OutlineSpriteRenderer.Select(gameObject);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        OutlineSpriteRenderer.Unselect(gameObject);
    }

    /// <summary>
    /// Disabling removes the outline so a hidden or inactive object does not keep its highlight.
    /// </summary>
    private void OnDisable()
    {
        OutlineSpriteRenderer.Unselect(gameObject);
    }

    public void Select()
    {
        OutlineSpriteRenderer.Select(gameObject);
    }

    public void Deselect()
    {
        OutlineSpriteRenderer.Unselect(gameObject);
    }
}
