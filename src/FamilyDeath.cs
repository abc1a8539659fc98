/*
 * Reports the death of the family member Member to EndGameController.
 */
using UnityEngine;

public class FamilyDeath : QuestAction
{
	public EndGameController.FamilyMember Member;

	public override void Run ()
	{
		EndGameController.instance.FamilyMemberDeath(Member);	
	}
}
