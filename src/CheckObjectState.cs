/*
 * Completes at activation if Object's active-in-hierarchy state already equals IsActive.
 */
using UnityEngine;
public class CheckObjectState : QuestCondition
{
	public readonly GameObject Object;
	public readonly bool	IsActive;

	public override void OnActivated()
	{
		if (Object.activeInHierarchy == IsActive)
			OnComplete ();
	}
}
