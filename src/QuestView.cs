/*
 * Shows the full details of one or more grouped quests: a header, a description, the giver
 * picture, the rewards summed over every quest in the view, a list of shown completion conditions
 * and a countdown fed by timed-out conditions. Each row is hidden through OnConditionCompleted,
 * and that can be reached three ways: from the condition's CompleteEvent, from OnEnable and from
 * OnQuestsModified. OnQuestsModified then returns a flag that depends on ActiveQuests and on
 * whether the first quest, or its whole group, is finished.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QuestView : GroupedQuestView 
{
	public Text m_Header;
	public Text m_Text;
	public GameObject m_ConditionsHeader;
	public ListView m_Conditions;
	public Color m_CompleteColor;

	public GameObject[] m_Circles = new GameObject[3];
	public float[] m_Thresholds = new float[] { 1.0f, 0.6f, 0.2f, 0.0f };

	public Text m_TimeText;
	public Animator m_TimeAnimator;
	public Image m_CompletePrint;
	public Image m_ExpiredPrint;

	public Image m_GiverImage;

	public GameObject m_RewardTitle;
	public GameObject m_RewardPlate;
	public GameObject m_RewardMoney;
	public GameObject m_RewardState;

	bool m_HasConditions = false;
    
	public override void AddQuest(Quest quest)
    {
		// The list is cleared only for the first quest, so each later quest in the group appends
		// its rows after the existing ones.
		if (Quests.Count == 0)
		{ 
			m_Conditions.Clear();
		}
        
		Quests.Add(quest);

		// Header and description are overwritten by every added quest, so the last one added is
		// what shows.
		m_Header.text = LC.T(quest.Header);
        // Each DescriptionVariables entry is looked up and becomes one format argument, so two
        // variables fill {0} and {1}.
        m_Text.text = string.Format(LC.T(quest.Description), quest.DescriptionVariables.Select(v => (object)BalanceSingleton<GameSettings>.instance.FindDialogueVar(v)).ToArray());

		// The timer stays hidden unless a shown timed condition is found further down.
		m_TimeAnimator.gameObject.SetActive (false);

		// Icon wins over the giver photo; if neither is set, the previous sprite is kept.
		if(quest.Icon)
		{ 
			m_GiverImage.sprite = quest.Icon;
		}
		else if ((bool)quest.Giver)
		{
			m_GiverImage.sprite = quest.Giver.Photo;
		}

		// Totals cover all quests in the view: rewards of 100 and 50 show 150.
		var money = Quests.Sum(q => q.MoneyReward);
		var state = Quests.Sum(q => q.StateReward);

		m_RewardMoney.GetComponentInChildren<Text>().text = money.ToString();
		m_RewardMoney.SetActive(money != 0);
		
		m_RewardState.GetComponentInChildren<Text>().text = state.ToString();
		m_RewardState.SetActive(state != 0);

		// The title and plate hide only when both totals are zero.
		m_RewardTitle.SetActive(money != 0 || state != 0);
		m_RewardPlate.SetActive(money != 0 || state != 0);

		foreach(var completion in quest.Completions)
		{
			if (completion.Show)
			{
				// Never reset, so once any shown completion is added the conditions header stays
				// visible.
				m_HasConditions = true;

				m_Conditions.Append<Transform, QuestCondition>(completion.CompleteConditions, (transform, condition) =>
				{				
					condition.ListenChanges((_description) =>
					{
						// This description value hides the row instead of showing text.
						if (_description == "hidden_condition")
						{
							transform.gameObject.SetActive(false);
							return;
						}

						transform.FindChild("text").GetComponent<Text>().text = _description;
					});
				
					condition.CompleteEvent += OnConditionCompleted;
				});
			}

			completion.CompleteConditions
				.OfType<TimedOutCondition>()
				.Where(condition => condition.ShowTime)
				.Modify(condition =>
				{
					m_TimeAnimator.gameObject.SetActive(true);
					m_ExpiredPrint.gameObject.SetActive(false);

					condition.Tick += (_remaining, _time) =>
					{
						// Remaining is divided by 3600 and rounded up: 5400 gives 1.5, shown as 2;
						// "koeff" gets the elapsed fraction, so 5400 of 7200 gives 0.25.
						m_TimeText.text = Mathf.CeilToInt(_remaining / 3600).ToString();
						if (m_TimeAnimator.isInitialized)
						{ 
							m_TimeAnimator.SetFloat("koeff", 1 - _remaining / _time);
						}
					};

					condition.CompleteEvent += _c => SetExpired();

					// A condition already complete when added is shown as expired at once.
					if (condition.complete)
					{
						SetExpired();
					}
				});
		}

		m_ConditionsHeader.SetActive(m_HasConditions);
    }

	public void OnSelect()
	{		
		Debug.LogError("TODO: implement me");
	}

	void OnConditionCompleted(Condition _c)
	{	
		var conditionView = m_Conditions.GetItem(_c);
		if (conditionView)
		{ 
			conditionView.gameObject.SetActive(false);
		}
	}
	
	void SetExpired()
	{
		m_ExpiredPrint.gameObject.SetActive(true);
		m_TimeText.text = "0";
	}

	void OnEnable()
    {
		// Rows of every condition that is already complete are hidden again on each enable.
		Quests.SelectMany(q => q.Completions).SelectMany(c => c.CompleteConditions).Modify(condition =>
		{
			if (condition.complete)
			{
				OnConditionCompleted(condition);
			}
		});
	}

	public override bool OnQuestsModified(Quest[] quests)
	{
		if (quests == null || Quests == null)
            return false;

		Quests.Intersect(quests).Modify(quest =>
		{
			quest.Completions.SelectMany(c => c.CompleteConditions).Where(c => c.complete).Modify(c =>
			{
				OnConditionCompleted(c);
			});
		});
		
		// Emptiness is checked only after the completed-condition pass, which does nothing on an
		// empty list.
		if (Quests.Count == 0)
			return false;

		var firstQuest = Quests[0];

        // An ungrouped quest counts alone: an active view returns true once the quest is complete
        // or disabled, an inactive view while it is still open.
        if (string.IsNullOrEmpty(firstQuest.GroupId))
            return ActiveQuests && (firstQuest.complete || firstQuest.disabled) ||
                  !ActiveQuests && (!firstQuest.complete && !firstQuest.disabled);

        // A grouped active view needs every quest in the group finished, while an inactive view
        // needs any quest still open.
        return ActiveQuests && BehaviourSingleton<QuestManager>.instance.GetQuestsGroup(firstQuest.GroupId).All(q => q.complete || q.disabled) ||
              !ActiveQuests && BehaviourSingleton<QuestManager>.instance.GetQuestsGroup(firstQuest.GroupId).Any(q => !q.complete && !q.disabled);
	}

}
