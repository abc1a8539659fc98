/*
 * Completes when the reported item's name equals Item's name.
 */
using UnityEngine;

public class GetToInventoryObjectCondition : QuestCondition
{
	public readonly InventoryItemBase	Item;

	public bool CheckCondition(InventoryItemBase item)
	{
		return Item.name.Equals (item.name);
	}
}
