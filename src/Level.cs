/*
 * On each new day, passes the day number to quest begin-day conditions; ApplicationQuit starts
 * loading the main menu at most once.
 */
using UnityEngine;


public class Level : BehaviourSingleton<Level>
{
    void Awake()
    {
    }

    void Start()
    {
        BehaviourSingleton<TimeManager>.instance.DayStartedEvent += OnDayStarted;
    }

    bool quit = false;

    public void ApplicationQuit()
    {
        // The flag stops repeated calls from starting a second scene load.
        if (!quit)
        {
            quit = true;
            SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.MainMenu);
        }
    }

    private void OnDayStarted(int day)
    {
        BehaviourSingleton<QuestManager>.instance.InvokeCondition<BeginDayCondition>(day);

    }

    void CollectRentAndCosts()
    {
    }
}
