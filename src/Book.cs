/*
 * Drives the in-game book window, with its tabs for quests, directives, dossier, report results,
 * bills and economics, its open and close animation, and the tutorial steps tied to opening it.
 * Awake gives each tab a badge controller parented to the book's own badge and hands that same
 * controller to the matching singleton as its unread marker. Start builds the dossier index, binds
 * the quest lists and registers tab handlers. Several pages are bound lazily: report results on
 * first selection, economics on first open, and the directives list on the first Update. Show is
 * the one entry for opening and closing, and it is gated by m_Closed, which only OnShow and
 * OnClose change.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed class Book : BehaviourSingleton<Book> {
    [Header("Quests")] public ListView m_ActiveQuestsList;
    public ListView m_InactiveQuestsList;
    public TabPage m_QuestsPage;
    public Animator m_QuestsButtonAnimator;

    [Header("Directives")] public ListView m_DirectivesList;
    public TabPage m_DirectivesPage;

    [Header("Dossier")] public ListView m_DossierApartmentsList;
    public DossierView m_Dossier;
    public GameObject m_DossierIndex;
    public TabPage m_DossierPage;

    [Header("Reports")] public ListView m_ReportResults;
    public TabPage m_ReportResultsPage;
    public Animator m_ReportResultsButtonAnimator;

    [Header("Bills")] public ListView m_Bills;
    public TabPage m_BillsPage;
    public Animator m_BillsButtonAnimator;

    [Header("Economics")] public TabPage m_EconomicsPage;
    public DayStatisticsView m_DayStatistics;

    [Header("Other")] public Animator m_Animator;
    public Toggle m_Toggle;
    public AudioSource m_BookAudio;
    public Animator m_OpenButtonAnimator;
    /// <summary>
    /// True while the book is open as far as Show is concerned; it is set only inside Show's
    /// guarded block.
    /// </summary>
    public bool Shown { get; set; }

    public Badge m_Badge;

    public GameObject m_Blackout;

    public GameObject m_ButtonsGroup;
    public GameObject m_ButtonsAnimationsGroup;

    private Apartment[] m_Apartments;
    /// <summary>
    /// One-shot flags so each page's data source is bound once, on first use.
    /// </summary>
    private bool m_ReportResultsInitialized;
    private bool m_DossierInitialized;
    private bool m_EconimicsInitialized;
    private bool m_BillsInitialized;
    private bool m_Init;
    /// <summary>
    /// Starts true. Show acts only when the requested state equals this flag, so opening needs a
    /// prior OnClose and closing needs OnShow to have run.
    /// </summary>
    private bool m_Closed = true;

    private TabPage[] m_TabPages;

    public WindowOutline m_WindowOutline;

    private void Awake() {
        // Root badge controller with no parent; the per-tab controllers below use it as their
        // parent.
        m_Badge.controller = new Badge.Controller(null, false);

        // The chained assignment makes the tab's badge and the Dossier singleton's unread marker
        // one and the same controller object.
        m_DossierPage.m_Badge.controller = BehaviourSingleton<Dossier>.instance.unread = new Badge.Controller(m_Badge.controller, false);
        m_ReportResultsPage.m_Badge.controller = BehaviourSingleton<ReportChecker>.instance.unread = new Badge.Controller(m_Badge.controller, false);
        m_DirectivesPage.m_Badge.controller = BehaviourSingleton<Directives>.instance.unread = new Badge.Controller(m_Badge.controller, false);
        m_BillsPage.m_Badge.controller = BehaviourSingleton<BillChecker>.instance.unread = new Badge.Controller(m_Badge.controller, false);
    }

    private void Start() {
        m_Apartments = Apartment.GetAllApartments();

        BehaviourSingleton<QuestManager>.instance.QuestUnlockedEvent += q => {
            if (q.ShowInBook) {
                OnAddQuest();
            }
        };

        
        // The list is cleared first, so it ends up with exactly one DossierApartmentInfo per
        // visible apartment.
        m_DossierApartmentsList.Clear();
        foreach (Apartment apartment in m_Apartments.Where(aa => aa.m_Settings.m_Visible)) {
            m_DossierApartmentsList.CreateItem<DossierApartmentInfo>().SetApartment(apartment);
        }

        var viewControllers = GetComponents<GroupedQuestViewsController>();
        // FirstOrDefault gives null when no component has the matching flag, and the view
        // delegates below call into these controllers.
        GroupedQuestViewsController activeViewsController = viewControllers.FirstOrDefault(vc => vc.ActiveQuests);
        GroupedQuestViewsController inactiveViewsController = viewControllers.FirstOrDefault(vc => !vc.ActiveQuests);

        m_ActiveQuestsList.SetDataSource<QuestView, Quest>(BehaviourSingleton<QuestManager>.instance.activeQuests,
            delegate(QuestView questView, Quest quest) {
                activeViewsController.CreateOrUpdateQuestView(questView, quest, quest.ShowInBook);
            }, true);
        m_InactiveQuestsList.SetDataSource<QuestView, Quest>(BehaviourSingleton<QuestManager>.instance.inactiveQuests,
            delegate(QuestView questView, Quest quest) {
                inactiveViewsController.CreateOrUpdateQuestView(questView, quest, quest.ShowInBook);
            }, true);

        BehaviourSingleton<Directives>.instance.DirectivePublishedEvent += OnDirectiveAdded;

        // Report results are bound on the first selection only, but every selection hides the
        // unread marker of each result that has one.
        m_ReportResultsPage.OnSelected.AddListener(delegate {
            if (!m_ReportResultsInitialized) {
                m_ReportResultsInitialized = true;
                m_ReportResults.SetDataSource<ReportResultView, ReportResult>(BehaviourSingleton<ReportChecker>.instance.reportResults,
                    (resultView, result) => resultView.Init(result));
            }

            foreach (ReportResult result in BehaviourSingleton<ReportChecker>.instance.reportResults) {
                if (result.unread != null) {
                    result.unread.Hide();
                }
            }
        });
        m_DossierPage.OnSelected.AddListener(delegate {
            // On the first visit the page opens on the apartment index, not on a single npc
            // dossier.
            if (!m_DossierInitialized) {
                m_DossierInitialized = true;
                m_Dossier.gameObject.SetActive(false);
                m_DossierIndex.SetActive(true);
            }

            var child = m_DossierPage.transform.FindChild("back/npc_dossier").gameObject;
        });

        m_DossierPage.OnDeselected.AddListener(OnDossierPageDeselected);
        m_ReportResultsPage.OnDeselected.AddListener(OnReportResultDeselected);

        // Every selection hides the unread marker of each currently active directive.
        m_DirectivesPage.OnSelected.AddListener(page => {
            foreach (Directive item in BehaviourSingleton<Directives>.instance.activeDirectives()) {
                item.unread.Hide();
            }
        });
        // Unity's bool conversion makes this false when the bills page is unassigned or destroyed.
        // The listener rebinds the bill list and clears unread markers on every selection.
        if (!m_BillsInitialized && m_BillsPage) {
            m_BillsInitialized = true;
            m_BillsPage.OnSelected.AddListener(page => {
                // Each bill view gets a callback that pays that specific bill through BillChecker.
                m_Bills.SetDataSource<BillView, BillChecker.Bill>(BehaviourSingleton<BillChecker>.instance.bills, (view, bill) => view.Init(bill, () => BehaviourSingleton<BillChecker>.instance.PayBill(bill)));

                foreach (BillChecker.Bill billInfo in BehaviourSingleton<BillChecker>.instance.bills) {
                    billInfo.Unread.Hide();
                }
            });
        }

        // Without includeInactive, only TabPage children active at this moment are collected.
        m_TabPages = GetComponentsInChildren<TabPage>();
    }

    private void Init() {
        // Called from every Update, but the flag limits the directives list binding to the first
        // frame.
        if (!m_Init) {
            m_DirectivesList.SetDataSource<DirectiveView, Directive>(
                BehaviourSingleton<Directives>.instance.publishedDirectives, (directiveView, directive) => directiveView.UpdateState(directive));
            m_Init = true;
        }
    }

    public void OnClickApartmentIndex(Npc npc) {
        // When the tutorial accepts this npc, the characteristic tutorial moves from the
        // open-dossier step to the found-evidence step. Otherwise the found-evidence step is
        // hidden. The dossier view shows the npc in both cases.
        if (WorktableTutorial.instance.CheckNpcKlausDossier(npc)) {
            WorktableTutorial.instance.DisableCharacteristicStep(WorktableTutorial.Steps.OpenDossierCharacteristic);
            WorktableTutorial.instance.EnableCharacteristicStep(WorktableTutorial.Steps.FoundEvidence);
        }
        else
            WorktableTutorial.instance.HideStep(WorktableTutorial.Steps.FoundEvidence);
        m_Dossier.UpdateState(npc);
    }

    public void OpenQuestsPage() {
        Show(true);
        m_QuestsPage.SetSelected();

        ShowButtonsGroup(false);
    }
    public void OpenQuestsPage(Quest quest, bool isGroup) {
        ShowButtonsGroup(false);
        OpenQuestsPage();

        // Selection runs in a coroutine so the quest views are searched after the page has been
        // opened.
        StartCoroutine(SelectQuest(quest, isGroup));
    }

    IEnumerator SelectQuest(Quest quest, bool isGroup) {
        // Realtime wait, unaffected by Time.timeScale; the views are looked up only after 0.2 s of
        // unscaled time.
        yield return new WaitForSecondsRealtime(0.2f);

        if (quest.ShowInBook) {
            MoveableScrollRect scroll = m_QuestsPage.GetComponentInChildren<MoveableScrollRect>();
            // For a group, any view whose first quest shares the group id matches; otherwise the
            // first quest must equal this quest. Only active views are searched.
            QuestView questView = m_QuestsPage.GetComponentsInChildren<QuestView>().FirstOrDefault(v => isGroup ? v.Quests[0].GroupId.Equals(quest.GroupId) : v.Quests[0].Equals(quest));
            if (questView != null) {
                scroll.CenterOnItem(questView.GetComponent<RectTransform>());
                questView.GetComponent<ItemHighlightingEffect>().ShowSelectionEffect();
            }
        }
    }

    public void OpenDossierPage(bool show_interests = true) {
        Show(true);
        m_DossierPage.SetSelected();
        // show_interests is passed straight to the dossier view to pick which tab it shows.
        m_Dossier.ShowTab(show_interests);
    }

    public void OpenDossierPage(Apartment apartment) {
        OpenDossierPage();
        // Only active index rows are searched. When none holds this apartment, the page opens
        // without a highlight.
        DossierApartmentInfo dossierApartmentInfo = m_DossierPage.GetComponentsInChildren<DossierApartmentInfo>().FirstOrDefault(
            v => {
                return v.GetApartment().Equals(apartment);
            });
        if (dossierApartmentInfo != null) {
            dossierApartmentInfo.GetComponent<ItemHighlightingEffect>().ShowSelectionEffect();
        }
    }

    public void OpenDirectivesPage() {
        Show(true);
        m_DirectivesPage.SetSelected();
    }

    public void OpenReportResultsPage() {
        Show(true);
        m_ReportResultsPage.SetSelected();
    }

    public void OpenEconomicsPage() {
        Show(true);
        // The statistics are bound once with a null day, which puts every figure in per-frame live
        // mode.
        if (!m_EconimicsInitialized) {
            m_EconimicsInitialized = true;
            m_DayStatistics.Init(null, BehaviourSingleton<Funds>.instance);
        }
        m_EconomicsPage.SetSelected();
    }

    public void OpenBillsPage() {
        Show(true);
        m_BillsPage.SetSelected();

        // The bills badge is cleared only when the page is opened through this method, not when
        // its tab is selected.
        m_BillsPage.m_Badge.controller.Hide();
    }

    public void Show(bool show) {
        // Repeated calls with the current state return here before any tutorial, pause or
        // animation work.
        if (Shown == show) {
            return;
        }

        // Example: closed book, m_Closed true, Show(true) passes. Once OnShow sets m_Closed false,
        // Show(false) passes. A Show(true) after Show(false) but before OnClose is ignored.
        if (show == m_Closed && gameObject.activeSelf) {
            if (show) {
               // Restores the button group that the quest page methods move off screen.
               ShowButtonsGroup(true);
            }
            // Tutorial steps advance only on opening, only while that tutorial runs, and only once
            // isBookOpened is set.
            if (WorktableTutorial.instance.IsStarted() && show && WorktableTutorial.instance.isBookOpened) {
                WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.OpenBook);
                WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.OpenDossier);
            }

            if (WorktableTutorial.instance.IsCharacteristicStarted() && show && WorktableTutorial.instance.isBookOpened) {
                WorktableTutorial.instance.DisableCharacteristicStep(WorktableTutorial.Steps.OpenBookCharactertistic);
                WorktableTutorial.instance.EnableCharacteristicStep(WorktableTutorial.Steps.OpenDossierCharacteristic);
            }

            // Clears the current UI selection so no control keeps focus across the transition.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);

            Shown = show;

            m_Blackout.SetActive(show);

            // Game time is paused for as long as the book is shown.
            BehaviourSingleton<TimeManager>.instance.Pause(show);

            // The animator's visible flag decides whether the window stack and right-hand focus
            // change, so they change only on a real visible transition.
            bool visible = m_Animator.GetBool("visible");
            if (show && !visible) {
                GetComponent<CloseableWindow>().AddToStack();
                GuiManager.instance.FocusRight(m_WindowOutline, true);
            } else if (!show && visible) {
                GetComponent<CloseableWindow>().RemoveFromStack();
                GuiManager.instance.CloseRight(true);
            }

            m_Animator.SetBool("visible", show);
            // The open button is visible exactly when the book is not.
            m_OpenButtonAnimator.SetBool("visible", !show);

            m_BookAudio.Play();
        }
    }

    public void ShowOneQuest(Quest quest, bool isGroup) {
        Show(true);
        m_QuestsPage.SetSelected();

        ShowButtonsGroup(false);

        // includeInactive is true so views hidden by an earlier call can be shown again. If
        // nothing matches, showQuest is null and every view is deactivated.
        QuestView[] questViews = m_QuestsPage.GetComponentsInChildren<QuestView>(true);
        QuestView showQuest = questViews.FirstOrDefault(v => { 
            return isGroup ? v.Quests[0].GroupId.Equals(quest.GroupId) : v.Quests[0].Equals(quest); 
        });

        foreach (var viewItem in questViews) {
            viewItem.gameObject.SetActive(viewItem == showQuest);
        }
    }

    public void OnShow() {
        m_Closed = false;
    }

    /// <summary>
    /// Resets the dossier to its root and deselects four pages. The economics and bills pages keep
    /// their selection.
    /// </summary>
    public void OnClose() {
        m_DossierPage.OnButtonClick();
        m_DossierPage.GetComponentsInChildren<DossierView>().Modify(v => v.Back());

        m_QuestsPage.SetSelected(false);
        m_DossierPage.SetSelected(false);
        m_DirectivesPage.SetSelected(false);
        m_ReportResultsPage.SetSelected(false);

        m_Closed = true;
    }

    public void OnAddDossierInfo(bool _add_reward) {
        // The dossier state point reward is paid only when the caller asks for it.
        if (_add_reward) {
            BehaviourSingleton<Funds>.instance.AddDossierSP(BalanceSingleton<GameSettings>.instance.InfoReward);
        }
    }

    public void OnAddQuest() {
    }

    public void OnAddBill() {
        m_BillsButtonAnimator.SetTrigger("Show");
    }

    private void OnDirectiveAdded(Directive d) {
        // Every child of the directives list is expected to carry a DirectiveView. Each one
        // refreshes its back against the newly published directive.
        foreach (Transform childTransform in m_DirectivesList.transform) {
            childTransform.GetComponent<DirectiveView>().UpdateBack(d);
        }
    }

    public static bool IsBookTop() {
        // Unity's null check also covers a destroyed Book.
        if (!BehaviourSingleton<Book>.instance) {
            return false;
        }
        // True only when the book's own CloseableWindow is on top of the window stack and the book
        // is shown.
        return BehaviourSingleton<CloseableWindowsStack>.instance.GetTopWindow() == BehaviourSingleton<Book>.instance.GetComponent<CloseableWindow>() && BehaviourSingleton<Book>.instance.Shown;
    }

    private void Update() {
        Init();
    }

    private void OnDossierPageDeselected(TabPage page) {
        // Resets the nested npc dossier, found through a fixed child path. FindChild returns null
        // if that path is missing.
        var child = m_DossierPage.transform.FindChild("back/npc_dossier").gameObject;
        child.GetComponent<DossierView>().Back();
    }

    private void OnReportResultDeselected(TabPage page) {
        // Leaving the report results page ends the Reported tutorial step if it is active.
        if (WorktableTutorial.instance.CheckStep(WorktableTutorial.Steps.Reported))
            WorktableTutorial.instance.DisableStep(WorktableTutorial.Steps.Reported);
    }

    private void ShowButtonsGroup(bool _show) {
        ShowGroup(m_ButtonsGroup, _show);
        ShowGroup(m_ButtonsAnimationsGroup, _show);
    }

    private void ShowGroup(GameObject group, bool _show) {
        RectTransform pos_group = group.GetComponent<RectTransform>();
        Vector3 pos = pos_group.position;
        // Shows or hides the group by mirroring its world y. For example, y 250 stays 250 when
        // shown and becomes -250 when hidden, and Abs keeps repeated calls stable.
        pos.y = Mathf.Abs(pos.y) * (_show ? 1 : -1);
        pos_group.position = pos;
    }
}
