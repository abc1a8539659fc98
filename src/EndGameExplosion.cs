/*
 * Triggers the explosion ending through EndGameController when it runs.
 */
using UnityEngine;

public class EndGameExplosion : QuestAction 
{
	public override void Run()
	{
		EndGameController.instance.Explosion();
	}
}
