/*
 * Tests for the camera, the bus line, spy devices, telegrams, music, achievements, cloud saves,
 * social buttons and debug tools. Each test starts a scene with TestGame.Game or World.Game, adds
 * by hand the components and assets the scenario needs, advances time with Scenes.Run or
 * Engine.Step, and then asserts on the resulting state. The small static helpers build child
 * objects and ScriptableObjects, compare positions loosely, tap keys and wait for conditions.
 * Several tests change shared state (singletons, Social.Active, static events, an environment
 * variable, the quality level, purchases and rating choices) and put it back in finally blocks or
 * by clearing statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Xunit;

// Camera, bus, spy devices, telegrams, music, achievements, cloud save, social and debug tools.
public class MiscTests
{
    /// <summary>
    /// Creates a GameObject under the parent and keeps local coordinates (worldPositionStays is
    /// false). The object is activated or deactivated before the component is added, so on an
    /// inactive object Unity holds back the component's Awake until the object is activated. For
    /// Transform it returns the transform every GameObject already has, because a second Transform
    /// can't be added. The cast goes through Component because T can't be converted from Transform
    /// directly.
    /// </summary>
    static T Child<T>(string name, Component parent, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
    }

    /// <summary>
    /// Creates a ScriptableObject in memory and names it. Telegram uses the telegram text as the
    /// name.
    /// </summary>
    static T Asset<T>(string name) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        asset.name = name;
        return asset;
    }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Allows a distance below 0.05 units, which leaves room for smoothed motion that hasn't
        // fully settled. The message prints both vectors.
        Assert.True((expected - actual).magnitude < 0.05f, expected + " != " + actual);
    }

    static void Press(KeyCode key)
    {
        // After the tap, two 0.05 s frames run so the key's effects have taken place before the
        // caller asserts.
        Input.TapKey(key);
        Engine.Step(0.05f);
        Engine.Step(0.05f);
    }

    // Runs frames until `done` holds (at most a minute of game time).
    static void Until(Func<bool> done)
    {
        // Each pass is one 1/30 s frame, so 1800 passes cover 60 s. `done` is checked again after
        // the loop so that a timeout fails the test. `done` may be called many times, so it must
        // not change state.
        for (int i = 0; i < 1800 && !done(); i++) Scenes.Run(1f / 30f);
        Assert.True(done());
    }

    [Fact]
    public void TheCameraFollowsATargetWithinItsBoundsAndSavesItsState()
    {
        TestGame.Game();
        RTSCameraController camera = RTSCameraController.instance;
        Transform view = camera.CameraObj.transform;
        // A SmoothTime of 0.1 lets three seconds of running bring the view within Near's tolerance
        // of the target.
        camera.SmoothTime = 0.1f;
        var target = new GameObject("Target").transform;
        target.position = new Vector3(5f, 3f, 0f);
        camera.SetTarget(target);
        Scenes.Run(3f);
        // The view's local x and y follow the target's world position.
        Near(new Vector3(5f, 3f, 0f), view.localPosition);

        // Beyond the 40 x 30 box the camera stops at its edge.
        target.position = new Vector3(100f, -50f, 0f);
        Scenes.Run(3f);
        // Half of 40 x 30 is 20 x 15, so the target at (100, -50) is held to (20, -15).
        Near(new Vector3(20f, -15f, 0f), view.localPosition);

        // OnSave writes into this queue, and the same queue is handed to OnLoad later, which reads
        // the entries back in order.
        var data = new Queue<object>();
        ((SaveLoadHandler)camera).OnSave(data);
        // With no target, the camera is sent back to its own transform, which moves the view to
        // the local origin. This shows that the later load really restores the position.
        camera.SetTarget(null);
        camera.SmoothToTarget(camera.transform);
        Scenes.Run(3f);
        Near(Vector3.zero, view.localPosition);
        ((SaveLoadHandler)camera).OnLoad(data);
        Scenes.Run(1f);
        Near(new Vector3(20f, -15f, 0f), view.localPosition);

        // The basement lock takes the camera to its anchor, holding the player until it is there.
        camera.LockAnchor.position = new Vector3(2f, 1f, 0f);
        // BasementLock locks both the player and the floor selector at once, and the player is
        // released only once the view has reached the anchor.
        new BasementLock().Run();
        Assert.True(Player.instance.IsLocked);
        Assert.True(FloorSelector.instance.Lock);
        Scenes.Run(2f);
        Near(new Vector3(2f, 1f, 0f), view.localPosition);
        Assert.False(Player.instance.IsLocked);
        new BasementUnlock().Run();
        Assert.False(FloorSelector.instance.Lock);

        // The arrow keys move the camera DragSpeed units a second, scrolling at the screen's border ScrollSpeed units.
        camera.SmoothToTarget(camera.transform);
        Input.SetKey(KeyCode.RightArrow, true);
        // Thirty 1/30 s frames make one second with the key held, and the view ends at x = 1.
        for (int i = 0; i < 30; i++) Engine.Step(1f / 30f);
        Input.SetKey(KeyCode.RightArrow, false);
        Scenes.Run(2f);
        Assert.Equal(1f, view.localPosition.x, 1);
        camera.BorderScroll = true;
        camera.ScrollSpeed = 3f;
        camera.ScrollShift = 0.05f;
        // A mouse at the right border, halfway up. OnMouseOver is sent directly each frame because
        // there is no real pointer to raise it.
        Input.SetMousePosition(new Vector3(Screen.width, Screen.height / 2f, 0f));
        Engine.Step(1f / 30f);
        for (int i = 0; i < 30; i++)
        {
            camera.SendMessage("OnMouseOver");
            Engine.Step(1f / 30f);
        }
        Scenes.Run(2f);
        // One second of border scrolling at ScrollSpeed 3 moves x from 1 to 4. The comparison is
        // to one decimal place.
        Assert.Equal(4f, view.localPosition.x, 1);

        // With no event system the drag key still drags the camera: a screen's width is half a unit here.
        UnityEngine.Object.DestroyImmediate(UnityEngine.EventSystems.EventSystem.current.gameObject);
        // The drag key is pressed with the mouse still at the right border, and the mouse then
        // moves to the left border. A full screen width of drag adds 0.5, so x goes from 4 to 4.5.
        Input.SetKey(KB.KC(KB.KeyTypes.CameraDrag), true);
        Engine.Step(1f / 30f);
        Input.SetMousePosition(new Vector3(0f, Screen.height / 2f, 0f));
        Engine.Step(1f / 30f);
        Input.SetKey(KB.KC(KB.KeyTypes.CameraDrag), false);
        Scenes.Run(2f);
        Assert.Equal(4.5f, view.localPosition.x, 1);
    }

    [Fact]
    public void TheBusBringsAnNpcAndTakesAWaitingOneAway()
    {
        World.Game();
        Apartment flat = World.Flat("Flat35");
        var line = World.Child<BusLineController>("BusLine", GameObject.Find("GlobalWaypoints").transform);
        // The bus line needs a UniqueId so that it can take part in save and load.
        line.gameObject.AddComponent<UniqueId>().UID = "BusLine";
        line.Bus = World.Child<Transform>("Bus", line.transform);
        line.BusAnimation = line.Bus.gameObject.AddComponent<Animator>();
        line.StartPoint = World.Waypoint(line.transform, "bus_start", new Vector3(-30f, 0f, 9f));
        line.StopPoint = World.Waypoint(line.transform, "bus_stop", new Vector3(-12f, 0f, 9f));
        line.FinishPoint = World.Waypoint(line.transform, "bus_finish", new Vector3(10f, 0f, 9f));
        line.LeavePoint = World.Waypoint(line.transform, "bus_door", new Vector3(-12f, 0f, 11f));
        // The waypoint where the departing NPC waits for the bus. Its Holder shows who occupies
        // it.
        WayPoint stop = World.Waypoint(line.transform, "bus_wait", new Vector3(-11f, 0f, 11.5f));
        // Short delays and a one-second move keep the whole bus cycle well inside Until's
        // one-minute limit.
        line.StartDelay = line.StopDelay = line.NpcDelay = 0.5f;
        line.MoveTime = 1f;
        Npc leaving = World.Tenant(flat, "Boris", -3f);
        Npc coming = World.Tenant(flat, "Vera", 3f);
        // The arriving NPC needs a UniqueId because the saved bus state lists NPCs by that id.
        coming.gameObject.AddComponent<UniqueId>().UID = "Vera";
        Scenes.Run(0.5f);
        // The bus object stays inactive until it has someone to bring or take away.
        Assert.False(line.Bus.gameObject.activeSelf);

        // Vera is on her way: her arrival is saved until the bus brings her.
        coming.SetAlpha(0f);
        // Vera is hidden and paused before Bring, and the bus later makes her visible and unpauses
        // her.
        coming.Pause();
        line.Bring(coming);
        var data = new Queue<object>();
        line.OnSave(data);
        // The first saved entry is the list of ids the bus still has to bring.
        Assert.Equal(new List<string> { "Vera" }, data.Dequeue());
        // The WaitBus action lasts 60 s, long enough for the bus to come while Boris is still
        // waiting.
        leaving.ApplyAction(World.Action<NPCAction>("WaitBus", 60f), stop.transform);
        Until(() => stop.Holder == leaving && !leaving.IsKeepGoing());

        Until(() => line.Bus.gameObject.activeSelf);
        // When the bus takes Boris, he leaves the stop waypoint, is hidden and heads for
        // LeavePoint.
        Until(() => stop.Holder == null);
        Assert.False(leaving.IsVisible());
        Assert.Same(line.LeavePoint.transform, leaving.Target);
        Until(() => coming.IsVisible());
        // The arriving NPC appears exactly at LeavePoint.
        Assert.Equal(line.LeavePoint.transform.position, coming.transform.position);
        Assert.False(coming.IsPaused());
        Until(() => !line.Bus.gameObject.activeSelf);
        data = new Queue<object>();
        line.OnSave(data);
        // Once the bus has gone, nobody is left to bring, and the saved list is empty.
        Assert.Empty((List<string>)data.Dequeue());
    }

    [Fact]
    public void AnInstalledSpyCameraIsMountedCountsForItsQuestAndIsSavedUninstallingReturnsIt()
    {
        // The quest condition is kept so the test can check that installing completes it.
        var spying = new InstallSpyDeviceCondition();
        Player player = World.Game(quests => World.Quest(quests, "Spy", spying));
        Apartment flat = World.Flat("Flat36");
        var device = World.Item<InventoryItemSpyDevice>("spycam");
        device.Type = InventoryItemSpyDevice.DeviceType.Camera;
        PlayerAction install = World.PlayerAction(new Player.InstallCamera(), device);
        PlayerAction uninstall = World.PlayerAction(new Player.UninstallCamera());
        CameraDeviceController spot = World.CameraSpot(flat, 1f, install, uninstall);
        player.inventory.Add(device, 1);
        // A short run lets the scene initialise before the install action is used.
        Scenes.Run(0.1f);

        install.Callback.TryRun(player, spot.transform, install);
        // CurrentLevel is 0 once the device is mounted and -1 once nothing is mounted.
        Until(() => spot.CurrentLevel() == 0);
        Assert.True(spot.CameraLevels[0].activeSelf);
        // Installing takes the device out of the inventory.
        Assert.Null(player.inventory.Find("spycam"));
        Assert.True(spying.complete);
        var data = new Queue<object>();
        ((SaveLoadHandler)spot).OnSave(data);
        // Queue.ToArray leaves the queue unchanged, so these saved entries can still be loaded
        // later.
        Assert.Equal(new object[] { true, "spycam", true }, data.ToArray());

        uninstall.Callback.TryRun(player, spot.transform, uninstall);
        Until(() => spot.CurrentLevel() == -1);
        Assert.False(spot.CameraLevels[0].activeSelf);
        // Uninstalling puts exactly one device back into the inventory.
        Assert.Equal(1, player.inventory.Find("spycam").count);

        // Loading the saved spot mounts the device again.
        ((SaveLoadHandler)spot).OnLoad(data);
        Assert.Equal(0, spot.CurrentLevel());
        Assert.True(spot.CameraLevels[0].activeSelf);
    }

    [Fact]
    public void ANewDayShowsTheNextTelegramAndTheAnswerPaysMoneyOrSendsItems()
    {
        TelegramsController telegrams = null;
        InventoryItem cure = null;
        // The callback adds the telegram window and its toggle templates to the scene's GUI, which
        // the day-1 asserts rely on.
        TestGame.Game(0, () =>
        {
            cure = Asset<InventoryItem>("cure");
            var gui = UnityEngine.Object.FindObjectOfType<SceneGui>();
            telegrams = Child<TelegramsController>("Telegram", gui);
            telegrams.Unit = "$";
            telegrams.MainText = Child<Text>("Text", telegrams);
            telegrams.MoneySample = Child<Toggle>("Money", telegrams);
            Child<Text>("Label", telegrams.MoneySample);
            telegrams.ItemSample = Child<Toggle>("Item", telegrams);
            Child<Image>("Image", telegrams.ItemSample);
            Child<Text>("Label", telegrams.ItemSample);
            // A child named "enable" under the item template, set up for the telegram controller's
            // item toggles.
            Child<Transform>("enable", telegrams.ItemSample);
            telegrams.GameOver = Child<GameOverWindow>("GameOver", gui, false);
            telegrams.GameOver.m_Text = Child<Text>("Text", telegrams.GameOver);
            telegrams.WinItem = cure;
            // Three telegrams: money on day 1, tea or the cure on day 2, and an empty third entry.
            telegrams.Telegrams = new[] { Telegram("Send money. ", 300), Telegram("Send the cure. ", 0, Asset<InventoryItem>("tea"), cure), Telegram("", 0) };
            gui.m_Telegram = telegrams;
        });
        Funds funds = Funds.instance;
        int money = funds.Money;

        // Day 1 began with the game: its telegram asks for money and holds the time.
        Assert.True(telegrams.gameObject.activeSelf);
        Assert.True(TimeManager.instance.paused);
        // The shown text is the telegram's MainText followed by its ThanksText.
        Assert.Equal("Send money. Thanks.", telegrams.MainText.text);
        // The amount is followed by the Unit string.
        Assert.Equal("300$", telegrams.MoneySample.GetComponentInChildren<Text>().text);
        telegrams.MoneySample.isOn = true;
        telegrams.Answer();
        Assert.False(telegrams.gameObject.activeSelf);
        Assert.False(TimeManager.instance.paused);
        Scenes.Run(3f);
        // The money is taken during the following run, not at Answer itself.
        Assert.Equal(money - 300, funds.Money);

        // Day 2 asks for items; only those in the inventory can be sent; the cure ends the game.
        Player.instance.inventory.Add(cure, 1);
        Scenes.Run(180f, 0.5f);
        Assert.Equal(2, TimeManager.instance.day);
        Assert.True(telegrams.gameObject.activeSelf);
        Assert.Equal("Send the cure. Thanks.", telegrams.MainText.text);
        // The money toggle is left out, which leaves the item toggles in the telegram's order:
        // tea, then cure.
        Toggle[] items = telegrams.GetComponentsInChildren<Toggle>().Where(t => t != telegrams.MoneySample).ToArray();
        Assert.Equal(new[] { false, true }, items.Select(t => t.interactable));
        items[1].isOn = true;
        telegrams.Answer();
        // Sending the cure removes it from the inventory. Because it is the WinItem, the game-over
        // window opens with the localized cured text.
        Assert.Null(Player.instance.inventory.Find("cure"));
        Assert.True(telegrams.GameOver.gameObject.activeSelf);
        Assert.Equal(LC.I("patient_cured"), telegrams.GameOver.m_Text.text);

        // Restart begins the game again with the first telegram; exit leads to the main menu.
        telegrams.GameOver.OnRestart();
        Scenes.Run(2f);
        Assert.Equal("Send money. Thanks.", telegrams.MainText.text);
        telegrams.GameOver.OnExit();
        Scenes.Run(2f);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    static Telegram Telegram(string text, int money, params InventoryItemBase[] items)
    {
        // Every telegram here shares the same thanks and trouble texts. Only the main text, money
        // and items differ.
        var telegram = Asset<Telegram>(text);
        telegram.MainText = text;
        telegram.ThanksText = "Thanks.";
        telegram.TroubleText = "Where is the money?";
        telegram.Money = money;
        telegram.Items = items;
        return telegram;
    }

    [Fact]
    public void ThePoliceTrackPlaysWhenThePoliceCarComesAndTheNormalTrackAfter()
    {
        World.Game();
        var music = new GameObject("Music").AddComponent<MusicPlayer>();
        // The tests read the mixer's activeSnapshot to see which music snapshot is in use.
        var mixer = new UnityEngine.Audio.AudioMixer { name = "Music" };
        music.gameObject.AddComponent<AudioSource>();
        music.TrackList = new[] { new AudioClip { name = "track", length = 60f } };
        music.TrackSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { name = "Track", audioMixer = mixer };
        music.PoliceSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { name = "Police", audioMixer = mixer };
        music.PoliceTrack = World.Child<AudioSource>("PoliceTrack", music.transform);
        music.PoliceTrack.clip = new AudioClip { name = "police", length = 30f };

        // The game's police object is replaced by one built here. It stays inactive while its
        // fields are set, so its components start only once everything is wired up.
        UnityEngine.Object.DestroyImmediate(Police.instance.gameObject);
        var police = new GameObject("Police");
        police.SetActive(false);
        var cops = police.AddComponent<Police>();
        cops.PoliceWaypoint = World.Waypoint(GameObject.Find("GlobalWaypoints").transform, "police_car", new Vector3(-12f, 0f, 11.5f));
        cops.Car = World.Child<PoliceCar>("Car", police.transform);
        // A fast NavMeshAgent keeps the car's trip short enough for Until.
        cops.Car.gameObject.AddComponent<NavMeshAgent>().speed = 20f;
        cops.Car.m_Animator = World.Child<Animator>("CarBody", cops.Car.transform);
        // The car's route runs along z = 9 from x = -40, stops at x = -12 and ends at x = 20.
        cops.Car.m_StartWayPoint = World.Child<Transform>("CarStart", police.transform, new Vector3(-40f, 0f, 9f));
        cops.Car.m_StopWayPoint = World.Child<Transform>("CarStop", police.transform, new Vector3(-12f, 0f, 9f));
        cops.Car.m_EndWayPoint = World.Child<Transform>("CarEnd", police.transform, new Vector3(20f, 0f, 9f));
        cops.CopGotoCarAction = World.Action<NPCAction>("GotoCar", 0.5f, 0f, cops.PoliceWaypoint.gameObject);
        Npc cop = World.Tenant(World.Flat("Station"), "Cop", -12f);
        cop.transform.SetParent(police.transform, true);
        // The cop starts inactive and becomes active only while the search is going on.
        cop.gameObject.SetActive(false);
        cops.Cops = new[] { cop };
        police.SetActive(true);
        Scenes.Run(0.5f);
        Assert.Same(music.TrackSnapshot, mixer.activeSnapshot);

        cops.StartSearch(World.Flat("Flat40"), new InventoryItemBase[0]);
        // Starting a search switches to the police snapshot and starts the police track right
        // away.
        Assert.Same(music.PoliceSnapshot, mixer.activeSnapshot);
        Assert.True(music.PoliceTrack.isPlaying);
        Until(() => cop.gameObject.activeSelf);
        // After the search the cop is inactive again and the normal track snapshot is back.
        Until(() => mixer.activeSnapshot == music.TrackSnapshot);
        Assert.False(cop.gameObject.activeSelf);
    }

    [Fact]
    public void ACompletedQuestReportsItsAchievementForTheMode()
    {
        // ReportedProgress is static and collects reports from every test, so it is cleared first.
        StandInSocialPlatform.ReportedProgress.Clear();
        TestGame.Game(1, () =>
        {
            var rich = new MoneyCondition();
            World.Set(rich, "Count", 1500);
            Quest quest = World.Quest(UnityEngine.Object.FindObjectOfType<QuestManager>().transform, "Rich", rich);
            // The completion carries two ids. With game mode 1 passed to TestGame.Game, the id
            // reported is the second, easy one.
            quest.Completions[0].OverriddenIds = new[] { "trophy_17", "easy_trophy_17" };
        });
        Assert.Empty(StandInSocialPlatform.ReportedProgress);

        // Adds exactly the difference, so the money reaches 1500 whatever the starting amount.
        Funds.instance.AddMoney(1500 - Funds.instance.Money);
        // The reported id is the easy id in upper case with a prefix, and the progress is 100.
        Assert.Equal(new KeyValuePair<string, double>("YOUR_ACHIEVEMENT_ID_EASY_TROPHY_17", 100.0), Assert.Single(StandInSocialPlatform.ReportedProgress));
    }

    [Fact]
    public void LocalSavesGoUpToTheCloudAndComeBackIntoAnEmptySavesFolder()
    {
        TestGame.Game();
        // Waits up to five seconds for the save made at game start, so that saves exist to upload.
        Assert.True(SpinWait.SpinUntil(() => !SaveLoadManager.IsSaveInProgress(), 5000));
        int saves = SaveLoadManager.GetAllChaptersSaves().Length;
        Assert.NotEqual(0, saves);
        Assert.True(SocialManager.instance.IsAuthentificated());

        // Without Play Games the cloud save is off.
        ISocialPlatform playGames = Social.Active;
        // Social.Active is put back before the assert, so a failing assert doesn't leave the
        // StandInSocialPlatform active for other tests.
        Social.Active = new StandInSocialPlatform();
        NewDevice();
        bool enabled = CloudSavesManager.instance.IsEnabled();
        Social.Active = playGames;
        Assert.False(enabled);

        // The static events are cleared so handlers from earlier tests don't add results, and they
        // are cleared again at the end.
        TestGame.ClearStatic(typeof(CloudSavesManager), "OnCloudSaveSaved");
        TestGame.ClearStatic(typeof(CloudSavesManager), "OnCloudSaveLoaded");
        var results = new List<bool>();
        int loaded = 0, gameThread = Environment.CurrentManagedThreadId, savedOn = 0;
        // The list is locked because the callback could arrive on another thread. The thread id is
        // kept so the test can check the callback ran on the game thread.
        CloudSavesManager.OnCloudSaveSaved += ok => { lock (results) results.Add(ok); savedOn = Environment.CurrentManagedThreadId; };
        CloudSavesManager.OnCloudSaveLoaded += () => loaded++;
        // A fresh manager is created after the handlers are attached.
        NewDevice();

        CloudSaveWindow window = SceneGui.instance.m_CloudSaveWindow;
        window.gameObject.AddComponent<CloseableWindow>();
        window.m_Animation = new GameObject("Spinner");
        window.m_FailWindow = Child<CloudSaveFailWindow>("CloudSaveFail", SceneGui.instance, false);
        window.m_FailWindow.gameObject.AddComponent<CloseableWindow>();
        window.Show();
        window.SaveToCloud();
        // Each spin advances the engine by 0.01 s, so work posted back to the game thread gets to
        // run while the test waits.
        Assert.True(SpinWait.SpinUntil(() => { Engine.Step(0.01f); return !window.m_IsInProgress; }, 5000));
        Assert.Equal(new[] { true }, results);
        Assert.Equal(gameThread, savedOn);
        Assert.False(window.gameObject.activeSelf);
        string cloud = Path.Combine(Application.persistentDataPath, GooglePlayGames.BasicApi.SavedGame.SavedGameClient.FolderName);
        // The upload is written as DataCloudSave.bin under the persistent data folder.
        Assert.True(File.Exists(Path.Combine(cloud, "DataCloudSave.bin")));

        // Another device, signed in, with no saves: its check brings the saves down.
        SaveLoadManager.RemoveAllSaves();
        Assert.Empty(SaveLoadManager.GetAllChaptersSaves());
        NewDevice();
        // On a signed-in device with no saves, the CloudSaveBehaviourScript check downloads the
        // saves. This triggers one load and adds a second successful result.
        new GameObject("CloudSave").AddComponent<CloudSaveBehaviourScript>();
        Assert.True(SpinWait.SpinUntil(() => { Engine.Step(0.01f); return results.Count == 2; }, 5000));
        Assert.Equal(1, loaded);
        Assert.Equal(new[] { true, true }, results);
        // The download brings back as many saves as there were before.
        Assert.Equal(saves, SaveLoadManager.GetAllChaptersSaves().Length);

        // A save that can't be read, then no local saves: the window closes on a failure, on the game thread.
        File.Delete(SaveLoadManager.GetAllChaptersSaves()[0].file);
        window.Show();
        window.SaveToCloud();
        Assert.True(SpinWait.SpinUntil(() => { Engine.Step(0.01f); return !window.m_IsInProgress; }, 5000));
        SaveLoadManager.RemoveAllSaves();
        window.Show();
        window.SaveToCloud();
        Assert.True(SpinWait.SpinUntil(() => { Engine.Step(0.01f); return !window.m_IsInProgress; }, 5000));
        // Both failing uploads report false, and the fail window is shown.
        Assert.Equal(new[] { true, true, false, false }, results);
        Assert.Equal(gameThread, savedOn);
        Assert.True(window.m_FailWindow.gameObject.activeSelf);
        TestGame.ClearStatic(typeof(CloudSavesManager), "OnCloudSaveSaved");
        TestGame.ClearStatic(typeof(CloudSavesManager), "OnCloudSaveLoaded");
    }

    // The manager as a fresh start of the game on a device with its own cloud id would make it.
    static void NewDevice()
    {
        // Each call writes a new random cloud id to the user settings, then clears the private
        // static instance so the next access builds a new manager.
        SaveLoadManager.UserSettings.SetValue("cloud_save_uid", Guid.NewGuid().ToString());
        typeof(CloudSavesManager).GetField("m_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }

    [Fact]
    public void SignInIsShownAndTheRateWindowRemembersNever()
    {
        TestGame.Game();
        var login = new GameObject("SocialLogin");
        // The object stays inactive while the button references are set, so the component starts
        // only when it is activated.
        login.SetActive(false);
        var social = login.AddComponent<SocialLoginButton>();
        social.m_LoginButton = Child<Button>("Login", social).gameObject;
        social.m_AchievementButtonAndroid = Child<Button>("Achievements", social).gameObject;
        login.SetActive(true);
        Assert.False(social.m_LoginButton.activeSelf);
        Assert.True(social.m_AchievementButtonAndroid.activeSelf);

        var gui = SceneGui.instance;
        var rate = Child<RateAppWindow>("rate_window", gui, false);
        rate.gameObject.AddComponent<CloseableWindow>();
        // The demo alert is created inactive under OverlappingWindows, which is where the
        // demo-complete action looks for it.
        var demo = Child<Transform>("alert_demo_complete", GameObject.Find("OverlappingWindows").transform, false);
        // Clears any remembered rating choice, so a "never" left by an earlier run doesn't stop
        // the window from showing.
        RateAppWindow.Unrate();

        // The demo's end without the main pack shows the demo alert, not the rating.
        new DemoCompleteAction().Run();
        Assert.True(demo.gameObject.activeSelf);
        Assert.False(rate.gameObject.activeSelf);

        // Buying the main pack changes the demo's end from the demo alert to the rating window.
        UnityEngine.Purchasing.StandInStore.Paid = true;
        ServicesController.PurchasePack(PurchaseSettings.Packs.Main);
        try
        {
            new DemoCompleteAction().Run();
            Assert.True(rate.gameObject.activeSelf);
            Assert.True(TimeManager.instance.paused);
            // The rating window pauses time while it is open, and RateLater lets it run again.
            rate.RateLater();
            Assert.False(TimeManager.instance.paused);
            gui.ShowRateWindow();
            Assert.True(rate.gameObject.activeSelf);
            rate.RateNever();
            Assert.False(rate.gameObject.activeSelf);
            // Once RateNever has been chosen, ShowRateWindow no longer opens the window.
            gui.ShowRateWindow();
            Assert.False(rate.gameObject.activeSelf);
        }
        finally
        {
            // The purchase and the rating choice are undone so that later tests start without
            // them.
            PurchaseTests.TakeBack();
            RateAppWindow.Unrate();
        }
    }

    [Fact]
    public void DebugConsoleAndCheatKeysActOnlyInDebugBuilds()
    {
        // The quality level is shared across tests and is restored in finally.
        int quality = QualitySettings.GetQualityLevel();
        foreach (bool debug in new[] { true, false })
        {
            // The body runs once as a debug build and once without one. The variable is cleared
            // for the second pass.
            Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", debug ? "1" : null);
            try
            {
                DebugConsole console = null;
                TestGame.Game(0, () =>
                {
                    var gui = UnityEngine.Object.FindObjectOfType<SceneGui>();
                    console = gui.m_Debug.AddComponent<DebugConsole>();
                    gui.m_Debug.AddComponent<Image>();
                    console.Scroll = Child<ScrollRect>("Scroll", console);
                    // The console's line template starts inactive.
                    console.TextElement = Child<Text>("Line", console.Scroll, false);
                });
                GameObject cheats = SceneGui.instance.m_Cheats;
                Assert.Equal(debug, cheats.activeSelf);
                Assert.False(console.Scroll.gameObject.activeInHierarchy);

                // D opens the console only in a debug build.
                Press(KeyCode.D);
                Assert.Equal(debug, console.Scroll.gameObject.activeInHierarchy);
                // The first C hides both the cheats and the console. A second C shows the cheats
                // again, in a debug build only.
                Press(KeyCode.C);
                Assert.False(cheats.activeSelf);
                Assert.False(console.gameObject.activeSelf);
                Press(KeyCode.C);
                Assert.Equal(debug, cheats.activeSelf);

                // Shift+Q lowers the quality level, and the camera's effects follow it.
                GameObject view = Camera.main.gameObject;
                var bloom = view.AddComponent<UnityStandardAssets.ImageEffects.Bloom>();
                view.AddComponent<UnityStandardAssets.ImageEffects.Antialiasing>();
                view.AddComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration>();
                view.AddComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion>();
                view.AddComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientObscurance>();
                view.AddComponent<QualityManager>();
                // Starting from level 3, Shift+Q in a debug build lowers the level to 2, and
                // QualityManager turns bloom off at that level. Without a debug build the level
                // stays at 3 and bloom stays on.
                QualitySettings.SetQualityLevel(3);
                Input.SetKey(KeyCode.LeftShift, true);
                Press(KeyCode.Q);
                Input.SetKey(KeyCode.LeftShift, false);
                Assert.Equal(debug ? 2 : 3, QualitySettings.GetQualityLevel());
                Assert.Equal(!debug, bloom.enabled);
            }
            finally
            {
                // Clearing the variable and restoring the level here keeps a failure in one pass
                // from affecting other tests.
                Environment.SetEnvironmentVariable("UNITY_DEBUG_BUILD", null);
                QualitySettings.SetQualityLevel(quality);
            }
        }
    }

    [Fact]
    public void TheFamilyEndingCheatCyclesOnlyThroughTheFamilyEndings()
    {
        // Only the engine is reset, because this test needs no game scene.
        Engine.Reset();
        var endings = new GameObject("EndGameController").AddComponent<EndGameController>();
        EndGame family = Storyline("Family", EndGame.EndGameIds.HomeAlone, EndGame.EndGameIds.MigrationDaughter);
        EndGame carl = Storyline("Carl", EndGame.EndGameIds.CarlCloned, EndGame.EndGameIds.CarlNotCloned);
        // A value already set in Carl's storyline shows that the cheat leaves other storylines
        // alone.
        carl.Values[1].Value = 1;
        endings.Endings = new List<EndGame> { family, carl };

        // Down from the first family ending wraps to the last one; up again wraps back.
        endings.FamilyState(false);
        // All family values start at 0. One step down leaves only the last one at 1.
        Assert.Equal(1, family.Values.Last().Value);
        Assert.Equal(new[] { 0, 1 }, carl.Values.Select(v => v.Value));
        endings.FamilyState(true);
        // One step up moves the 1 from the last value back to the first.
        Assert.Equal(new[] { 1, 0 }, new[] { family.Values[0].Value, family.Values.Last().Value });
    }

    static EndGame Storyline(string name, EndGame.EndGameIds first, EndGame.EndGameIds last)
    {
        // Adds one value per id from first to last inclusive, counting through the enum. The
        // storyline's size therefore depends on how the ids are ordered in EndGame.EndGameIds.
        var storyline = new EndGame { Values = new List<EndGame.EndGameValue>() };
        World.Set(storyline, "Name", name);
        for (EndGame.EndGameIds id = first; id <= last; id++) storyline.Values.Add(new EndGame.EndGameValue { Id = id });
        return storyline;
    }
}
