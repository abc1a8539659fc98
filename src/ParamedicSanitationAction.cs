/*
 * Starts a global sanitation through the Paramedic singleton when it runs.
 */
using UnityEngine;

public class ParamedicSanitationAction : QuestAction
{
	public override void Run ()
	{
		BehaviourSingleton<Paramedic>.instance.StartGlobalSanitation();
	}
}
