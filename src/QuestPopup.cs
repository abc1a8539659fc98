/*
 * Popup view for Quest events: it fills the title, text and giver photo, and a click switches
 * m_Toggle on and opens the book's quests page.
 */
using UnityEngine;
using UnityEngine.UI;

public class QuestPopup : PopupView
{
	public Text m_NewQuestTitle;
	public Text m_CompleteQuestTitle;
	public Text m_ExpiredQuestTitle;
	public Text m_QuestText;

	public Image m_GiverImage;

	Quest m_Quest;

	public Toggle m_Toggle;

	public override void OnNewEvent(object o)
	{
		if (o is Quest)
		{
			gameObject.SetActive(true);
			m_Quest = o as Quest;
			// The new-quest title shows only for active, incomplete quests, and the complete title
			// only for completed ones.
			m_NewQuestTitle.gameObject.SetActive(m_Quest.active && !m_Quest.complete);
			m_CompleteQuestTitle.gameObject.SetActive(m_Quest.complete);
			// An empty Header falls back to the Description.
			m_QuestText.text = m_Quest.Header.Length == 0 ? m_Quest.Description : m_Quest.Header;
			// Without a giver, the image keeps the sprite from the previous quest.
			if (m_Quest.Giver)
			{
				m_GiverImage.sprite = m_Quest.Giver.Photo;
			}
		}
		else
		{
			m_Quest = null;
			gameObject.SetActive(false);
		}
	}

	public override void OnShown()
	{
	}

	public override void OnMouseDown()
	{
		if (m_Quest != null)
		{
			m_Toggle.isOn = true;
			BehaviourSingleton<Book>.instance.OpenQuestsPage();
		}
	}
}
