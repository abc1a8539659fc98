/*
 * Met when a quest whose stateName equals StateName is in the manager's active or inactive list.
 * On activation it completes at once when this already holds; otherwise CheckCondition re-checks
 * on demand.
 */
using UnityEngine;
using System.Linq;
using FullSerializer;

public class StartedQuestCondition : QuestCondition
{
	public readonly string StateName;
	
	public override void OnActivated()
	{
		if(CheckQuests())
			OnComplete();
	}
	
	public bool CheckCondition()
	{
		return CheckQuests();
	}

	private bool CheckQuests()
	{

		QuestManager questManager = BehaviourSingleton<QuestManager>.instance;

		IObservableCollection<Quest> activeQuests = questManager.activeQuests;
		IObservableCollection<Quest> inactiveQuests = questManager.inactiveQuests;

		return (activeQuests.Concat(inactiveQuests)).Any(q => q.stateName == StateName);
	}
}
