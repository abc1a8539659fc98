/*
 * Adds a bill for Money with Description through BillChecker, passing a fixed 3600*24 as the third
 * argument.
 */
using UnityEngine;

public class BillForPlayer : QuestAction 
{
	public string Description;
	public int Money;

	public override void Run()
	{
		BehaviourSingleton<BillChecker>.instance.AddBill(Money, Description, 3600*24);
	}
}
