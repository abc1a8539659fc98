/*
 * Checks the game's start: booting into the main menu, starting a new game, and opening the
 * credits through the loading screen. Each test boots through TestGame.Boot. Scenes change and
 * clocks move only while Scenes.Run or Engine.Step advance frames, so each assertion on timing
 * follows a run of a known length.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The start: the host's scenes, run from the boot scene on the stand-in loop.
public class StartTests
{
    [Fact]
    public void BootShowsTheMainMenuWithoutContinueWhenThereIsNoSave()
    {
        MainMenuWindow menu = TestGame.Boot();

        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        // Continue and load are hidden while buy stays visible, which is what a fresh boot with no
        // save file should give.
        Assert.False(menu.ContinuePlayButton.gameObject.activeSelf);
        Assert.False(menu.LoadGameButton.gameObject.activeSelf);
        Assert.True(menu.BuyButton.gameObject.activeSelf);
    }

    [Fact]
    public void NewGameReachesTheGameWithTheChaptersMoneyAndTheClockRunning()
    {
        // Mode 1 is passed in here and read back from CURRENT_MODE below.
        TestGame.NewGame(TestGame.Boot(), 1);

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.Equal(1, BalanceSingleton<GameSettings>.instance.CURRENT_MODE);
        Assert.Equal(BalanceSingleton<GameSettings>.instance.InitalMoney, BehaviourSingleton<Funds>.instance.Money);
        // The clock is read before and after one second of frames, so a TimeManager that did not
        // advance fails the strict comparison.
        DateTime before = BehaviourSingleton<TimeManager>.instance.DateTime;
        Scenes.Run(1f);
        Assert.True(BehaviourSingleton<TimeManager>.instance.DateTime > before);
    }

    [Fact]
    public void CreditsLoadTheCreditsScene()
    {
        TestGame.Boot().Credits();
        // A second of frames lets the load started by Credits() finish before the active scene is
        // read.
        Scenes.Run(1f);

        Assert.Equal("credits", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheLoadingScreenShowsProgressAndRotatesHints()
    {
        TestGame.Boot().Credits();
        LoadingScreen screen = SaveLoadController.instance.LoadScreen;
        var hint = (LocalizedText)screen.HintText;
        string first = hint.savableText;

        Assert.True(screen.gameObject.activeInHierarchy);
        Assert.Equal(screen.MinWidth, screen.Progress.GetComponent<RectTransform>().rect.width);
        // The hint key's text after its first character must parse as an int that is one of
        // HintsStrings.
        Assert.Contains(int.Parse(first.Substring(1)), screen.HintsStrings);
        Assert.StartsWith("Hint", hint.text);

        Engine.Step(screen.HintTime);
        Assert.NotEqual(first, hint.savableText);
        float widest = 0f;
        // Up to 50 steps of 0.02 s, one second in all, record the widest bar. The loop stops early
        // once the screen hides, so widest is the last width seen while it was visible.
        for (int i = 0; i < 50 && screen.gameObject.activeInHierarchy; i++)
        {
            widest = Math.Max(widest, screen.Progress.GetComponent<RectTransform>().rect.width);
            Engine.Step(0.02f);
        }
        Assert.True(widest > screen.MinWidth);
        Assert.False(screen.gameObject.activeInHierarchy);
    }
}
