using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start (J01, J02, J09, J12, J13): the host's scenes, run from the boot scene on the stand-in loop.
public class StartTests
{
    static readonly string s_Data = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

    // A fresh engine and an empty persistent data folder; runs the boot scene until the main menu is up.
    static MainMenuWindow Boot()
    {
        Engine.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", s_Data);
        // A new game saves (its first quest) on the save thread, and the game fixes its data folder at its first use
        // in the process: wait for the save, then empty the folder the game uses.
        for (int i = 0; i < 500 && SaveLoadManager.IsSaveInProgress(); i++) System.Threading.Thread.Sleep(10);
        if (Directory.Exists(SaveLoadManager.GetPersonalPath())) Directory.Delete(SaveLoadManager.GetPersonalPath(), true);
        Scenes.Register();
        Scenes.Start();
        Scenes.Run(5f);
        return UnityEngine.Object.FindObjectOfType<MainMenuWindow>();
    }

    static void NewGame(MainMenuWindow menu, int mode)
    {
        menu.NewGame(mode);
        Scenes.Run(1f);
        Input.TapKey(KeyCode.Space);
        Scenes.Run(8f);
    }

    [Fact]
    public void J01_BootShowsTheMainMenuWithoutContinueWhenThereIsNoSave()
    {
        MainMenuWindow menu = Boot();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.False(menu.ContinuePlayButton.gameObject.activeSelf);
        Assert.False(menu.LoadGameButton.gameObject.activeSelf);
        Assert.True(menu.BuyButton.gameObject.activeSelf);
    }

    [Fact]
    public void J02_NewGameReachesTheGameWithTheChaptersMoneyAndTheClockRunning()
    {
        NewGame(Boot(), 1);

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(1, BalanceSingleton<GameSettings>.instance.CURRENT_MODE);
        Assert.Equal(BalanceSingleton<GameSettings>.instance.InitalMoney, BehaviourSingleton<Funds>.instance.Money);
        DateTime before = BehaviourSingleton<TimeManager>.instance.DateTime;
        Scenes.Run(1f);
        Assert.True(BehaviourSingleton<TimeManager>.instance.DateTime > before);
    }

    [Fact]
    public void J09_EscapePausesTheGameExitLeadsToTheMainMenuAndQuitEndsIt()
    {
        NewGame(Boot(), 0);
        Input.TapKey(KeyCode.Escape);
        Scenes.Run(0.1f);
        Assert.True(UnityEngine.Object.FindObjectOfType<InGameMenuWindow>() != null);
        Assert.True(BehaviourSingleton<TimeManager>.instance.paused);

        var exit = Resources.FindObjectsOfTypeAll<ExitConfirmationWindow>()[0];
        exit.Show();
        exit.ExitToMainMenu();
        Scenes.Run(1f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        Input.TapKey(KeyCode.Escape);
        Scenes.Run(0.1f);
        var confirm = UnityEngine.Object.FindObjectOfType<ExitConfirmationWindow>();
        Assert.True(confirm != null);
        confirm.ExitFromGame();
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void J12_CreditsLoadTheCreditsScene()
    {
        Boot().Credits();
        Scenes.Run(1f);

        Assert.Equal("credits", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void J13_TheLoadingScreenShowsProgressAndRotatesHints()
    {
        Boot().Credits();
        LoadingScreen screen = SaveLoadController.instance.LoadScreen;
        var hint = (LocalizedText)screen.HintText;
        string first = hint.savableText;

        Assert.True(screen.gameObject.activeInHierarchy);
        Assert.Equal(screen.MinWidth, screen.Progress.GetComponent<RectTransform>().rect.width);
        Assert.Contains(int.Parse(first.Substring(1)), screen.HintsStrings);
        Assert.StartsWith("Hint", hint.text);

        Engine.Step(screen.HintTime);
        Assert.NotEqual(first, hint.savableText);
        Scenes.Run(1f);
        Assert.False(screen.gameObject.activeInHierarchy);
    }
}
