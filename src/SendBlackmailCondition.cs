/*
 * Matches the blackmailed NPC against NpcDataU; a null NpcDataU matches any NPC.
 */
using UnityEngine;
using FullSerializer;

public class SendBlackmailCondition : QuestCondition
{
	public readonly NPCData		NpcDataU;

	public bool CheckCondition(Npc npc)
	{
		if(NpcDataU != null)
		{
			return NpcDataU.Equals(npc.Data);
		} else
		{
			return true;
		}
	}
}
