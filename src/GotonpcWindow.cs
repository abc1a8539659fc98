/*
 * Shows a paused, blacked-out list of NPCs the player can jump to when the 3D touch event fires.
 * Show fills the list through FindNpcs and stays hidden if the list is empty. Goto closes the
 * window and then either talks to the chosen NPC or runs the phone action. Close only starts the
 * hide animation. Disable later resumes time and marks the window closed, so Show ignores calls
 * until Disable has run.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GotonpcWindow : MonoBehaviour
{
	public ToggleAnimationController m_AnimationController;
	public GameObject m_Blackout;
	public ListView m_ListView;
	
	public PlayerAction m_CallphoneAction;
	
	bool m_IsClosed = true;
	/// <summary>
	/// Blocks a second Goto until the next Show resets it, so repeated taps act only once.
	/// </summary>
	bool m_GoInProgress = false;

	ObservableList<Npc> m_Items = new ObservableList<Npc>();

	Npc m_Phone;
	
	void Start()
	{
		ExtendedInput.OnThreeDTouch += Show;
	}
	//------------------------------------------------------------------
	void OnDestroy()
	{
		// Unsubscribing here keeps the touch event from calling Show on a destroyed window.
		ExtendedInput.OnThreeDTouch -= Show;
	}
	//------------------------------------------------------------------
	public void Show()
	{	
		if(!m_IsClosed)
			return;

		if(BehaviourSingleton<Player>.instance.IsLocked)
			return;

		
		Npc[] npcs = Npc.GetAllNpcs();
		FindNpcs(npcs);
		
		if(m_Items.Count == 0) 
			return;


		m_GoInProgress = false;
		gameObject.SetActive(true);
		
		BehaviourSingleton<TimeManager>.instance.Pause(true);
		m_Blackout.SetActive(true);

		m_AnimationController.Show(true);
		GetComponent<CloseableWindow>().AddToStack();

		m_IsClosed = false;
	}
	//------------------------------------------------------------------
	public void Goto(GotonpcListItem listItem)
	{
		if(m_GoInProgress)
			return;
		
		m_GoInProgress = true;
		
		Close();

		if(listItem.item != null)
		{
			BehaviourSingleton<Player>.instance.OnGoToNpc();

			if(listItem.item != m_Phone)
			{
				BehaviourSingleton<Player>.instance.TalkToNpc(listItem.item.transform);
			}
			else
			{
				// The phone is not talked to like other NPCs; its action runs only when the
				// callback reports it available.
				if(m_CallphoneAction.Callback.Available(BehaviourSingleton<Player>.instance, listItem.item.transform, m_CallphoneAction))
					m_CallphoneAction.Callback.TryRun(BehaviourSingleton<Player>.instance, listItem.item.transform, m_CallphoneAction, null);
			}
		}
	}
	//------------------------------------------------------------------
	void FindNpcs(Npc[] all)
	{
		m_Items.Clear();

		// The phone is found by object name once and then reused from m_Phone on later calls. When
		// found, it is always the first list entry.
		if(m_Phone != null)
		{
			m_Items.Add(m_Phone);
		}
		else
		{
			for(int i = 0; i < all.Length; ++i)
			{
				if(all[i].name.CompareTo("spy_phone_npc") == 0)
				{
					m_Phone = all[i];
					m_Items.Add(m_Phone);
					break;
				}
			}
		}

		for(int i = 0; i < all.Length; ++i)
		{
			Npc npc = all[i];
			if(npc == null)
				continue;

			if(npc.IsAvailable() && npc.CompareTag("NPC") && npc.IsVisible() && RaycastNpc(npc))
			{
				// && binds tighter than ||, so this passes when the NPC has no apartment, its
				// apartment has Access, or it is the player's current apartment.
				if(npc.CurrentApatment == null || (npc.CurrentApatment != null && npc.CurrentApatment.Access || npc.CurrentApatment == BehaviourSingleton<Player>.instance.CurrentApartment))
				{
					BoxCollider col = npc.gameObject.GetComponentInChildren<BoxCollider>();
					// An NPC whose child BoxCollider is disabled is skipped; one with no
					// BoxCollider is kept.
					if(col != null && !col.enabled)
						continue;
					
					bool onScreen = npc.GetComponentInChildren<Renderer>().isVisible;
					if(onScreen)
						m_Items.Add(npc);
				}
			}
		}
		m_ListView.SetDataSource<GotonpcListItem, Npc>(m_Items, (item, data) =>{item.Init(data); }, false);
	}
	//------------------------------------------------------------------
	public void Close()
	{
		if(m_IsClosed)
			return;
		
		m_AnimationController.Show(false);
		GetComponent<CloseableWindow>().RemoveFromStack();
	}
	//------------------------------------------------------------------
	void Disable()
	{
		BehaviourSingleton<TimeManager>.instance.Pause(false);
		m_Blackout.SetActive(false);

		gameObject.SetActive(false);
		m_IsClosed = true;
	}
	//------------------------------------------------------------------
	bool RaycastNpc(Npc npc)
	{
		RaycastHit hit;
		// The ray goes from the main camera toward the NPC over the 3dTouch and Default layers.
		// The first hit need not be the NPC: any hit without the 3dBlocker or DarkZone tag passes,
		// while no hit fails.
		Vector3 dir = npc.transform.position - Camera.main.transform.position;
		if(Physics.Raycast(Camera.main.transform.position, dir, out hit, Mathf.Infinity, LayerMask.GetMask("3dTouch", "Default")))
		{    
		    if(!hit.transform.CompareTag("3dBlocker") && !hit.transform.CompareTag("DarkZone"))
		    	return true;
		}

		return false;
	}
	//------------------------------------------------------------------
}
