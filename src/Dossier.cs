/*
 * Keeps one NpcDossier per Npc, created on first lookup, and saves them as a count followed by
 * each dossier's own data. DossierInterest and DossierItem pair an item or action with an unread
 * badge nested under a parent badge.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public sealed class Dossier : BehaviourSingleton<Dossier>, SaveLoadHandler
{
	public Badge.Controller unread;
	private readonly List<NpcDossier> m_Dossiers = new List<NpcDossier>();

	void SaveLoadHandler.OnSave( Queue<object> data )
	{
		data.Enqueue( m_Dossiers.Count );
		foreach ( var d in m_Dossiers )
		{
			d.OnSave( data );
		}
	}

	void SaveLoadHandler.OnLoad( Queue<object> data )
	{
		m_Dossiers.Clear();
		int count = (int)data.Dequeue();
		// The loop runs count times, e.g. a saved 2 reads two dossiers. Each NpcDossier
		// constructor takes its own values from the queue.
		while ( count-- > 0 )
		{
			m_Dossiers.Add(  new NpcDossier( data, this ) );
		}
	}
	
	string SaveLoadHandler.HandlerID()
	{
		return SaveLoadManager.GetUID( gameObject );
	}

	private void Awake()
	{
		SaveLoadManager.Handle( this );
	}

	/// <summary>
	/// A null npc returns null. Otherwise the list is searched by reference, and a new dossier is
	/// added if none is found.
	/// </summary>
	public NpcDossier GetDossier( Npc npc )
	{
		if ( npc == null )
			return null;

		NpcDossier dossier = null;
		for ( int i = 0; i < m_Dossiers.Count; ++i )
		{
			if ( m_Dossiers[i].Npc == npc )
			{
				dossier = m_Dossiers[ i ];
				break;
			}
		}

		if ( dossier == null )
		{
			dossier = new NpcDossier( npc, this );
			m_Dossiers.Add( dossier );
		}

		return dossier;
	}

	public bool AddItem( Npc npc, InventoryItemBase item )
	{
		// npc must not be null, since GetDossier returns null for it.
		return GetDossier( npc ).AddItem( item );
	}

	public bool AddAction( Npc npc, NPCAction action )
	{
		return GetDossier( npc ).AddAction( action );
	}

	public void Remove( Npc npc )
	{
		// Does nothing when the NPC has no dossier.
		var d = m_Dossiers.FirstOrDefault( ( dossier ) => dossier.Npc == npc );
		if ( d != null )
		{
			m_Dossiers.Remove( d );
		}
	}
}

public sealed class DossierInterest
{
	public readonly Badge.Controller badge;
	public bool usedInCharacteristic;

	/// <summary>
	/// Each constructor sets either item or action and leaves the other null.
	/// </summary>
	public DossierInterest( NPCInterest _interest, InventoryItemBase _item, Badge.Controller parent, bool unread = true ) 
	{
		interest = _interest;
		item = _item;
		badge = new Badge.Controller( parent, unread );
	}

	public DossierInterest( NPCInterest _interest, NPCAction _action, Badge.Controller parent, bool unread = true ) 
	{
		interest = _interest;
		action = _action;
		badge = new Badge.Controller( parent, unread );
	}
	public NPCInterest interest { get; private set; }
	public InventoryItemBase item { get; private set; }
	public NPCAction action { get; private set; }
}

public sealed class DossierItem
{
	public DossierItem( InventoryItemBase item, Npc npc, Badge.Controller parent, bool unread = true ) 
	{
		Item = item;
		this.Npc = npc;
		
		badge = new Badge.Controller( parent, unread );
	}
	public DossierItem( NPCAction action, Npc npc, Badge.Controller parent, bool unread = true ) 
	{
		Action = action;
		this.Npc = npc;
		
		badge = new Badge.Controller( parent, unread );
	}
	/// <summary>
	/// Copies only the action or item. badge and Npc stay unset.
	/// </summary>
	public DossierItem( DossierInterest interest)
	{
		if ( interest.action != null )
			Action = interest.action;
		if ( interest.item != null )
			Item = interest.item;
	}

	public readonly Badge.Controller badge;
	public NPCAction Action { get; private set; }
	public InventoryItemBase Item { get; private set; }
	public Npc Npc { get; private set; }
}
