/*
 * Met when a dialog of type Type begins or ends with the NPC matching DataU. DataU must be set,
 * because Equals is called on it.
 */
using FullSerializer;

public class TalkNpcCondition : QuestCondition
{
	public enum TalkType
	{
		BeginDialog,
		EndDialog
	}

	public readonly TalkType Type;
	public readonly NPCData	DataU;

	public bool CheckCondition(Npc npc, TalkType type)
	{
		return DataU.Equals(npc.Data) && Type == type;
	}
}
