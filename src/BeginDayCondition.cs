/*
 * Derives from Condition directly and completes when the day passed in equals Day.
 */
using UnityEngine;

public class BeginDayCondition : Condition
{
	public readonly int	Day;

	public bool CheckCondition(int day)
	{
		return day == Day;
	}
}
