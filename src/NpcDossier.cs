/*
 * Keeps one NPC's dossier: the forbidden things and interests the player has found about that NPC,
 * plus a record of which forbidden finds have already paid a reward. AddItem and AddAction are the
 * entry points. They ignore anything already listed, file forbidden finds in the forbidden list,
 * and otherwise match the NPC's interests; a new find can grant dossier SP and fire a
 * FindInfoCondition quest event. OnSave writes the lists to a queue in a fixed order, and the
 * queue-reading constructor reads them back in that same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class NpcDossier
{
	/// <summary>
	/// Both OnSave and the loading constructor test this version, so the collected block is written
	/// and read under the same condition.
	/// </summary>
	private static readonly string COLLECTED_SAVE_VERSION = "2.3";

	public Npc Npc
	{
		get;
		private set;
	}
	public IObservableCollection<DossierInterest> interests
	{
		get
		{
			return m_Interests;
		}
	}
	public IObservableCollection<DossierItem> forbiddenItems
	{
		get
		{
			return m_ForbiddenList;
		}
	}

	public Badge.Controller unread;

	public Badge.Controller unreadForbidden;

	public Badge.Controller unreadInterests;

	private ObservableList<DossierItem> m_ForbiddenList = new ObservableList<DossierItem>();

	private ObservableList<DossierInterest> m_Interests = new ObservableList<DossierInterest>();

	/// <summary>
	/// Forbidden entries that have already paid the info reward. Remove and RemoveAll never touch
	/// this list.
	/// </summary>
	private readonly List<DossierItem> m_CollectedForbidden = new List<DossierItem>();

	/// <summary>
	/// The forbidden and interest badge controllers are built on this dossier's unread controller,
	/// which is built on the parent Dossier's unread controller.
	/// </summary>
	public NpcDossier(Dossier parent)
	{
		this.unread = new Badge.Controller(parent.unread, false);
		this.unreadForbidden = new Badge.Controller(this.unread, false);
		this.unreadInterests = new Badge.Controller(this.unread, false);
	}

	public NpcDossier(Npc npc, Dossier parent) : this(parent)
	{
		this.Npc = npc;
	}

	/// <summary>
	/// Values must be dequeued in exactly the order OnSave enqueued them. Names are resolved by
	/// scanning loaded objects, so a name with no match yields a null Npc, action, item or
	/// interest.
	/// </summary>
	public NpcDossier(System.Collections.Generic.Queue<object> data, Dossier parent) : this(parent)
	{
		string npc_uid = (string)data.Dequeue();
		this.Npc = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault((Npc n) => {
			return SaveLoadManager.GetUID(n.gameObject) == npc_uid;
		});

		int count = (int)data.Dequeue();
		while (count-- > 0)
		{
			string action_name = (string)data.Dequeue();
			string item_name = (string)data.Dequeue();
			bool badgeFlag = (bool)data.Dequeue();
			// A record whose action and item names are both "null" adds nothing, but its three
			// values were already dequeued, so later records stay aligned.
			if (action_name != "null")
			{
				this.m_ForbiddenList.Add(new DossierItem(Resources.FindObjectsOfTypeAll<NPCAction>().FirstOrDefault((NPCAction a) => {
					return a.name == action_name;
				}), this.Npc, this.unreadForbidden, badgeFlag));
			}
			else if (item_name != "null")
			{
				this.m_ForbiddenList.Add(new DossierItem(Resources.FindObjectsOfTypeAll<InventoryItemBase>().FirstOrDefault((InventoryItemBase i) => {
					return i.name == item_name;
				}), this.Npc, this.unreadForbidden, badgeFlag));
			}
		}
		// Each interest record holds five values: interest name, action name, item name,
		// usedInCharacteristic and the badge flag.
		count = (int)data.Dequeue();
		while (count-- > 0)
		{
			string interest_name = (string)data.Dequeue();
			string action_name = (string)data.Dequeue();
			string item_name = (string)data.Dequeue();
			bool usedInCharacteristic = (bool)data.Dequeue();
			bool badgeFlag = (bool)data.Dequeue();
			NPCInterest interest = Resources.FindObjectsOfTypeAll<NPCInterest>().FirstOrDefault((NPCInterest i) => {
				return i.name == interest_name;
			});
			DossierInterest dossierInterest = null;
			if (action_name != "null")
			{
				dossierInterest = new DossierInterest(interest, Resources.FindObjectsOfTypeAll<NPCAction>().FirstOrDefault((NPCAction a) => {
					return a.name == action_name;
				}), this.unreadInterests, badgeFlag);
			}
			else if (item_name != "null")
			{
				dossierInterest = new DossierInterest(interest, Resources.FindObjectsOfTypeAll<InventoryItemBase>().FirstOrDefault((InventoryItemBase i) => {
					return i.name == item_name;
				}), this.unreadInterests, badgeFlag);
			}
			else
			{
				// All five values were already read, so skipping the record keeps the stream
				// aligned.
				Debug.LogError(string.Format("Unknown interest: {0} {1} {2}", interest_name, action_name, item_name));
				continue;
			}
			dossierInterest.usedInCharacteristic = usedInCharacteristic;
			this.m_Interests.Add(dossierInterest);
		}
		// Collected records hold only action and item names and are restored with the badge flag
		// false.
		if (SaveLoadData.CheckSavesVersion(COLLECTED_SAVE_VERSION))
		{
			count = (int)data.Dequeue();
			while (count-- > 0)
			{
				string action_name = (string)data.Dequeue();
				string item_name = (string)data.Dequeue();
				if (action_name != "null")
				{
					m_CollectedForbidden.Add(new DossierItem(Resources.FindObjectsOfTypeAll<NPCAction>().FirstOrDefault((NPCAction a) => {
						return a.name == action_name;
					}), this.Npc, this.unreadForbidden, false));
				}
				else if (item_name != "null")
				{
					m_CollectedForbidden.Add(new DossierItem(Resources.FindObjectsOfTypeAll<InventoryItemBase>().FirstOrDefault((InventoryItemBase i) => {
						return i.name == item_name;
					}), this.Npc, this.unreadForbidden, false));
				}
			}
		}
	}

	/// <summary>
	/// Returns true when the item is already listed, is forbidden, or matches one of the NPC's
	/// interests; false means nothing was recorded.
	/// </summary>
	public bool AddItem(InventoryItemBase item)
	{
		if (this.HasItem(item))
		{
			return true;
		}
		if (BehaviourSingleton<Directives>.instance.IsItemForbidden(item))
		{
			DossierItem dossierItem = new DossierItem(item, this.Npc, this.unreadForbidden, true);
			this.m_ForbiddenList.Add(dossierItem);
			// The reward is paid only when no collected record in this dossier matches the item.
			if (!this.DossierItemCollected(dossierItem))
			{
				// With an apartment, the lambda adds the collected record to the dossier of each
				// roomer it is called with; without one, only this dossier records it.
				if (this.Npc.apartment)
				{
					Misc.Modify(this.Npc.apartment.roomers, (Npc n) => {
						BehaviourSingleton<Dossier>.instance.GetDossier(n).m_CollectedForbidden.Add(dossierItem);
					});
				}
				else
				{
					this.m_CollectedForbidden.Add(dossierItem);
				}
				BehaviourSingleton<Funds>.instance.AddDossierSP(BalanceSingleton<GameSettings>.instance.InfoReward);
			}
			// The quest event fires for every new forbidden find, whether or not a reward was
			// paid.
			BehaviourSingleton<QuestManager>.instance.InvokeCondition<FindInfoCondition>(new object[]{this.Npc.Data, 
				item
			});
			return true;
		}
		return this.CheckInterests(item);
	}

	/// <summary>
	/// Follows the same flow as AddItem, except that the collected record always goes into this
	/// dossier only.
	/// </summary>
	public bool AddAction(NPCAction action)
	{
		if (this.HasAction(action))
		{
			return true;
		}
		if (BehaviourSingleton<Directives>.instance.IsActionForbidden(action))
		{
			DossierItem dossierItem = new DossierItem(action, this.Npc, this.unreadForbidden, true);
			this.m_ForbiddenList.Add(dossierItem);
			if (!this.DossierItemCollected(dossierItem))
			{
				BehaviourSingleton<Funds>.instance.AddDossierSP(BalanceSingleton<GameSettings>.instance.InfoReward);
				m_CollectedForbidden.Add(dossierItem);
			}
			BehaviourSingleton<QuestManager>.instance.InvokeCondition<FindInfoCondition>(new object[]{this.Npc.Data, 
				action
			});
			return true;
		}
		return this.CheckInterests(action);
	}

	public bool HasItem(InventoryItemBase item)
	{
		return this.HasItem(item.name);
	}

	/// <summary>
	/// Matches by asset name across both interests and forbidden entries, so a different object
	/// with the same name counts as present.
	/// </summary>
	public bool HasItem(string _id)
	{
		foreach (DossierInterest dossierInterest in this.m_Interests)
		{
			if (dossierInterest.item != null && dossierInterest.item.name.Equals(_id))
			{
				return true;
			}
		}
		foreach (DossierItem dossierItem in this.m_ForbiddenList)
		{
			if (dossierItem.Item != null && dossierItem.Item.name.Equals(_id))
			{
				return true;
			}
		}
		return false;
	}

	public bool HasAction(NPCAction action)
	{
		return this.HasAction(action.name);
	}

	public bool HasAction(string _id)
	{
		for (int i = 0; i < this.m_Interests.Count; i++)
		{
			NPCAction action = this.m_Interests[i].action;
			if (action != null && action.name.Equals(_id))
			{
				return true;
			}
		}
		for (int j = 0; j < this.m_ForbiddenList.Count; j++)
		{
			NPCAction forbiddenAction = this.m_ForbiddenList[j].Action;
			if (forbiddenAction != null && forbiddenAction.name.Equals(_id))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The badge is hidden before removal. m_CollectedForbidden is left as it is.
	/// </summary>
	public void Remove(DossierItem item)
	{
		item.badge.Hide();
		this.m_ForbiddenList.Remove(item);
	}

	public void Remove(DossierItem[] items)
	{
		for (int i = 0; i < items.Length; i++)
		{
			items[i].badge.Hide();
		}
		this.m_ForbiddenList.RemoveRange(items);
	}

	public void RemoveAll(Predicate<DossierItem> predicate)
	{
		// Matches are first copied into an array, so the removal does not run while the query is
		// still enumerating m_ForbiddenList.
		DossierItem[] items = (from item in this.m_ForbiddenList
												 where predicate(item)
												 select item).ToArray<DossierItem>();
		this.Remove(items);
	}

	/// <summary>
	/// Adds directly, skipping the duplicate check, forbidden check, reward and quest event done by
	/// AddItem.
	/// </summary>
	public void Add(DossierItem item)
	{
		this.m_ForbiddenList.Add(item);
	}

	/// <summary>
	/// True when any interest already in the dossier lists an item of this name, even if that
	/// interest was found through a different item.
	/// </summary>
	public bool IsInterestInDossierAlready(InventoryItemBase item)
	{
		for (int i = 0; i < this.m_Interests.Count; i++)
		{
			InventoryItem[] inventoryItems = this.m_Interests[i].interest.InventoryItems;
			for (int j = 0; j < inventoryItems.Length; j++)
			{
				if (item.name.Equals(inventoryItems[j].name))
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool IsInterestInDossierAlready(NPCAction action)
	{
		for (int i = 0; i < this.m_Interests.Count; i++)
		{
			NPCAction[] actions = this.m_Interests[i].interest.Actions;
			for (int j = 0; j < actions.Length; j++)
			{
				if (action.name.Equals(actions[j].name))
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Returns the first interest, in npc.Data.Interests order, that lists an item with the same
	/// name, or null if none does.
	/// </summary>
	public static NPCInterest CheckInterests(Npc npc, InventoryItemBase item)
	{
		foreach (NPCInterest interest in npc.Data.Interests)
		{
			if (interest.InventoryItems.Count((InventoryItem i) => {
				return i.name.Equals(item.name);
			}) > 0)
			{
				return interest;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps, by name, only the dossier items that the directives forbid right now; action entries
	/// have a null Item and drop out. Example: entries hold items A and B and one action, and the
	/// directives forbid B and C, so the result is [B].
	/// </summary>
	public InventoryItemBase[] GetForbiddenItems()
	{
		InventoryItemBase[] forbiddenItems = BehaviourSingleton<Directives>.instance.GetForbiddenItems();
		Func<InventoryItemBase, bool> isForbidden = (InventoryItemBase item) => forbiddenItems.Any<InventoryItemBase>((InventoryItemBase forbiddenItem) => forbiddenItem.name.Equals(item.name));
		return (from i in this.m_ForbiddenList
				select i.Item).Where((InventoryItemBase item) => item != null && isForbidden(item)).ToArray<InventoryItemBase>();
	}

	public static NPCInterest CheckInterests(Npc npc, NPCAction action)
	{
		foreach (NPCInterest interest in npc.Data.Interests)
		{
			if (interest.Actions.Count((NPCAction a) => {
				return a.name.Equals(action.name);
			}) > 0)
			{
				return interest;
			}
		}
		return null;
	}

	/// <summary>
	/// There is no duplicate check here, because AddItem already returned for items already in the
	/// dossier. A match adds an entry with its badge flag set, pays the info reward and fires the
	/// quest event with the interest.
	/// </summary>
	private bool CheckInterests(InventoryItemBase item)
	{
		NPCInterest interest = NpcDossier.CheckInterests(this.Npc, item);
		if (interest != null)
		{
			DossierInterest dossierInterest = new DossierInterest(interest, item, this.unreadInterests, true);
			this.m_Interests.Add(dossierInterest);
			BehaviourSingleton<Funds>.instance.AddDossierSP(BalanceSingleton<GameSettings>.instance.InfoReward);
			BehaviourSingleton<QuestManager>.instance.InvokeCondition<FindInfoCondition>(new object[]{this.Npc.Data, 
				interest
			});
		}
		return interest != null;
	}

	private bool CheckInterests(NPCAction action)
	{
		NPCInterest interest = NpcDossier.CheckInterests(this.Npc, action);
		if (interest != null)
		{
			this.m_Interests.Add(new DossierInterest(interest, action, this.unreadInterests, true));
			BehaviourSingleton<Funds>.instance.AddDossierSP(BalanceSingleton<GameSettings>.instance.InfoReward);
			BehaviourSingleton<QuestManager>.instance.InvokeCondition<FindInfoCondition>(new object[]{this.Npc.Data, 
				interest
			});
		}
		return interest != null;
	}

	/// <summary>
	/// Compares by object reference rather than by name. An entry whose Action and Item are both
	/// null never matches.
	/// </summary>
	private bool DossierItemCollected(DossierItem item)
	{
		return m_CollectedForbidden.Any((DossierItem i) => (item.Action != null && item.Action == i.Action) || (item.Item != null && item.Item == i.Item));
	}

	/// <summary>
	/// Layout: NPC UID; forbidden count, then action name, item name and badge shown for each
	/// entry; interest count, then five values for each; and, if the version check passes, the
	/// collected count with action and item names. Missing references are written as the string
	/// "null".
	/// </summary>
	public void OnSave(System.Collections.Generic.Queue<object> data)
	{
		data.Enqueue(SaveLoadManager.GetUID(Npc.gameObject));
		data.Enqueue(this.m_ForbiddenList.Count);
		foreach (DossierItem dossierItem in this.m_ForbiddenList)
		{
			data.Enqueue((dossierItem.Action == null) ? "null" : dossierItem.Action.name);
			data.Enqueue((dossierItem.Item == null) ? "null" : dossierItem.Item.name);
			data.Enqueue(dossierItem.badge.shown);
		}
		data.Enqueue(this.m_Interests.Count);
		foreach (DossierInterest dossierInterest in this.m_Interests)
		{
			data.Enqueue(dossierInterest.interest.name);
			data.Enqueue((dossierInterest.action == null) ? "null" : dossierInterest.action.name);
			data.Enqueue((dossierInterest.item == null) ? "null" : dossierInterest.item.name);
			data.Enqueue(dossierInterest.usedInCharacteristic);
			data.Enqueue(dossierInterest.badge.shown);
		}

		if (SaveLoadData.CheckSavesVersion(COLLECTED_SAVE_VERSION))
		{
			data.Enqueue(m_CollectedForbidden.Count);
			foreach (DossierItem dossierItem in m_CollectedForbidden)
			{
				data.Enqueue((dossierItem.Action == null) ? "null" : dossierItem.Action.name);
				data.Enqueue((dossierItem.Item == null) ? "null" : dossierItem.Item.name);
			}
		}
	}
}
