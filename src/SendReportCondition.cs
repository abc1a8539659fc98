/*
 * Matches a sent report against optional NPC, item and action filters and a report state, where a
 * State of Any accepts every incoming state.
 */
using System.Linq;
using FullInspector;
using FullSerializer;

public class SendReportCondition : QuestCondition
{
	public enum ReportState
	{
		Success,
		Fail,
		Any,
		Send
	}
	public readonly NPCData		NpcDataU;
	public ReportState			State;
	[InspectorHideIf(fiLogicalOperator.AND, "HideForbiddenItem")]
	public readonly InventoryItemBase	ItemU;
	[InspectorHideIf(fiLogicalOperator.AND, "HideForbiddenAction")]
	public readonly NPCAction	ActionU;

	/// <summary>
	/// These are inspector visibility callbacks. Setting ItemU or ActionU forces State to Success.
	/// Each field is shown while it is set, or while State is Success and the other field is unset.
	/// </summary>
	private bool HideForbiddenItem()
	{
		if(ItemU != null)
			State = ReportState.Success;

		return ItemU == null && (State != ReportState.Success || ActionU != null);
	}

	private bool HideForbiddenAction()
	{
		if(ActionU != null)
			State = ReportState.Success;

		return ActionU == null && (State != ReportState.Success || ItemU != null);
	}

	/// <summary>
	/// When set, the item and action filters each require their name to appear in ids.
	/// </summary>
	public bool CheckCondition(Npc npc, string[] ids, ReportState state)
	{
		return
			(NpcDataU == null || NpcDataU.Equals(npc.Data)) &&
			(ItemU == null || ids.Contains(ItemU.name)) &&
			(ActionU == null || ids.Contains(ActionU.name)) && (State == state || State == ReportState.Any);
	}
}
