/*
 * Blackmail form where the player drops dossier items and picks an NPC, apartment, directive and
 * date from dropdowns. Show instantiates the prefab and calls Init, which fills the dropdowns and
 * wires every change to UpdateState. Send resolves the NPC by name, runs Check against the chosen
 * values and records the outcome with ReportChecker. Cancelling returns dropped items to their
 * owners' dossiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BlackmailWindow : DropHandler<DossierItem>
{
	public DropdownEx m_NpcList;
	public DropdownEx m_ApartmentsList;
	public DropdownEx m_DirectivesList;
	public DropdownEx m_DatesList;
	public ListView m_ItemsList;
	public Button m_SendButton;
	public Outline m_SelectEffect;
	public GameObject m_DropText;

	public LocalizedText m_PlaceText;
	public WindowOutline m_WindowOutline;

	ObservableList<DossierItem> m_Items = new ObservableList<DossierItem>();

	/// <summary>
	/// The copy takes the prefab's position and sibling index, so it sits where the prefab was laid
	/// out.
	/// </summary>
	public static GameObject Show( Transform parent, GameObject prefab)
	{
		var go = Instantiate( prefab );
		go.transform.SetParent( parent, false );
		go.transform.position = prefab.transform.position;
		go.transform.localScale = Vector3.one;
		go.SetActive( true );
		go.GetComponent< BlackmailWindow >().Init();
		go.transform.SetSiblingIndex( prefab.transform.GetSiblingIndex() );
		go.GetComponent< CloseableWindow >().AddToStack();
		GuiManager.instance.ClearCurrent();
		GuiManager.instance.SelectFirst( GuiManager.FocusState.Middle, false );
		return go;
	}

	void Init()
    {
        foreach (var d in BehaviourSingleton<Directives>.instance.publishedDirectives)
        {
            m_DirectivesList.options.Add(new DropdownEx.OptionData(d.number.ToString()));

            // Several directives can share a date, so a date option is added only if an equal one
            // is not already listed.
            var n = new DropdownEx.OptionData(Misc.ToString(d.Date, false));
            if (!m_DatesList.options.Contains(n))
                m_DatesList.options.Add(n);
        }

		// The place text is formatted once with the paid item's nominal, and localization is told
		// not to overwrite the result.
		var text = string.Format( m_PlaceText.text, BalanceSingleton<GameSettings>.instance.BlackmailPaidItem.Nominal );
		m_PlaceText.localizeAllMatches = false;
        m_PlaceText.text = text;
		m_ItemsList.SetDataSource( m_Items, ( DossierForbiddenItemView view, DossierItem item ) =>
        {
            view.Init( item );
        } );
		var npcs = GetNpcs();
		m_NpcList.options.AddRange( npcs.Select( ( Npc npc ) => new DropdownEx.OptionData( npc.GetName() ) ) );
		m_NpcList.onValueChanged.AddListener( UpdateState );
		m_ApartmentsList.onValueChanged.AddListener( UpdateState );
		m_DirectivesList.onValueChanged.AddListener( UpdateState );
		m_DatesList.onValueChanged.AddListener( UpdateState );
		UpdateState( 0 );
		GuiManager.instance.FocusCenter( m_WindowOutline, true, true );

		// Adding or removing dropped items re-evaluates whether sending is allowed.
		m_Items.ChangedEventT += ( ObservableCollectionEvent _e, DossierItem[] _items ) =>
		{
			UpdateState( 0 );
		};
    }

    /// <summary>
    /// Sending needs a nonzero index in all four dropdowns and at least one dropped item; the
    /// argument is ignored.
    /// </summary>
    public void UpdateState(int val)
	{
		m_SendButton.interactable = m_NpcList.value > 0 
			&& m_ApartmentsList.value > 0 
			&& m_DirectivesList.value > 0 
			&& m_DatesList.value > 0 
			&& m_Items.Count > 0;
    }

    /// <summary>
    /// Cancelling gives every dropped item back to its own Npc's dossier; a successful send leaves
    /// them consumed.
    /// </summary>
    public void Close(bool ok)
	{
		if( !ok )
		{
			foreach( var item in m_Items )
			{
				BehaviourSingleton<Dossier>.instance.GetDossier( item.Npc ).Add( item );
			}
		}
		GetComponent< CloseableWindow >().RemoveFromStack();
		Destroy( gameObject );
		GuiManager.instance.CloseMiddle();
    }

    public void Send()
	{
		// The NPC is matched by display name, so two NPCs with the same name resolve to the first
		// one found.
		var npc = Apartment.GetAllRoomers().FirstOrDefault( ( Npc n ) => n.GetName() == m_NpcList.options[ m_NpcList.value ].text );
		// An NPC that is not a roomer, or not available for a report, is looked up among all scene
		// objects and recorded as a failed blackmail.
		if( npc == null || !BehaviourSingleton<ReportChecker>.instance.AvailableForRaport( npc ) )
		{
			if( npc == null )
			{
				npc = Misc.GetAllObjectsInScene<Npc>().FirstOrDefault( ( Npc n ) => n.GetName() == m_NpcList.options[ m_NpcList.value ].text );
			}
			BehaviourSingleton<ReportChecker>.instance.AddBlackmail( npc, new string[0] { }, false );
			BehaviourSingleton<ReportChecker>.instance.CheckBlackmail( npc, false, false );
		}
		else
		{
			npc.apartment.AddBlackmail( npc );
			// The apartment dropdown's selected index is compared directly with the NPC's
			// apartment number inside Check.
			BehaviourSingleton<ReportChecker>.instance.AddBlackmail( npc, new string[0] { }, Check( m_ApartmentsList.value, int.Parse( m_DirectivesList.captionText.text ), m_DatesList.captionText.text, m_Items, npc ) );
		}

        Close( true );

        BehaviourSingleton<Book>.instance.OpenReportResultsPage();
        BehaviourSingleton<Book>.instance.Show(true);
	}

	/// <summary>
	/// New items go to the top of the list.
	/// </summary>
	protected override void OnDrop( DossierItem item )
	{
		m_Items.Insert( 0, item );
	}

	/// <summary>
	/// The same item cannot be dropped twice.
	/// </summary>
	protected override bool CanDrop( DossierItem item )
	{
		return m_Items.IndexOf( item ) == -1;
	}

	protected override void OnDragEnter()
	{
		if( CanDrop( draggingItem ) )
		{
			m_SelectEffect.enabled = true;
		}
	}

	protected override void OnDragExit()
	{
		m_SelectEffect.enabled = false;
	}

	/// <summary>
	/// Succeeds only when the apartment matches. Any dropped object from the NPC's compromising
	/// list then succeeds at once. Otherwise the directive must exist with the chosen date, and an
	/// item belonging to this NPC must be forbidden by it. A false result from
	/// AddBlackmailedDirective for that directive also turns the result to false.
	/// </summary>
	bool Check( int apartment, int directive, string date, IEnumerable< DossierItem > items, Npc npc )
	{
		if( apartment == npc.apartment.number )
		{
			if( HasCompromat( npc ) )
				return true;

			var dir = BehaviourSingleton<Directives>.instance.publishedDirectives.FirstOrDefault( ( Directive d ) => d.number == directive );
			if( dir == null || !Misc.ToString( dir.Date, false).Equals( date ) )
				return false;
			
			var blackmailed = false;
			foreach( var item in items )
			{
				if( item.Action != null && item.Npc == npc && dir.IsForbidden( item.Action ) )
				{
					blackmailed = true;
					break;
				}
				
				if( item.Item != null && item.Npc == npc && dir.IsForbidden( item.Item ) )
				{
					blackmailed = true;
					break;
				}
			}

			if( blackmailed && !npc.AddBlackmailedDirective( directive ) )
				return false;

			return blackmailed;
		}

		return false;
	}

	/// <summary>
	/// Only object names are compared; the item's owner is not checked here.
	/// </summary>
	bool HasCompromat( Npc npc )
	{
		foreach( var item in m_Items)
		{
			if( item.Item != null && npc.Data.Сompromising.Count( ( InventoryItem i ) => i.name.Equals( item.Item.name ) ) > 0 )
				return true;
		}

		return false;
	}

	/// <summary>
	/// Action3 sends only when the send button is enabled; Action4 cancels and returns the items.
	/// </summary>
	void Update()
	{
		m_DropText.SetActive(m_Items.Count == 0);
		if( InputService.action.Action3.WasPressed )
		{
			if( m_SendButton.interactable )
			{
				Send();
			}
		}
		else if( InputService.action.Action4.WasPressed )
		{
			Close( false );
		}
	}

	/// <summary>
	/// Roomers without an apartment, or in apartment number 0, are left out of the dropdown.
	/// </summary>
	IEnumerable<Npc> GetNpcs()
	{
		return Apartment.GetAllRoomers().Where( ( Npc r ) => r.apartment != null && r.apartment.number != 0 );
	}
}
