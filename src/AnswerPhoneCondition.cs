/*
 * Completes on the first event raised for this type, because the check always passes.
 */
using UnityEngine;

public class AnswerPhoneCondition : QuestCondition
{
	public bool CheckCondition()
	{
		return true;
	}
}
