// The scenes, built by code: for each scene the objects that the game's scripts look up there, with the fields the
// scene would have set; and what the scenes' animations would emit (the animation events the scripts wait for).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Shared static state: Register must run before Start, since the boot scene named here is only
/// built through the builder that Register adds. Builders run as scenes load and add clips, and Run
/// advances both the engine and those clips.
/// </summary>
public static class Scenes
{
    public const string Boot = "boot";

    // The loading screen's hint texts (string ids of the strings files).
    static readonly int[] s_Hints = { 990401, 990402, 990403 };

    // An animation of a scene: once `playing` has held for `seconds` (scaled time), `fire` runs; again after a restart.
    sealed class Clip
    {
        /// <summary>
        /// When this object is destroyed, Unity's overloaded equality makes it compare equal to
        /// null, and Animate then drops the clip.
        /// </summary>
        public UnityEngine.Object owner;
        /// <summary>
        /// Polled once per frame; while it returns false the clip stays reset.
        /// </summary>
        public Func<bool> playing;
        /// <summary>
        /// time gathers Time.deltaTime only while playing holds; once it reaches seconds the clip
        /// fires.
        /// </summary>
        public float seconds, time;
        /// <summary>
        /// Set on firing so fire runs once per uninterrupted play; cleared when playing turns
        /// false.
        /// </summary>
        public bool fired;
        public Action fire;
    }

    /// <summary>
    /// Filled by the scene builders through OnClip, and read and pruned by Animate on every frame
    /// that Run steps.
    /// </summary>
    static readonly List<Clip> s_Clips = new List<Clip>();

    // Registers the boot scene and, for each chapter, a builder for each scene name ChaptersSettings gives.
    public static void Register()
    {
        // Dropping old clips lets a repeated Register start from an empty list rather than keep
        // clips whose predicates point at earlier scenes.
        s_Clips.Clear();
        SceneManager.RegisterBuilder(Boot, BuildBoot);
        SceneManager.RegisterBuilder("empty_scene", () => { });
        SceneManager.RegisterBuilder("credits", BuildCredits);
        var chapters = Resources.Load<ChaptersSettings>("ChaptersSettings");
        foreach (ChaptersSettings.Chapters chapter in Enum.GetValues(typeof(ChaptersSettings.Chapters)))
        {
            // Settings switches the asset's chapter just long enough to read that chapter's scene
            // names.
            Dictionary<ChapterSettings.SceneTypes, string> names = Settings(chapters, chapter).ScenesNames;
            // Declared inside the loop, so each lambda captures its own chapter's flag rather than
            // the last value of the loop.
            bool main = chapter == ChaptersSettings.Chapters.Main;
            SceneManager.RegisterBuilder(names[ChapterSettings.SceneTypes.MainMenu], () => BuildMainMenu(main));
            SceneManager.RegisterBuilder(names[ChapterSettings.SceneTypes.Cutscene], () => BuildCutscene(main));
            SceneManager.RegisterBuilder(names[ChapterSettings.SceneTypes.Game], BuildGame);
            SceneManager.RegisterBuilder(names[ChapterSettings.SceneTypes.FinalComics], BuildFinalComics);
        }
    }

    /// <summary>
    /// Reads one chapter's settings by setting CurrentChapter, reading CurrentSettings and putting
    /// the previous chapter back. The asset's chosen chapter is therefore the same before and after
    /// the call.
    /// </summary>
    static ChapterSettings Settings(ChaptersSettings chapters, ChaptersSettings.Chapters chapter)
    {
        ChaptersSettings.Chapters current = chapters.CurrentChapter;
        chapters.CurrentChapter = chapter;
        ChapterSettings settings = chapters.CurrentSettings;
        chapters.CurrentChapter = current;
        return settings;
    }

    // Loads the boot scene; it runs at the next frame.
    public static void Start()
    {
        SceneManager.LoadScene(Boot);
    }

    // Runs frames of dt seconds for the given time, and the scenes' animations, until Application.Quit.
    public static void Run(float seconds, float dt = 1f / 30f)
    {
        // t grows by dt per step, so Run(1f) at the default 1/30 s makes about 30 steps and
        // Run(0.1f) about 3. The loop stops early once a quit is requested.
        for (float t = 0f; t < seconds && !Engine.QuitRequested; t += dt)
        {
            Engine.Step(dt);
            // Clips advance after the engine step, so their predicates see the state that frame
            // produced and the deltaTime it used.
            Animate();
        }
    }

    static void Animate()
    {
        s_Clips.RemoveAll(c => c.owner == null);
        // A fire action may call into the game and so add clips or change the list. Iterating a
        // copy keeps that from breaking the loop, and clips added during this pass first run on
        // the next frame.
        foreach (Clip c in s_Clips.ToArray())
        {
            if (!c.playing())
            {
                // Resetting here is what lets a clip fire again after its animation restarts.
                c.time = 0f;
                c.fired = false;
                continue;
            }
            // Scaled time: with a time scale of zero the clip does not progress.
            c.time += Time.deltaTime;
            // Example: seconds 2 and time scale 1 at 1/30 s frames means about 60 frames of
            // continuous play before fire runs.
            if (!c.fired && c.time >= c.seconds)
            {
                c.fired = true;
                c.fire();
            }
        }
    }

    static void OnClip(UnityEngine.Object owner, Func<bool> playing, float seconds, Action fire)
    {
        s_Clips.Add(new Clip { owner = owner, playing = playing, seconds = seconds, fire = fire });
    }

    // ---------------- the scenes ----------------

    static void BuildBoot()
    {
        // Settings assets come from Resources and are attached to script components in the boot
        // scene.
        GameObject settings = Obj("Settings");
        settings.AddComponent<ChaptersSettingsScript>().m_Settings = Resources.Load<ChaptersSettings>("ChaptersSettings");
        settings.AddComponent<GameSettingsScript>().GameSettings = Resources.Load<GameSettings>("GameSettings");
        settings.AddComponent<PurchaseSettingsScript>().m_PurchaseSettings = Resources.Load<PurchaseSettings>("PurchaseSettings");

        GameObject saveLoad = Obj("SaveLoadController");
        var controller = saveLoad.AddComponent<SaveLoadController>();
        controller.MusicMixer = new UnityEngine.Audio.AudioMixer { name = "Music" };
        controller.SoundMixer = new UnityEngine.Audio.AudioMixer { name = "Sound" };
        controller.EnvironmentMixer = new UnityEngine.Audio.AudioMixer { name = "Environment" };
        controller.AutoSave = Obj("AutoSave", saveLoad.transform);
        // The circle and the loading screen start inactive.
        controller.CircleLoad = Obj("CircleLoad", saveLoad.transform, false);
        GameObject loading = Obj("LoadingScreen", saveLoad.transform, false);
        var screen = loading.AddComponent<LoadingScreen>();
        screen.Progress = Obj("Progress", loading.transform).AddComponent<Image>();
        screen.HintText = Obj("Hint", loading.transform).AddComponent<LocalizedText>();
        // The loading screen picks its hint text from these ids.
        screen.HintsStrings = s_Hints;
        controller.LoadScreen = screen;

        Localization();
        GameObject gui = Obj("GuiManager");
        gui.AddComponent<GuiManager>();

        var logos = Obj("Logos").AddComponent<LogoController>();
        // The video camera starts inactive. With no video paths, only the animated logo is played.
        logos.VideoCamera = Obj("VideoCamera", logos.transform, false);
        logos.VideoCamera.AddComponent<Camera>();
        GameObject logo = Obj("Logo", logos.transform, false);
        var animator = logo.AddComponent<Animator>();
        // The logo's animator starts disabled. The clip below counts only after the logo object is
        // active and the animator is enabled, then reports "logo_finish" as an animation event
        // would.
        animator.enabled = false;
        logos.AnimatedLogos = new[] { logo };
        logos.VideoLogoPaths = new string[0];
        OnClip(logo, () => logo.activeInHierarchy && animator.enabled, 2f, () => logos.OnLogoAnimationFinished("logo_finish"));
    }

    static void BuildMainMenu(bool mainChapter)
    {
        Localization();
        Obj("CloseableWindowsStack").AddComponent<CloseableWindowsStack>();
        var events = EventSystem();
        // The event system starts disabled and is handed to the window, which holds it from here
        // on.
        events.enabled = false;

        GameObject menu = Obj("MainMenu");
        menu.AddComponent<WindowOutline>();
        var window = menu.AddComponent<MainMenuWindow>();
        window.events = events;
        window.ContinuePlayButton = Button("Continue", menu);
        window.NewGameButton = Button("NewGame", menu);
        window.LoadGameButton = Button("Load", menu);
        window.ExitButton = Button("Exit", menu);
        window.BuyButton = Button("Buy", menu);
        window.BuyDlcButton = Button("BuyDlc", menu);
        window.StartDlcButton = Button("StartDlc", menu);
        // Only other chapters get this button; in the main chapter the field is left unset.
        if (!mainChapter) window.BackToMainPartButton = Button("BackToMainPart", menu);
        // The menu's confirmation is built with m_IsPause false and starts hidden.
        window.ConfirmationWindow = ExitConfirmation(menu.transform, false);
        // Adds the saves window and hooks it to LoadGameButton, so the Load button must already be
        // assigned.
        SavesWindow(window);
        Nagscreens(menu.transform);
    }

    static void BuildCutscene(bool mainChapter)
    {
        Localization();
        GameObject cutscene = Obj("Cutscene");
        if (!mainChapter)
        {
            var dlc = cutscene.AddComponent<CutsceneDLCStart>();
            dlc.Skip = Obj("Skip", cutscene.transform).AddComponent<Text>();
            dlc.SkipTimer = Obj("SkipTimer", cutscene.transform).AddComponent<Text>();
            // The chapter cutscene ends 6 s after the object is active. The return skips the main
            // chapter's animator and letter parts.
            OnClip(cutscene, () => cutscene.activeInHierarchy, 6f, dlc.OnAnimationFinish);
            return;
        }
        var animator = cutscene.AddComponent<Animator>();
        var start = cutscene.AddComponent<CutsceneStart>();
        start.AnyKeyText = Obj("AnyKey", cutscene.transform);
        GameObject letter = Obj("Letter", cutscene.transform);
        start.LetterText = letter.AddComponent<TextMesh>();
        letter.AddComponent<WrappedTextMesh>();
        start.Skip = Obj("Skip", cutscene.transform).AddComponent<Text>();
        start.SkipTimer = Obj("SkipTimer", cutscene.transform).AddComponent<Text>();
        // After the key press ("change"), the letter is shown, then the animation ends.
        OnClip(cutscene, () => animator.GetBool("change"), 2f, start.UpdateLetterText);
        // Both clips count from the same moment the "change" bool turns true, so the animation
        // ends 4 s after the letter is shown. If the bool turns false, both reset.
        OnClip(cutscene, () => animator.GetBool("change"), 6f, start.OnAnimationFinish);
    }

    static void BuildCredits()
    {
        Localization();
        GameObject credits = Obj("Credits");
        var animator = credits.AddComponent<Animator>();
        var back = ScriptableObject.CreateInstance<AnimatorSceneLoader>();
        back.SceneType = ChapterSettings.SceneTypes.MainMenu;
        // The behaviour is bound to the "end" state, so playing that state is what loads the scene
        // named for MainMenu.
        animator.AddBehaviour("end", back);
        // The credits roll, then their last state loads the main menu.
        OnClip(credits, () => credits.activeInHierarchy, 20f, () => animator.Play("end"));
    }

    static void BuildGame()
    {
        Localization();
        Obj("CloseableWindowsStack").AddComponent<CloseableWindowsStack>();
        EventSystem();
        // Objects made by Saving carry a UniqueId equal to their name, so these names must differ
        // from one another.
        Saving("TimeManager").AddComponent<TimeManager>();
        Saving("Funds").AddComponent<Funds>();
        var quests = Saving("QuestManager").AddComponent<QuestManager>();
        // The quest manager is stamped with the newest save data version.
        quests.Version = SaveLoadData.LAST_VERSION;
        // The first quest (a demo quest): it activates at the start and saves the game under its header.
        Obj("FirstQuest", quests.transform).AddComponent<Quest>().Header = "$990501";
        var endings = Saving("EndGameController").AddComponent<EndGameController>();
        // The fade-in animator gets a controller whose only clip is named FadeIn and lasts 1 s.
        endings.FadeInAnimator = Obj("FadeIn", endings.transform).AddComponent<Animator>();
        endings.FadeInAnimator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "FadeIn", length = 1f } } };
        // The endings list is filled from the JSON of the "Endings" text asset through the ref
        // field.
        new FullSerializer.fsSerializer().TryDeserialize(FullSerializer.fsJsonParser.Parse(Resources.Load<TextAsset>("Endings").text), ref endings.Endings);
        // The host checks for a Level to tell whether a game scene is open.
        Obj("Level").AddComponent<Level>();
        Obj("ExtendedInput").AddComponent<ExtendedInput>();

        GameObject windows = Obj("OverlappingWindows");
        // The pause menu starts inactive, and Escape on it calls its close handler.
        GameObject menu = Obj("InGameMenu", windows.transform, false);
        menu.AddComponent<WindowOutline>();
        var ingame = menu.AddComponent<InGameMenuWindow>();
        ingame.m_ContinueButton = Button("Continue", menu);
        ingame.m_NewGameButton = Button("NewGame", menu);
        ingame.m_CloudSaveButton = Obj("CloudSave", menu.transform);
        ingame.m_CheatButton = Obj("Cheats", menu.transform, false);
        Escape(menu, ingame.OnCloseButtonPressed);
        // Built with m_IsPause true and not kept; the host looks it up later by type.
        ExitConfirmation(windows.transform, true);
        // The fired window starts hidden, and Escape closes it.
        GameObject fired = Obj("FiredWindow", windows.transform, false);
        fired.AddComponent<WindowOutline>();
        var dismissal = fired.AddComponent<FiredWindow>();
        dismissal.Message = Obj("Message", fired.transform).AddComponent<Text>();
        Escape(fired, dismissal.Close);

        GameObject hud = Obj("SceneGui");
        hud.AddComponent<Canvas>();
        var gui = hud.AddComponent<SceneGui>();
        gui.m_Cheats = Obj("Cheats", hud.transform);
        gui.m_Debug = Obj("Debug", hud.transform);
        gui.m_MoneyText = Obj("Money", hud.transform).AddComponent<Text>();
        gui.m_MoneyAddText = Obj("MoneyAdd", hud.transform).AddComponent<Text>();
        gui.m_MoneyRemoveText = Obj("MoneyRemove", hud.transform).AddComponent<Text>();
        gui.m_MoneyAnimator = gui.m_MoneyText.gameObject.AddComponent<Animator>();
        gui.m_StatePointsText = Obj("StatePoints", hud.transform).AddComponent<Text>();
        gui.m_StatePointsAddText = Obj("StatePointsAdd", hud.transform).AddComponent<Text>();
        gui.m_StatePointsRemoveText = Obj("StatePointsRemove", hud.transform).AddComponent<Text>();
        gui.m_StatePointsAnimator = gui.m_StatePointsText.gameObject.AddComponent<Animator>();
        gui.m_DateText = Obj("Date", hud.transform).AddComponent<Text>();
        GameObject clock = Obj("Clock", hud.transform);
        gui.m_ClockAnimator = clock.AddComponent<Animator>();
        gui.m_ClockAudio = clock.AddComponent<AudioSource>();
        gui.m_ClockArrow = Obj("Arrow", clock.transform).transform;
        gui.m_MoneyAudio = gui.m_MoneyText.gameObject.AddComponent<AudioSource>();
        gui.m_AccelerationButton = Obj("Acceleration", hud.transform).AddComponent<Toggle>();
        gui.m_PauseButton = Button("Pause", hud);
        gui.m_FakeToggle = Obj("FakeToggle", hud.transform).AddComponent<Toggle>();
        // The cloud save window starts inactive.
        gui.m_CloudSaveWindow = Obj("CloudSaveWindow", hud.transform, false).AddComponent<CloudSaveWindow>();

        GameObject cameraRig = Saving("Camera");
        // The rig gets two box colliders of 40 by 30 each.
        cameraRig.AddComponent<BoxCollider2D>().size = new Vector2(40f, 30f);
        cameraRig.AddComponent<BoxCollider2D>().size = new Vector2(40f, 30f);
        var rts = cameraRig.AddComponent<RTSCameraController>();
        rts.Curve = new AnimationCurve();
        rts.CurveH = new AnimationCurve();
        rts.LightZoneFocus = Obj("LightZoneFocus", cameraRig.transform);
        rts.LockAnchor = Obj("LockAnchor", cameraRig.transform).transform;
        GameObject mainCamera = Obj("MainCamera", cameraRig.transform);
        // The tag lets Camera.main find this camera.
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();

        GameObject player = Saving("Player");
        player.AddComponent<NavMeshAgent>();
        var you = player.AddComponent<Player>();
        // The player's anchor is its own transform.
        you.Anchor = player.transform;
        GameObject body = Obj("Body", player.transform);
        body.AddComponent<Animator>();
        body.AddComponent<SkeletonAnimation>();
        body.AddComponent<AnimationProxy>();

        GameObject icons = Obj("IconsLayer");
        icons.AddComponent<Canvas>();
        icons.AddComponent<CanvasScaler>();
        icons.AddComponent<IconsLayer>();
        GameObject actions = Obj("PlayerActionsUI");
        actions.AddComponent<Image>();
        actions.AddComponent<CanvasScaler>();
        actions.AddComponent<PlayerActionsUI>().MissingItemBubble = Obj("MissingItem", actions.transform, false);
        // The police start with an empty list of cops.
        Saving("Police").AddComponent<Police>().Cops = new Npc[0];
        GameObject flat = Saving("Apartment1");
        var apartment = flat.AddComponent<Apartment>();
        // The apartment's settings come from the Apartments/Apartment1 resource.
        apartment.m_Settings = Resources.Load<ApartmentSettings>("Apartments/Apartment1");
        apartment.m_Props = Obj("Props", flat.transform);
        Obj("FloorSelector").AddComponent<FloorSelector>();
        Obj("InteractionArea").AddComponent<InteractionArea>();
    }

    // The final comics: the ending's animation, whose parameters EndGameController sets once the scene is loaded.
    static void BuildFinalComics()
    {
        Localization();
        // The animator has no controller; EndGameController drives its parameters after load.
        Obj("EndGameSequence").AddComponent<Animator>();
    }

    // ---------------- parts ----------------

    static GameObject Obj(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local transform unchanged when it is parented.
        if (parent != null) go.transform.SetParent(parent, false);
        // Objects are active by default and deactivated only on request, after parenting, so they
        // start hidden within their hierarchy.
        if (!active) go.SetActive(false);
        return go;
    }

    static GameObject Saving(string name)
    {
        GameObject go = Obj(name);
        // The UID is the object's name, which makes the name the key that identifies the object.
        go.AddComponent<UniqueId>().UID = name;
        return go;
    }

    static void Localization()
    {
        // Every built scene except the boot scene and empty_scene calls this to get its own
        // Localization object.
        Obj("Localization").AddComponent<Localization>().m_Settings = Resources.Load<LanguageSettings>("LanguageSettings");
    }

    static EventSystem EventSystem()
    {
        return Obj("EventSystem").AddComponent<EventSystem>();
    }

    static Button Button(string name, GameObject parent)
    {
        return Obj(name, parent.transform).AddComponent<Button>();
    }

    static void Escape(GameObject window, UnityEngine.Events.UnityAction close)
    {
        var closeable = window.AddComponent<CloseableWindow>();
        // A fresh event replaces any existing one, so the window has exactly this one escape
        // listener.
        closeable.OnEscape = new UnityEngine.Events.UnityEvent();
        closeable.OnEscape.AddPersistentListener(close);
    }

    // The saves window, opened by the menu's Load button: per difficulty mode a tab and a list of LoadButtons; OK loads.
    static void SavesWindow(MainMenuWindow menu)
    {
        // The window starts inactive under the menu. Its item templates stay inactive too, so a
        // lookup of active LoadButtons, as the host's load command makes, does not return the
        // templates themselves.
        GameObject go = Obj("SavesWindow", menu.transform, false);
        go.AddComponent<WindowOutline>();
        var saves = go.AddComponent<SavesWindow>();
        Escape(go, saves.Close);
        // Clicking Load shows this window; the host invokes that click before it picks a save.
        menu.LoadGameButton.onClick.AddPersistentListener(saves.Show);
        saves.m_OkButton = Button("OK", go);
        saves.m_OkButton.onClick.AddPersistentListener(saves.Load);
        // The index ties everything together: index 0 is Normal in white, 1 is Easy in green and 2
        // is Hard in red, across Buttons, List, ModeNames and ModeColors.
        string[] modes = { "Normal", "Easy", "Hard" };
        saves.List = new ListView[modes.Length];
        saves.Buttons = new Button[modes.Length];
        for (int i = 0; i < modes.Length; i++)
        {
            saves.Buttons[i] = Button(modes[i], go);
            saves.Buttons[i].gameObject.AddComponent<Image>();
            Obj("Text", saves.Buttons[i].transform).AddComponent<Text>().text = modes[i];
            saves.List[i] = Obj("List" + i, go.transform).AddComponent<ListView>();
            GameObject item = Obj("LoadButton", saves.List[i].transform, false);
            var load = item.AddComponent<LoadButton>();
            load.Date = Obj("Date", item.transform).AddComponent<Text>();
            load.Name = Obj("Name", item.transform).AddComponent<Text>();
            load.ModeText = Obj("Mode", item.transform).AddComponent<Text>();
            load.ModeNames = modes;
            load.ModeColors = new[] { Color.white, Color.green, Color.red };
            load.m_ToggleButton = item.AddComponent<Toggle>();
            // Setting isOn on an item, as the host does, goes through this listener before OK is
            // pressed.
            load.m_ToggleButton.onValueChanged.AddPersistentListener(load.OnToggleValueChanged);
            saves.List[i].m_ItemTemplate = item;
        }
    }

    // The nag screen (the demo check shows it for a quest outside the demo); buying is answered by the store.
    static void Nagscreens(Transform parent)
    {
        GameObject go = Obj("Nagscreens", parent, false);
        var nag = go.AddComponent<NagscreensControler>();
        Escape(go, nag.Close);
        // One screen per pack beside it (shown also while it is hidden); the DLC pack's needs the main pack first.
        nag.m_ChildNagscreens = Array.ConvertAll((PurchaseSettings.Packs[])Enum.GetValues(typeof(PurchaseSettings.Packs)), pack =>
        {
            // Each screen is a sibling of the controller under the same parent and starts
            // inactive, so it can show while the controller is hidden.
            GameObject screen = Obj("Nagscreen" + pack, parent, false);
            // Only the BlissfulSleep pack gets the DLC screen type; every other pack gets a plain
            // Nagscreen.
            Nagscreen child = pack == PurchaseSettings.Packs.BlissfulSleep ? screen.AddComponent<NagscreenDLC>() : screen.AddComponent<Nagscreen>();
            child.m_PackForUnlock = pack;
            Escape(screen, child.Close);
            return new NagscreensControler.NagscreenObject { m_Pack = pack, m_Nagscreen = child };
        });
        nag.m_HdResolutionObject = Obj("HdResolution", go.transform);
        nag.m_AnotherResolutionsObject = Obj("OtherResolutions", go.transform);
        // The alert for the DLC without the main pack is another hidden sibling.
        nag.m_AlertDlcWithoutMain = Obj("AlertDlcWithoutMain", parent, false);
    }

    static ExitConfirmationWindow ExitConfirmation(Transform parent, bool pause)
    {
        GameObject go = Obj("ExitConfirmation", parent, false);
        go.AddComponent<WindowOutline>();
        var window = go.AddComponent<ExitConfirmationWindow>();
        // m_IsPause is true only for the in-game copy built by BuildGame.
        window.m_IsPause = pause;
        Escape(go, window.Close);
        return window;
    }
}
