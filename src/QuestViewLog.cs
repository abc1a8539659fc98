/*
 * Shows a compact log entry for a group of quests, with an importance colour, a giver picture and
 * an hour countdown for timed conditions. Adding a quest makes the entry visible through the
 * animation controller, or scrolls to it if it is already visible. When every quest is finished,
 * OnQuestsModified starts DestroySelf, which waits three real-time seconds. It then either hides
 * the entry and has the parent controller destroy it, or recomputes the countdown bubble. Clicking
 * opens the book on the first quest while any quest is still open.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;

public class QuestViewLog : GroupedQuestView
{
	public bool Collapsed {get; private set;}
	public string QuestsGroupId
	{
		get
		{
			// Taken from the first quest; empty when there are none.
			return Quests.Count > 0 ? Quests[0].GroupId : string.Empty;
		}
	}

	public GameObject m_ImportantIcon;
	public GameObject m_TimeBubble;
	public Text m_TimeText;
    public Image m_Back;
    public Image m_GiverImage;
	public GradientComponent m_Gradient;
    public ToggleAnimationController m_AnimationController;
	public Color m_ImportantColor;
	public Color m_NotImportantColor;
	public Animator m_NewActionAnimator;

	/// <summary>
	/// Set by any added shown timed condition and recomputed in DestroySelf.
	/// </summary>
	bool m_HasTimedCondition = false;

	const float removeWaitTime = 3.0f;

	int m_LastTimeValue;

	public override void AddQuest(Quest quest)
    {        
		Quests.Add(quest);

		// The value -1 forces the first tick after adding to write the text, even if the hour
		// count matches the earlier one.
		m_LastTimeValue = -1;

		foreach (var completion in quest.Completions)
        {
            completion.CompleteConditions
            .Where(condition => condition is TimedOutCondition).Select(condition => condition as TimedOutCondition)
            .Where(condition => condition.ShowTime).Modify(condition =>
			{
				m_HasTimedCondition = true;

				condition.Tick += (_remaining, _time) =>
					{
						// The value is rounded to the nearest hour, with halves going to even:
						// 5400 gives 2 and 9000 gives 2.
						int hours = Mathf.RoundToInt(_remaining / 3600);
						// Text and colour change only when the hour count changes; the colour
						// samples the gradient at the remaining fraction.
						if (hours != m_LastTimeValue)
						{
							m_TimeText.text = string.Format(LC.T(MyTexts.Key.hour), hours);
							m_TimeText.color = m_Gradient.Evaluate(_remaining / _time);

							m_LastTimeValue = hours;
						}
	                };	
			});
		}

		m_TimeBubble.gameObject.SetActive(m_HasTimedCondition);

		Collapsed = true;

		m_TimeText.color = m_Gradient.Evaluate(1.0f);

		m_Back.color = quest.Important ? m_ImportantColor : m_NotImportantColor;
		m_ImportantIcon.gameObject.SetActive(quest.Important);

		if(quest.Icon)
		{ 
			m_GiverImage.sprite = quest.Icon;
		}
		else if ((bool)quest.Giver)
		{
			m_GiverImage.sprite = quest.Giver.Photo;
		}

		// When already visible the entry is only centred; otherwise OnShown fires the new-action
		// animation after the show finishes.
		if (m_AnimationController.IsVisible())
		{
			FocusOnItem();
		}
		else
		{
			m_AnimationController.OnShown += OnShown;					
			m_AnimationController.Show(true);
		}

		// A zero-time update applies the animator state in this same frame.
		m_AnimationController.m_Animator.Update(0.0f);
    }

	public void OnClick()
    {
		m_NewActionAnimator.ResetTrigger("Show");
		m_NewActionAnimator.SetTrigger("Hide");

		if (Quests.Any(q => !q.complete && !q.disabled))
		{
			BehaviourSingleton<Book>.instance.ShowOneQuest (Quests[0], Quests.Count > 1);
		}
    }

	IEnumerator DestroySelf()
	{
		yield return new WaitForSecondsRealtime(removeWaitTime);
		// Checked again after the wait, since quests may reopen or change meanwhile.
		if (Quests.All(q => q.complete || q.disabled))
		{ 
			m_AnimationController.Show(false);
			// Removing before adding keeps a single subscription even if several DestroySelf runs
			// reach this point.
			m_AnimationController.OnHidden -= OnHidden;
			m_AnimationController.OnHidden += OnHidden;
		}
		else
		{
			// The bubble counts only incomplete conditions of unfinished quests that show time.
			m_HasTimedCondition = Quests.Where(q => !q.complete && !q.disabled)
				.SelectMany(q => q.Completions)
				.SelectMany(c => c.CompleteConditions).Where(c => !c.complete).Any(
					c => c is TimedOutCondition && (c as TimedOutCondition).ShowTime
				);

			m_TimeBubble.gameObject.SetActive(m_HasTimedCondition);
		}
	}

	public override bool OnQuestsModified(Quest[] quests)
    {
        if (quests == null || Quests == null)
            return false;

        if (Quests.All(q => q.complete || q.disabled))
        { 
			// Every such call starts its own delayed check.
			StartCoroutine(DestroySelf());
        }

		return false;
	}

	void OnHidden()
	{		
		// The Log is notified before the controller destroys the view.
		GetComponentInParent<Log>().OnQuestViewLogDestroyed(this);

		GetComponentInParent<GroupedQuestViewsController>().DestroyView(this);
	}

    void OnShown()
    {		
		m_NewActionAnimator.ResetTrigger("Hide");
		m_NewActionAnimator.SetTrigger("Show");

		// Unsubscribing makes the animation fire once per show.
		m_AnimationController.OnShown -= OnShown;
	}

	void FocusOnItem()
	{
		StartCoroutine(FocusOnItemImpl());
	}

	IEnumerator FocusOnItemImpl()
	{
		yield return new WaitForSeconds(0.5f);

        var scroll = GetComponentInParent<MoveableScrollRect>();
        if (scroll != null)
		{
			// The new-action animation plays only when a scroll rect parent is found, after a
			// 0.5-second scaled delay.
			yield return scroll.CenterOnItemSmooth(GetComponent<RectTransform>(), 0.7f);

			m_NewActionAnimator.ResetTrigger("Hide");
            m_NewActionAnimator.SetTrigger("Show");
        }
    } 
}
