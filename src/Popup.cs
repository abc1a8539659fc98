/*
 * Queues notifications and shows them one at a time in a sliding panel. The sources are published
 * directives, new mail, unlocked quests and direct AddCommon calls. Whenever the state is Hidden,
 * Update takes the next item in priority order: directives first, then quests, then common
 * messages. Show passes that item to every child PopupView so that only the matching view
 * activates, sizes the panel to that view and slides it down. The popup stays for m_VisibleTime
 * seconds, or until it is clicked or a new item arrives, and then Hide fades it out. The fade's
 * callback restores the start position and alpha for the next popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Popup : BehaviourSingleton<Popup>, UnityEngine.EventSystems.IPointerDownHandler
{
	//--- Constants -------------------------------------------------
	private enum State {Hidden, Show, Visible, Hide};

	//--- Class variables -------------------------------------------
	public float m_Speed = 0.1f;
	public float m_FadeTime = 0.5f;
	public float m_VisibleTime = 15f;


	//--- Private Variables -----------------------------------------
	public Toggle m_Toggle;
	private List<Quest> m_Quests = new List<Quest>();
	private List<Directive> m_Directives = new List<Directive>();
	private List<CommonPopupData> m_Common = new List<CommonPopupData>();

	State m_State = State.Hidden;
	float m_Timer;
	Vector3 m_InitalPos;

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		// Clicks are ignored while hidden. During the slide or fade, Hide does nothing, but a left
		// click still reaches the active view.
		if (m_State != State.Hidden)
		{
			Hide();
			if (eventData.button == UnityEngine.EventSystems.PointerEventData.InputButton.Left)	
				GetComponentInChildren<PopupView>().OnMouseDown();
		}
	}

	void Start()
	{
		BehaviourSingleton<Directives>.instance.DirectivePublishedEvent += AddDirective;
		BehaviourSingleton<MailboxController>.instance.OnNewMail += NewMail;
		BehaviourSingleton<QuestManager>.instance.QuestUnlockedEvent += m_Quests.Add;
		m_InitalPos = transform.localPosition;

		foreach (var view in GetComponentsInChildren<PopupView>(true))
		{
			view.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Only inactive directives are queued. Hide cuts short a popup that is already visible so the
	/// queue moves on sooner.
	/// </summary>
	private void AddDirective(Directive dir)
	{
		if (!dir.active)
		{
			m_Directives.Add(dir);
			Hide();
		}
	}

	private void NewMail()
	{
		AddCommon(LC.T("$5163"), delegate {
			Hide();
		});
	}

	public void AddCommon(string text, System.Action clickAction)
	{
		m_Common.Add(new CommonPopupData {Text = text, ClickAction = clickAction});
		// Starts fading any visible popup at once. The new entry still waits behind any queued
		// directives and quests.
		Hide();
	}

	void Show(object o)
	{
		var views = GetComponentsInChildren<PopupView>(true);
		foreach(var view in views)
		{
			view.OnNewEvent(o);
		}
		var rt = GetComponent<RectTransform>();
		// Without includeInactive this finds the first active view, which is the one that just
		// accepted o in OnNewEvent.
		var activeView = GetComponentInChildren<PopupView>();
		rt.sizeDelta = activeView.size;

		// The target is the current position lowered by the panel height, e.g. a height of 80
		// moves it from y 0 to y -80.
		Vector3 offpos = transform.localPosition;
		offpos.y -= rt.sizeDelta.y;

		m_State = State.Show;
		StartCoroutine(Actions.SmoothDamp(transform, offpos, m_Speed, delegate {
			m_State = State.Visible;
			m_Timer = m_VisibleTime;
			activeView.OnShown();
		}));
	}

	public void Hide()
	{
		// Hide only starts from Visible, so calls made during the slide-in or the fade are
		// dropped.
		if (m_State == State.Visible)
		{
			m_State = State.Hide;
			StartCoroutine(Actions.SetAlpha(gameObject, 1f, 0f, 1f, delegate {
				m_State = State.Hidden;
				// Putting the panel back at its start lets the next Show slide down from the same
				// place.
				transform.localPosition = m_InitalPos;
			
				// Возвращаем Alpha спрайтов для следующей анимации
				foreach (var renderer in GetComponentsInChildren<CanvasRenderer>())
				{
					renderer.SetAlpha(1f);
				}
			}));
		}
	}

	void Update()
	{
		if (m_State == State.Visible)
		{
			if (m_Timer <= 0f)
			{
				Hide();
			}
			else
			{
				m_Timer -= Time.deltaTime;
			}
		}

		if (m_State == State.Hidden)
		{
			// Shows at most one item per Hidden frame and removes it from its queue after Show is
			// called.
			if (m_Directives.Count > 0)
			{
				Show(m_Directives[0]);
				m_Directives.RemoveAt(0);
			}
			else if (m_Quests.Count > 0)
			{
				Show(m_Quests[0]);
				m_Quests.RemoveAt(0);
			}
			else if (m_Common.Count > 0)
			{
				Show(m_Common[0]);
				m_Common.RemoveAt(0);
			}
		}
	}
}
