/*
 * Switches the first NPC whose data equals From over to the data To; nothing happens when no NPC
 * matches.
 */
using UnityEngine;
using BehaviourMachine;
using System.Linq;

public class ChangeNpcData : QuestAction
{
	public NPCData From;
	public NPCData To;

	public override void Run ()
	{
		var npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(From));
		if(npc)
		{
		    npc.ChangeNPCData(To);
		}
	}
}
