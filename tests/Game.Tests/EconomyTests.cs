/*
 * Starts the host's Game scene through TestGame.Game and checks the game clock, money and state
 * points, the firing and arrest ending, and the economics page, advancing simulated time with
 * Engine.Step and Scenes.Run. Scene content is built in the scene callback before play: Quest
 * hangs a one-completion quest machine under the QuestManager, and Hud assembles the book and
 * money counter by reflection through Part and Go. Funds and the clock are read through their
 * BehaviourSingleton instances, so they are valid only after TestGame.Game has run.
 */
using System;
using System.Linq;
using System.Reflection;
using BehaviourMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// Game clock and HUD, money, endings and the economy page: the host's Game scene after a new game.
public class EconomyTests
{
    /// <summary>
    /// The parameterless generic AddComponent&lt;T&gt;(), picked out by Type.EmptyTypes, so that
    /// Part can add a component whose type is known only at run time, through MakeGenericMethod.
    /// </summary>
    static readonly MethodInfo s_Add = typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes);

    static Funds Funds => BehaviourSingleton<Funds>.instance;
    static TimeManager Clock => BehaviourSingleton<TimeManager>.instance;

    /// <summary>
    /// Returns the same object so that a condition can be built inline. GetField gives null for a
    /// missing or non-public field, and the call then throws NullReferenceException.
    /// </summary>
    static T Set<T>(T condition, string field, int value)
    {
        typeof(T).GetField(field).SetValue(condition, value);
        return condition;
    }

    // A quest machine under the QuestManager, as a scene holds it: the quest is the start state; its one completion
    // holds `condition` and leads (FINISHED1) to the state returned.
    static StateBehaviour Quest(QuestCondition condition)
    {
        var machine = new GameObject(condition.GetType().Name);
        // The machine stays inactive while it is assembled, so its components are switched on only
        // at SetActive(true), once the transition points at next.
        machine.SetActive(false);
        machine.transform.SetParent(Object.FindObjectOfType<QuestManager>().transform, false);
        machine.AddComponent<StateMachine>();
        machine.AddComponent<Blackboard>().fsmEvents = new[] { new FsmEvent { id = 7, name = "FINISHED1" } };
        var quest = machine.AddComponent<Quest>();
        quest.ShowInBook = quest.ShowInLog = false;
        quest.Completions = new[] { new QuestCompletion { CompleteConditions = new[] { condition } } };
        // Called by hand, as the editor would call it, before transitions[0] is read below.
        quest.OnValidate();
        var next = machine.AddComponent<StateBehaviour>();
        // Starts disabled, so the tests can see the quest's completion enable it.
        next.enabled = false;
        quest.transitions[0].destination = next;
        machine.SetActive(true);
        return next;
    }

    // The HUD's money counter and the book under the HUD, with the services the book reads. The quest lists get no
    // item template: the host's first quest, activating, then finds no view to fill (logged, not in this test).
    static Money Hud()
    {
        // Depth 9 is over Part's limit of 2, so these services get their component and no filled
        // fields.
        foreach (Type t in new[] { typeof(Dossier), typeof(ReportChecker), typeof(Directives), typeof(BillChecker) })
            Part(t, t.Name, null, false, 9);
        Transform hud = Object.FindObjectOfType<SceneGui>().transform;
        var book = (Book)Part(typeof(Book), "book", hud);
        book.gameObject.AddComponent<CloseableWindow>();
        book.gameObject.AddComponent<WorktableTutorial>();
        book.gameObject.AddComponent<UniqueId>().UID = "book";
        // Built as a prefab, so it stays inactive and only serves as the list's template.
        book.m_DossierApartmentsList.m_ItemTemplate = Part(typeof(DossierApartmentInfo), "apartment", null, true).gameObject;
        book.m_EconomicsPage.m_Content = book.m_DayStatistics.gameObject;
        // Hidden here, so that opening the economics page has to show it, as the last test
        // asserts.
        book.m_DayStatistics.gameObject.SetActive(false);
        return (Money)Part(typeof(Money), "money", hud);
    }

    // A UI part as a scene holds it: the component on its own object, its empty object/component fields filled with
    // children (to a small depth; list templates are set where needed, the dossier view is left out).
    static Component Part(Type type, string name, Transform parent, bool prefab = false, int depth = 0)
    {
        GameObject go = Go(name, parent, prefab);
        var c = (Component)s_Add.MakeGenericMethod(type).Invoke(go, null);
        if (c is SaveLoadHandler) go.AddComponent<UniqueId>().UID = name;
        if (c is DayStatisticsText) go.AddComponent<Text>();
        foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            // Skips fields that are already set, parts deeper than 2, list views (their templates
            // are set by hand) and fields of the part's own type, which would recurse without end.
            if (f.GetValue(c) != null || depth > 2 || c is ListView || t == type || t == typeof(DossierView)) continue;
            if (t == typeof(GameObject)) f.SetValue(c, Go(f.Name, go.transform, prefab));
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                f.SetValue(c, Part(t, f.Name, go.transform, prefab, t.Assembly == typeof(Book).Assembly ? depth + 1 : 9));
        }
        if (!prefab) go.SetActive(true);
        return c;
    }

    static GameObject Go(string name, Transform parent, bool prefab)
    {
        GameObject go = prefab ? Engine.CreatePrefab(name, parent) : new GameObject(name);
        if (!prefab)
        {
            // Deactivated before it is parented, so joining an active HUD doesn't switch it on
            // before Part has filled its fields.
            go.SetActive(false);
            if (parent != null) go.transform.SetParent(parent, false);
        }
        go.AddComponent<RectTransform>();
        return go;
    }

    [Fact]
    public void TheClockRunsByTimeKoefficientANewDayAdvancesItsQuestAndPauseStopsTime()
    {
        StateBehaviour next = null;
        TestGame.Game(scene: () => next = Quest(Set(new BeginDayCondition(), "Day", 2)));
        var gui = Object.FindObjectOfType<SceneGui>();
        int started = 0;
        Clock.DayStartedEvent += day => started = day;
        float k = BalanceSingleton<GameSettings>.instance.timeKoefficient;

        DateTime before = Clock.DateTime;
        Engine.Step(0.5f);
        // One 0.5 s step moves the game clock 0.5 × timeKoefficient seconds. With the acceleration
        // toggle on, it moves m_SpeedUpValue times that.
        Assert.Equal(TimeSpan.FromSeconds(0.5 * k), Clock.DateTime - before);
        gui.m_AccelerationButton.isOn = true;
        before = Clock.DateTime;
        Engine.Step(0.5f);
        Assert.Equal(TimeSpan.FromSeconds(0.5 * k * Clock.m_SpeedUpValue), Clock.DateTime - before);
        gui.m_AccelerationButton.isOn = false;
        Assert.Equal((1, "1 " + Misc.MonthToString(1), "1000"), (Clock.day, gui.m_DateText.text, gui.m_MoneyText.text));
        Assert.False(next.enabled);

        // Runs long enough to reach day 2, so the day-start handler receives 2 and the quest's
        // completion enables next.
        Scenes.Run(180f, 1f);
        Assert.Equal(2, started);
        Assert.True(next.GetComponent<Quest>().complete);
        Assert.True(next.enabled);

        // Two pauses and one resume leave the clock stopped. Only the second resume lets time run
        // again.
        Clock.Pause(true);
        Clock.Pause(true);
        Clock.Pause(false);
        before = Clock.DateTime;
        Scenes.Run(1f);
        Assert.Equal(before, Clock.DateTime);
        Clock.Pause(false);
        Scenes.Run(1f);
        Assert.True(Clock.DateTime > before);
    }

    [Fact]
    public void FundsKeepTheDaysMoneyAndStatePointsAndMoneyBelowZeroFiresThePlayer()
    {
        StateBehaviour rich = null;
        TestGame.Game(scene: () => rich = Quest(Set(new MoneyCondition(), "Count", 1100)));
        int moneyEvents = 0, pointsEvents = 0;
        Funds.ChangeMoneyEvent += d => moneyEvents += d;
        Funds.ChangeStatePointsEvent += d => pointsEvents += d;
        bool repaired = true;

        // Money goes 1000 + 200 − 50 − 30 − 100 = 1020, and the 5000 repair is refused. Costs
        // total 50 + 30 + 100 = 180, and the money events sum to 20. State points end 15 − 40 =
        // −25 off, at 275.
        Funds.AddQuestMoney(200);
        Funds.AddDialogueMoney(-50);
        Funds.AddNpcSaleMoney(-30);
        Funds.BuyFurniture(100, "lamp");
        Funds.BuyFurniture(40, "flag", InventoryItemBase.CurrencyInShop.StatePoints);
        Funds.AddDossierSP(15);
        Funds.BuyRepair(5000, 1, ok => repaired = ok);
        Scenes.Run(3f);

        Assert.Equal((1020, 275), (Funds.Money, Funds.StatePoints));
        Assert.Equal((200, 180, 15, 40), (Funds.dailyProfitMoney, Funds.dailyCostsMoney, Funds.dailyProfitSP, Funds.dailyCostsSP));
        Assert.Equal((20, -25, false), (moneyEvents, pointsEvents, repaired));
        var gui = Object.FindObjectOfType<SceneGui>();
        Assert.Equal(("1020", "275"), (gui.m_MoneyText.text, gui.m_StatePointsText.text));
        Assert.True(rich.enabled);

        Scenes.Run(180f, 1f);
        // A new day clears the day's money totals.
        Assert.Equal((0, 0), (Funds.dailyProfitMoney, Funds.dailyCostsMoney));
        Funds.AddDialogueSP(-1000);
        // State points stop at zero rather than going negative.
        Assert.Equal(0, Funds.StatePoints);

        // Sets money to −1, one below zero.
        Funds.AddMoney(-Funds.Money - 1);
        var fired = Object.FindObjectOfType<FiredWindow>();
        Assert.True(fired != null);
        Assert.Equal(LC.T(233), fired.Message.text);
        Assert.True(Clock.paused);
        Assert.Same(fired.GetComponent<CloseableWindow>(), BehaviourSingleton<CloseableWindowsStack>.instance.GetTopWindow());
    }

    [Fact]
    public void ClosingTheFiredWindowEndsInArrestWithTheStorylinesOnTheFinalComics()
    {
        TestGame.Game();
        EndGameController endings = EndGameController.instance;
        Assert.False(endings.ChangeValue(EndGame.EndGameIds.Peace, 2));
        endings.ChangeValue(EndGame.EndGameIds.HomeWife, 3);
        endings.ChangeValue(EndGame.EndGameIds.HomeDaughter, 3);
        Funds.AddMoney(-Funds.Money - 1);

        Object.FindObjectOfType<FiredWindow>().Close();
        Scenes.Run(5f);

        Assert.Equal("FinalComics", SceneManager.GetActiveScene().name);
        Animator sequence = GameObject.Find("EndGameSequence").GetComponent<Animator>();
        Assert.Equal((true, false, false), (sequence.GetBool("Arrest"), sequence.GetBool("Death"), sequence.GetBool("Explosion")));
        Assert.Equal(new[] { 0, 1, 2 }, new[] { "State", "War", "Family" }.Select(sequence.GetInteger));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void TheMoneyCounterOpensTheEconomicsPageWithTheDaysIncomeAndCosts()
    {
        Money counter = null;
        TestGame.Game(scene: () => counter = Hud());
        // Profit 120, costs 20 + 100 = 120, total 1000 + 120 − 120 = 1000. The blackmail money
        // later makes profit 150 and the total 1030.
        Funds.AddReportMoney(120);
        Funds.AddCharacteristicMoney(-20);
        Funds.BuyFurniture(100, "lamp");

        counter.ShowEconomyTab();
        Book book = BehaviourSingleton<Book>.instance;
        DayStatisticsView day = book.m_DayStatistics;
        string[] Texts() => new[] { day.m_ProfitMoney, day.m_CostsMoney, day.m_TotalMoney }.Select(t => t.GetComponent<Text>().text).ToArray();
        Assert.True(book.Shown && counter.Toggle.isOn && day.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "120", "120", "1000" }, Texts());

        Funds.AddBlackmailMoney(30);
        // The open page's texts are read again only after a step.
        Scenes.Run(0.1f);
        Assert.Equal(new[] { "150", "120", "1030" }, Texts());
    }
}
