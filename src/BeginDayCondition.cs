/*
 * A quest goal that completes when the day passed in equals Day.
 */
using UnityEngine;

public class BeginDayCondition : QuestCondition
{
	public readonly int	Day;

	public bool CheckCondition(int day)
	{
		return day == Day;
	}
}
