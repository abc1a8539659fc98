/*
 * Starts a police arrest of the player, passing null and false.
 */
using UnityEngine;

public class ArrestPlayer : QuestAction
{
	public override void Run ()
	{
		BehaviourSingleton<Police>.instance.StartArrestPlayer(null, false);
	}
}
