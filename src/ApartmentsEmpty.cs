/*
 * The check always passes, so the first event for this type completes it.
 */
using UnityEngine;

public class ApartmentsEmpty : QuestCondition
{
	public bool CheckCondition()
	{
		return true;
	}
}
