/*
 * Quest action that adds Item to the player's inventory when it runs.
 */
using UnityEngine;

public class AddItemToInventory : QuestAction
{
	public InventoryItemBase Item;

	public override void Run ()
	{
		BehaviourSingleton<Player>.instance.inventory.Add(Item);
	}
}
