/*
 * Passes the NpcData list to the respawn controller's AddToList when it runs.
 */
using UnityEngine;

public class AddNpcForRent : QuestAction 
{
	public NPCData[] NpcData;

	public override void Run ()
	{
		BehaviourSingleton<NPCRespawnController>.instance.AddToList(NpcData);
	}
}
