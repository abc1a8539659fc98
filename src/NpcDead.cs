/// <summary>
/// Completes on an event for an NPC whose Data equals NpcData.
/// </summary>
public class NpcDead : QuestCondition
{
	public readonly NPCData	NpcData;

	public bool CheckCondition(Npc npc)
	{
		return npc.Data.Equals (NpcData);
	}
}
