/*
 * Matches a sold item to Item by comparing names, not references.
 */
using UnityEngine;
using FullSerializer;

public class SellItemToDealer : QuestCondition 
{
	public readonly InventoryItemBase		Item;

	public bool CheckCondition(InventoryItemBase item)
	{
		return Item.name.Equals(item.name);
	}
}
