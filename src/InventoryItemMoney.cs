/*
 * Item carrying a Nominal value, which Clone copies explicitly.
 */
using UnityEngine;

public class InventoryItemMoney : InventoryItem
{
    public int Nominal;

    public override InventoryItemBase Clone()
    {
        var product = this.Clone<InventoryItemMoney>();
        product.Nominal = Nominal;

        return product;
    }
}
