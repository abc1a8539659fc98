/*
 * Shows a report panel for one Npc. UpdateState activates the panel, fills in the name, age and
 * apartment, lists the Npc's dossier forbidden items and adjusts worktable tutorial steps. Item
 * views call SelectItem, which adds items to or removes them from m_Items. The send button and the
 * directive number and date follow that selection. Close animates out, and the OnHidden callback
 * then deactivates the object. Subclasses supply Send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class BaseRaportView : MonoBehaviour
{
	public UnityEngine.UI.Image m_Photo;
	public UnityEngine.UI.Text m_NameText;
	public UnityEngine.UI.Text m_Address;
	public UnityEngine.UI.Text m_Directive;
	public UnityEngine.UI.Text m_DirectiveDate;

	public ListView m_ItemsList;
	public Button m_SendButton;
	public ToggleAnimationController m_AnimationController;

	public Npc Npc { get; private set; }
	protected ObservableList<DossierItem> m_Items = new ObservableList<DossierItem>();

	DossierItem m_SelectedItem;

	public void Awake()
	{
		m_AnimationController.OnHidden += OnHidden;
	}

	/// <summary>
	/// Resets the selection on every call, so reopening the panel for another Npc starts with the
	/// send button disabled and empty directive fields.
	/// </summary>
	public virtual void UpdateState(Npc npc)
	{
		gameObject.SetActive( true );

		Npc = npc;

		m_SelectedItem = null;

		m_NameText.text = npc.GetName() + ", " + npc.Data.Age;
		m_Address.text  = string.Format( LC.T(109), npc.apartment.number );

        var dossier = BehaviourSingleton<Dossier>.instance.GetDossier(npc);       
		// Each row view receives this panel so it can report selection changes back through
		// SelectItem.
		m_ItemsList.SetDataSource(dossier.forbiddenItems, (DossierForbiddenItemView view, DossierItem item) =>
            {
                view.Init(item, this);
            });

        // The send step is offered only when the dossier has forbidden items and the tutorial
        // accepts this Npc; otherwise that step is hidden.
        if(dossier.forbiddenItems.Count() > 0 && WorktableTutorial.instance.CheckNpcDossier(npc))
        {
			WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.OpenReportForbidden);
            WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.ReportSend);
        }
        else
        {
            WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.ReportSend);
        }

		m_Items.Clear();
		UpdateButtonsState();
		UpdateDirectiveInfo(null);
		m_AnimationController.Show( true );
	}

	public void Close()
	{
		m_AnimationController.Show( false );
	}

	/// <summary>
	/// Deactivates immediately without waiting for the hide animation.
	/// </summary>
	public void ForseClose()
	{
		OnHidden();
	}

	public abstract void Send();

	void UpdateButtonsState()
	{
		m_SendButton.interactable = m_Items.Count > 0;
	}

	public void SelectItem( DossierItem item, bool selected )
	{
		if( selected )
		{
			m_Items.Add( item );
		}
		else
		{
			m_Items.Remove( item );
		}

		UpdateButtonsState();

		// On selection the directive shown is the one for the item just added; on deselection it
		// is the one for the last remaining selected item; with no items the fields are cleared.
		if( m_Items.Count > 0 )
			UpdateDirectiveInfo( GetDirective( selected ? item : m_Items.Last() ) );
		else
			UpdateDirectiveInfo( null );
	}

	/// <summary>
	/// Walks published directives in order and returns the first one whose forbidden actions
	/// contain the item's action or whose forbidden objects share the item's object name; null if
	/// none matches.
	/// </summary>
	protected Directive GetDirective( DossierItem item )
	{
        Directive result = null;

        foreach (var directive in BehaviourSingleton<Directives>.instance.publishedDirectives)
		{
            if (item.Action != null)
            {
                var action = directive.ForbiddenActions == null ? null : directive.ForbiddenActions.FirstOrDefault(a => a.Action.Equals(item.Action));
                if (action != null)
                {
                    result = directive;
                    break;
                }
            }
            if(item.Item != null)
            {
                var forbiddenObject = directive.ForbiddenObjects == null ? null : directive.ForbiddenObjects.FirstOrDefault(i => item.Item.name.Equals(i.Object.name));
                if(forbiddenObject != null)
                {
                    result = directive;
                    break;
                }
            }
		}

		return result;
	}

	void UpdateDirectiveInfo( Directive directive )
	{
		m_Directive.text = LC.T(593) + (directive == null ? string.Empty : directive.number.ToString());
		m_DirectiveDate.text = LC.T(594) + (directive == null ? string.Empty : Misc.ToString( directive.Date ));
	}

	void OnHidden()
	{
		gameObject.SetActive( false );
	}
}
