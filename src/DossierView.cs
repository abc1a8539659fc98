/*
 * Displays the dossier of one NPC: header fields, lists of forbidden evidence and interests, tab
 * badges, tutorial steps and the buttons that open the report, blackmail and characteristic child
 * windows. UpdateState must be called first, because it sets Npc and the cached dossier that the
 * other methods and Update rely on, and then activates the view. While the view is active, Update
 * closes it through Back once the NPC has no apartment or is no longer among its roomers. The
 * close button is hidden while a child window is showing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public sealed class DossierView : MonoBehaviour
{
  public GameObject m_Index;

  public Image m_Photo;
  public Text m_NameText;
  public Text m_Job;
  public Text m_Address;
  public ListView m_ForbiddenList;
  public ListView m_Interests;

  public CharacteristicView m_CharacteristicView;
  public RaportView m_RaportView;
  public BlackmailView m_BlackmailView;

  public TabPage m_InterestsTab;
  public TabPage m_ForbeddenTab;
  public GameObject m_OpenBlackmailButton;
  public GameObject m_InterestsTabHeader;

  public GameObject m_OpenRaportButton;
  public GameObject m_CloseButton;
  public Button m_CheatButton;
  public WindowOutline m_WindowOutline;

  private NpcDossier m_NpcDossier;

  public Npc Npc { get; private set; }

  public void Awake()
  {
    SubscribeChild(m_CharacteristicView.gameObject);
    SubscribeChild(m_RaportView.gameObject);
    SubscribeChild(m_BlackmailView.gameObject);
    m_ForbeddenTab.OnSelected.AddListener(OnForbiddenSelected);
  }

  /// <summary>
  /// The tutorial steps switch only when the dossier holds forbidden items and the tutorial accepts
  /// this NPC; otherwise the forbidden-report step is hidden.
  /// </summary>
  public void OnForbiddenSelected(TabPage page)
  {
    if (m_NpcDossier.forbiddenItems.Any() && WorktableTutorial.instance.CheckNpcDossier(Npc))
    {
      WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.OpenReport);
      WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.OpenReportForbidden);
    }
    else
    {
      WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.OpenReportForbidden);
    }
  }

  public void UpdateState(Npc npc)
  {
    // A null NPC leaves the view and all its state unchanged.
    if (npc == null)
    {
      return;
    }

    Npc = npc;

    m_Index.SetActive(false);

    m_Photo.sprite = npc.Data.Photo;
    m_NameText.text = npc.GetName()+", "+npc.Data.Age;
    m_Job.text = npc.Job.SreId;
    m_Address.text = string.Format(LC.T(109), npc.apartment.number);
    
    // Cached for OnForbiddenSelected and RemoveItem, which read it without fetching it again.
    m_NpcDossier = BehaviourSingleton<Dossier>.instance.GetDossier(npc);

    m_ForbiddenList.SetDataSource(m_NpcDossier.forbiddenItems,
      (DossierForbiddenItemView view, DossierItem item) =>
      {
        view.Init(item);
      }
    );
    
    m_Interests.SetDataSource(m_NpcDossier.interests,
      (DossierInterestView view, DossierInterest i) =>
      {
        view.Init(i);
      }
    );

    if (m_NpcDossier.forbiddenItems.Any() && WorktableTutorial.instance.CheckNpcDossier(Npc))
    {
      WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.OpenDossier);
      WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.OpenReport);
      WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.OpenReportForbidden);
    }
    else
    {
      WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.OpenReport);
      WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.OpenReportForbidden);
    }

    // These checks read m_ForbiddenList.Length, so they must run after the list is bound above;
    // the blackmail button is shown only for apartment numbers other than 0 and is enabled only if
    // evidence is listed.
    m_OpenBlackmailButton.GetComponent<Button>().interactable = CanOpenBlackmail(npc);
    m_OpenBlackmailButton.SetActive(AvailableForBlackmail(npc));
    m_OpenRaportButton.GetComponent<Button>().interactable = CanOpenRaport(npc);

    if (m_InterestsTab.m_Badge != null)
    {
      m_InterestsTab.m_Badge.controller = m_NpcDossier.unreadInterests;
    }

    if (m_ForbeddenTab.m_Badge != null)
    {
      m_ForbeddenTab.m_Badge.controller = m_NpcDossier.unreadForbidden;
    }

    // The same apartment rule decides whether the interests tab can be used; ShowTab also selects
    // the matching tab and resets its badge.
    if (AvailableForCharacteristic(npc))
    {
      ShowTab(true);
      m_InterestsTab.m_Button.enabled = true;
      m_InterestsTabHeader.SetActive(true);
    } 
    else 
    {
      ShowTab(false);
      m_InterestsTab.m_Button.enabled = false;
      m_InterestsTabHeader.SetActive(false);

    }

    gameObject.SetActive(true);

    // Removing the old listeners first keeps a single handler even though UpdateState runs each
    // time a dossier is opened; the handler reads Npc when clicked, so it acts on the NPC shown at
    // that moment.
    m_CheatButton.onClick.RemoveAllListeners();
    m_CheatButton.onClick.AddListener(
      () => {
        // Adds every forbidden object and action of the first directive, treating null arrays as
        // empty, then every item and action from the NPC's interests.
        foreach (Directive.ForbiddenObject f in BehaviourSingleton<Directives>.instance.directives[0].ForbiddenObjects ?? new Directive.ForbiddenObject[0])
          BehaviourSingleton<Dossier>.instance.AddItem(Npc, f.Object);

        foreach (Directive.ForbiddenAction a in BehaviourSingleton<Directives>.instance.directives[0].ForbiddenActions ?? new Directive.ForbiddenAction[0])
          BehaviourSingleton<Dossier>.instance.AddAction(Npc, a.Action);

        foreach (NPCInterest interest in Npc.Data.Interests)
        {
          foreach (InventoryItem item in interest.InventoryItems)
          {
            BehaviourSingleton<Dossier>.instance.AddItem(Npc, item);
          }
          foreach (NPCAction action in interest.Actions)
          {
            BehaviourSingleton<Dossier>.instance.AddAction(Npc, action);
          }
        }
      }
    );

    if (InputService.IsGamepad())
      GuiManager.instance.FocusRight(m_WindowOutline, false, true);
  }

  public void RemoveItem(DossierItem draggingItem)
  {
    // Removes the item from the cached dossier, so UpdateState must have run first.
    m_NpcDossier.Remove(draggingItem);
  }

  public void Back()
  {
    gameObject.SetActive(false);
    m_Index.SetActive(true);
    if (InputService.IsGamepad())
      GuiManager.instance.CloseRight(false);
    m_CloseButton.SetActive(true);

    // The child windows are closed too, so none stays open over the index.
    m_CharacteristicView.ForceClose();
    m_BlackmailView.ForseClose();
    m_RaportView.ForseClose();
  }

  public void ShowCharacteristicDisabledMessage()
  {
    MessageBox.Show(LC.T(14020));
  }

  public void OpenCharacteristic()
  {
    var npcDossier = BehaviourSingleton<Dossier>.instance.GetDossier(Npc);
    // The characteristic tutorial advances only while some interest is not yet used and the
    // tutorial accepts this NPC.
    if (npcDossier.interests.Any(i => !i.usedInCharacteristic) 
      && WorktableTutorial.instance.CheckNpcKlausDossier(Npc))
    {
      WorktableTutorial.instance.DisableCharacteristicStep(WorktableTutorial.Steps.FoundEvidence);
      WorktableTutorial.instance.EnableCharacteristicStep(WorktableTutorial.Steps.SendCharacteristic);
    }
    else 
    {
      WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.SendCharacteristic);
    }

    m_CharacteristicView.gameObject.SetActive(true);
    m_CharacteristicView.UpdateState(Npc);
  }

  public void OpenRaport()
  {
    m_RaportView.UpdateState(Npc);
  }

  public void OpenInfo()
  {
    MessageBox.Show(Npc.Data.Description);
  }

  public void OpenBlackmail()
  {
    m_BlackmailView.UpdateState(Npc);
  }

  private void Update()
  {
    // Keeps the cheat button's visibility in step with the Cheats object, changing it only when
    // the state differs.
    var cheats = BehaviourSingleton<Cheats>.instance != null && BehaviourSingleton<Cheats>.instance.gameObject.activeSelf;
    if (m_CheatButton.gameObject.activeSelf != cheats)
    {
      m_CheatButton.gameObject.SetActive(cheats);
    }

    var apartment = Npc.apartment;
    // Once the NPC has left its apartment, the dossier closes itself.
    if (apartment == null || !apartment.roomers.Contains(Npc))
    {
      Back();
    }
  }

  private void OnEnable()
  {
    if (m_WindowOutline)
    {
      // Subscribed on enable and removed on disable, so a gamepad close calls Back only while this
      // view is shown.
      m_WindowOutline.OnGamepadClose += Back;
    }
  }

  private void OnDisable()
  {
    if (m_WindowOutline)
    {
      m_WindowOutline.OnGamepadClose -= Back;
    }
  }

  public void ShowTab(bool interests)
  {
    if (m_InterestsTab.m_Badge != null)
    {
      // The badge of the selected tab is made transparent and the other badge opaque; then the
      // selected tab's badge controller is reset.
      m_InterestsTab.m_Badge.transparent = interests;
    }

    if (m_ForbeddenTab.m_Badge != null)
    {
      m_ForbeddenTab.m_Badge.transparent = !interests;
    }     
    
    if (interests) 
    {
      m_InterestsTab.SetSelected();
      if (m_InterestsTab.m_Badge != null && m_InterestsTab.m_Badge.controller != null)
      {
        m_InterestsTab.m_Badge.controller.Reset();
      }
    } 
    else 
    {
      m_ForbeddenTab.SetSelected();
      if (m_ForbeddenTab.m_Badge != null && m_ForbeddenTab.m_Badge.controller != null)
      {
        m_ForbeddenTab.m_Badge.controller.Reset();
      }
    }
  }

  private void SubscribeChild(GameObject child)
  {
    var controller = child.GetComponent<ToggleAnimationController>();
    controller.OnStartShow += OnOpenChildWindow;
    controller.OnHidden += OnCloseChildWindow;
  }

  private void OnOpenChildWindow()
  {
    m_CloseButton.SetActive(false);
  }

  private void OnCloseChildWindow()
  {
    m_CloseButton.SetActive(true);
  }

  private bool AvailableForBlackmail(Npc npc)
  {
    return npc.apartment.number != 0;
  }

  private bool AvailableForCharacteristic(Npc npc)
  {
    return npc.apartment.number != 0;
  }

  private bool CanOpenRaport(Npc npc)
  {
    // A report also needs the ReportChecker to accept the NPC; blackmail needs only listed
    // evidence.
    return npc != null && BehaviourSingleton<ReportChecker>.instance.AvailableForRaport(npc) && m_ForbiddenList.Length > 0;
  }

  private bool CanOpenBlackmail(Npc npc)
  {
    return npc != null && m_ForbiddenList.Length > 0;
  }
}
