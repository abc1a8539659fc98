/*
 * Tests the settings window, language switching, key binders and Escape handling. Windows and
 * binders are built in code from bare GameObjects, with just the fields and components the scripts
 * under test read. Key binds, quality, vsync and the settings ini outlive Engine.Reset, so
 * Dispose, which xUnit calls after each test, puts all of them back to a first start's values.
 * Press taps a key and plays two frames, so each assert sees the reaction to that key.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

// Settings, language, key binds, pause menu: the settings window and key binders are built in
// the main menu as its scene would hold them; the pause menu is the host's game scene.
public class SettingsTests : IDisposable
{
    /// <summary>
    /// The settings file in the test folder; applying settings writes it and the next boot reads it
    /// back.
    /// </summary>
    static string Ini => Path.Combine(TestGame.Folder, "GameSettings.ini");

    // The process's settings, key binds and quality back to a first start's (they outlive Engine.Reset).
    public void Dispose()
    {
        KB.BindKey(KB.KeyTypes.CameraUp, KeyCode.W);
        KB.BindKey(KB.KeyTypes.CameraDrag, KeyCode.Mouse1);
        // The folder may not exist yet; an empty JSON object and a reload give the next test
        // default user settings.
        Directory.CreateDirectory(TestGame.Folder);
        File.WriteAllText(Ini, "{}");
        SaveLoadManager.UserSettings.Load();
        QualitySettings.SetQualityLevel(3);
        QualityManager.EnableVSync(false);
        // A test that ends while a binder is still waiting can leave this flag set.
        CloseableWindowsStack.DontClose = false;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // A null parent makes a root object.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    static ValuesList List(GameObject window, string name, int values)
    {
        GameObject go = Child(window, name);
        var list = go.AddComponent<ValuesList>();
        list.PreviousButton = Child(go, "Previous").AddComponent<Button>();
        list.NextButton = Child(go, "Next").AddComponent<Button>();
        list.ValuePrefab = Child(go, "Value");
        list.ValuePrefab.AddComponent<Text>();
        // The inactive prefab is a template; Values holds the entries, and a count of 0 leaves the
        // list for the window to fill, as Languages shows "en" once the window is shown.
        list.ValuePrefab.SetActive(false);
        list.Values = Enumerable.Range(0, values).Select(i => Child(go, "Value" + i)).ToArray();
        return list;
    }

    static Slider Slider(GameObject window, string name)
    {
        var slider = Child(window, name).AddComponent<Slider>();
        // Volumes run 0–100; per the asserts below, 1 maps to −20 dB and 100 to 20 dB on the
        // mixers.
        slider.maxValue = 100f;
        return slider;
    }

    // The settings window, hidden, closed by Escape.
    static SettingsWindow Settings()
    {
        GameObject go = Child(null, "Settings");
        // Hidden, as a window starts; Show activates it.
        go.SetActive(false);
        go.AddComponent<WindowOutline>();
        var window = go.AddComponent<SettingsWindow>();
        var closeable = go.AddComponent<CloseableWindow>();
        closeable.OnEscape = new UnityEvent();
        // Escape through CloseableWindow calls the window's Close, which reverts changes that were
        // not applied.
        closeable.OnEscape.AddPersistentListener(window.Close);
        window.Quality = List(go, "Quality", 4);
        window.Fullscreen = List(go, "Fullscreen", 2);
        window.Resolution = List(go, "Resolution", 0);
        window.vSync = List(go, "VSync", 2);
        window.Languages = List(go, "Languages", 0);
        window.MusicVolume = Slider(go, "Music");
        window.SoundVolume = Slider(go, "Sound");
        return window;
    }

    static KeyBinder Binder(KB.KeyTypes type, KB.InputType input = KB.InputType.Keyboard)
    {
        GameObject go = Child(null, type.ToString());
        go.AddComponent<Button>();
        // The binder shows the bound key's name in this child Text and starts listening when the
        // Button is clicked.
        Child(go, "Text").AddComponent<Text>();
        var binder = go.AddComponent<KeyBinder>();
        binder.Type = type;
        binder.InputType = input;
        return binder;
    }

    static void Press(KeyCode key)
    {
        Input.TapKey(key);
        Engine.Step(0.1f);
        // Two frames: the tap is seen in one, and its handling has finished by the asserts.
        Engine.Step(0.1f);
    }

    static float Volume(UnityEngine.Audio.AudioMixer mixer)
    {
        // The mixers expose a "Volume" parameter in decibels.
        mixer.GetFloat("Volume", out float db);
        return db;
    }

    [Fact]
    public void AppliedSettingsAreWrittenAndComeBackAtTheNextStartWhileCloseRevertsTheRest()
    {
        TestGame.Boot();
        SaveLoadController c = SaveLoadController.instance;
        SettingsWindow window = Settings();
        window.Show();
        // A frame after Show lets the window fill its lists from the current settings.
        Engine.Step(0.1f);
        Assert.Equal("en", window.Languages.currentObject.GetComponent<Text>().text);

        window.MusicVolume.value = 1f;
        window.SoundVolume.value = 100f;
        window.Quality.SetCurrentElement(1);
        window.vSync.SetCurrentElement(1);
        window.Fullscreen.SetCurrentElement(0);
        window.Resolution.SetCurrentElement(0);
        window.Languages.SetCurrentElement(1);
        // Bound before Apply, so the key is written along with the window's values.
        KB.BindKey(KB.KeyTypes.CameraUp, KeyCode.I);
        window.ApplySettings();

        // Applying closes the window and writes the ini; element 0 of Resolution and Fullscreen
        // gives 1280×720 windowed.
        Assert.False(window.gameObject.activeSelf);
        Assert.True(File.Exists(Ini));
        Assert.Equal(-20f, Volume(c.MusicMixer), 3);
        Assert.Equal(20f, Volume(c.SoundMixer), 3);
        Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
        Assert.False(Screen.fullScreen);
        Assert.Equal(SystemLanguage.Russian, Localization.instance.currentLanguage);

        // Changed but not applied: Escape closes the window (main menu: the top window first) and reverts.
        window.Show();
        Engine.Step(0.1f);
        window.MusicVolume.value = 50f;
        // A slider change reaches the mixer at once, before Apply.
        Assert.NotEqual(-20f, Volume(c.MusicMixer), 3);
        KB.BindKey(KB.KeyTypes.CameraUp, KeyCode.O);
        Press(KeyCode.Escape);
        Assert.False(window.gameObject.activeSelf);
        // Escape closed the settings window on top rather than opening the exit confirmation.
        Assert.False(UnityEngine.Object.FindObjectOfType<ExitConfirmationWindow>() != null);
        Assert.Equal(-20f, Volume(c.MusicMixer), 3);
        // Closing went back to the applied volume and key binding.
        Assert.Equal(KeyCode.I, KB.KC(KB.KeyTypes.CameraUp));

        // The next start: what only this process holds goes back to a first start's.
        KB.BindKey(KB.KeyTypes.CameraUp, KeyCode.W);
        QualitySettings.SetQualityLevel(3);
        QualityManager.EnableVSync(false);
        // The process-held values were reset just above, so matching values after this boot must
        // come from the ini.
        TestGame.Boot(keepSaves: true);
        c = SaveLoadController.instance;
        Assert.Equal(-20f, Volume(c.MusicMixer), 3);
        Assert.Equal(20f, Volume(c.SoundMixer), 3);
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1, QualitySettings.vSyncCount);
        Assert.Equal(KeyCode.I, KB.KC(KB.KeyTypes.CameraUp));
        Assert.Equal(new[] { 1280, 720 }, new[] { Screen.width, Screen.height });
        Assert.False(Screen.fullScreen);
        Assert.Equal(SystemLanguage.Russian, Localization.instance.currentLanguage);
        // The strings load in the saved language at start.
        Assert.Equal("Январь", LC.T("$131"));
    }

    [Fact]
    public void ASecondGuiManagerAwakingLeavesTheOpenWindowsFocus()
    {
        TestGame.Boot();
        SettingsWindow window = Settings();
        window.Show();
        Engine.Step(0.1f);
        new GameObject("GuiManager").AddComponent<GuiManager>();
        Engine.Step(0.1f);
        // The new GuiManager's Awake leaves the open window's outline on top of the stack.
        Assert.Same(window.GetComponent<WindowOutline>(), GuiManager.instance.m_Closeable.Peek());
    }

    [Fact]
    public void ChangingTheLanguageReloadsTheStringsAndLocalizedTextFollows()
    {
        TestGame.Boot();
        var text = Child(null, "Month").AddComponent<LocalizedText>();
        text.text = "$131";
        // Assigning a key stores it and shows its translation.
        Assert.Equal("January", text.text);
        int changes = 0;
        Action count = () => changes++;
        // The event is static and outlives the test, so the finally block removes the handler.
        Localization.OnLocalizationChange += count;
        try
        {
            GameObject go = Child(null, "Language");
            go.SetActive(false);
            var dropdown = go.AddComponent<DropdownEx>();
            go.AddComponent<LocalizationChanger>();
            // Both components are added while the object is inactive; activating it lets
            // LocalizationChanger fill the dropdown once both exist.
            go.SetActive(true);
            Assert.Equal(new[] { "en", "ru" }, dropdown.options.Select(o => o.text));
            Assert.Equal(0, dropdown.value);

            dropdown.value = 1;
            Assert.Equal(SystemLanguage.Russian, Localization.instance.currentLanguage);
            Assert.Equal("Январь", text.text);
            Assert.Equal("Декабрь", LC.T(142));
            // One switch raises exactly one change event; LC.T also accepts a numeric key.
            Assert.Equal(1, changes);

            Localization.instance.ChangeLocalization(SystemLanguage.English);
            // Switching through the API updates the text too, not only the dropdown.
            Assert.Equal("January", text.text);
        }
        finally
        {
            Localization.OnLocalizationChange -= count;
        }
    }

    [Fact]
    public void AClickedBinderTakesTheNextKeyAndAKeyInUseIsRefused()
    {
        TestGame.Boot();
        KeyBinder up = Binder(KB.KeyTypes.CameraUp), down = Binder(KB.KeyTypes.CameraDown);
        // A frame lets each binder show its current key.
        Engine.Step(0.1f);
        Text upText = up.GetComponentInChildren<Text>();
        Assert.Equal("W", upText.text);

        up.GetComponent<Button>().onClick.Invoke();
        // While waiting, the label holds a prompt, which is compared after going through LC.T.
        Assert.Equal("Press a key", LC.T(upText.text));
        Press(KeyCode.I);
        Assert.Equal(KeyCode.I, KB.KC(KB.KeyTypes.CameraUp));
        Assert.Equal("I", upText.text);
        // Binding is over, so windows close on Escape again.
        Assert.False(CloseableWindowsStack.DontClose);

        down.GetComponent<Button>().onClick.Invoke();
        Press(KeyCode.I);
        Assert.Equal(KeyCode.S, KB.KC(KB.KeyTypes.CameraDown));
        Assert.Equal("S", down.GetComponentInChildren<Text>().text);
    }

    [Fact]
    public void KeyBinderEscapeCancelsAndAMouseBinderTakesAMouseButton()
    {
        TestGame.Boot();
        KeyBinder up = Binder(KB.KeyTypes.CameraUp), drag = Binder(KB.KeyTypes.CameraDrag, KB.InputType.Mouse);
        Engine.Step(0.1f);

        up.GetComponent<Button>().onClick.Invoke();
        Engine.Step(0.1f);
        Assert.True(CloseableWindowsStack.DontClose);
        // While listening, Escape cannot close windows and the button cannot be clicked again.
        Assert.False(up.GetComponent<Button>().interactable);
        Press(KeyCode.Escape);
        Assert.Equal(KeyCode.W, KB.KC(KB.KeyTypes.CameraUp));
        // Escape cancelled the binding: W is kept and the button works again.
        Assert.True(up.GetComponent<Button>().interactable);

        drag.GetComponent<Button>().onClick.Invoke();
        Press(KeyCode.J);
        // A mouse binder ignores keyboard keys, so J leaves Mouse1 in place.
        Assert.Equal(KeyCode.Mouse1, KB.KC(KB.KeyTypes.CameraDrag));
        drag.GetComponent<Button>().onClick.Invoke();
        Press(KeyCode.Mouse2);
        Assert.Equal(KeyCode.Mouse2, KB.KC(KB.KeyTypes.CameraDrag));
    }

    [Fact]
    public void EscapeClosesTheTopWindowBeforeItOpensThePauseMenuExitLeadsToTheMainMenuAndQuitEndsIt()
    {
        TestGame.NewGame(TestGame.Boot(), 0);
        TimeManager clock = BehaviourSingleton<TimeManager>.instance;
        var menu = Resources.FindObjectsOfTypeAll<InGameMenuWindow>()[0];
        var exit = Resources.FindObjectsOfTypeAll<ExitConfirmationWindow>()[0];

        Press(KeyCode.Escape);
        // In the game scene with no window open, Escape opens the pause menu.
        Assert.True(menu.gameObject.activeSelf);
        exit.Show();
        Press(KeyCode.Escape);
        Assert.False(exit.gameObject.activeSelf);
        Assert.True(menu.gameObject.activeSelf);
        // Escape closed only the exit window on top; the menu stays open and time stays paused.
        Assert.True(clock.paused);

        Press(KeyCode.Escape);
        Assert.False(menu.gameObject.activeSelf);
        Assert.False(clock.paused);
        // Closing the menu resumes time and leaves no closeable window.
        Assert.True(BehaviourSingleton<CloseableWindowsStack>.instance.IsEmpty());

        Press(KeyCode.Escape);
        Assert.True(menu.gameObject.activeSelf);

        exit.Show();
        exit.ExitToMainMenu();
        Scenes.Run(1f);
        Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // In the main menu, Escape brings up the exit confirmation.
        Press(KeyCode.Escape);
        var confirm = UnityEngine.Object.FindObjectOfType<ExitConfirmationWindow>();
        Assert.True(confirm != null);
        confirm.ExitFromGame();
        // The host records the quit request instead of ending the process.
        Assert.True(Engine.QuitRequested);
    }
}
