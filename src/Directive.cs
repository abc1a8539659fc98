/*
 * A state in a BehaviourMachine graph that publishes one directive. When it runs, LateUpdate
 * stamps the current day and a sequence number, applies per-temperament mood and patriotism
 * changes to settler NPCs, raises the activation and cancel-others events, marks itself active
 * with an unread badge, then sends FINISHED. Cancel deactivates it and raises CanceledEvent.
 * OnSave and OnLoad write and read its state in a fixed order, and loading re-raises the events so
 * listeners rebuild their view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BehaviourMachine;
using UnityEngine;

public sealed class Directive : fiStateBehaviour
{
	public class NpcEffect
	{
		public int Sanguine;
		public int Phlegmatic;
		public int Holeric;
		public int Melancholic;
	}
	public class ForbiddenObject
	{
		public InventoryItemBase Object;
	}

	public class ForbiddenAction
	{
		public NPCAction Action;
	}

	public string Text = string.Empty;
	public event System.Action<Directive> ActivatedEvent;
	public event System.Action<Directive> CanceledEvent;
	public event System.Action<string[]> CancelDirectivesEvent;

	public NpcEffect MoodEffect;
	public NpcEffect PatriotismEffect;
	public int MoneyPenalty;
	public float TrustPenalty;

	public ForbiddenObject[] ForbiddenObjects;
	public ForbiddenAction[] ForbiddenActions;

	public string[] CancelDirectives;

	[HideInInspector]
	public int start_day { get; private set; }
	[HideInInspector]
	public bool active { get; private set; }
	[HideInInspector]
	public bool canceled { get; private set; }
	[HideInInspector]
	public int number { get; private set; }
	[NonSerialized]
	public Badge.Controller unread;

	/// <summary>
	/// active is cleared before CanceledEvent fires, so listeners that rebuild the active list
	/// already leave this directive out.
	/// </summary>
	public void Cancel()
	{
		active = false;
		if ( unread != null )
			unread.Hide();
		canceled = true;

		if ( CanceledEvent != null )
			CanceledEvent( this );
	}

	public DateTime Date
	{
		get
		{
			return TimeManager.instance.GetDate( start_day );
		}
	}

	public bool IsForbidden( InventoryItemBase item ) 
	{
		// A null ForbiddenObjects array returns false.
		for ( int i = 0; ForbiddenObjects != null && i < ForbiddenObjects.Length; ++i) 
		{
			if ( ForbiddenObjects[i].Object.Compare( item ) ) 
			{
				return true;
			}
		}
		return false;
	}

	public bool IsForbidden( NPCAction action ) {
		for ( int i = 0; ForbiddenActions != null && i < ForbiddenActions.Length; ++i) 
		{
			if ( ForbiddenActions[i].Action.Equals( action ) ) 
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// OnValidate adds a FINISHED transition when the state has none, so the SendEvent at the end
	/// of LateUpdate has a transition to take.
	/// </summary>
	public override void OnValidate()
	{
		base.OnValidate();
		base.color = StateColor.Yellow;

		if ( transitions.Length == 0 )
		{
			AddTransition( GlobalBlackboard.FINISHED );
		}
	}

	/// <summary>
	/// Every run overwrites start_day and takes a fresh number from Directives. For example, a
	/// Holeric settler with MoodEffect.Holeric = -5 and PatriotismEffect.Holeric = 2 gets
	/// ChangeMood(-5) and ChangePatriotism(2).
	/// </summary>
	public void LateUpdate()
	{
		start_day = TimeManager.instance.day;
		number = Directives.instance.GenerateNextNumber();

		var npcs = FindObjectsOfType<Npc>();
		if ( npcs != null )
		{
			foreach ( var npc in npcs )
			{
				// Non-settler NPCs get no change.
				if ( !npc.Settler )
					continue;

				float mood = 0;
				float patriotism = 0;
				// An NpcType Id outside the four cases leaves both changes at zero. MoodEffect and
				// PatriotismEffect must be set for any settler.
				switch ( npc.NpcType.Id )
				{
				case NPCType.NPCTypes.Holeric:
					mood += MoodEffect.Holeric;
					patriotism += PatriotismEffect.Holeric;
					break;
				case NPCType.NPCTypes.Melancholic:
					mood += MoodEffect.Melancholic;
					patriotism += PatriotismEffect.Melancholic;
					break;
				case NPCType.NPCTypes.Phlegmatic:
					mood += MoodEffect.Phlegmatic;
					patriotism += PatriotismEffect.Phlegmatic;
					break;
				case NPCType.NPCTypes.Sanguine:
					mood += MoodEffect.Sanguine;
					patriotism += PatriotismEffect.Sanguine;
					break;
				}

				npc.ChangeMood( mood );
				npc.ChangePatriotism( patriotism );
			}
		}

		if ( ActivatedEvent != null )
			ActivatedEvent( this );

		if ( CancelDirectivesEvent != null && CancelDirectives != null && CancelDirectives.Length > 0 )
			CancelDirectivesEvent( CancelDirectives );

		// The badge is created only on the first activation and starts shown under the shared
		// Directives badge.
		if ( !active )
		{
			active = true;
			unread = new Badge.Controller( Directives.instance.unread, true );
		}

		SendEvent( GlobalBlackboard.FINISHED );
	}

	/// <summary>
	/// The six values go in a fixed order, and OnLoad reads them back in that same order. The
	/// unread flag is true only when the directive is active and its badge is still shown.
	/// </summary>
	public void OnSave( Queue<object> data )
	{
		data.Enqueue( enabled );
		data.Enqueue( start_day );
		data.Enqueue( active);
		data.Enqueue( canceled);
		data.Enqueue( number );

		var senseUnread = false;

		if ( unread != null )
		{
			senseUnread = active && unread.shown;
		}
		
		data.Enqueue( senseUnread );
	}

	public void OnLoad( Queue<object> data )
	{
		enabled = (bool)data.Dequeue();
		start_day = (int)data.Dequeue();
		active = (bool)data.Dequeue();
		canceled = (bool)data.Dequeue();
		number = (int)data.Dequeue();
		var senseUnread = (bool)data.Dequeue();

		// Re-raising the events lets Directives rebuild its lists. The badge is recreated with its
		// saved shown state.
		if ( active )
		{
			if ( ActivatedEvent != null )
				ActivatedEvent( this );

			unread = new Badge.Controller( Directives.instance.unread, senseUnread );
		}

		if ( canceled )
		{
			if ( CanceledEvent != null )
				CanceledEvent( this );
		}
	}
}
