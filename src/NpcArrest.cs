/*
 * Completes at activation if the NPC with NpcData is absent, arrested or awaiting arrest, and
 * otherwise on an event naming that NPC.
 */
using System.Linq;

public class NpcArrest : QuestCondition
{
	public readonly NPCData NpcData;

	public override void OnActivated()
	{
		Npc npc = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault(
			n => n.Data.Equals(NpcData));

		if(npc == null || npc && (npc.Arrest || npc.WaitArrest))
			OnComplete ();
	}

	public bool CheckCondition (Npc npc)
	{
		return npc.Data.Equals (NpcData);
	}
}
