/// <summary>
/// Completes when the player's inventory holds at least Count of the item named like Item. It
/// checks at activation; otherwise it subscribes to the inventory's count-change event and forwards
/// each change to QuestManager for this type. CheckCondition unsubscribes once the target is met.
/// </summary>
public class ItemInInventoryCondition : QuestCondition
{
	public readonly InventoryItemBase Item;
	public readonly int Count;

	public override void OnActivated()
	{
		DescriptionChanged ();		
		if (ItemsCount() >= Count) 
		{
			OnComplete ();
		} 
		else 
		{
			Subscribe ();
		}
	}

	public bool CheckCondition()
	{
		DescriptionChanged ();

		bool	result = ItemsCount () >= Count;

		if (result)
			Player.instance.inventory.ItemCountChangedEvent -= OnChange;

		return result;
	}

	public override void OnLoad(System.Collections.Generic.Queue<object> data)
	{
		base.OnLoad(data);
		DescriptionChanged ();
		// The subscription is not saved, so an unfinished goal subscribes again after loading.
		if (!complete)
			Subscribe ();
	}

	protected override string DescriptionUpdater(string _description)
	{
		return string.Format (_description, 
			(complete)?Count:ItemsCount(), 
			Count);
	}

	private int ItemsCount()
	{
		InventoryItemBase item = Player.instance.inventory.Find (Item.name);
		return (item)?item.count:0;
	}

	private void Subscribe()
	{
		Player.instance.inventory.ItemCountChangedEvent += OnChange;
    }

	private void OnChange(InventoryItemBase i)
	{
		QuestManager.instance.InvokeCondition<ItemInInventoryCondition> ();
	}
}
