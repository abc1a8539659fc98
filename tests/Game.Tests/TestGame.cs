using System;
using System.IO;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

// The stand-in engine keeps static state: one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The start-up all tests of the host's scenes share: a fresh engine, the game's process-wide state as a new process
// has it, one data folder a test process, the boot scene run until the main menu, and a new game from there.
internal static class TestGame
{
    // Before the game's first look at its data folder, which it fixes at its first use in the process.
    static TestGame()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId));
    }

    // The data folder the game uses.
    public static string Folder => SaveLoadManager.GetPersonalPath();

    // A fresh engine and the game's statics as a new process has them; the data folder is emptied (kept, as the player
    // keeps it) unless `keepSaves` (a second run of the game). `setup` runs once the scenes are registered, before the
    // boot scene loads (a save to find, hooks on SceneManager.sceneLoaded). Runs until the main menu is up.
    public static MainMenuWindow Boot(bool keepSaves = false, Action setup = null)
    {
        WaitForSaveThread();
        if (!keepSaves && Directory.Exists(Folder)) Directory.Delete(Folder, true);
        Directory.CreateDirectory(Folder);
        Engine.Reset();
        QuestManager.ActiveQuest = null;
        SaveLoadData.VERSION = SaveLoadData.LAST_VERSION;
        Scenes.Register();
        setup?.Invoke();
        Scenes.Start();
        Scenes.Run(5f);
        return UnityEngine.Object.FindObjectOfType<MainMenuWindow>();
    }

    // New game in `mode`: the cutscene, a key, the game; its first quest saves, and the save thread is done.
    public static void NewGame(MainMenuWindow menu, int mode)
    {
        menu.NewGame(mode);
        Scenes.Run(1f);
        Input.TapKey(KeyCode.Space);
        Scenes.Run(8f);
        WaitForSaveThread();
    }

    // Boot and a new game in `mode`; `scene` adds what the Game scene would hold for the test, before its objects start.
    public static void Game(int mode = 0, Action scene = null)
    {
        NewGame(Boot(setup: () => SceneManager.sceneLoaded += (s, m) => { if (s.name == "Game") scene?.Invoke(); }), mode);
    }

    // The save thread writes in the background; then a frame lets SaveLoadController raise OnNewSave.
    public static void WaitForSave()
    {
        WaitForSaveThread();
        Scenes.Run(0.1f);
    }

    static void WaitForSaveThread()
    {
        for (int i = 0; i < 500 && SaveLoadManager.IsSaveInProgress(); i++) Thread.Sleep(10);
    }

    // Drops a static event's handlers (or a static cache) that Engine.Reset leaves behind.
    public static void ClearStatic(Type type, string field)
    {
        type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
    }
}
