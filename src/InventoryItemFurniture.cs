/*
 * Furniture item carrying a prefab; clones copy the prefab reference, presenting calls
 * npc.PresentFurniture, and its gift reaction is fixed at ReactionNone instead of InventoryItem's
 * action check.
 */
using UnityEngine;
using DialogueLine = System.Collections.Generic.IEnumerable<UnityEngine.Events.UnityEvent>;

public class InventoryItemFurniture : InventoryItem
{
    public GameObject Prefab;

    public override InventoryItemBase Clone()
    {
        var product = this.Clone<InventoryItemFurniture>();
        product.Prefab = Prefab;

        return product;
    }

    public override void Present(Npc npc)
    {
        npc.PresentFurniture(this);
    }

    public override int GetPresentReaction(Npc npc)
    {
        return ReactionNone;
    }
}
