/*
 * Completes when the given item's name matches Item's name.
 */
using UnityEngine;

public class GiveFromInventoryObjectCondition : QuestCondition
{
	public readonly InventoryItemBase	Item;

	public bool CheckCondition(InventoryItemBase item)
	{
		return Item.name.Equals (item.name);
	}
}
