/*
 * Hovering the label outlines it, and clicking opens the info window of the matching apartment
 * found by name under the grandparent transform.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

public class ApartmentLabel: BaseBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public int apartment;

    public void OnPointerEnter(PointerEventData eventData)
    {
        OutlineSpriteRenderer.Select(gameObject);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OutlineSpriteRenderer.Unselect(gameObject);
    }

    protected override void OnClick(Vector3 pos)
    {
        // The name is "apartment_0" plus the number, so 3 gives apartment_03 and 12 gives
        // apartment_012.
        transform.parent.parent.GetComponentsInChildren<Apartment>()
            .FirstOrDefault(a => a.name.Equals("apartment_0" + apartment))
            .ShowInfo();
    }
}
