/*
 * Completes at activation if the NPC with NpcData is absent or its object is inactive, and
 * otherwise on an event naming that NPC.
 */
using System.Linq;
public class NpcDisabled : QuestCondition
{
	public readonly NPCData	NpcData;

	public override void OnActivated()
	{
        Npc npc = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault(n => n.Data.Equals(NpcData));
        if (npc == null || (npc && !npc.gameObject.activeSelf))
			OnComplete ();
	}

	public bool CheckCondition (Npc npc)
	{
		return npc.Data.Equals (NpcData);
	}
}
