/*
 * A quest state in the behaviour machine, driven by Unity callbacks. OnEnable resets the flags and
 * completions, and LateUpdate calls Activate, whose body runs once per enable to load dialogues,
 * run the activate actions and show the giver icon. Update then ticks each completion. When a
 * completion reports done through the callback given in Start, the quest marks itself complete,
 * unlocks an achievement, applies rewards, runs the complete actions, and stores that completion's
 * FINISHEDn event, which LateUpdate sends to move the state machine on. OnSave and OnLoad use the
 * same queue order, with each completion's data after the quest's own.
 */
using UnityEngine;
using BehaviourMachine;
using Yarn.Unity;
using System.Linq;
using System.Collections.Generic;
using System;
using FullSerializer;

public class Quest : fiStateBehaviour
{
	public string					GroupId;
	public bool						ShowInBook = true;
	public bool						ShowInLog = true;
	public bool						Important;
	public string					Header;
	public string					Description;
	public List<string>				DescriptionVariables;
	public string					Notification;
	public NPCData					Giver;
	public bool						GiverFlag;
	public TextAsset[]				LoadDialogs = new TextAsset[0];
	/// <summary>
	/// Run in array order on a fresh activation, after dialogues load and ActivateEvent fires.
	/// </summary>
	public QuestAction[]			ActivateActions = new QuestAction[0];
	/// <summary>
	/// The completion at index i leads to the transition for FINISHED(i+1). OnValidate keeps
	/// exactly one transition per completion.
	/// </summary>
	public QuestCompletion[]		Completions = new QuestCompletion[0];
	/// <summary>
	/// Run after money, state points and ending changes are applied, and before CompleteEvent.
	/// </summary>
	public QuestAction[]			CompleteActions = new QuestAction[0];
	public int						MoneyReward;
	public int						StateReward;
	public Sprite					Icon;
	
	public event Action<Quest>		ActivateEvent;
	public event Action<Quest>		CompleteEvent;

	public bool						complete {get; private set;}

	public bool						active {get; private set;}

	/// <summary>
	/// Guards Activate so its body runs only once between OnEnable resets.
	/// </summary>
	private bool					m_Activate;
	/// <summary>
	/// True when OnLoad restored the quest as enabled. Activation then skips setting ActiveQuest
	/// and saving.
	/// </summary>
	private bool					m_WasLoaded;
	/// <summary>
	/// -1 means no finish event is pending. Complete sets it to the event id for the completion
	/// that finished.
	/// </summary>
	private int						m_CompleteEventID = -1;
	private IconsLayer.IconUid		m_IconUid;
	private IconsLayer.IconUid		m_PointerUid;

	private void Start()
	{
		// Valid completions are numbered from 1 and given OnCompletionComplete as their callback;
		// invalid ones are only logged.
		int id = 0;
		foreach (var item in Completions) {
			if(!item.IsValid()) {
				Debug.LogError("Quest " + stateName + " has null condition reference in completion " + item.id);
			} else {
				item.Init(++id, OnCompletionComplete);
			}
		} 
	}


	
	/// <summary>
	/// Acts only when GiverFlag is set and the giver NPC is found. It places a cloned giver icon
	/// 0.5 above the NPC's anchor, plus a pointer showing the giver's photo, and keeps both ids for
	/// HideQuestGiverFlag.
	/// </summary>
	private void ShowQuestGiverFlag()
	{
		if(!GiverFlag)
			return;
		
		Npc npcGiver = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.Equals(Giver));
		if(npcGiver)
		{
			RectTransform icon = Instantiate(IconsLayer.instance.QuestGiverIcon);
			icon.gameObject.SetActive(true);
			Vector3 offset = new Vector3(0, 0.5f, 0);

			m_IconUid = IconsLayer.instance.AddIcon(icon, npcGiver.Anchor, offset);
			m_PointerUid = IconsLayer.instance.AddPointer(Giver.Photo, npcGiver.Anchor);
			icon.GetComponent<QuestGiverIcon>().Init(npcGiver, IconsLayer.instance.GetPointer(npcGiver.Anchor));
		}
	}
	
	/// <summary>
	/// Removes the icon and pointer when present and nulls their ids, so repeated calls do nothing.
	/// Nothing is removed when IconsLayer is gone.
	/// </summary>
	private void HideQuestGiverFlag()
	{
		if(IconsLayer.instance)
		{
			if(m_IconUid != null)
			{
				IconsLayer.instance.RemoveIcon(m_IconUid);
				m_IconUid = null;
			}
			
			if(m_PointerUid != null)
			{
				IconsLayer.instance.RemovePointer(m_PointerUid);
				m_PointerUid = null;
			}
		}
	}

	/// <summary>
	/// Registers each LoadDialogs asset with the dialogue runner. This runs on a fresh activation,
	/// and on load when the quest was active or complete.
	/// </summary>
	private void LoadDialogues()
	{
		for(int i=0;i<LoadDialogs.Length;++i)
		{
			DialogueRunner.instance.AddScript(LoadDialogs[i]);
		}
	}

	public DateTime activateTime
	{
		get {return new DateTimeOffset().DateTime;}
	}

	/// <summary>
	/// There are three cases. A fresh quest activates fully. A quest loaded as active only gets its
	/// giver flag back. A loaded complete quest replays Complete for each completion reporting
	/// complete, so that completion's rewards, actions and finish event run again.
	/// </summary>
	private void Activate()
	{
		if(!m_Activate)
		{
			//Не активирован и не выполнен
			m_Activate = true;
			if(!active && !complete)
			{
				// Only a fresh, non-loaded activation with a header becomes the manager's active
				// quest and triggers a save.
				if(!m_WasLoaded && !string.IsNullOrEmpty(Header))
				{
					QuestManager.ActiveQuest = Header;
					SaveLoadController.instance.Save();
				}

				Debug.Log("Activate quest " + fullStateName);
				active = true;
				LoadDialogues();
				if(ActivateEvent != null)
					ActivateEvent(this);

				foreach (QuestAction action in ActivateActions) 
				{
					action.Run();
				}
				
				ShowQuestGiverFlag();

				// Completions are told last, after the actions have run and the giver flag is
				// shown.
				foreach(var item in Completions)
				{
					item.OnActivate();
				}

			} 
			//Не выполнен и активный при загрузке
			
			else if(active && !complete)
			{
				ShowQuestGiverFlag();
			} 
			//Выполнен
			
			else if(complete)
			{
				foreach(var item in Completions)
				{
					if(item.IsComplete())
						Complete(item);
				}
			}
		}
	}

	/// <summary>
	/// Before activation Update does nothing, so completions do not tick.
	/// </summary>
	private void Update()
	{
		if(m_Activate)
		{
			foreach(var item in Completions)
			{
				item.Update();
			}
		}
	}

	/// <summary>
	/// Activation happens in LateUpdate, so the Update of the first frame after enabling ticks no
	/// completions. A pending finish event is then sent to the state machine.
	/// </summary>
	private void LateUpdate()
	{
		Activate();
		if(m_CompleteEventID > -1)
		{
			SendEvent(m_CompleteEventID);
		}
	}

	/// <summary>
	/// Forwards a condition event of the given type to every completion, but only while the quest
	/// is active and not complete.
	/// </summary>
	public void InvokeCondition(Type conditionType, params object[] parameters)
	{
		if(active && !complete)
		{
			foreach(var item in Completions)
			{
				item.InvokeCondition(conditionType, parameters);
			}
		}
	}

	/// <summary>
	/// OverriddenIds, when non-empty, is indexed by the current game mode: mode 1 picks
	/// OverriddenIds[1]. Otherwise AchievementId is used.
	/// </summary>
	private void OnCompletionComplete(QuestCompletion c)
	{
		complete = true;
		active = false;

		if(c.OverriddenIds != null && c.OverriddenIds.Length > 0)
			SteamController.UnlockAchievement(c.OverriddenIds[BalanceSingleton<GameSettings>.instance.CURRENT_MODE]);
		else
			SteamController.UnlockAchievement(c.AchievementId);

		HideQuestGiverFlag();
		Complete(c);
	}

	/// <summary>
	/// Records FINISHEDn for n = the completion's index + 1; for example, the second completion
	/// maps to FINISHED2.
	/// </summary>
	private void Complete (QuestCompletion c)
	{
		BehaviourSingleton<Funds>.instance.AddQuestMoney(c.ChangeMoney);
		BehaviourSingleton<Funds>.instance.AddQuestSP(c.ChangeStatePoints);
		if(c.ChangeEndings != null )
		{
			for(int i=0;i<c.ChangeEndings.Count;++i)
			{
				EndGame.EndGameValue value = c.ChangeEndings[i];
				// A true result from ChangeValue is logged as an unknown ending id.
				if(EndGameController.instance.ChangeValue(value.Id, value.Value))
				{
					Debug.LogError("Quest " + fullStateName + " has wrong ending id " + value.Id);
				}
			}
		}
		
		foreach (QuestAction action in CompleteActions) 
		{
			action.Run();
		}

		if(CompleteEvent != null)
			CompleteEvent(this);

		m_CompleteEventID = GetEventId(Array.IndexOf(Completions, c) + 1);
	}
	
	/// <summary>
	/// Re-enabling the state resets all flags and completions, so the quest starts over.
	/// </summary>
	private void OnEnable()
	{
		complete = false;
		active = false;
		m_Activate = false;
		m_CompleteEventID = -1;
		foreach(var item in Completions)
		{
			item.Reset();
		}
	}
	
	/// <summary>
	/// In the editor, a non-empty header must start with "$" to count as localised, and a "$"
	/// header should be shown in the book or the log. Completions are then numbered from 1, and
	/// transitions are trimmed or added to match them one to one.
	/// </summary>
	public override void OnValidate()
	{
		base.OnValidate();

		if(!string.IsNullOrEmpty(Header))
		{
			if(Header.StartsWith("$"))
			{
				if(!ShowInBook && !ShowInLog)
				{
					Debug.LogError(fullStateName + ": not empty header, but quest will not shown");
				}
			}
			else
			{
				Debug.LogError(fullStateName + " header doesn't localised");
			}
		}

		if(Completions != null)
		{
			for (int i=0; i<Completions.Length; ++i)
			{
				if(Completions[i] != null)
					Completions[i].UpdateId(i+1);
			}
			
			// For example, 3 completions with 5 transitions drops the last two, while 3
			// completions with 1 transition adds FINISHED2 and FINISHED3.
			while(transitions.Length > Completions.Length)
			{
				RemoveTransition(transitions[transitions.Length-1]);
			}
			if(transitions.Length < Completions.Length)
			{
				for (int i=transitions.Length;i < Completions.Length;++i) 
				{
					AddTransition(GetEventId(i+1));
				}
			}
		}
	}

	/// <summary>
	/// True only when the quest is neither active, complete nor enabled.
	/// </summary>
	public bool disabled
	{
		get {return !active && !complete && !enabled;}
	}

	/// <summary>
	/// Disabling an unfinished active quest clears active, hides its icon and still raises
	/// CompleteEvent.
	/// </summary>
	private void OnDisable()
	{
		if(active && !complete)
		{
			active = false;
			complete = false;
			HideQuestGiverFlag();
			if(CompleteEvent != null)
				CompleteEvent(this);
		}
	}

	private int GetEventId(int i)
	{
		return blackboard.fsmEvents.FirstOrDefault(e => e.name.Equals("FINISHED" + i)).id;
	}


	/// <summary>
	/// Writes the name, enabled, active and complete in that order, then each completion's data;
	/// OnLoad reads them back in the same order.
	/// </summary>
	public void OnSave (Queue<object> data)
	{
		data.Enqueue(fullStateName);
		data.Enqueue(enabled);
		data.Enqueue(active);
		data.Enqueue(complete);
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			gameObject.SetActive(false);
		}
		for(int i=0;i<Completions.Length;++i)
		{
			Completions[i].OnSave(data);
		}
	}

	public void OnLoad (Queue<object> data)
	{
		// Peeks at the name without dequeuing, so a mismatched quest leaves the queue untouched.
		object fullStateName = data.First();
		if(!fullStateName.Equals(this.fullStateName))
		{
			Debug.LogError("Trying to load wrong quest " + fullStateName);
			return;
		}
		data.Dequeue();//state name
		enabled = (bool)data.Dequeue();
		active = (bool)data.Dequeue();
		complete = (bool)data.Dequeue();
		m_WasLoaded = enabled;
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			gameObject.SetActive(false);
		}
		// Dialogues are registered here because Activate's fresh branch does not run for loaded
		// active or complete quests.
		if(active || complete)
		{
			LoadDialogues();
		}

		for(int i=0;i<Completions.Length;++i)
		{
			Completions[i].OnLoad(data);
		}

	}
}
