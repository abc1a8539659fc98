/*
 * Arrests the player in their current apartment. When that arrest's CompleteCallback fires, it
 * runs the DLC ending chosen by Type.
 */
using UnityEngine;

public class EndGameDlc : QuestAction
{
    public EndGameController.BlissfulDreamEndings Type;

	public override void Run ()
	{
        PoliceArrestPlayer arrestPlayer = BehaviourSingleton<Police>.instance.StartArrestPlayer(Player.instance.CurrentApartment, true);
        arrestPlayer.CompleteCallback += OnArrestComplete;
	}

    /// <summary>
    /// The police call argument is ignored; only Type decides the ending.
    /// </summary>
    private void OnArrestComplete(PoliceCall policeCall)
    {
        EndGameController.instance.DlcEndGame(Type);
    }
}
