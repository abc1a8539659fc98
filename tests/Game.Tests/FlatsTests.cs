/*
 * Runs the flat, dossier, report and directive scenarios end to end on a scene built in code. Game
 * builds World's scene and then, in this order, flat 1 and its parts, Decrees, Police and Book,
 * and runs the scene for 0.1 s before a test adds its tenants through Tenant. Ui and Fill build
 * the UI: they use reflection to put a child object, component, empty array or list template into
 * each serialized field that is still null, so the views find their parts as a scene would give
 * them. The instance fields are shared by the helpers and the tests, and each test calls Game
 * before it uses them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BehaviourMachine;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Apartments, dossier, reports and directives: the tenants' World with a flat for these tests (repair stripe,
// timer, out-box, blackmail note and drop, rent window), the ads, the bus, a decree, the police, the report checker, the Book and the
// worktable, as the Game scene holds them.
public class FlatsTests
{
    /// <summary>
    /// This is the parameterless AddComponent overload, which is the generic
    /// AddComponent&lt;T&gt;(). It is looked up once, and Ui closes it over a runtime Type with
    /// MakeGenericMethod before invoking it on the new object.
    /// </summary>
    static readonly MethodInfo s_Add = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

    // Item templates of the list views (by the list's field name) and of other template fields.
    static readonly Dictionary<string, Type> s_Items = new Dictionary<string, Type>
    {
        { "m_ForbiddenList", typeof(DossierForbiddenItemView) }, { "m_ItemsList", typeof(DossierForbiddenItemView) },
        { "m_Interests", typeof(DossierInterestView) }, { "m_DossierApartmentsList", typeof(DossierApartmentInfo) },
        { "m_NpcInfos", typeof(DossierNpcInfo) }, { "m_ReportResults", typeof(ReportResultView) },
        { "m_DirectivesList", typeof(DirectiveView) }, { "m_ItemPrefab", typeof(DirectiveItemView) },
        { "m_ActiveQuestsList", typeof(QuestView) }, { "m_InactiveQuestsList", typeof(QuestView) },
        { "m_RewardMoney", typeof(Text) }, { "m_RewardState", typeof(Text) }, { "ValuePrefab", typeof(RentWindowItem) },
        { "NpcAd", typeof(NpcRentInfoView) }, { "m_OpenBlackmailButton", typeof(Button) }, { "m_OpenRaportButton", typeof(Button) },
    };

    /// <summary>
    /// Game assigns flat, sing, radio and drop directly, Decrees assigns decree, and Book assigns
    /// book and table. All of them are null until Game has run.
    /// </summary>
    Apartment flat;
    Book book;
    Worktable table;
    Directive decree;
    NPCAction sing;
    InventoryItem radio;
    /// <summary>
    /// This is the furniture that receives the blackmail payment. PayBlackmail walks to its
    /// waypoint, and the blackmail scenario takes the single item left in its inventory.
    /// </summary>
    SearchableProps drop;

    // A UI object as a scene or prefab holds it: T on a new object whose empty serialized fields hold children (objects,
    // components, list item templates; not windows' prefabs), empty arrays; buttons with a caption, list items with a toggle.
    static Component Ui(Type type, string name, Transform parent, bool asset = false, int depth = 0)
    {
        // The object gets a RectTransform. When asset is true it comes from Engine.CreatePrefab,
        // and Go leaves the parenting to that call.
        GameObject go = Go(name, parent, asset, true);
        bool active = go.activeSelf;
        // Adding a component to an active object runs its Awake and OnEnable at once. Deactivating
        // first delays those calls until the prior active state is restored, and by then Fill has
        // set the fields.
        go.SetActive(false);
        // The depth is passed on so that nested fills stop once the depth passes 5.
        Component c = Fill((Component)s_Add.MakeGenericMethod(type).Invoke(go, null), name, asset, depth);
        go.SetActive(active);
        return c;
    }

    /// <summary>
    /// Returns the component it was given, so calls can be chained, as in
    /// Fill(go.AddComponent&lt;Book&gt;()). Each null field is filled by recursing through Ui one
    /// level deeper.
    /// </summary>
    static T Fill<T>(T c, string name = null, bool asset = false, int depth = 0) where T : Component
    {
        GameObject go = c.gameObject;
        // A ListView's template is built as an unparented asset. Its type is the view mapped to
        // the list's field name in s_Items, or a bare object named item when the name is not
        // mapped.
        if (c is ListView list) list.m_ItemTemplate = s_Items.TryGetValue(name, out Type item) ? Ui(item, item.Name, null, true, depth + 1).gameObject : Go("item", null, true);
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            // A field is left alone when it already holds a value, when depth has passed 5, or
            // when it is neither public nor marked [SerializeField]. It is also left alone when it
            // is a field ending in Prefab that s_Items does not list; Book, for example, sets the
            // worktable's m_ReportPrefab itself. The depth bound stops the recursion on views
            // whose fields refer to each other: at depth 6 nothing is filled.
            if (f.GetValue(c) != null || depth > 5 || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.Name.EndsWith("Prefab") && !s_Items.ContainsKey(f.Name)) continue;
            Type t = f.FieldType;
            // Arrays become empty arrays of their element type, so code that loops over them sees
            // zero items instead of null.
            if (t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
            else if (t == typeof(GameObject))
                f.SetValue(c, s_Items.TryGetValue(f.Name, out Type view) ? Ui(view, f.Name, go.transform, asset, depth + 1).gameObject : Go(f.Name, go.transform, asset, true));
            else if (t == typeof(ToggleAnimationController)) f.SetValue(c, Fill(go.AddComponent<ToggleAnimationController>(), null, asset, depth + 1));
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t != typeof(Book)) f.SetValue(c, Ui(t, f.Name, go.transform, asset, depth + 1));
        }
        // A button gets a child Text to serve as its caption.
        if (c is Button) Go("Text", go.transform, asset).AddComponent<Text>();
        // These views get a Toggle on their own object; the scenarios switch it through
        // GetComponent<Toggle>().isOn before they call OnSelect.
        if (c is DossierForbiddenItemView || c is DossierInterestView) go.AddComponent<Toggle>();
        return c;
    }

    static GameObject Go(string name, Transform parent, bool asset = false, bool ui = false)
    {
        // When asset is true, the parent is handed to Engine.CreatePrefab, and SetParent is
        // skipped.
        GameObject go = asset ? Engine.CreatePrefab(name, parent) : new GameObject(name);
        // worldPositionStays is false, so the child keeps its local zero position under the
        // parent.
        if (parent != null && !asset) go.transform.SetParent(parent, false);
        // Adding a RectTransform replaces the object's Transform, which is what UI layout
        // components expect.
        if (ui) go.AddComponent<RectTransform>();
        return go;
    }

    static GameObject Saving(string name, Transform parent = null)
    {
        // The object is returned inactive with a UniqueId whose UID is its name. Callers add their
        // components and then call SetActive(true), so those components wake up together.
        GameObject go = Go(name, parent);
        go.SetActive(false);
        go.AddComponent<UniqueId>().UID = name;
        return go;
    }

    // World's Game scene (the host's flat becomes the player's, number 0) with flat 1 and the parts these tests use.
    void Game(Action<Transform> quests = null)
    {
        World.Game(quests);
        sing = World.Action<NPCAction>("Sing", 30f);
        radio = World.Item<InventoryItem>("radio");
        // This runs before World.Flat creates flat 1, so the Apartment that is found is the one
        // World.Game built.
        UnityEngine.Object.FindObjectOfType<Apartment>().m_Settings.m_Number = 0;
        GameSettings settings = GameSettings.instance;
        settings.m_MoveOutAction = World.Action<NPCAction>("MoveOut", 1f);
        settings.m_MoveOutAction.Callback = new NPCCallbacks.NPCMoveOut();
        // Each of these objects is activated only after its component has been added. The
        // scenarios read ReportChecker.instance and
        // BehaviourSingleton<NPCRespawnController>.instance later.
        Saving("ReportChecker").AddComponent<ReportChecker>().gameObject.SetActive(true);
        Saving("NPCRespawnController").AddComponent<NPCRespawnController>().gameObject.SetActive(true);
        // The rent scenario finds this object by name and parents its ad tenant under it.
        Go("RecentNpcs", null);
        GameObject line = Saving("BusLine");
        var bus = line.AddComponent<BusLineController>();
        bus.Bus = Go("Bus", line.transform).transform;
        bus.BusAnimation = bus.Bus.gameObject.AddComponent<Animator>();
        // All four of the bus's points share one waypoint, at x −10.
        bus.StartPoint = bus.StopPoint = bus.FinishPoint = bus.LeavePoint = World.Waypoint(null, "bus_stop", new Vector3(-10f, 0f, 11.5f));
        line.SetActive(true);

        flat = World.Flat("Flat1");
        // The repair cost of 100 is the exact sum the rent scenario expects TryRepair to take from
        // Funds.
        flat.m_Settings.m_RepairCost = 100;
        flat.m_Settings.m_GoHomeAction = World.Action<NPCAction>("GoHome", 1f);
        flat.m_OutBox = World.Child<SearchableProps>("OutBox", flat.transform);
        flat.m_RepairStripe = World.Child<Image>("RepairStripe", flat.transform);
        flat.m_Timer = World.Child<Image>("Timer", flat.transform);
        flat.m_TimerText = World.Child<Text>("TimerText", flat.transform);
        // Singing walks to the waypoint under the stage furniture at x 3 in flat 1.
        sing.WayPoints = new[] { World.Furniture(flat, "stage", 3f).GetComponentInChildren<WayPoint>().gameObject };
        drop = World.Furniture(flat, "drop", 5f);
        // The blackmail note stays hidden until a blackmail is sent. The scenario asserts that it
        // turns active on sending and inactive again once the payment is taken.
        flat.m_Blackmail = World.Waypoint(flat.transform, "wp_note", new Vector3(-5f, 0f, 11.5f)).gameObject;
        flat.m_Blackmail.SetActive(false);
        var check = World.Action<NPCCheckBlackmailAction>("CheckBlackmail", 1f);
        // PayBlackmail's target is the waypoint under drop, and the check action is stored in the
        // settings through World.Set by its member name.
        check.PaidAction = World.Action<NPCAction>("PayBlackmail", 1f, 0f, drop.GetComponentInChildren<WayPoint>().gameObject);
        World.Set(settings, "CheckBlackmailAction", check);
        // The rent window is built without a parent, made closeable and hidden; TryRent later
        // fills it with the ads.
        flat.m_RentWindow = (RentWindow)Ui(typeof(RentWindow), "RentWindow", null);
        flat.m_RentWindow.gameObject.AddComponent<CloseableWindow>();
        flat.m_RentWindow.gameObject.SetActive(false);
        // Decrees and Police replace World's bare objects, and Book fills in SceneGui's book and
        // worktable. The 0.1 s run then lets the new objects start.
        Decrees();
        Police();
        Book();
        Scenes.Run(0.1f);
    }

    // A tenant of the flat (saved by its name) with a job and no usual actions but the given ones.
    Npc Tenant(string name, float x, params NPCAction[] usual)
    {
        // The job's empty timetable leaves the tenant with only the usual actions passed in.
        var job = World.Asset<Job>("Clerk");
        job.SreId = "Clerk";
        job.Timetable = new NPCAction[0];
        Npc npc = World.Tenant(flat, name, x, usual, null, job);
        // The UID is the tenant's name, and the dossier load scenario refers to Ivan by that name
        // in its saved data.
        npc.gameObject.AddComponent<UniqueId>().UID = name;
        return npc;
    }

    // Directives (in place of World's empty one): a state machine the story starts, with a decree forbidding the radio
    // and singing and pleasing sanguine and melancholic tenants, then AutoFinish.
    void Decrees()
    {
        // DestroyImmediate removes World's Directives at once, not at the end of the frame, before
        // the new Directives object is created.
        UnityEngine.Object.DestroyImmediate(Directives.instance.gameObject);
        GameObject root = Saving("Directives");
        // A start number of 7 gives the first published decree number 7 and makes
        // GenerateNextNumber return 8, as the decree scenario asserts.
        root.AddComponent<Directives>().StartNumber = 7;
        GameObject chain = Go("Decrees", root.transform);
        // The chain stays inactive; a scenario publishes the decree by activating
        // decree.gameObject, which is this chain.
        chain.SetActive(false);
        chain.AddComponent<StateMachine>();
        decree = chain.AddComponent<Directive>();
        // A sanguine tenant gains 10 mood and 5 patriotism, and a melancholic tenant gains 20
        // mood. The decree scenario checks exactly these numbers against Ivan and Olga.
        decree.MoodEffect = new Directive.NpcEffect { Sanguine = 10, Melancholic = 20 };
        decree.PatriotismEffect = new Directive.NpcEffect { Sanguine = 5 };
        decree.ForbiddenObjects = new[] { new Directive.ForbiddenObject { Object = radio } };
        decree.ForbiddenActions = new[] { new Directive.ForbiddenAction { Action = sing } };
        var end = chain.AddComponent<AutoFinish>();
        // AutoFinish starts disabled and is reached only by the directive's FINISHED transition.
        end.enabled = false;
        decree.AddTransition(GlobalBlackboard.FINISHED).destination = end;
        root.SetActive(true);
    }

    // The police (in place of the host's bare one): a car, and a cop who walks an arrested tenant out.
    void Police()
    {
        // The police get a MusicPlayer with one 60 s track, both snapshots on a single mixer, and
        // a police track on the player's own object.
        var music = Go("Music", null).AddComponent<MusicPlayer>();
        music.TrackList = new[] { new AudioClip { name = "track", length = 60f } };
        music.TrackSnapshot = music.PoliceSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { audioMixer = new UnityEngine.Audio.AudioMixer() };
        music.PoliceTrack = music.gameObject.AddComponent<AudioSource>();
        UnityEngine.Object.DestroyImmediate(global::Police.instance.gameObject);
        GameObject go = Saving("Police");
        var police = go.AddComponent<Police>();
        // The police waypoint sits under GlobalWaypoints at x −12. The car's three points and the
        // cop's GotoCar action all use it.
        police.PoliceWaypoint = World.Waypoint(GameObject.Find("GlobalWaypoints").transform, "police", new Vector3(-12f, 0f, 11.5f));
        police.Car = World.Child<PoliceCar>("Car", go.transform);
        // The car's NavMeshAgent runs at speed 20.
        police.Car.gameObject.AddComponent<NavMeshAgent>().speed = 20f;
        police.Car.m_Animator = World.Child<Animator>("Body", police.Car.transform);
        police.Car.m_StartWayPoint = police.Car.m_StopWayPoint = police.Car.m_EndWayPoint = police.PoliceWaypoint.transform;
        police.CopGotoCarAction = World.Action<NPCAction>("GotoCar", 0.5f, 0f, police.PoliceWaypoint.gameObject);
        police.CopOpenDoorAction = World.Action<NPCAction>("OpenDoor", 0.5f);
        var arrest = World.Action<NPCSocialAction>("ArrestOnly", 1f);
        // The arrest makes its target run Arrested, whose NPCPause callback pauses that tenant.
        arrest.SocialAction = World.Action<NPCAction>("Arrested", 1f);
        arrest.SocialAction.Callback = new NPCCallbacks.NPCPause();
        police.CopArrestOnlyAction = arrest;
        // The cop is created as a tenant of flat 1, moved under the police object with its world
        // position kept, and hidden until the police send it.
        Npc cop = World.Tenant(flat, "Cop", -12f);
        cop.transform.SetParent(go.transform, true);
        cop.gameObject.SetActive(false);
        police.Cops = new[] { cop };
        go.SetActive(true);
    }

    // The Book as SceneGui holds it ("book", with the worktable tutorial; its NPC dossier at "back/npc_dossier" of the
    // dossier page), the bills beside it, and the worktable with its report window.
    void Book()
    {
        Saving("BillChecker").AddComponent<BillChecker>().gameObject.SetActive(true);
        // Every Quest in the scene gets an empty description and variable list. This includes the
        // quests that the caller's callback passed to Game.
        foreach (Quest quest in UnityEngine.Object.FindObjectsOfType<Quest>())
        {
            quest.Description = "";
            quest.DescriptionVariables = new List<string>();
        }
        GameObject go = Saving("book", SceneGui.instance.transform);
        go.AddComponent<CloseableWindow>();
        // There are two grouped quest controllers: one with ActiveQuests set, and one left at its
        // default.
        go.AddComponent<GroupedQuestViewsController>().ActiveQuests = true;
        go.AddComponent<GroupedQuestViewsController>();
        // Fill builds the book's parts, and WorktableTutorial gets eleven step objects under the
        // book.
        book = Fill(go.AddComponent<Book>());
        Fill(go.AddComponent<WorktableTutorial>()).StepsViews = Enumerable.Range(0, 11).Select(i => Go("step" + i, go.transform)).ToArray();
        book.m_Dossier.name = "npc_dossier";
        // The dossier moves under a new child named back of the dossier page and starts hidden,
        // matching the path given in the comment above.
        book.m_Dossier.transform.SetParent(Go("back", book.m_DossierPage.transform).transform);
        book.m_Dossier.gameObject.SetActive(false);
        // Both department captions come from the same localization key that the report prefab's
        // department uses.
        book.m_Dossier.m_RaportView.m_Department.text = 577.T();
        book.m_Dossier.m_CharacteristicView.m_Department.text = 578.T();
        // The blackmail place text is a bare format with a single placeholder.
        book.m_Dossier.m_BlackmailView.m_PlaceText.text = "{0}";
        go.SetActive(true);

        table = (Worktable)Ui(typeof(Worktable), "Worktable", SceneGui.instance.transform);
        table.gameObject.AddComponent<CloseableWindow>();
        table.m_Book = book;
        table.m_Inventory = InventoryWindow.instance;
        // The report prefab is an unparented asset; after ShowReport, the scenario looks up the
        // RaportWindow that is present in the scene.
        table.m_ReportPrefab = (RaportWindow)Ui(typeof(RaportWindow), "RaportWindow", null, true);
        table.m_ReportPrefab.gameObject.AddComponent<CloseableWindow>();
        table.m_ReportPrefab.m_Department.text = 577.T();
        // Every dropdown in the report starts with "-", so a real choice has to be picked with
        // Choose.
        foreach (DropdownEx list in table.m_ReportPrefab.GetComponentsInChildren<DropdownEx>(true)) list.options.Add(new DropdownEx.OptionData("-"));
        // The apartments list reads "-", "0", "1", where 0 is the host's renumbered flat and 1 is
        // flat 1.
        table.m_ReportPrefab.m_ApartmentsList.options.AddRange(new[] { new DropdownEx.OptionData("0"), new DropdownEx.OptionData("1") });
        table.gameObject.SetActive(false);
    }

    // The player closes the Book (the ends of its show and hide animations call OnShow and OnClose).
    void CloseBook()
    {
        // Calling OnShow first completes the showing state before Show(false) starts the hide, and
        // OnClose then ends it.
        book.OnShow();
        book.Show(false);
        book.OnClose();
    }

    /// <summary>
    /// The option is chosen by its text. FindIndex returns −1 when no option matches, and −1 is
    /// assigned as the value.
    /// </summary>
    static void Choose(DropdownEx list, string text) => list.value = list.options.FindIndex(o => o.text == text);

    [Fact]
    public void AFlatIsRepairedRentedToAnAdsTenantAndLeftEmpty()
    {
        var repaired = new RepairApartmentCondition();
        var rented = new RentApartmentCondition();
        // The rent scenario registers quests whose conditions it checks: one completes on the
        // repair, the other on the rent.
        Game(q => { World.Quest(q, "Repair", repaired); World.Quest(q, "Rent", rented); });
        SearchableProps sofa = World.Furniture(flat, "sofa", -3f);
        sofa.Inventory.Add(World.Item<InventoryItem>("cup"));
        Npc npc = Tenant("Anna", -3f);
        // Anna is an ad tenant rather than a resident: she is parented under RecentNpcs, is not a
        // settler, and is inactive until she is rented.
        npc.transform.SetParent(GameObject.Find("RecentNpcs").transform);
        npc.Settler = false;
        npc.gameObject.SetActive(false);
        int money = Funds.instance.Money;

        Assert.True(flat.TryRepair());
        Assert.Equal(money - 100, Funds.instance.Money);
        Assert.True(flat.repairing);
        // After 5 s the repair stripe is between 30 % and 70 %, and the repair is not complete.
        // After another 6 s the flat can be rented and the stripe is full.
        Scenes.Run(5f);
        Assert.InRange(flat.m_RepairStripe.fillAmount, 0.3f, 0.7f);
        Assert.False(repaired.complete);
        Scenes.Run(6f);
        Assert.True(flat.CanRent() && repaired.complete);
        Assert.Equal(1f, flat.m_RepairStripe.fillAmount);

        // Offering Anna's data makes TryRent show exactly one ad. Pressing rent settles her in
        // flat 1 and clears the respawn controller's ads.
        new AddNpcForRent { NpcData = new[] { npc.Data } }.Run();
        flat.TryRent();
        Assert.Single(flat.m_RentWindow.Ads.Values);
        flat.m_RentWindow.OnRentButtonPressed();
        Assert.Equal(new[] { npc }, flat.roomers);
        Assert.Same(flat, npc.apartment);
        Assert.True(npc.Settler && rented.complete);
        Assert.Empty(BehaviourSingleton<NPCRespawnController>.instance.ads);
        Scenes.Run(20f);
        Assert.False(npc.IsPaused());

        // Three seconds after MoveOut the flat is empty and broken again. The sofa's cup has moved
        // to the out-box.
        flat.MoveOut();
        Scenes.Run(3f);
        Assert.Empty(flat.roomers);
        Assert.Null(npc.apartment);
        Assert.True(flat.IsBroken());
        Assert.Empty(sofa.Inventory);
        Assert.Equal(1, flat.m_OutBox.Inventory.Find("cup").count);
    }

    [Fact]
    public void ClickingTheBubbleOfAForbiddenActionFilesItInTheDossierPaysAndOpensTheBook()
    {
        var found = new FindInfoCondition();
        Game(q => World.Quest(q, "Find", found));
        Npc ivan = Tenant("Ivan", -3f, sing);
        decree.gameObject.SetActive(true);
        // The trigger box is 12 wide at z 11.5, and the scenario expects a bubble for Ivan's
        // singing on the stage at x 3.
        GameObject camera = Go("SpyCamera", flat.transform);
        camera.tag = "SpyCameraRecord";
        camera.transform.position = new Vector3(0f, 0f, 11.5f);
        camera.AddComponent<BoxCollider>().size = new Vector3(12f, 4f, 2f);
        camera.GetComponent<BoxCollider>().isTrigger = true;
        Scenes.Run(5f);
        Assert.Same(sing, ivan.CurrentAction);
        // Exactly one bubble is present, and it is interactive while Ivan sings the forbidden
        // action.
        BubbleController bubble = IconsLayer.instance.GetComponentsInChildren<BubbleController>().Single();
        Assert.True(bubble.IsInteractive());
        int points = Funds.instance.StatePoints;

        // One click files the sing action in Ivan's dossier and adds 10 state points. It also
        // completes FindInfo and opens the book on Ivan's dossier with one forbidden-item view.
        bubble.OnClick(null);
        Assert.Same(sing, Dossier.instance.GetDossier(ivan).forbiddenItems.Single().Action);
        Assert.Equal(points + 10, Funds.instance.StatePoints);
        Assert.True(found.complete);
        Assert.True(book.Shown);
        Assert.Same(ivan, book.m_Dossier.Npc);
        Assert.Equal("Ivan , 0", book.m_Dossier.m_NameText.text);
        Assert.Equal("Flat 1", book.m_Dossier.m_Address.text);
        Assert.Single(book.m_Dossier.m_ForbiddenList.GetComponentsInChildren<DossierForbiddenItemView>());
        // Once the action is filed, Ivan's bubble is no longer clickable.
        Assert.False(ivan.CanClickBubble(Vector3.zero));
        // Forbidden items hold both actions and items, but GetForbiddenItems returns only the
        // items, here just the radio.
        Dossier.instance.AddItem(ivan, radio);
        Assert.Equal(new InventoryItemBase[] { radio }, Dossier.instance.GetDossier(ivan).GetForbiddenItems());
    }

    [Fact]
    public void ADossierInterestSavedWithNeitherActionNorItemIsSkippedOnLoad()
    {
        Game();
        Npc ivan = Tenant("Ivan", -3f);
        // The cop gets a UniqueId as well.
        global::Police.instance.Cops[0].gameObject.AddComponent<UniqueId>().UID = "Cop";
        // The queue holds one dossier for Ivan with an interest, Music, whose action and item are
        // both saved as "null". Loading must read all ten values, and it keeps no interest.
        var data = new Queue<object>(new object[] { 1, "Ivan", 0, 1, "Music", "null", "null", false, false, 0 });

        ((SaveLoadHandler)Dossier.instance).OnLoad(data);
        Assert.Empty(data);
        Assert.Empty(Dossier.instance.GetDossier(ivan).interests);
    }

    [Fact]
    public void AWrongReportIsFinedAndARightOneCallsThePoliceAndIsPaidOnTheArrest()
    {
        var sent = new SendReportCondition { State = SendReportCondition.ReportState.Send };
        var confirmed = new SendReportCondition();
        Game(q => { World.Quest(q, "Sent", sent); World.Quest(q, "Confirmed", confirmed); });
        Npc ivan = Tenant("Ivan", -3f), olga = Tenant("Olga", 3f);
        decree.gameObject.SetActive(true);
        // After 0.5 s the decree is in force. Both tenants then have sing filed.
        Scenes.Run(0.5f);
        Dossier.instance.AddAction(ivan, sing);
        Dossier.instance.AddAction(olga, sing);
        int money = Funds.instance.Money;

        // From the worktable: Olga's evidence, dragged from her dossier onto the report, reported for the wrong flat.
        table.Show(true);
        table.ShowReport();
        RaportWindow window = UnityEngine.Object.FindObjectOfType<RaportWindow>();
        // Dragging Olga's evidence from the open dossier onto the report window takes it out of
        // her dossier.
        book.OnClickApartmentIndex(olga);
        var dragged = book.m_Dossier.m_ForbiddenList.GetComponentInChildren<DossierForbiddenItemView>();
        var drag = new UnityEngine.EventSystems.PointerEventData(null);
        ((UnityEngine.EventSystems.IBeginDragHandler)dragged).OnBeginDrag(drag);
        drag.pointerCurrentRaycast = new UnityEngine.EventSystems.RaycastResult { gameObject = window.gameObject };
        ((UnityEngine.EventSystems.IEndDragHandler)dragged).OnEndDrag(drag);
        Assert.Empty(Dossier.instance.GetDossier(olga).forbiddenItems);
        Choose(window.m_NpcList, olga.GetName());
        // Olga lives in flat 1, so choosing "0" makes this report wrong even though the directive
        // number 7 and the date are right.
        Choose(window.m_ApartmentsList, "0");
        Choose(window.m_DirectivesList, "7");
        Choose(window.m_DatesList, Misc.ToString(decree.Date));
        Assert.True(window.m_SendButton.interactable);
        window.Send();
        Scenes.Run(0.5f);
        // The wrong report is checked as failed and complete. It costs 50, and the evidence does
        // not come back.
        ReportResult wrong = ReportChecker.instance.reportResults.Single();
        Assert.False(wrong.Success);
        Assert.True(wrong.Complete);
        Assert.Equal(money - 50, Funds.instance.Money);
        Assert.Empty(Dossier.instance.GetDossier(olga).forbiddenItems);

        // From the dossier: Ivan's evidence, with the decree's number and date.
        book.OnClickApartmentIndex(ivan);
        book.m_Dossier.OpenRaport();
        RaportView report = book.m_Dossier.m_RaportView;
        var evidence = report.m_ItemsList.GetComponentInChildren<DossierForbiddenItemView>();
        // Selecting the evidence fills in the directive's date from the decree.
        evidence.GetComponent<Toggle>().isOn = true;
        evidence.OnSelect();
        Assert.Equal("Directive of " + Misc.ToString(decree.Date), report.m_DirectiveDate.text);
        report.Send();
        Scenes.Run(0.5f);
        // The right report is First, so the newer result sits ahead of the wrong one. It succeeds
        // but stays pending until the arrest.
        ReportResult right = ReportChecker.instance.reportResults.First();
        Assert.True(right.Success && right.Pending);
        Assert.True(sent.complete);
        Assert.False(confirmed.complete);
        // The right report makes one PoliceArrestOnly call, and it opens the book with time
        // paused, so the book has to close before the police move.
        Assert.Equal(1, global::Police.instance.GetCallsCount<PoliceArrestOnly>());
        Assert.True(book.Shown && TimeManager.instance.paused);
        CloseBook();
        // Eight seconds after the book closes, Ivan is arrested and is no longer a settler. The
        // report completes and pays 100, so the money ends at start − 50 + 100.
        Scenes.Run(8f);
        Assert.True(right.Complete && confirmed.complete);
        Assert.True(ivan.Arrest);
        Assert.False(ivan.Settler);
        Assert.Equal(money - 50 + 100, Funds.instance.Money);
    }

    [Fact]
    public void ACharacteristicIsPaidByItsEvidenceAndABlackmailedTenantLeavesTheMoney()
    {
        Game();
        Npc ivan = Tenant("Ivan", -3f), olga = Tenant("Olga", 3f);
        // Dancing belongs to Ivan's music interest, which is what lets the filed dance back a
        // characteristic.
        NPCAction dance = World.Action<NPCAction>("Dance", 5f);
        ivan.Data.Interests = new[] { World.Asset<NPCInterest>("music") };
        ivan.Data.Interests[0].Actions = new[] { dance };
        decree.gameObject.SetActive(true);
        Scenes.Run(0.5f);
        Dossier.instance.AddAction(ivan, dance);
        Dossier.instance.AddAction(ivan, sing);
        int money = Funds.instance.Money;

        book.OnClickApartmentIndex(ivan);
        book.m_Dossier.OpenCharacteristic();
        var interest = book.m_Dossier.m_CharacteristicView.m_Interests.GetComponentInChildren<DossierInterestView>();
        interest.GetComponent<Toggle>().isOn = true;
        // Selecting the music interest sets the award to 50, and sending pays it at once and marks
        // the interest as used.
        interest.OnSelect();
        Assert.Equal("50", book.m_Dossier.m_CharacteristicView.m_AwardText.text);
        book.m_Dossier.m_CharacteristicView.SendCharacteristic();
        Scenes.Run(0.5f);
        ReportResult characteristic = ReportChecker.instance.reportResults.Single();
        Assert.True(characteristic.Success && characteristic.Complete);
        Assert.Equal(money + 50, Funds.instance.Money);
        Assert.True(Dossier.instance.GetDossier(ivan).interests.Single().usedInCharacteristic);

        book.OnClickApartmentIndex(ivan);
        book.m_Dossier.OpenBlackmail();
        var evidence = book.m_Dossier.m_BlackmailView.m_ItemsList.GetComponentInChildren<DossierForbiddenItemView>();
        evidence.GetComponent<Toggle>().isOn = true;
        evidence.OnSelect();
        // Sending the blackmail shows the note in flat 1 and takes the sing evidence out of Ivan's
        // dossier.
        book.m_Dossier.m_BlackmailView.Send();
        Assert.True(flat.m_Blackmail.activeSelf);
        Assert.Empty(Dossier.instance.GetDossier(ivan).forbiddenItems);
        CloseBook();
        // Within 10 s Ivan's check succeeds and he leaves the payment at drop. The player picking
        // it up adds 100, giving start + 50 + 100, and the note is hidden again.
        Scenes.Run(10f);
        ReportResult blackmail = ReportChecker.instance.reportResults.First();
        Assert.Equal(ReportResult.RaportType.Blackmail, blackmail.Type);
        Assert.True(blackmail.Success && blackmail.Complete);
        Player.instance.inventory.Add(drop.Inventory.Single());
        Scenes.Run(1f);
        Assert.Equal(money + 50 + 100, Funds.instance.Money);
        Assert.False(flat.m_Blackmail.activeSelf);
    }

    [Fact]
    public void APublishedDecreeGetsItsNumberAndDateForbidsItsItemsAndActionsAndChangesTheMood()
    {
        Game();
        Npc ivan = Tenant("Ivan", -3f), olga = Tenant("Olga", 3f);
        ivan.Data.Type.Id = NPCType.NPCTypes.Sanguine;
        olga.Data.Type.Id = NPCType.NPCTypes.Melancholic;
        // After 1 s the tenants' moods are taken as a baseline. Nothing is forbidden and nothing
        // has been published yet.
        Scenes.Run(1f);
        float ivanMood = ivan.Stats.Mood, olgaMood = olga.Stats.Mood;
        Assert.False(Directives.instance.IsItemForbidden(radio));
        Assert.Empty(Directives.instance.publishedDirectives);

        decree.gameObject.SetActive(true);
        // After 3 s the decree has been published with number 7 and today's date. Its chain has
        // deactivated, and the book's directive list shows it.
        Scenes.Run(3f);
        Assert.Equal(new[] { decree }, Directives.instance.publishedDirectives);
        Assert.True(decree.active);
        Assert.Equal(7, decree.number);
        Assert.Equal(TimeManager.instance.DateTime.Date, decree.Date.Date);
        // A separately fetched radio item also counts as forbidden.
        Assert.True(Directives.instance.IsItemForbidden(World.Item<InventoryItem>("radio")));
        Assert.True(Directives.instance.IsActionForbidden(sing));
        Assert.False(Directives.instance.IsActionForbidden(World.Action<NPCAction>("Dance", 1f)));
        Assert.Equal(ivanMood + 10, ivan.Stats.Mood);
        Assert.Equal(olgaMood + 20, olga.Stats.Mood);
        Assert.Equal(5f, ivan.Stats.Patriotism);
        Assert.False(decree.gameObject.activeSelf);
        Assert.Equal(8, Directives.instance.GenerateNextNumber());
        Assert.Equal("Directive No. 7", book.m_DirectivesList.GetComponentInChildren<DirectiveView>().m_Header1.text);
        // A decree that forbids only actions, then only objects.
        var objects = decree.ForbiddenObjects;
        // With null forbidden objects, the decree forbids no item. The tuple assignment then
        // restores the objects and clears the actions, and with that no action is forbidden.
        decree.ForbiddenObjects = null;
        Assert.False(Directives.instance.IsItemForbidden(radio) || decree.IsForbidden(radio));
        (decree.ForbiddenObjects, decree.ForbiddenActions) = (objects, null);
        Assert.False(Directives.instance.IsActionForbidden(sing) || decree.IsForbidden(sing));
    }
}
