/*
 * Registry of the Directive objects under this one. Start collects them, including inactive ones,
 * subscribes to their events and builds a newest-first published list. activeDirectives caches a
 * sorted array of active directives and rebuilds it only after an event sets m_ActivationChanged.
 * The forbidden-item and forbidden-action queries scan that array. Save and load write the counter
 * and then each directive in child order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class Directives : BehaviourSingleton<Directives>, SaveLoadHandler
{
	public int StartNumber = 1;
	private int m_LastNumber;
	public Directive[] directives { get; private set; }
	private Directive[] m_ActiveDirectives = new Directive[0];
	private ObservableList<Directive> m_PublishedDirectives;

	public Badge.Controller unread;

	public event Action<Directive> DirectivePublishedEvent;
	public event Action<Directive> DirectiveCanceledEvent;

	void SaveLoadHandler.OnSave( Queue<object> data )
	{
		// This skip matches the one in OnLoad, so the shared queue stays aligned.
		if ( !gameObject.activeSelf )
			return;

		data.Enqueue( m_LastNumber );
		foreach ( var dir in directives )
		{
			dir.OnSave( data );
		}
	}

	void SaveLoadHandler.OnLoad( Queue<object> data )
	{
		if ( !gameObject.activeSelf )
			return;

		m_LastNumber = (int)data.Dequeue();
		foreach ( var dir in directives )
		{
			dir.OnLoad( data );
		}

		// Directive.OnLoad re-raises ActivatedEvent, which inserts into this list, so the list is
		// cleared and refilled in sorted order.
		m_PublishedDirectives.Clear();
		m_PublishedDirectives.AddRange( activeDirectives() );
	}
	
	string SaveLoadHandler.HandlerID()
	{
		// The type name is appended to the object's UID.
		return SaveLoadManager.GetUID( gameObject ) + GetType();
	}

	private void Awake()
	{
		SaveLoadManager.Handle( this );
	}

	private bool m_ActivationChanged = false;

	private void Start()
	{
		m_LastNumber = StartNumber;
		directives = GetComponentsInChildren<Directive>( true );

		for ( int i = 0; i < directives.Length; ++i )
		{
			var directive = directives[ i ];

			// Turning an inactive object on and off again makes Unity run its Awake once.
			if ( !directive.gameObject.activeSelf )
			{
				directive.gameObject.SetActive( true );
				directive.gameObject.SetActive( false );
			}

			directive.ActivatedEvent += ( dir ) => 
			{
				m_ActivationChanged = true;
				m_PublishedDirectives.Insert( 0, dir );
				if ( DirectivePublishedEvent != null ) DirectivePublishedEvent( dir ); 
			};

			directive.CanceledEvent += ( dir ) =>
			{
				m_ActivationChanged = true;
				if ( DirectiveCanceledEvent != null ) DirectiveCanceledEvent( dir ); 
			};

			directive.CancelDirectivesEvent += ( dirs ) =>
			{
				m_ActivationChanged = true;
				for ( int j = 0; j < dirs.Length; ++j )
				{
					var name = dirs[ j ];
					// Names are matched against stateName. An unknown name is logged and skipped.
					var d = directives.FirstOrDefault( (dd) => dd.stateName == name );
					if ( d == default( Directive ) )
					{
						Debug.LogError( "Wrong id for canceled directive " + name );
					}
					else
					{
						d.Cancel();
					}
				}

			};
		}

		// m_ActivationChanged starts false, so this adds the empty cached array unless an event
		// has already fired.
		m_PublishedDirectives = new ObservableList<Directive>();
		m_PublishedDirectives.AddRange( activeDirectives() );
	}

	public Directive[] activeDirectives()
	{
		if ( m_ActivationChanged )
		{
			m_ActivationChanged = false;
			m_ActiveDirectives = directives.Where( d => d.active).ToArray();
			Array.Sort<Directive>( m_ActiveDirectives, ( d1, d2 ) =>
			{
				// This sorts by number in descending order, e.g. numbers 3,1,2 become 3,2,1,
				// newest first, matching the Insert(0) on activation.
				return d2.number - d1.number;
			} );
		}
		return m_ActiveDirectives;
	}

	public bool IsItemForbidden( InventoryItemBase item ) 
	{
		// Items are matched by name here, not through Compare as in Directive.IsForbidden.
		return this.activeDirectives().Where( d => d.ForbiddenObjects != null ).SelectMany( d => d.ForbiddenObjects).Any(  o => o.Object.name.Equals( item.name ) );
	}

	public bool IsActionForbidden( NPCAction action )
	{
		var name = action.name;
		var directives = activeDirectives();
		for (int i = 0; i < directives.Length; ++i) 
		{
			var actions = directives[i].ForbiddenActions;
			for ( int j = 0; actions != null && j < actions.Length; ++j)
			{
				if ( name.Equals( actions[j].Action.name ) ) 
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public IObservableCollection<Directive> publishedDirectives
	{
		get
		{
			return m_PublishedDirectives;
		}
	}

	public int GenerateNextNumber()
	{
		// Post-increment: with StartNumber 1 the first call returns 1 and leaves the counter at 2.
		return m_LastNumber++;
	}
	public InventoryItemBase[] GetForbiddenItems()
	{
		// Distinct keeps one copy of an item forbidden by several directives.
		return activeDirectives().Where( d => d.ForbiddenObjects != null ).SelectMany( d => d.ForbiddenObjects).Select( o => o.Object).Distinct().ToArray();
	}
}
