/*
 * Saves and restores the enabled state of a searchable prop, an NPC and their two colliders, and
 * does so only when an Npc is assigned.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UniqueId))]
public class SaveLoadAgitMachine : MonoBehaviour, SaveLoadHandler
{
	public SearchableProps Props;
	public BoxCollider PropsCollider;
	public Npc Npc;
	public BoxCollider NpcCollider;

	void SaveLoadHandler.OnLoad(Queue<object> data)
	{
		// Reads only when at least four entries remain, so a save without the four flags leaves
		// the components as they are.
		if (Npc && data.Count > 3)
		{
			Props.enabled = (bool)data.Dequeue();
			PropsCollider.enabled = (bool)data.Dequeue();
			Npc.enabled = (bool)data.Dequeue();
			NpcCollider.enabled = (bool)data.Dequeue();
		}
	}

	void SaveLoadHandler.OnSave(Queue<object> data)
	{
		if(Npc)
		{
			data.Enqueue(Props.enabled);
			data.Enqueue(PropsCollider.enabled);
			data.Enqueue(Npc.enabled);
			data.Enqueue(NpcCollider.enabled);
		}
	}

	string SaveLoadHandler.HandlerID()
	{
		return SaveLoadManager.GetUID(gameObject);
	}
}
