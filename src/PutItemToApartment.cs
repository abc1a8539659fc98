/*
 * Completes when Item, as the same object reference, is put into a prop of a listed kind in the
 * target apartment or in any apartment housing NpcU.
 */
using FullInspector;
using System.Linq;

public class PutItemToApartment : QuestCondition
{
    [InspectorHideIf(fiLogicalOperator.AND, "HideApartment")]
    public readonly ApartmentSettings	ApartmentU;
    [InspectorHideIf(fiLogicalOperator.AND, "HideNpc")]
    public readonly NPCData	NpcU;

    public readonly PropsSettings[] PropsU;
    public readonly InventoryItemBase Item;

    public PutItemToApartment() { }

    public bool CheckCondition(Apartment apartment, SearchableProps props, InventoryItemBase item)
    {
        // An empty or null PropsU accepts any prop, but when both ApartmentU and NpcU are unset
        // the check never passes.
        return (Item == item &&
            (PropsU == null || !PropsU.Any() || PropsU.Any(p => p == props.m_Settings)) &&
            ((ApartmentU != null && ApartmentU.Equals(apartment.m_Settings)) ||
            ((NpcU != null && apartment.roomers.Any(n => n.Data == NpcU)))));
    }

    private bool HideApartment { get { return NpcU != null; } }
    private bool HideNpc { get { return ApartmentU != null; } }
}
