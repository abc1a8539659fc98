// The start: does what the Unity host does for this game. It builds the boot scene, runs frames until the main menu
// is up, then plays what the player does, given as arguments or standard-input lines, and ends by itself:
//   newgame N | continue | load N | save | credits | key K | escape | run S | exit-to-menu | quit
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    const float BootLimit = 30f;

    public static int Main(string[] args)
    {
        Scenes.Register();
        Scenes.Start();
        string menu = BalanceSingleton<ChaptersSettings>.instance.CurrentSettings.ScenesNames[ChapterSettings.SceneTypes.MainMenu];
        for (float t = 0f; t < BootLimit && SceneManager.GetActiveScene().name != menu && !Engine.QuitRequested; t += 0.5f)
            Scenes.Run(0.5f);
        Scenes.Run(1f);
        Status("boot");

        IEnumerable<string> lines = args.Length > 0 ? new[] { string.Join(" ", args) } : ReadLines();
        foreach (string line in lines)
        {
            var words = new Queue<string>(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            while (words.Count > 0 && !Engine.QuitRequested)
            {
                string command = words.Dequeue();
                try
                {
                    if (!Do(command, words)) Console.WriteLine("[host] unknown command: " + command);
                }
                catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
                {
                    Console.WriteLine("[host] " + command + ": missing or bad argument");
                }
                Status(command);
            }
            if (Engine.QuitRequested) break;
        }
        Console.WriteLine("[host] end" + (Engine.QuitRequested ? " (Application.Quit)" : ""));
        return 0;
    }

    static IEnumerable<string> ReadLines()
    {
        string line;
        while ((line = Console.ReadLine()) != null) yield return line;
    }

    static bool Do(string command, Queue<string> words)
    {
        switch (command)
        {
            case "run":
                Scenes.Run(float.Parse(words.Dequeue(), CultureInfo.InvariantCulture));
                return true;
            case "key":
                Input.TapKey((KeyCode)Enum.Parse(typeof(KeyCode), words.Dequeue(), true));
                Scenes.Run(0.1f);
                return true;
            case "escape":
                Input.TapKey(KeyCode.Escape);
                Scenes.Run(0.1f);
                return true;
            case "newgame":
                Find<MainMenuWindow>()?.NewGame(int.Parse(words.Dequeue(), CultureInfo.InvariantCulture));
                Scenes.Run(1f);
                return true;
            case "credits":
                Find<MainMenuWindow>()?.Credits();
                Scenes.Run(1f);
                return true;
            case "exit-to-menu":
                // The pause menu's exit button opens the confirmation; its "main menu" answer.
                ExitConfirmationWindow exit = Find<ExitConfirmationWindow>();
                if (exit == null || UnityEngine.Object.FindObjectOfType<Level>() == null) Console.WriteLine("[host] not in the game");
                else
                {
                    exit.Show();
                    exit.ExitToMainMenu();
                }
                Scenes.Run(1f);
                return true;
            case "save":
                // The game's own save (as a quest start makes it); the save thread writes it, the host waits for it.
                if (UnityEngine.Object.FindObjectOfType<Level>() == null) Console.WriteLine("[host] not in the game");
                else SaveLoadController.instance.Save();
                for (int i = 0; i < 500 && SaveLoadManager.IsSaveInProgress(); i++) System.Threading.Thread.Sleep(10);
                Scenes.Run(0.1f);
                return true;
            case "continue":
                // The Continue button is there only when a save is.
                MainMenuWindow menu = Find<MainMenuWindow>();
                if (menu != null && !menu.ContinuePlayButton.gameObject.activeSelf) Console.WriteLine("[host] no save to continue");
                else menu?.ContinueGame();
                Scenes.Run(1f);
                return true;
            case "load":
                // The Load button (there only when a save is) opens the saves window; the N-th save listed (from 0)
                // is selected, then OK.
                int n = int.Parse(words.Dequeue(), CultureInfo.InvariantCulture);
                MainMenuWindow main = Find<MainMenuWindow>();
                if (main != null && !main.LoadGameButton.gameObject.activeSelf) main = null;
                main?.LoadGameButton.onClick.Invoke();
                LoadButton save = main?.GetComponentsInChildren<LoadButton>().ElementAtOrDefault(n);
                if (save == null) Console.WriteLine("[host] no save " + n);
                else
                {
                    save.m_ToggleButton.isOn = true;
                    save.m_SavesWindow.m_OkButton.onClick.Invoke();
                }
                Scenes.Run(1f);
                return true;
            case "quit":
                Find<ExitConfirmationWindow>()?.ExitFromGame();
                Scenes.Run(0.1f);
                return true;
        }
        return false;
    }

    // The window of the open scene, shown or not (as a button of that scene would reach it).
    static T Find<T>() where T : MonoBehaviour
    {
        T found = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(o => o.gameObject.scene.isLoaded);
        if (found == null) Console.WriteLine("[host] no " + typeof(T).Name + " in the open scene");
        return found;
    }

    static void Status(string command)
    {
        string state = "[host] " + command + ": scene " + SceneManager.GetActiveScene().name + ", time " + Time.unscaledTime.ToString("0.0", CultureInfo.InvariantCulture) + " s";
        Funds funds = UnityEngine.Object.FindObjectOfType<Funds>();
        TimeManager clock = UnityEngine.Object.FindObjectOfType<TimeManager>();
        if (funds != null && clock != null)
            state += ", money " + funds.Money + ", state points " + funds.StatePoints + ", " + clock.DateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + (clock.paused ? ", paused" : "");
        CloseableWindowsStack windows = UnityEngine.Object.FindObjectOfType<CloseableWindowsStack>();
        if (windows != null && windows.GetTopWindow() != null) state += ", window " + windows.GetTopWindow().name;
        Console.WriteLine(state);
    }
}
