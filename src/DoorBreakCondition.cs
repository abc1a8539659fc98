/*
 * The check always passes, so any event for this type completes it.
 */
using UnityEngine;

public class DoorBreakCondition : QuestCondition
{
	public bool CheckCondition()
	{
		return true;
	}
}
