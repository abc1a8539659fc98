/*
 * Adds Item to the Props inventory, but only when both are set.
 */
using UnityEngine;

public class AddItemToProps : QuestAction
{
	public SearchableProps		Props;
	public InventoryItemBase	Item;

	public override void Run ()
	{
		if(Props && Item)
			Props.Inventory.Add(Item);
	}
}
