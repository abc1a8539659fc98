/*
 * Completes when information about DataU, or about any NPC when unset, is found together with at
 * most one of an interest, an item or an action. The argument types of the event decide which
 * CheckCondition overload runs.
 */
using FullInspector;
public class FindInfoCondition : QuestCondition
{
	public readonly NPCData	DataU;
    [InspectorHideIf(fiLogicalOperator.AND, "HideInterest")]
	public readonly NPCInterest	InterestU;
    [InspectorHideIf(fiLogicalOperator.AND, "HideForbiddenItem")]
    public readonly InventoryItemBase	ItemU;
    [InspectorHideIf(fiLogicalOperator.AND, "HideForbiddenAction")]
    public readonly NPCAction ActionU;

    /// <summary>
    /// Each field is hidden in the inspector once another is set, so only one of InterestU, ItemU
    /// and ActionU can be filled there; every overload also fails when a field it does not test is
    /// set.
    /// </summary>
    private bool HideInterest { get { return ItemU != null || ActionU != null; } }
    private bool HideForbiddenItem { get { return InterestU != null || ActionU != null; } }
    private bool HideForbiddenAction { get { return InterestU != null || ItemU != null; } }

    public bool CheckCondition(NPCData _data, NPCInterest _interest)
    {
        return (DataU == null || DataU.Equals(_data)) && ActionU == null && ItemU == null &&
            (InterestU == null || InterestU.Equals(_interest));
    }

	public bool CheckCondition(NPCData _data, InventoryItemBase _item)
	{
		return (DataU == null || DataU.Equals(_data)) && ActionU == null && InterestU == null &&
			(ItemU == null || ItemU.name.Equals(_item.name));
	}

    public bool CheckCondition(NPCData _data, NPCAction _acton)
    {
        return (DataU == null || DataU.Equals(_data)) && ItemU == null && InterestU == null &&
            (ActionU == null || ActionU.Equals(_acton));
    }
}
