using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BehaviourMachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

// Quests, notifications, police, paramedics, bills, mailbox and worktable (J27-J31, J33, J39), in the host's Game
// scene (World.Game) with the windows these jobs use, built as the scene holds them.
public class QuestsTests
{
    readonly ITestOutputHelper o;
    public QuestsTests(ITestOutputHelper o) { this.o = o; }

    // The item templates of the list views, by field name.
    static readonly Dictionary<string, Type> s_Items = new Dictionary<string, Type>
    {
        { "m_ActiveQuestsList", typeof(QuestView) }, { "m_InactiveQuestsList", typeof(QuestView) },
        { "ActiveQuestsList", typeof(QuestViewLog) }, { "m_Bills", typeof(BillView) }, { "m_Conditions", typeof(Text) },
        { "m_DirectivesList", typeof(DirectiveView) }, { "m_DossierApartmentsList", typeof(DossierApartmentInfo) },
    };

    static readonly MethodInfo s_Add = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

    // A UI object as the scene holds it: T on a new object, each empty object or component field a child of its own.
    static T Ui<T>(string name, Transform parent) where T : Component => (T)Ui(typeof(T), name, parent, false, 0);


    static Component Ui(Type type, string name, Transform parent, bool prefab, int depth)
    {
        GameObject go = prefab ? Engine.CreatePrefab(name, parent) : new GameObject(name);
        if (!prefab && parent != null) go.transform.SetParent(parent, false);
        bool active = go.activeSelf;
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        Component c = Fill(type == typeof(Transform) ? go.transform : (Component)s_Add.MakeGenericMethod(type).Invoke(go, null), prefab, depth);
        if (c is ListView list && s_Items.TryGetValue(name, out Type item))
            list.m_ItemTemplate = Ui(item, item == typeof(Text) ? "text" : item.Name, null, true, depth + 1).gameObject;
        go.SetActive(active);
        return c;
    }

    static Component Fill(Component c, bool prefab = false, int depth = 0)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.GetValue(c) as UnityEngine.Object != null || depth > 3 || f.FieldType == typeof(Book) || f.FieldType == typeof(GradientComponent) || f.Name == "m_ItemTemplate") continue;
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, Ui(typeof(Transform), f.Name, c.transform, prefab, depth + 1).gameObject);
            else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
                f.SetValue(c, Ui(f.FieldType, f.Name, c.transform, prefab, depth + 1));
        }
        return c;
    }

    // The Book (under SceneGui as "book", with its tutorial) and the quest log, with the singletons they read; the
    // dossier view lies at "back/npc_dossier" of its page, hidden.
    static Book Book()
    {
        Saving("ReportChecker").AddComponent<ReportChecker>();
        Saving("BillChecker").AddComponent<BillChecker>().Window = Window<BillWindow>();
        GameObject go = Saving("book");
        go.SetActive(false);
        go.AddComponent<RectTransform>();
        go.transform.SetParent(SceneGui.instance.transform, false);
        go.AddComponent<CloseableWindow>();
        var tutorial = (WorktableTutorial)Fill(go.AddComponent<WorktableTutorial>());
        tutorial.StepsViews = Enumerable.Range(0, (int)WorktableTutorial.Steps.StepsCount).Select(i => Ui<Transform>("Step" + i, go.transform).gameObject).ToArray();
        go.AddComponent<GroupedQuestViewsController>().ActiveQuests = true;
        go.AddComponent<GroupedQuestViewsController>();
        var book = go.AddComponent<Book>();
        book.m_DossierPage = Ui<TabPage>("m_DossierPage", go.transform);
        book.m_Dossier = Ui<DossierView>("npc_dossier", Ui<Transform>("back", book.m_DossierPage.transform));
        book.m_Dossier.gameObject.SetActive(false);
        Fill(book);
        foreach (TabPage page in go.GetComponentsInChildren<TabPage>(true)) page.m_Content.SetActive(false);
        foreach (ListView list in new[] { book.m_ActiveQuestsList, book.m_InactiveQuestsList })
        {
            var view = list.m_ItemTemplate.GetComponent<QuestView>();
            Engine.CreatePrefab("Text", view.m_RewardMoney.transform).AddComponent<Text>();
            Engine.CreatePrefab("Text", view.m_RewardState.transform).AddComponent<Text>();
        }
        go.SetActive(true);
        var log = new GameObject("Log");
        log.SetActive(false);
        log.transform.SetParent(SceneGui.instance.transform, false);
        log.AddComponent<RectTransform>();
        log.AddComponent<GroupedQuestViewsController>().ActiveQuests = true;
        var gradient = log.AddComponent<GradientComponent>();
        gradient.m_AlphaKeys = new[] { new GradientComponent.AlphaKey { alpha = 1f } };
        gradient.m_ColorKeys = new[] { new GradientComponent.ColorKey { color = Color.white } };
        ((Log)Fill(log.AddComponent<Log>())).ActiveQuestsList.m_ItemTemplate.GetComponent<QuestViewLog>().m_Gradient = gradient;
        log.SetActive(true);
        return book;
    }

    // A window of the HUD, hidden, that goes on the closeable windows' stack.
    static T Window<T>() where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(SceneGui.instance.transform, false);
        go.AddComponent<RectTransform>();
        go.AddComponent<CloseableWindow>();
        go.AddComponent<WindowOutline>();
        return (T)Fill(go.AddComponent<T>());
    }

    // A quest machine as the Game scene holds it: FINISHED1 on its blackboard, one state per quest, the first one
    // enabled, the first completion of each leading to the next.
    static Quest[] Machine(Transform manager, params QuestCondition[] conditions)
    {
        var go = new GameObject("Chapter");
        go.transform.SetParent(manager, false);
        go.AddComponent<Blackboard>().fsmEvents = new[] { new FsmEvent { id = GlobalBlackboard.FINISHED, name = "FINISHED1" } };
        go.AddComponent<StateMachine>();
        Quest[] quests = conditions.Select((c, i) =>
        {
            var q = go.AddComponent<Quest>();
            q.stateName = "Quest" + i;
            q.Header = q.Description = "$$Quest" + i;
            q.DescriptionVariables = new List<string>();
            q.Completions = new[] { new QuestCompletion { CompleteConditions = new[] { c } } };
            q.OnValidate();
            q.enabled = i == 0;
            return q;
        }).ToArray();
        for (int i = 0; i + 1 < quests.Length; i++) quests[i].transitions[0].destination = quests[i + 1];
        return quests;
    }

    // World's Game scene; its first quest gets the description and its dossier and directives the UIDs a scene gives.
    static Player Game(Action<Transform> quests = null)
    {
        Player player = World.Game(m =>
        {
            Quest first = m.GetComponentInChildren<Quest>();
            first.Description = first.Header;
            first.DescriptionVariables = new List<string>();
            quests?.Invoke(m);
        });
        foreach (string name in new[] { "Dossier", "Directives" }) GameObject.Find(name).AddComponent<UniqueId>().UID = name;
        return player;
    }

    static GameObject Saving(string name)
    {
        var go = new GameObject(name);
        go.AddComponent<UniqueId>().UID = name;
        return go;
    }

    // Runs frames until the condition holds (at most `seconds`).
    static void Until(Func<bool> done, float seconds = 10f)
    {
        for (float t = 0f; t < seconds && !done(); t += 0.1f) Scenes.Run(0.1f);
    }

    [Fact]
    public void J27_AQuestActivatesAdvancesPaysAndLeadsToTheNextListedInTheBookAndTheLog()
    {
        Quest[] quests = null;
        var phone = new AnswerPhoneCondition();
        Player player = Game(m =>
        {
            var key = World.Item<InventoryItem>("key");
            quests = Machine(m, phone, new AnswerPhoneCondition());
            quests[0].ActivateActions = new QuestAction[] { new AddItemToInventory { Item = key } };
            quests[0].Completions[0].ChangeMoney = 500;
            quests[0].Completions[0].ChangeStatePoints = 5;
        });
        Book book = Book();
        Scenes.Run(0.5f);

        Assert.True(quests[0].active);
        Assert.Equal(new[] { quests[0] }, QuestManager.instance.activeQuests.Take(1));
        Assert.Equal("$$Quest0", QuestManager.ActiveQuest);
        Assert.Equal(1, player.inventory.Find("key").count);
        Until(() => SaveLoadManager.GetSaves().Any(save => save.name == "$$Quest0"));
        Assert.Contains(SaveLoadManager.GetSaves(), save => save.name == "$$Quest0");
        int money = Funds.instance.Money, points = Funds.instance.StatePoints;

        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(0.2f);
        Assert.True(phone.complete && quests[0].complete);
        Assert.Equal(money + 500, Funds.instance.Money);
        Assert.Equal(points + 5, Funds.instance.StatePoints);
        Assert.False(quests[0].enabled);
        Assert.True(quests[1].enabled && quests[1].active);
        Assert.Equal(quests[1], QuestManager.instance.activeQuests.First());
        Assert.Contains(quests[0], QuestManager.instance.inactiveQuests);

        Scenes.Run(4f);
        foreach (Transform t in book.m_InactiveQuestsList.transform) o.WriteLine("inactive child " + t.name + " " + t.gameObject.activeSelf);
        foreach (var v in book.GetComponentsInChildren<QuestView>()) o.WriteLine("view " + v.m_Header.text + " " + v.transform.parent.name);
        foreach (var v in SceneGui.instance.GetComponentsInChildren<QuestViewLog>()) o.WriteLine("log " + v.Quests[0].stateName);
        Assert.Equal("$Quest1", book.m_ActiveQuestsList.GetComponentsInChildren<QuestView>()[0].m_Header.text);
        Assert.Equal("$Quest0", book.m_InactiveQuestsList.GetComponentInChildren<QuestView>().m_Header.text);
        // The finished quest's log entry hides (its animation ends) and goes.
        foreach (var v in SceneGui.instance.GetComponentsInChildren<QuestViewLog>().Where(v => !v.m_AnimationController.IsVisible()))
            v.m_AnimationController.NotifyAnimationState("end_hide");
        Scenes.Run(0.1f);
        Quest[] logged = SceneGui.instance.GetComponentsInChildren<QuestViewLog>().SelectMany(v => v.Quests).ToArray();
        Assert.Contains(quests[1], logged);
        Assert.DoesNotContain(quests[0], logged);
    }

    // The mailbox's controller (new-mail indicator, page sounds) and the notification banner with its three views.
    static Popup Popup()
    {
        var mail = new GameObject("Mailbox");
        mail.AddComponent<AudioSource>();
        var controller = mail.AddComponent<MailboxController>();
        controller.NewMailIndicator = new GameObject("NewMail");
        controller.Sounds = new[] { new AudioClip() };
        var go = new GameObject("Popup");
        go.SetActive(false);
        go.transform.SetParent(SceneGui.instance.transform, false);
        go.AddComponent<RectTransform>();
        var popup = (Popup)Fill(go.AddComponent<Popup>());
        Ui<DirectivePopup>("DirectivePopup", go.transform);
        var quest = Ui<QuestPopup>("QuestPopup", go.transform);
        quest.m_QuestText = Ui<LocalizedText>("Text", quest.transform);
        var common = Ui<CommonPopup>("CommonPopup", go.transform);
        common.m_Text = Ui<LocalizedText>("Text", common.transform);
        go.SetActive(true);
        return popup;
    }

    // A directive waiting in its machine under Directives (which replaces World's), ahead of a rest state.
    static Directive Directive()
    {
        UnityEngine.Object.DestroyImmediate(GameObject.Find("Directives"));
        var go = new GameObject("Directives");
        go.SetActive(false);
        go.AddComponent<UniqueId>().UID = "Directives";
        go.AddComponent<Directives>();
        var machine = new GameObject("Machine");
        machine.transform.SetParent(go.transform, false);
        machine.AddComponent<StateMachine>();
        var directive = machine.AddComponent<Directive>();
        directive.MoodEffect = directive.PatriotismEffect = new Directive.NpcEffect();
        directive.ForbiddenObjects = new Directive.ForbiddenObject[0];
        directive.ForbiddenActions = new Directive.ForbiddenAction[0];
        directive.OnValidate();
        directive.enabled = false;
        directive.transitions[0].destination = machine.AddComponent<StateBehaviour>();
        directive.transitions[0].destination.enabled = false;
        go.SetActive(true);
        return directive;
    }

    [Fact]
    public void J39_ADirectiveAQuestAndNewMailShowTheBannerInTurnEachFor15Seconds()
    {
        Quest[] quests = null;
        Game(m => quests = Machine(m, new AnswerPhoneCondition(), new AnswerPhoneCondition()));
        Directive directive = Directive();
        Popup popup = Popup();
        Scenes.Run(0.1f);
        Vector3 home = popup.transform.localPosition;
        var shown = new List<string>();

        directive.enabled = true;
        Scenes.Run(0.1f);
        Assert.True(popup.GetComponentInChildren<DirectivePopup>() != null);
        Assert.Equal(home.y - 100f, popup.transform.localPosition.y);
        Scenes.Run(14.8f);
        Assert.True(popup.GetComponentInChildren<DirectivePopup>() != null);
        Scenes.Run(1.5f);
        Assert.Equal(home, popup.transform.localPosition);

        // A new quest shows at once; new mail cuts it short, then shows.
        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(0.1f);
        Assert.Equal("$Quest1", popup.GetComponentInChildren<QuestPopup>().m_QuestText.text);
        MailboxController.instance.NewMail();
        Assert.True(MailboxController.instance.NewMailIndicator.activeSelf);
        Scenes.Run(1.1f);
        Assert.Equal("You have new mail.", popup.GetComponentInChildren<CommonPopup>().m_Text.text);
        Scenes.Run(16.1f);
        Assert.Equal(home, popup.transform.localPosition);
    }

    // The mailbox at the entrance, where the player opens it, with its window of newspaper pages (each with a flip button).
    static MailboxWindow Mailbox(PlayerAction open, params string[] pages)
    {
        var box = World.Child<ActionsList>("Mailbox", null, new Vector3(4f, 0f, 10f));
        box.Actions = new[] { open };
        box.gameObject.AddComponent<BoxCollider>();
        World.Waypoint(box.transform, "wp_mailbox", new Vector3(4f, 0f, 11.5f));
        GameObject go = Saving("MailboxWindow");
        go.SetActive(false);
        go.transform.SetParent(box.transform, false);
        go.AddComponent<CloseableWindow>();
        var window = go.AddComponent<MailboxWindow>();
        window.Pages = pages.Select(name => Ui<MailboxPage>(name, go.transform).gameObject).ToArray();
        foreach (GameObject page in window.Pages) Ui<Button>("flip", page.transform);
        Fill(window);
        window.NewspaperImage.sprite = Sprite.Create(null, new Rect(), new Vector2());
        window.NewspaperImage.sprite.name = "newspaper_2";
        return window;
    }

    [Fact]
    public void J31_TheMailboxOpensAtTheEntranceAndReadingBothSidesOfAPageMeetsTheCondition()
    {
        var read = new ReadMailCondition();
        World.Set(read, "Back", true);
        Player player = Game(m => Machine(m, read));
        Popup();
        PlayerAction open = World.PlayerAction(new Player.OpenMailbox());
        MailboxWindow window = Mailbox(open, "front_page", "adverts");
        World.Set(read, "Page", window.Pages[1]);
        Scenes.Run(0.1f);
        MailboxController.instance.NewMail();

        open.Callback.TryRun(player, window.transform.parent, open);
        Until(() => window.gameObject.activeSelf);
        Assert.True(window.gameObject.activeSelf);
        Assert.False(MailboxController.instance.NewMailIndicator.activeSelf);
        Assert.True(TimeManager.instance.paused);
        Scenes.Run(0.1f);

        window.Pages[1].GetComponentInChildren<Button>().onClick.Invoke();
        Assert.False(read.complete);
        window.Pages[1].GetComponentInChildren<Button>().onClick.Invoke();
        Assert.True(read.complete);
        Assert.True(window.Pages[1].GetComponent<MailboxPage>().Flipped);

        var data = new Queue<object>();
        ((SaveLoadHandler)window).OnSave(data);
        Assert.Equal("newspaper_2", data.Single());
        window.Close();
        Assert.False(window.gameObject.activeSelf);
    }

    [Fact]
    public void J30_BillsOfAQuestAreListedOnePaidFromTheBillsPageTheOtherChargedWhenItExpires()
    {
        Quest[] quests = null;
        Game(m =>
        {
            quests = Machine(m, new AnswerPhoneCondition());
            quests[0].CompleteActions = new QuestAction[] { new BillForPlayer { Money = 300, Description = "Gas" }, new BillForPlayer { Money = 200, Description = "Water" } };
        });
        Book book = Book();
        Popup popup = Popup();
        Scenes.Run(0.1f);
        int money = Funds.instance.Money;

        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(1f);
        Assert.Equal(new[] { 300, 200 }, BillChecker.instance.bills.Select(b => b.Money));
        Assert.Equal("A new bill has come.", popup.GetComponentInChildren<CommonPopup>().m_Text.text);
        book.OpenBillsPage();
        book.OnShow();
        BillView[] views = book.m_Bills.GetComponentsInChildren<BillView>();
        Assert.Equal(new[] { "Gas", "Water" }, views.Select(v => v.Description.text));
        Assert.Equal("$ 300", views[0].Money.text);
        views[0].Pay.onClick.Invoke();
        Assert.Equal(money - 300, Funds.instance.Money);
        Assert.Equal(new[] { "Water" }, BillChecker.instance.bills.Select(b => b.Description));
        Scenes.Run(0.1f);
        Assert.Single(book.m_Bills.GetComponentsInChildren<BillView>());
        book.Show(false);
        book.OnClose();

        // A day later the unpaid bill expires: its window stops the time until it is paid.
        SceneGui.instance.m_AccelerationButton.isOn = true;
        Until(() => BillChecker.instance.Window.gameObject.activeSelf, 30f);
        o.WriteLine(BillChecker.instance.Window.gameObject.activeSelf + " r=" + BillChecker.instance.Window.Reason.text + " m=" + BillChecker.instance.Window.Money.text + " bills " + BillChecker.instance.bills.Count() + " " + Time.time + " " + TimeManager.instance.DateTime);
        Assert.True(TimeManager.instance.paused);
        Assert.Equal("200", BillChecker.instance.Window.Money.text);
        Assert.Empty(BillChecker.instance.bills);
        BillChecker.instance.Window.Pay();
        Assert.Equal(money - 500, Funds.instance.Money);
        Assert.False(TimeManager.instance.paused);
    }

    // A report window's prefab: the window on the closeable windows' stack, its parts as children.
    static GameObject Prefab<T>() where T : Component
    {
        GameObject go = Ui(typeof(T), typeof(T).Name, null, true, 0).gameObject;
        go.AddComponent<CloseableWindow>();
        return go;
    }

    [Fact]
    public void J33_TheWorktableOpensTheDossierWithTheTutorialStepAndOneReportWindowAtATime()
    {
        Player player = Game();
        Book book = Book();
        var worktable = Window<Worktable>();
        worktable.m_Book = book;
        worktable.m_Inventory = InventoryWindow.instance;
        worktable.m_ReportPrefab = Prefab<RaportWindow>().GetComponent<RaportWindow>();
        worktable.m_BlackmailPrefab = Prefab<BlackmailWindow>().GetComponent<BlackmailWindow>();
        SceneGui.instance.m_Worktable = worktable;
        PlayerAction open = World.PlayerAction(new Player.OpenWorktable());
        var table = World.Child<ActionsList>("Worktable", null, new Vector3(-4f, 0f, 10f));
        table.Actions = new[] { open };
        World.Waypoint(table.transform, "wp_worktable", new Vector3(-4f, 0f, 11.5f));
        Scenes.Run(0.1f);
        WorktableTutorial.instance.StartTutorial();
        WorktableTutorial.instance.ActivateTutorial();
        WorktableTutorial.instance.isBookOpened = true;

        open.Callback.TryRun(player, table.transform, open);
        Until(() => worktable.gameObject.activeSelf);
        Assert.True(book.Shown);
        Assert.True(book.m_DossierPage.m_Content.activeSelf);
        Assert.True(book.m_DossierIndex.activeSelf);
        Assert.True(WorktableTutorial.instance.StepsViews[(int)WorktableTutorial.Steps.OpenDossier].activeSelf);
        Assert.False(InventoryWindow.instance.gameObject.activeSelf);

        worktable.ShowReport();
        Scenes.Run(0.1f);
        var report = SceneGui.instance.GetComponentInChildren<RaportWindow>();
        Assert.Equal("Report No. 1", report.m_Title.text);
        Assert.False(report.m_SendButton.interactable);
        Assert.False(worktable.m_ReportButton.interactable);
        worktable.ShowBlackmail();
        Scenes.Run(0.1f);
        Assert.True(SceneGui.instance.GetComponentInChildren<RaportWindow>() == null);
        Assert.True(SceneGui.instance.GetComponentInChildren<BlackmailWindow>() != null);
        Assert.True(worktable.m_ReportButton.interactable);
        Assert.False(worktable.m_BlackmailButton.interactable);
    }
}
