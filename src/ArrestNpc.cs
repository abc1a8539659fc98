/*
 * Finds the scene NPC whose data equals NpcData and starts a police arrest of it; when none is
 * found it only logs an error.
 */
using System.Linq;
using UnityEngine;

public class ArrestNpc : QuestAction
{
	public NPCData NpcData;
	public override void Run()
	{
		var npc = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault(n => n.Data.Equals(NpcData));
		if(npc)
		{
			BehaviourSingleton<Police>.instance.StartArrestOnly(npc);
		}
		else Debug.LogError("can't find npc");
	}
}
