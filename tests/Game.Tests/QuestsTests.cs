/*
 * Builds World's Game scene and adds, by reflection and by hand, the HUD windows, quest machines,
 * directive, mailbox and police or paramedic crews that each test needs. The tests then advance
 * time with Scenes.Run and Until and check quests, funds, UI text and NPC state. Ui and Fill
 * recurse over a component's public fields and create a child object or component for each empty
 * one; ListView fields named in s_Items get an item template prefab. Objects are built inactive
 * and activated last, so Awake and OnEnable run with their fields already set. Each test calls
 * Game before these helpers, which look up SceneGui.instance and objects found by name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BehaviourMachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Quests, notifications, police, paramedics, bills, mailbox and worktable: World's Game scene
// (TenantsTests.cs) with the windows, machines and crews these tests use, built as the scene and its assets hold them.
public class QuestsTests
{
    // The item templates of the list views, by field name.
    static readonly Dictionary<string, Type> s_Items = new Dictionary<string, Type>
    {
        { "m_ActiveQuestsList", typeof(QuestView) }, { "m_InactiveQuestsList", typeof(QuestView) },
        { "ActiveQuestsList", typeof(QuestViewLog) }, { "m_Bills", typeof(BillView) }, { "m_Conditions", typeof(Text) },
        { "m_DirectivesList", typeof(DirectiveView) }, { "m_DossierApartmentsList", typeof(DossierApartmentInfo) },
    };

    /// <summary>
    /// The parameterless generic AddComponent&lt;T&gt;(), closed over a runtime Type in Ui so that
    /// a component whose type is known only by reflection can be added.
    /// </summary>
    static readonly MethodInfo s_Add = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

    // A UI object as the scene holds it: T on a new object, each empty object or component field a child of its own.
    static T Ui<T>(string name, Transform parent) where T : Component => (T)Ui(typeof(T), name, parent, false, 0);

    /// <summary>
    /// With `prefab` set, the object comes from Engine.CreatePrefab and is not parented again here.
    /// `depth` grows by one per nested field, and Fill stops past 3, so fields are filled at most
    /// four levels below the first object.
    /// </summary>
    static Component Ui(Type type, string name, Transform parent, bool prefab, int depth)
    {
        GameObject go = prefab ? Engine.CreatePrefab(name, parent) : new GameObject(name);
        if (!prefab && parent != null) go.transform.SetParent(parent, false);
        bool active = go.activeSelf;
        // Deactivated while the component and its fields are built, then set back to its own
        // state, so Awake and OnEnable see filled fields.
        go.SetActive(false);
        // Adding a RectTransform replaces the plain Transform, so go.transform is a RectTransform
        // for UI layout and for Transform-typed fields.
        go.AddComponent<RectTransform>();
        // typeof(Transform) asks for a bare object: the transform itself is filled instead of a
        // new component being added.
        Component c = Fill(type == typeof(Transform) ? go.transform : (Component)s_Add.MakeGenericMethod(type).Invoke(go, null), prefab, depth);
        // The ListView's field name decides its template type; the template is built as an
        // unparented prefab one level deeper, and a Text template is named "text".
        if (c is ListView list && s_Items.TryGetValue(name, out Type item))
            list.m_ItemTemplate = Ui(item, item == typeof(Text) ? "text" : item.Name, null, true, depth + 1).gameObject;
        go.SetActive(active);
        return c;
    }

    /// <summary>
    /// Gives each public instance field that holds no Unity object a new child named after the
    /// field: a bare object for GameObject fields, a component of the field's type for non-abstract
    /// Component fields. Values that aren't Unity objects (numbers, lists) reach the type checks
    /// and are left alone. m_ItemTemplate is skipped because Ui sets it from s_Items, and Book and
    /// GradientComponent fields because these helpers build them by hand.
    /// </summary>
    static Component Fill(Component c, bool prefab = false, int depth = 0)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.GetValue(c) as UnityEngine.Object != null || depth > 3 || f.Name == "m_ItemTemplate" || f.FieldType == typeof(Book) || f.FieldType == typeof(GradientComponent)) continue;
            if (f.FieldType == typeof(GameObject)) f.SetValue(c, Ui(typeof(Transform), f.Name, c.transform, prefab, depth + 1).gameObject);
            else if (typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract) f.SetValue(c, Ui(f.FieldType, f.Name, c.transform, prefab, depth + 1));
        }
        return c;
    }

    static GameObject Saving(string name)
    {
        var go = new GameObject(name);
        // The object's name doubles as its UniqueId's UID.
        go.AddComponent<UniqueId>().UID = name;
        return go;
    }

    // An object built hidden (a UI one under `parent`), shown once its fields are set.
    static GameObject Hidden(string name, Transform parent = null, bool saving = false)
    {
        GameObject go = saving ? Saving(name) : new GameObject(name);
        go.SetActive(false);
        // The RectTransform is added before parenting, and SetParent with false keeps local layout
        // values.
        if (parent != null) go.AddComponent<RectTransform>().SetParent(parent, false);
        return go;
    }

    // A window of the HUD on the closeable windows' stack, hidden.
    static T Window<T>(Action<T> preset = null) where T : Component
    {
        // Parented under SceneGui; Fill runs after `preset`, so fields the preset set are kept,
        // since Fill skips set fields.
        GameObject go = Hidden(typeof(T).Name, SceneGui.instance.transform);
        go.AddComponent<CloseableWindow>();
        go.AddComponent<WindowOutline>();
        var window = go.AddComponent<T>();
        preset?.Invoke(window);
        return (T)Fill(window);
    }

    // The Book ("book" under SceneGui, with its tutorial; the dossier view hidden at "back/npc_dossier" of its page,
    // page contents hidden) with the checkers it reads, and the quest log.
    static Book Book()
    {
        Saving("ReportChecker").AddComponent<ReportChecker>();
        // BillChecker's Window is a filled, hidden BillWindow that the bills test waits on.
        Saving("BillChecker").AddComponent<BillChecker>().Window = Window<BillWindow>();
        GameObject go = Hidden("book", SceneGui.instance.transform, true);
        go.AddComponent<CloseableWindow>();
        var tutorial = (WorktableTutorial)Fill(go.AddComponent<WorktableTutorial>());
        // One view per tutorial step, indexed by the Steps value below StepsCount; the worktable
        // test reads the view at Steps.OpenDossier.
        tutorial.StepsViews = Enumerable.Range(0, (int)WorktableTutorial.Steps.StepsCount).Select(i => Ui<Transform>("Step" + i, go.transform).gameObject).ToArray();
        go.AddComponent<GroupedQuestViewsController>().ActiveQuests = true;
        // The second controller keeps its default ActiveQuests, next to the one set for active
        // quests.
        go.AddComponent<GroupedQuestViewsController>();
        var book = go.AddComponent<Book>();
        // The dossier page and its view are set before Fill, so Fill keeps them; the view sits
        // under a "back" child of the page.
        book.m_DossierPage = Ui<TabPage>("m_DossierPage", go.transform);
        book.m_Dossier = Ui<DossierView>("npc_dossier", Ui<Transform>("back", book.m_DossierPage.transform));
        book.m_Dossier.gameObject.SetActive(false);
        Fill(book);
        // Every page's content starts hidden, including pages that Fill created.
        foreach (TabPage page in go.GetComponentsInChildren<TabPage>(true)) page.m_Content.SetActive(false);
        // The quest list templates come from s_Items; each of their reward slots gets a Text
        // prefab child, so every list item made from them carries one.
        foreach (QuestView view in new[] { book.m_ActiveQuestsList, book.m_InactiveQuestsList }.Select(l => l.m_ItemTemplate.GetComponent<QuestView>()))
            foreach (GameObject reward in new[] { view.m_RewardMoney, view.m_RewardState }) Engine.CreatePrefab("Text", reward.transform).AddComponent<Text>();
        // Activated only after every field and template is in place.
        go.SetActive(true);

        GameObject log = Hidden("Log", SceneGui.instance.transform);
        log.AddComponent<GroupedQuestViewsController>().ActiveQuests = true;
        // Fill skips GradientComponent fields, so the log's item template is given this gradient
        // by hand: one opaque alpha key and one white color key.
        var gradient = log.AddComponent<GradientComponent>();
        gradient.m_AlphaKeys = new[] { new GradientComponent.AlphaKey { alpha = 1f } };
        gradient.m_ColorKeys = new[] { new GradientComponent.ColorKey { color = Color.white } };
        ((Log)Fill(log.AddComponent<Log>())).ActiveQuestsList.m_ItemTemplate.GetComponent<QuestViewLog>().m_Gradient = gradient;
        log.SetActive(true);
        return book;
    }

    // The mailbox's controller (new-mail indicator, page sounds) and the notification banner with its three views.
    static Popup Popup()
    {
        var mail = new GameObject("Mailbox");
        mail.AddComponent<AudioSource>();
        var controller = mail.AddComponent<MailboxController>();
        controller.NewMailIndicator = new GameObject("NewMail");
        // One clip, so the mailbox has a sound to play; the indicator is a plain object whose
        // activeSelf the tests read.
        controller.Sounds = new[] { new AudioClip() };
        GameObject go = Hidden("Popup", SceneGui.instance.transform);
        var popup = (Popup)Fill(go.AddComponent<Popup>());
        // The three banner views are children of the popup; the quest and common views get a
        // LocalizedText named "Text", which the tests read.
        Ui<DirectivePopup>("DirectivePopup", go.transform);
        var quest = Ui<QuestPopup>("QuestPopup", go.transform);
        quest.m_QuestText = Ui<LocalizedText>("Text", quest.transform);
        var common = Ui<CommonPopup>("CommonPopup", go.transform);
        common.m_Text = Ui<LocalizedText>("Text", common.transform);
        go.SetActive(true);
        return popup;
    }

    // A quest machine as the Game scene holds it: FINISHED1 and FINISHED2 on its blackboard, one state per quest (the
    // first one enabled), the first completion of each leading to the next.
    static Quest[] Machine(Transform manager, params QuestCondition[] conditions)
    {
        var go = new GameObject("Chapter");
        go.transform.SetParent(manager, false);
        go.AddComponent<Blackboard>().fsmEvents = new[] { new FsmEvent { id = GlobalBlackboard.FINISHED, name = "FINISHED1" }, new FsmEvent { id = 2, name = "FINISHED2" } };
        go.AddComponent<StateMachine>();
        // Every quest is a state on the same object; OnValidate runs after Completions is set, and
        // the code below then indexes the transitions one per completion.
        Quest[] quests = conditions.Select((c, i) =>
        {
            var q = go.AddComponent<Quest>();
            q.stateName = "Quest" + i;
            q.Header = q.Description = "$$Quest" + i;
            q.DescriptionVariables = new List<string>();
            q.Completions = new[] { new QuestCompletion { CompleteConditions = new[] { c } } };
            q.OnValidate();
            // Only the first state starts enabled; the others wait for a transition.
            q.enabled = i == 0;
            return q;
        }).ToArray();
        // Quest i's first transition leads to quest i + 1; the last quest is left unchained.
        for (int i = 0; i + 1 < quests.Length; i++) quests[i].transitions[0].destination = quests[i + 1];
        return quests;
    }

    // A directive in its machine under Directives (replacing World's), ahead of a rest state; it is published when enabled.
    static Directive Directive(params InventoryItemBase[] forbidden)
    {
        // DestroyImmediate removes the old Directives at once; Destroy would leave it in place
        // until the frame ends, beside the new one of the same name.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("Directives"));
        GameObject go = Hidden("Directives", null, true);
        go.AddComponent<Directives>();
        var machine = new GameObject("Machine");
        machine.transform.SetParent(go.transform, false);
        machine.AddComponent<StateMachine>();
        var directive = machine.AddComponent<Directive>();
        // Mood and patriotism share one NpcEffect instance.
        directive.MoodEffect = directive.PatriotismEffect = new Directive.NpcEffect();
        directive.ForbiddenObjects = forbidden.Select(item => new Directive.ForbiddenObject { Object = item }).ToArray();
        directive.ForbiddenActions = new Directive.ForbiddenAction[0];
        directive.OnValidate();
        // Disabled until the test enables it; its transition leads to a disabled plain state, so
        // the machine rests once the directive ends.
        directive.enabled = false;
        (directive.transitions[0].destination = machine.AddComponent<StateBehaviour>()).enabled = false;
        go.SetActive(true);
        return directive;
    }

    // World's Game scene; its first quest gets a description, its dossier and directives the UIDs a scene gives them.
    static Player Game(Action<Transform> quests = null)
    {
        // World.Game hands over the quest manager's transform: the first quest already there gets
        // its Header as Description with no variables, then the caller adds its own quests.
        Player player = World.Game(m =>
        {
            Quest first = m.GetComponentInChildren<Quest>();
            first.Description = first.Header;
            first.DescriptionVariables = new List<string>();
            quests?.Invoke(m);
        });
        // Found by name after World.Game has built them, and given UIDs equal to those names.
        foreach (string name in new[] { "Dossier", "Directives" }) GameObject.Find(name).AddComponent<UniqueId>().UID = name;
        return player;
    }

    static Apartment Flat(string name, float x = 0f)
    {
        // World's flat, with a UniqueId named after it.
        Apartment flat = World.Flat(name, x);
        flat.gameObject.AddComponent<UniqueId>().UID = name;
        return flat;
    }

    static Npc Npc(Apartment flat, string name, float x)
    {
        // World's tenant, with a UniqueId named after him.
        Npc npc = World.Tenant(flat, name, x);
        npc.gameObject.AddComponent<UniqueId>().UID = name;
        return npc;
    }

    // A car that drives in from the left and out to the right; its crew (hidden, off every floor) gets out at the
    // waypoint beside the stop, among the global waypoints, and goes back there (at once again when called).
    static PoliceCar Car(out WayPoint stop, out NPCAction back, out Npc[] crew, params string[] names)
    {
        // Along x at z = 5, the car starts at -30, stops at -10 and ends at 30.
        var car = World.Child<NavMeshAgent>("Car", null, new Vector3(-30f, 0f, 5f)).gameObject.AddComponent<PoliceCar>();
        car.m_Animator = World.Child<Animator>("Body", car.transform);
        car.m_StartWayPoint = World.Child<Transform>("Start", null, new Vector3(-30f, 0f, 5f));
        car.m_StopWayPoint = World.Child<Transform>("Stop", null, new Vector3(-10f, 0f, 5f));
        car.m_EndWayPoint = World.Child<Transform>("End", null, new Vector3(30f, 0f, 5f));
        // The crew's waypoint is 6.5 behind the stop on z (5 to 11.5), under GlobalWaypoints.
        stop = World.Waypoint(GameObject.Find("GlobalWaypoints").transform, "car", new Vector3(-10f, 0f, 11.5f));
        // The action that sends a crew member back targets that waypoint.
        back = World.Action("GotoCar", 0.5f, 0f, stop.gameObject);
        back.CountDown = new RealTime();
        Apartment depot = Flat("Depot", -100f);
        // Crew members are made tenants of a depot at x = -100, then unparented and hidden until
        // the car brings them.
        crew = names.Select(name =>
        {
            Npc npc = Npc(depot, name, 0f);
            npc.transform.SetParent(null, true);
            npc.gameObject.SetActive(false);
            return npc;
        }).ToArray();
        return car;
    }

    static void Until(Func<bool> done, float seconds = 10f)
    {
        // Runs 0.1 s frames until `done` holds or `seconds` pass (100 frames for the default 10
        // s); nothing runs if `done` already holds, and nothing fails on timeout, so callers
        // assert afterwards.
        for (float t = 0f; t < seconds && !done(); t += 0.1f) Scenes.Run(0.1f);
    }

    [Fact]
    public void AQuestActivatesAdvancesPaysAndLeadsToTheNextInTheBookAndTheLog()
    {
        Quest[] quests = null;
        Animator sign = null;
        var phone = new AnswerPhoneCondition();
        Player player = Game(m =>
        {
            quests = Machine(m, phone, new AnswerPhoneCondition());
            // Quest 0 gives a key when activated; quest 1 sets the sign's "speed" from the string
            // "0.5".
            quests[0].ActivateActions = new QuestAction[] { new AddItemToInventory { Item = World.Item<InventoryItem>("key") } };
            sign = new GameObject("Sign").AddComponent<Animator>();
            sign.AddParameter("speed", AnimatorControllerParameterType.Float);
            quests[1].ActivateActions = new QuestAction[] { new SetAnimatorParams { Animator = sign, Params = new Dictionary<string, string> { { "speed", "0.5" } } } };
            quests[0].Completions[0].ChangeMoney = 500;
            quests[0].Completions[0].ChangeStatePoints = 5;
        });
        Book book = Book();
        Scenes.Run(0.5f);

        Assert.True(quests[0].active);
        Assert.Contains(quests[0], QuestManager.instance.activeQuests);
        Assert.Equal("$$Quest0", QuestManager.ActiveQuest);
        Assert.Equal(1, player.inventory.Find("key").count);
        // The autosave named after the active quest's header can come a few frames later.
        Until(() => SaveLoadManager.GetSaves().Any(save => save.name == "$$Quest0"));
        Assert.Contains(SaveLoadManager.GetSaves(), save => save.name == "$$Quest0");
        int money = Funds.instance.Money, points = Funds.instance.StatePoints;

        // On a machine whose locale writes a decimal comma.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // The condition fires and quest 1 activates while de-DE is current; the assert below
        // expects "0.5" to read as a half.
        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(0.2f);
        CultureInfo.CurrentCulture = culture;
        Assert.True(phone.complete && quests[0].complete);
        Assert.Equal(0.5f, sign.GetFloat("speed"));
        Assert.Equal(money + 500, Funds.instance.Money);
        Assert.Equal(points + 5, Funds.instance.StatePoints);
        // Quest 0's reward of 500 money and 5 state points is checked against the values read
        // before.
        Assert.True(quests[1].enabled && quests[1].active);
        Assert.Equal(quests[1], QuestManager.instance.activeQuests.First());
        Assert.Contains(quests[0], QuestManager.instance.inactiveQuests);

        Scenes.Run(4f);
        // The views show the header with its first $ dropped.
        Assert.Equal("$Quest1", book.m_ActiveQuestsList.GetComponentsInChildren<QuestView>()[0].m_Header.text);
        Assert.Equal("$Quest0", book.m_InactiveQuestsList.GetComponentInChildren<QuestView>().m_Header.text);
        // The finished quest's log entry hides (its animation ends) and goes.
        foreach (var v in SceneGui.instance.GetComponentsInChildren<QuestViewLog>().Where(v => !v.m_AnimationController.IsVisible()))
            v.m_AnimationController.NotifyAnimationState("end_hide");
        Scenes.Run(0.1f);
        // The quests of every log entry still present after the hide animation ended.
        Quest[] logged = SceneGui.instance.GetComponentsInChildren<QuestViewLog>().SelectMany(v => v.Quests).ToArray();
        Assert.Contains(quests[1], logged);
        Assert.DoesNotContain(quests[0], logged);
    }

    [Fact]
    public void AGiversQuestFlagsHimWithAPointerAtTheScreenEdgeWhichGoesWithHim()
    {
        Quest[] quests = null;
        var money = new MoneyCondition();
        World.Set(money, "Count", 100);
        Game(m => quests = Machine(m, new AnswerPhoneCondition(), money, new AnswerPhoneCondition()));
        Apartment flat = Flat("Flat");
        // Near stands 3 from the flat's origin and Far at 100, off screen; only Far gets a photo.
        Npc near = Npc(flat, "Near", 3f), far = Npc(flat, "Far", 100f);
        far.Data.Photo = Sprite.Create(null, new Rect(), new Vector2());
        // Quest 1 (money) belongs to Near and quest 2 to Far, both flagged.
        quests[1].GiverFlag = quests[2].GiverFlag = true;
        quests[1].Giver = near.Data;
        quests[2].Giver = far.Data;
        IconsLayer icons = IconsLayer.instance;
        icons.QuestGiverIcon = Engine.CreatePrefab("QuestGiverIcon").AddComponent<RectTransform>();
        icons.QuestGiverIcon.gameObject.AddComponent<QuestGiverIcon>();
        icons.Pointer = Engine.CreatePrefab("Pointer").AddComponent<Image>();
        Engine.CreatePrefab("Arrow", icons.Pointer.transform);
        icons.BorderOffset = new RectOffset { left = 10, right = 10, top = 10, bottom = 10 };
        // The expected pointer x below combines the 10-unit right border with the layer's scale of
        // 2: on an 800-pixel-wide screen, (800 - 10) / 2 = 395.
        icons.transform.localScale = new Vector3(2f, 2f, 1f);
        Scenes.Run(0.5f);

        // A giver without a photo has no pointer; his quest still starts its conditions (money the player has).
        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(0.5f);
        Assert.True(quests[1].complete && quests[2].active);
        // Pointers are found by the giver's Anchor.
        var pointer = (RectTransform)icons.GetPointer(far.Anchor).transform;
        Assert.Equal((Screen.width - 10) / 2f, pointer.anchoredPosition.x, 3);

        // Destroying the giver removes his pointer (a destroyed Unity object compares equal to
        // null) and every giver icon.
        UnityEngine.Object.Destroy(far.gameObject);
        Scenes.Run(0.1f);
        Assert.True(pointer == null);
        Assert.Empty(icons.GetComponentsInChildren<QuestGiverIcon>());
    }

    [Fact]
    public void AQuestEndsByTheCompletionWhoseConditionsAllHoldAndFollowsItsTransition()
    {
        Quest[] quests = null;
        var phone = new AnswerPhoneCondition();
        var door = new DoorBreakCondition();
        var sell = new SellItemToDealer();
        var later = new AnswerPhoneCondition();
        var info = new FindInfoCondition();
        Game(m =>
        {
            quests = Machine(m, new AnswerPhoneCondition(), later, new AnswerPhoneCondition());
            World.Set(sell, "Item", World.Item<InventoryItem>("vodka"));
            // Completion 0 needs the phone, the door and the info together and pays 100;
            // completion 1 needs a vodka sale, pays 300 and leads to quest 2, skipping quest 1.
            quests[0].Completions = new[]
            {
                new QuestCompletion { CompleteConditions = new QuestCondition[] { phone, door, info }, ChangeMoney = 100 },
                new QuestCompletion { CompleteConditions = new QuestCondition[] { sell }, ChangeMoney = 300 },
            };
            quests[0].OnValidate();
            // transitions[1] is the second completion's transition, rebuilt by OnValidate above.
            quests[0].transitions[1].destination = quests[2];
        });
        int money = Funds.instance.Money;

        // Of these three events only the phone's completes its condition: the bread is not the
        // vodka, and the info event without arguments leaves it incomplete; the later quest's
        // condition doesn't react either.
        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        QuestManager.instance.InvokeCondition<SellItemToDealer>(World.Item<InventoryItem>("bread"));
        QuestManager.instance.InvokeCondition<FindInfoCondition>();
        Scenes.Run(0.1f);
        Assert.True(phone.complete && quests[0].active);
        Assert.False(later.complete || sell.complete || door.complete || info.complete);

        // The vodka sale alone satisfies completion 1: 300 is paid and its transition skips quest
        // 1.
        QuestManager.instance.InvokeCondition<SellItemToDealer>(World.Item<InventoryItem>("vodka"));
        Scenes.Run(0.1f);
        Assert.True(quests[0].complete);
        Assert.Equal(money + 300, Funds.instance.Money);
        Assert.False(quests[1].enabled);
        Assert.True(quests[2].active);
        // The finished quest's leftover conditions no longer react.
        QuestManager.instance.InvokeCondition<DoorBreakCondition>();
        Assert.False(door.complete);
    }

    [Fact]
    public void ADirectiveAQuestAndNewMailShowTheBannerInTurnEachFor15Seconds()
    {
        Game(m => Machine(m, new AnswerPhoneCondition(), new AnswerPhoneCondition()));
        Directive directive = Directive();
        Book book = Book();
        Popup popup = Popup();
        Scenes.Run(0.1f);
        // The banner's resting position, against which its slide is measured.
        Vector3 home = popup.transform.localPosition;

        directive.enabled = true;
        Scenes.Run(0.1f);
        Assert.True(popup.GetComponentInChildren<DirectivePopup>() != null);
        // One 0.1 s frame in, the banner is partway through its 100-unit slide down.
        Assert.InRange(popup.transform.localPosition.y, home.y - 99f, home.y - 1f);
        Scenes.Run(1f);
        Assert.Equal(home.y - 100f, popup.transform.localPosition.y);
        // At 1.1 + 14.8 = 15.9 s the directive still shows; by 17.4 s the banner is back in place.
        Scenes.Run(14.8f);
        Assert.True(popup.GetComponentInChildren<DirectivePopup>() != null);
        Scenes.Run(1.5f);
        Assert.Equal(home, popup.transform.localPosition);

        // A new quest shows at once, and a click on it opens the Book's quests; new mail cuts it short, then shows.
        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(1f);
        Assert.Equal("$Quest1", popup.GetComponentInChildren<QuestPopup>().m_QuestText.text);
        popup.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(null));
        Assert.True(book.Shown && book.m_QuestsPage.m_Content.activeSelf);
        // The book is closed again before the mail arrives.
        book.OnShow();
        book.Show(false);
        MailboxController.instance.NewMail();
        Assert.True(MailboxController.instance.NewMailIndicator.activeSelf);
        // New mail replaces the quest banner within 1.1 s; 17 s later the banner is back in place.
        Scenes.Run(1.1f);
        Assert.Equal("You have new mail.", popup.GetComponentInChildren<CommonPopup>().m_Text.text);
        Scenes.Run(17f);
        Assert.Equal(home, popup.transform.localPosition);
    }

    [Fact]
    public void TheMailboxOpensAndReadingBothSidesOfAPageMeetsTheCondition()
    {
        var read = new ReadMailCondition();
        // "Back" set, the condition needs both sides of the page read.
        World.Set(read, "Back", true);
        Player player = Game(m => Machine(m, read));
        Popup();
        PlayerAction open = World.PlayerAction(new Player.OpenMailbox());
        var box = World.Child<ActionsList>("Mailbox", null, new Vector3(4f, 0f, 10f));
        box.Actions = new[] { open };
        World.Waypoint(box.transform, "wp_mailbox", new Vector3(4f, 0f, 11.5f));
        GameObject go = Hidden("MailboxWindow", box.transform, true);
        go.AddComponent<CloseableWindow>();
        var window = go.AddComponent<MailboxWindow>();
        window.Pages = new[] { "front", "adverts" }.Select(name => Ui<MailboxPage>(name, go.transform).gameObject).ToArray();
        foreach (GameObject page in window.Pages) Ui<Button>("flip", page.transform);
        Fill(window).GetComponent<MailboxWindow>().NewspaperImage.sprite = Sprite.Create(null, new Rect(), new Vector2());
        window.NewspaperImage.sprite.name = "newspaper_2";
        // The page to read is the second one, set after the pages exist.
        World.Set(read, "Page", window.Pages[1]);
        Scenes.Run(0.1f);
        MailboxController.instance.NewMail();

        open.Callback.TryRun(player, box.transform, open);
        // The window opens some frames after the action is run, so Until waits for it.
        Until(() => window.gameObject.activeSelf);
        Assert.True(window.gameObject.activeSelf);
        Assert.False(MailboxController.instance.NewMailIndicator.activeSelf);
        Assert.True(TimeManager.instance.paused);
        Scenes.Run(0.1f);

        // One click isn't enough; after the second one the page reports Flipped and the condition
        // holds.
        window.Pages[1].GetComponentInChildren<Button>().onClick.Invoke();
        Assert.False(read.complete);
        window.Pages[1].GetComponentInChildren<Button>().onClick.Invoke();
        Assert.True(read.complete && window.Pages[1].GetComponent<MailboxPage>().Flipped);
        var data = new Queue<object>();
        ((SaveLoadHandler)window).OnSave(data);
        Assert.Equal("newspaper_2", data.Single());
        window.Close();
        Assert.False(window.gameObject.activeSelf);
    }

    [Fact]
    public void BillsAreListedOnePaidFromTheBillsPageTheOthersChargedTogetherWhenTheyExpire()
    {
        // Completing the only quest issues three bills: 300 for Gas, 200 for Water, 100 for Rent.
        Game(m => Machine(m, new AnswerPhoneCondition())[0].CompleteActions = new QuestAction[]
        {
            new BillForPlayer { Money = 300, Description = "Gas" }, new BillForPlayer { Money = 200, Description = "Water" }, new BillForPlayer { Money = 100, Description = "Rent" },
        });
        Book book = Book();
        Popup popup = Popup();
        Scenes.Run(0.1f);
        int money = Funds.instance.Money;

        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(1f);
        // The bills are kept in issue order.
        Assert.Equal(new[] { 300, 200, 100 }, BillChecker.instance.bills.Select(b => b.Money));
        Assert.Equal("A new bill has come.", popup.GetComponentInChildren<CommonPopup>().m_Text.text);
        book.OpenBillsPage();
        book.OnShow();
        BillView[] views = book.m_Bills.GetComponentsInChildren<BillView>();
        Assert.Equal(new[] { "Gas", "Water", "Rent" }, views.Select(v => v.Description.text));
        // Each view shows its amount after a "$ " prefix.
        Assert.Equal("$ 300", views[0].Money.text);
        // Paying the first bill debits 300 at once; its view goes within the next frame.
        views[0].Pay.onClick.Invoke();
        Assert.Equal(money - 300, Funds.instance.Money);
        Scenes.Run(0.1f);
        Assert.Equal(2, book.m_Bills.GetComponentsInChildren<BillView>().Length);
        book.Show(false);
        book.OnClose();

        // A day later the unpaid bills expire together: their window stops the time until both are paid.
        SceneGui.instance.m_AccelerationButton.isOn = true;
        // With acceleration on, up to 30 s of frames until the expiry window opens.
        Until(() => BillChecker.instance.Window.gameObject.activeSelf, 30f);
        Assert.True(TimeManager.instance.paused);
        Scenes.Run(0.1f);
        Assert.Empty(BillChecker.instance.bills);
        // The window shows the two remaining bills' total, 200 + 100 = 300, without the prefix;
        // paying it brings the debit to 600.
        Assert.Equal("300", BillChecker.instance.Window.Money.text);
        BillChecker.instance.Window.Pay();
        Assert.Equal(money - 600, Funds.instance.Money);
        Assert.False(TimeManager.instance.paused);
    }

    [Fact]
    public void TheWorktableOpensTheDossierWithItsTutorialStepAndOneReportWindowAtATime()
    {
        Player player = Game();
        Book book = Book();
        InventoryWindow inventory = InventoryWindow.instance;
        // The report and blackmail windows are filled, unparented prefabs, each closeable.
        var worktable = SceneGui.instance.m_Worktable = Window<Worktable>(w =>
        {
            w.m_Book = book;
            w.m_Inventory = inventory;
            (w.m_ReportPrefab = (RaportWindow)Ui(typeof(RaportWindow), "Report", null, true, 0)).gameObject.AddComponent<CloseableWindow>();
            (w.m_BlackmailPrefab = (BlackmailWindow)Ui(typeof(BlackmailWindow), "Blackmail", null, true, 0)).gameObject.AddComponent<CloseableWindow>();
        });
        PlayerAction open = World.PlayerAction(new Player.OpenWorktable());
        var table = World.Child<ActionsList>("Worktable", null, new Vector3(-4f, 0f, 10f));
        table.Actions = new[] { open };
        World.Waypoint(table.transform, "wp_worktable", new Vector3(-4f, 0f, 11.5f));
        Scenes.Run(0.1f);
        // Tutorial started, active and marked as book opened, so opening the worktable lands on
        // the OpenDossier step.
        WorktableTutorial.instance.StartTutorial();
        WorktableTutorial.instance.ActivateTutorial();
        WorktableTutorial.instance.isBookOpened = true;

        open.Callback.TryRun(player, table.transform, open);
        Until(() => worktable.gameObject.activeSelf);
        // Opening the worktable opens the book on its dossier page and index and hides the
        // inventory.
        Assert.True(book.Shown && book.m_DossierPage.m_Content.activeSelf && book.m_DossierIndex.activeSelf);
        Assert.True(WorktableTutorial.instance.StepsViews[(int)WorktableTutorial.Steps.OpenDossier].activeSelf);
        Assert.False(inventory.gameObject.activeSelf);

        worktable.ShowReport();
        Scenes.Run(0.1f);
        var report = SceneGui.instance.GetComponentInChildren<RaportWindow>();
        // The first report is numbered 1, and it can't be sent yet.
        Assert.Equal("Report No. 1", report.m_Title.text);
        Assert.False(report.m_SendButton.interactable || worktable.m_ReportButton.interactable);
        // Only one report window at a time: showing the blackmail closes the report and swaps
        // which button is interactable.
        worktable.ShowBlackmail();
        Scenes.Run(0.1f);
        Assert.True(SceneGui.instance.GetComponentInChildren<RaportWindow>() == null);
        Assert.True(SceneGui.instance.GetComponentInChildren<BlackmailWindow>() != null);
        Assert.True(worktable.m_ReportButton.interactable);
        Assert.False(worktable.m_BlackmailButton.interactable);
    }

    [Fact]
    public void DoctorsComeTestEveryTenantsBloodMeetTheConditionAndLeave()
    {
        Quest[] quests = null;
        var tested = new BloodTestCondition();
        Game(m => quests = Machine(m, new AnswerPhoneCondition(), tested));
        Npc[] tenants = { Npc(Flat("Flat1"), "Anna", 2f), Npc(Flat("Flat2", 20f), "Boris", 2f), Npc(Flat("Flat3", -20f), "Clara", 2f) };
        // Clara is excluded from the quest's blood test, so only Anna and Boris are its targets.
        quests[1].ActivateActions = new QuestAction[] { new StartBloodTest { ExcludedNpcs = new[] { tenants[2].Data } } };
        PoliceCar car = Car(out WayPoint stop, out NPCAction back, out Npc[] doctors, "Doctor1", "Doctor2");
        GameObject go = Hidden("Paramedic", null, true);
        var paramedic = go.AddComponent<Paramedic>();
        var test = World.Action<NPCSocialAction>("BloodTest", 1f);
        test.SocialAction = World.Action("GiveBlood", 0.5f, 10f);
        // The paramedic's fields are set by name through World.Set before it is activated.
        foreach (var (field, value) in new (string, object)[] { ("m_CarWaypoint", stop), ("m_Doctors", doctors), ("m_Car", car), ("m_BloodTestAction", test), ("m_GotoCarAction", back) })
            World.Set(paramedic, field, value);
        go.SetActive(true);
        Scenes.Run(0.5f);

        // Clara's test is under way (the other doctor waits at the car) when the quest sends them to the others:
        // the condition waits for all three.
        paramedic.StartBloodTest(tenants[2]);
        Assert.True(car.m_Animator.gameObject.activeSelf);
        // One doctor is testing Clara while the other stands idle.
        Until(() => doctors[0].CurrentAction != null && doctors[1].CurrentAction == null);
        Assert.StartsWith("BloodTest", doctors[0].CurrentAction.name);
        QuestManager.instance.InvokeCondition<AnswerPhoneCondition>();
        Scenes.Run(1f);
        Assert.True(quests[1].active);
        // Three calls: Clara's own and the quest's two, for Anna and Boris.
        Assert.Equal(3, paramedic.GetCallsCount<ParamedicBloodTest>());
        // The condition waits until all three tenants are tested.
        Until(() => tested.complete, 30f);
        Assert.True(quests[1].complete);
        Assert.All(tenants, t => Assert.Equal(10f, t.Stats.Mood));
        // When done, the car leaves and every doctor is hidden again.
        Until(() => !car.m_Animator.gameObject.activeSelf, 30f);
        Assert.All(doctors, d => Assert.False(d.gameObject.activeSelf));
    }

    [Fact]
    public void AReportSearchBringsTheCarRemovesForbiddenItemsArrestsTheTenantAndTheCarLeaves()
    {
        Game();
        var vodka = World.Item<InventoryItem>("vodka");
        Directive directive = Directive(vodka);
        Apartment flat = Flat("Flat7");
        SearchableProps wardrobe = World.Furniture(flat, "wardrobe", 3f);
        wardrobe.Inventory.Add(vodka);
        Npc tenant = Npc(flat, "Ivan", -2f);
        GameObject music = Hidden("Music");
        music.AddComponent<AudioSource>();
        // A music player with one track; its track and police snapshots are the same object.
        var tracks = (MusicPlayer)Fill(music.AddComponent<MusicPlayer>());
        tracks.TrackList = new[] { new AudioClip() };
        tracks.TrackSnapshot = tracks.PoliceSnapshot = new UnityEngine.Audio.AudioMixerSnapshot();
        music.SetActive(true);

        // The World's Police is removed at once so the new one, built here, is the only one.
        UnityEngine.Object.DestroyImmediate(GameObject.Find("Police"));
        GameObject go = Hidden("Police", null, true);
        var police = go.AddComponent<Police>();
        // Car fills the cop-back action and the cops straight into the police's fields.
        police.Car = Car(out WayPoint stop, out police.CopGotoCarAction, out police.Cops, "Cop1", "Cop2");
        police.PoliceWaypoint = stop;
        police.CopOpenDoorAction = World.Action("OpenDoor", 1f);
        police.CopSearchAction = World.Action("Search", 1f);
        police.CopFindAction = World.Action("Find", 0.5f);
        var arrest = World.Action<NPCSocialAction>("Arrest", 1f);
        arrest.SocialAction = World.Action("Arrested", 0.5f);
        arrest.SocialAction.Callback = new NPCCallbacks.NPCPause();
        police.CopArrestOnlyAction = arrest;
        go.SetActive(true);
        // Enabled here, the directive forbids the vodka.
        directive.enabled = true;
        Scenes.Run(0.5f);

        var punished = new List<ReportResult.NpcPunishment>();
        // The callback records each punishment the search reports.
        police.StartReportSearch(flat, tenant, new InventoryItemBase[] { vodka }, (ok, punishment) => punished.Add(punishment));
        Assert.True(police.Car.m_Animator.gameObject.activeSelf);
        Until(() => police.Cops.Any(c => c.CurrentAction == police.CopSearchAction));
        // The first cop searches at the wardrobe's waypoint.
        Assert.Equal(wardrobe.GetComponentInChildren<WayPoint>().transform, police.Cops[0].Target);
        Until(() => punished.Count > 0, 30f);
        // The found vodka leads to exactly one Arrest; it is taken out of the wardrobe and the
        // tenant no longer counts as a settler.
        Assert.Equal(new[] { ReportResult.NpcPunishment.Arrest }, punished);
        Assert.Null(wardrobe.Inventory.Find("vodka"));
        Assert.False(tenant.Settler);
        // The car leaves and every cop is hidden again.
        Until(() => !police.Car.m_Animator.gameObject.activeSelf, 30f);
        Assert.All(police.Cops, c => Assert.False(c.gameObject.activeSelf));
    }
}
