/*
 * Triggers the end game through EndGameController when it runs.
 */
using UnityEngine;

public class EndGameAction : QuestAction
{
	public override void Run ()
	{
		EndGameController.instance.EndGame();
	}
}
