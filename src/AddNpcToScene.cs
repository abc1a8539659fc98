/*
 * Loads the bundles for NpcData. The callback passed to LoadNpcBundles then asks the quest manager
 * to re-check NpcOnScene conditions.
 */
using UnityEngine;

class AddNpcToScene : QuestAction
{
	public NPCData[]	NpcData;
	
	public override void Run()
	{
		BehaviourSingleton<NPCRespawnController>.instance.LoadNpcBundles(NpcData, npcs =>
		{
			BehaviourSingleton<QuestManager>.instance.InvokeCondition<NpcOnScene>();
		});
	}
}
