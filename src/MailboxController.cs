/*
 * Central hub for mailbox events: pages raise OnPageViewed and OnMailboxUpdated, the window raises
 * OnMailWindowOpened, and handlers hooked in Start track unread page sides, report reads to
 * quests, toggle the new-mail indicator and play a random page sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MailboxController : BehaviourSingleton<MailboxController> 
{
	/// <summary>
	/// Each event starts as an empty lambda, so it can be invoked without a null check.
	/// </summary>
	public Action<string,bool> OnMailboxUpdated = (name, faceSide) => { };
	public Action<string,bool> OnPageViewed =(name, faceSide) => { };
	public Action OnNewMail = () => { };
	public Action OnMailWindowOpened = () => { };

    public GameObject NewMailIndicator;

	public AudioClip[] Sounds;
	private AudioSource m_Audio;

	/// <summary>
	/// Keyed by page name plus "face" or "back"; true means that side was updated and not yet
	/// viewed.
	/// </summary>
	private Dictionary<string, bool> m_UnreadedPages = new Dictionary<string, bool>();

    public void NewMail()
    {
		OnNewMail();
        NewMailIndicator.SetActive(true);
    }

	void PageViewed(string name, bool faceSide)
	{
		QuestManager.instance.InvokeCondition<ReadMailCondition>(name, faceSide);
		m_UnreadedPages[name + (faceSide ? "face" : "back")] = false;
		m_Audio.clip = Misc.RandomElement(Sounds);
		m_Audio.Play();
	}

	void NewMail (string name, bool faceSide)
	{
		m_UnreadedPages[name + (faceSide ? "face" : "back")] = true;
		NewMailIndicator.SetActive(true);
	}

	void MailWindowOpened ()
	{
		NewMailIndicator.SetActive(false);
	}

	void Start()
	{
		OnPageViewed += PageViewed;
		OnMailboxUpdated += NewMail;
		OnMailWindowOpened += MailWindowOpened;
		m_Audio = GetComponent<AudioSource>();
	}

    // Update is called once per frame
    void Update ()
    {
	    
	}
}
