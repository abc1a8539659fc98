/*
 * Triggers the NoMansSky ending through EndGameController when it runs.
 */
using BehaviourMachine;
using UnityEngine;

public class NoMansSkyEnd : QuestAction 
{
	public override void Run ()
	{
		EndGameController.instance.NoMansSky();
	}
}
