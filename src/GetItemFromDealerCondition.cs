/// <summary>
/// Completes when the item passed in has the same name as Item.
/// </summary>
public class GetItemFromDealerCondition : QuestCondition
{
	public readonly InventoryItemBase	Item;

	public bool CheckCondition(InventoryItemBase item)
	{
		return Item.name.Equals (item.name);
	}
}
