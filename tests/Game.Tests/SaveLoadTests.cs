/*
 * Drives the save system end to end through the test host: boot to the main menu, start or
 * continue a game, save, exit, and check what comes back. The helpers wrap new game, save and
 * exit-to-menu, and each waits for the save to land or the scene to settle before the asserts run.
 * Tests that check persistence play and save, then boot again with keepSaves so the next session
 * reads what the last one wrote. Other tests call single save handlers directly, filling a
 * Queue<object> with OnSave and draining it with OnLoad, or feed damaged, foreign or cloud input
 * to the saves list and loader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Save, continue, load and the saves window: the host's scenes, run from the boot scene.
public class SaveLoadTests
{
    /// <summary>
    /// The quest header a new game is expected to start on; its save is named after it, so save
    /// names and active quests are checked against it.
    /// </summary>
    const string FirstQuest = "$990501";

    // New game in `mode`, and a frame after its first quest's save.
    static void NewGame(MainMenuWindow menu, int mode)
    {
        TestGame.NewGame(menu, mode);
        // A new game saves at its first quest, and waiting here means GetSaves already sees that
        // save when the caller asserts.
        TestGame.WaitForSave();
    }

    static void Save()
    {
        SaveLoadController.instance.Save();
        // Tests read the save files right after this returns, so it waits for the write as well.
        TestGame.WaitForSave();
    }

    static MainMenuWindow ExitToMenu()
    {
        // FindObjectsOfTypeAll also returns inactive objects and assets, so the filter keeps only
        // an instance that sits in a loaded scene.
        var exit = Resources.FindObjectsOfTypeAll<ExitConfirmationWindow>().First(w => w.gameObject.scene.isLoaded);
        exit.Show();
        exit.ExitToMainMenu();
        // One second of frames lets the main menu scene load, so FindObjectOfType finds its active
        // window.
        Scenes.Run(1f);
        return UnityEngine.Object.FindObjectOfType<MainMenuWindow>();
    }

    // A tenant who has not moved in yet (inactive, as the Game scene holds them), each time the Game scene loads.
    static void WithNewTenant()
    {
        // The handler is added on each call and stays subscribed, so every later Game scene load
        // builds its own tenant; it carries the same UniqueId in each session, so the tenant saved
        // in one boot and the one built in the next share an id.
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "Game") return;
            var go = new GameObject("Tenant");
            // Deactivating first defers the components' Awake until activation, so the Npc gets
            // its Data before any of its own code runs.
            go.SetActive(false);
            go.transform.SetParent(new GameObject("NewTenants").transform);
            go.AddComponent<UniqueId>().UID = "Tenant";
            // The agent is needed because the test warps the tenant and checks that its position
            // comes back.
            go.AddComponent<NavMeshAgent>();
            var data = ScriptableObject.CreateInstance<NPCData>();
            data.name = "Tenant";
            data.defaultDialog = "tenant_hello";
            go.AddComponent<Npc>().Data = data;
        };
    }

    [Fact]
    public void SaveWritesTheBinAndDataPairListedByQuestModeAndChapterAndReplacesTheSameQuestAndMode()
    {
        NewGame(TestGame.Boot(), 2);
        SaveLoadData first = Assert.Single(SaveLoadManager.GetSaves());
        Assert.Equal(FirstQuest, first.name);
        Assert.Equal(2, first.mode);
        Assert.Equal(ChaptersSettings.Chapters.Main, first.chapter);
        // The .bin at path is the listed meta file, and file is its .data sibling with the same
        // name.
        Assert.Equal(Path.ChangeExtension(first.path, ".data"), first.file);
        Assert.True(File.Exists(first.file));

        bool saved = false;
        // Subscribed only after the first save, so the flag shows that this second save raised the
        // event.
        SaveLoadController.instance.OnNewSave += () => saved = true;
        BehaviourSingleton<Funds>.instance.AddQuestMoney(250);
        Save();

        Assert.True(saved);
        SaveLoadData second = Assert.Single(SaveLoadManager.GetSaves());
        Assert.Equal(first.path, second.path);
        // Exactly two files means the second save overwrote the first .bin/.data pair for the same
        // quest and mode instead of adding a new pair.
        Assert.Equal(2, Directory.GetFiles(SaveLoadManager.GetSavesPath()).Length);
        var data = new Dictionary<string, Queue<object>>();
        // The data file is FullSerializer JSON of a dictionary from handler key to a queue of
        // saved values; the first value under "Funds" is the money, e.g. InitalMoney plus the 250
        // just added.
        new FullSerializer.fsSerializer().TryDeserialize(FullSerializer.fsJsonParser.Parse(File.ReadAllText(second.file)), ref data);
        Assert.Equal(BalanceSingleton<GameSettings>.instance.InitalMoney + 250, data["Funds"].Peek());
    }

    [Fact]
    public void ContinueLoadsTheSavedGameAndAQuestOutsideTheDemoShowsTheNagScreenInstead()
    {
        MainMenuWindow menu = TestGame.Boot();
        // Subscribed before the new game so the Game scene gets its tenant when it loads.
        WithNewTenant();
        NewGame(menu, 1);
        BehaviourSingleton<Funds>.instance.AddQuestMoney(500);
        DateTime clock = BehaviourSingleton<TimeManager>.instance.DateTime;
        // Single also counts inactive objects, so it confirms that exactly one tenant exists.
        Npc tenant = Resources.FindObjectsOfTypeAll<Npc>().Single();
        tenant.DialogId = "tenant_met";
        tenant.GetComponent<NavMeshAgent>().Warp(new Vector3(3f, 0f, 10f));
        Save();

        // keepSaves leaves the files from the first session on disk; the tenant hook is added
        // again for the scene this session loads.
        menu = TestGame.Boot(keepSaves: true);
        WithNewTenant();
        Assert.True(menu.ContinuePlayButton.gameObject.activeSelf);
        menu.ContinueGame();
        // A few short frames let the load finish before the asserts.
        for (int i = 0; i < 5; i++) Engine.Step(0.01f);

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.False(SaveLoadManager.IsLoadInProgress);
        Assert.Equal(1, BalanceSingleton<GameSettings>.instance.CURRENT_MODE);
        Assert.Equal(BalanceSingleton<GameSettings>.instance.InitalMoney + 500, BehaviourSingleton<Funds>.instance.Money);
        // The clock resumes at the saved time; the one-minute margin covers the few frames played
        // since the load.
        Assert.InRange(BehaviourSingleton<TimeManager>.instance.DateTime - clock, TimeSpan.Zero, TimeSpan.FromMinutes(1));
        Assert.Equal(FirstQuest, QuestManager.ActiveQuest);
        Assert.Equal(FirstQuest, Assert.Single(BehaviourSingleton<QuestManager>.instance.activeQuests).Header);
        tenant = Resources.FindObjectsOfTypeAll<Npc>().Single();
        Assert.Equal("tenant_met", tenant.DialogId);
        Assert.Equal(new Vector3(3f, 0f, 10f), tenant.transform.position);
        Assert.False(SaveLoadController.instance.LoadScreen.gameObject.activeSelf);

        // A newer save at a quest outside the demo list, not paid for: Continue shows the nag screen.
        QuestManager.ActiveQuest = "$990502";
        // Saves at the new quest so that Continue now picks this save.
        Save();
        menu = ExitToMenu();
        menu.ContinueGame();
        Scenes.Run(1f);

        // The scene stays on the main menu, so the locked quest was not loaded; the nag screen is
        // shown in its place.
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(menu.GetComponentInChildren<NagscreensControler>().gameObject.activeSelf);
    }

    [Fact]
    public void TheSavesWindowListsSavesByModeAndLoadsTheSelectedOne()
    {
        NewGame(TestGame.Boot(), 0);
        // One save in mode 0 and one in mode 2, with nothing in mode 1.
        NewGame(ExitToMenu(), 2);
        MainMenuWindow menu = ExitToMenu();

        menu.LoadGameButton.onClick.Invoke();
        SavesWindow window = menu.GetComponentInChildren<SavesWindow>();
        // One list per mode in mode order, so {1, 0, 1} matches the two saves; the button for
        // empty mode 1 is disabled and greyed out.
        Assert.Equal(new[] { 1, 0, 1 }, window.List.Select(l => l.Length));
        Assert.False(window.Buttons[1].enabled);
        Assert.Equal(window.DisabledButtonTextColor, window.Buttons[1].GetComponentInChildren<Text>().color);
        LoadButton normal = window.List[0].GetComponentInChildren<LoadButton>();
        Assert.Equal(LC.T(FirstQuest, true), normal.Name.text);
        Assert.Equal("Normal", normal.ModeText.text);
        // OK stays off until a save is toggled on.
        Assert.False(window.m_OkButton.interactable);

        normal.m_ToggleButton.isOn = true;
        Assert.True(window.m_OkButton.interactable);
        // ResetChoise clears the selection, which turns OK off again.
        window.ResetChoise();
        Assert.False(window.m_OkButton.interactable);
        normal.m_ToggleButton.isOn = true;
        window.m_OkButton.onClick.Invoke();
        Scenes.Run(0.5f);

        // The window can be destroyed along with the menu scene; Unity's null check for destroyed
        // objects lets this pass when the window is either gone or hidden.
        Assert.False(window != null && window.gameObject.activeSelf);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(0, BalanceSingleton<GameSettings>.instance.CURRENT_MODE);
    }

    [Fact]
    public void ASaveOfAnOlderVersionLoadsUnderThatVersionSoTheNewerQuestsStayOff()
    {
        NewGame(TestGame.Boot(), 0);
        // Lowering VERSION before saving makes the save record "2.2".
        SaveLoadData.VERSION = "2.2";
        Save();

        TestGame.Boot(keepSaves: true).ContinueGame();
        Scenes.Run(0.2f);

        // Loading adopts the save's version rather than keeping the build's own.
        Assert.Equal("2.2", SaveLoadData.VERSION);
        Assert.False(SaveLoadData.CheckSavesVersion(SaveLoadData.LAST_VERSION));
        // On a machine whose locale writes a decimal comma, the versions compare all the same.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // This culture uses a comma as its decimal separator, so parsing "2.2" with the current
        // culture would read it differently.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        bool current = SaveLoadData.CheckSavesVersion("2.2");
        // The culture is restored before the assert, so a failure cannot leave ru-RU set for later
        // tests.
        CultureInfo.CurrentCulture = culture;
        Assert.True(current);
        // The QuestManager in the loaded scene is inactive under the older version.
        Assert.False(Resources.FindObjectsOfTypeAll<QuestManager>().Single(q => q.gameObject.scene.isLoaded).gameObject.activeSelf);
    }

    [Fact]
    public void AnAnimatorsParametersComeBackInOrderTriggersIncluded()
    {
        // No boot: a bare scene is enough to test one handler on its own.
        Engine.Reset();
        var go = new GameObject("Lamp");
        var animator = go.AddComponent<Animator>();
        // A trigger has no value to set, so it is only added as a parameter; the test checks that
        // it does not break the order of the others.
        animator.AddParameter("blink", AnimatorControllerParameterType.Trigger);
        animator.SetFloat("speed", 1.5f);
        animator.SetInteger("state", 2);
        animator.SetBool("lit", true);
        SaveLoadHandler handler = go.AddComponent<SaveLoadAnimator>();
        var data = new Queue<object>();
        handler.OnSave(data);
        // Every value is changed after the save, so only OnLoad can bring back the asserted ones.
        animator.SetFloat("speed", 0f);
        animator.SetInteger("state", 0);
        animator.SetBool("lit", false);

        handler.OnLoad(data);

        // Load consumed each entry that the save wrote, the trigger's included.
        Assert.Empty(data);
        Assert.Equal(1.5f, animator.GetFloat("speed"));
        Assert.Equal(2, animator.GetInteger("state"));
        Assert.True(animator.GetBool("lit"));
    }

    [Serializable]
    class Foreign
    {
        public static int Built;

        [OnDeserialized]
        void Count(StreamingContext context) { Built++; }
    }

    [Fact]
    public void TheSavesListSkipsAMetaFileThatIsCutShortOrHoldsOtherTypes()
    {
        NewGame(TestGame.Boot(), 0);
        string saves = SaveLoadManager.GetSavesPath();
        // Only the first 40 bytes of a real meta file are kept, so reading it ends early.
        File.WriteAllBytes(saves + "cut.bin", File.ReadAllBytes(Assert.Single(SaveLoadManager.GetSaves()).path).Take(40).ToArray());
        // A well-formed BinaryFormatter stream of another type.
        using (FileStream file = File.Create(saves + "foreign.bin"))
            new BinaryFormatter().Serialize(file, new Foreign());

        Assert.Equal(FirstQuest, Assert.Single(SaveLoadManager.GetSaves()).name);
        // Zero means the listing rejected the foreign type without ever constructing it.
        Assert.Equal(0, Foreign.Built);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ASaveWhoseDataIsCutShortOrGoneStillEndsTheLoad(bool gone)
    {
        NewGame(TestGame.Boot(), 0);
        string file = Assert.Single(SaveLoadManager.GetSaves()).file;
        // The deleted .data covers a missing file; the 20-character cut covers truncated JSON.
        if (gone) File.Delete(file);
        else File.WriteAllText(file, File.ReadAllText(file).Substring(0, 20));

        TestGame.Boot(keepSaves: true).ContinueGame();
        Scenes.Run(0.2f);

        // In both cases the game scene still opens, the load flag clears and the load screen
        // hides.
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.False(SaveLoadManager.IsLoadInProgress);
        Assert.False(SaveLoadController.instance.LoadScreen.gameObject.activeSelf);
    }

    [Fact]
    public void CloudDataThatIsNotASavesListLeavesTheLocalSaves()
    {
        NewGame(TestGame.Boot(), 0);

        // Three arbitrary bytes, reported as a successful load, stand in for cloud data that does
        // not parse as a saves list.
        CloudSavesManager.instance.OnLoadComplete("DataCloudSave", true, new byte[] { 1, 2, 3 });

        Assert.Equal(FirstQuest, Assert.Single(SaveLoadManager.GetSaves()).name);
    }

    [Fact]
    public void TwoCollidersOfOneTypeAreSavedAndLoaded()
    {
        Engine.Reset();
        var go = new GameObject("Door");
        go.AddComponent<BoxCollider>().enabled = false;
        // Both colliders are disabled, but the type name is listed once, so the save has to cover
        // every component of that type, not only the first.
        go.AddComponent<BoxCollider>().enabled = false;
        var components = go.AddComponent<SaveLoadComponents>();
        components.ComponentsNames = new[] { "BoxCollider" };
        var data = new Queue<object>();
        components.OnSave(data);
        // Re-enabling both means a load that restores only one collider would fail the check
        // below.
        foreach (var collider in go.GetComponents<BoxCollider>()) collider.enabled = true;

        components.OnLoad(data);

        Assert.All(go.GetComponents<BoxCollider>(), c => Assert.False(c.enabled));
    }

    [Fact]
    public void AnAutoInvokeUnderAnInactiveQuestIsSavedAndLoaded()
    {
        AutoInvoke invoke = null;
        TestGame.Game(scene: () =>
        {
            var chain = new GameObject("Chain");
            // The chain is inactive under the QuestManager, and the AutoInvoke starts enabled
            // because AddComponent leaves it so.
            chain.SetActive(false);
            chain.transform.SetParent(UnityEngine.Object.FindObjectOfType<QuestManager>().transform, false);
            invoke = chain.AddComponent<AutoInvoke>();
        });
        SaveLoadHandler quests = QuestManager.instance;
        var data = new Queue<object>();
        quests.OnSave(data);
        // Disabled after the save, so the enabled value checked below must come from OnLoad.
        invoke.enabled = false;

        quests.OnLoad(data);

        Assert.True(invoke.enabled);
    }

    [Fact]
    public void ASecondCloudKitControllerLeavesTheFirstAsTheInstance()
    {
        Engine.Reset();
        var first = new GameObject("CloudKitController").AddComponent<CloudKitController>();
        new GameObject("CloudKitController").AddComponent<CloudKitController>();
        // A step gives both controllers a frame before checking which one is the instance.
        Engine.Step(0.01f);

        Assert.Same(first, CloudKitController.instance);
    }
}
