/*
 * Holds an array of inventory items, initialised empty rather than null.
 */
using FullSerializer;
using UnityEngine;

public class InventoryItemsList : BalanceObject
{
    public InventoryItem[] Items = new InventoryItem[0];
}
