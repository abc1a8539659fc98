/*
 * Finds the NPC whose data equals Data and has the police punish it: StartPenalty for Beat,
 * StartPenaltyKick for Kick. A missing NPC is only logged, using Data.name.
 */
using System.Linq;
using UnityEngine;

public class PenaltyNpc : QuestAction
{
	public enum PenaltyAnim
	{
		Beat,
		Kick
	}
    public readonly NPCData Data;
    public readonly PenaltyAnim Anim;

    public override void Run()
    {
		var npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(Data));
		if(npc)
		{
			if(Anim == PenaltyAnim.Beat)
			{
				
				BehaviourSingleton<Police>.instance.StartPenalty(npc);
			} else if(Anim == PenaltyAnim.Kick)
			{
				BehaviourSingleton<Police>.instance.StartPenaltyKick(npc);
			}
		}
		else Debug.Log("Action PenaltyNpc cannot find npc " + Data.name);
    }
}
