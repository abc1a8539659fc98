/*
 * Owns every Quest below its object, keeps newest-first lists of active and finished quests,
 * routes condition events to all quests and saves and loads quest state. Awake deactivates the
 * object unless Version matches SaveLoadData.VERSION, and save and load then both skip entirely,
 * so the queue layout depends on that match. Start collects quests and auto-invokes and subscribes
 * to quest activation and completion, which move quests between the two lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BehaviourMachine;
using UnityEngine;

public class QuestManager : BehaviourSingleton<QuestManager>, SaveLoadHandler
{
    public static string ActiveQuest;

    private ObservableList<Quest> m_ActiveQuests = new ObservableList<Quest>();
    private ObservableList<Quest> m_InactiveQuests = new ObservableList<Quest>();
    private Quest[] m_Quests;
    private AutoInvoke[] m_AutoInvokes;

    public string Version;

    public event Action<Quest> QuestUnlockedEvent;

    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        // An inactive manager writes nothing; OnLoad has the same check so both sides stay in
        // step.
        if (!gameObject.activeSelf)
        {
            return;
        }

        data.Enqueue(ActiveQuest);

        // Child active flags go first, depth-first; LoadChildObjects reads them in the same order,
        // so the hierarchy must match between save and load.
        SaveChildObjects(transform, data);

        foreach (Quest quest in m_Quests)
        {
            quest.OnSave(data);
        }

        foreach (var autoInvoke in m_AutoInvokes)
        {
            autoInvoke.OnSave(data);
        }
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        ActiveQuest = (string) data.Dequeue();

        LoadChildObjects(transform, data);

        foreach (Quest quest in m_Quests)
        {
            quest.OnLoad(data);
        }

        foreach (var autoInvoke in m_AutoInvokes)
        {
            autoInvoke.OnLoad(data);
        }

        // Lists are rebuilt from loaded state, sorted by activateTime descending: times 5, 9, 7
        // give 9, 7, 5, matching the newest-first order Insert(0) keeps at runtime.
        var activeQuests = m_Quests.Where(q => q.active).ToArray();
        Array.Sort(activeQuests, (q1, q2) => q2.activateTime.CompareTo(q1.activateTime));
        m_ActiveQuests.AddRange(activeQuests);

        // Finished quests are those complete and no longer enabled.
        var inactiveQuests = m_Quests.Where(q => q.complete && !q.enabled).ToArray();
        Array.Sort(inactiveQuests, (q1, q2) => q2.activateTime.CompareTo(q1.activateTime));
        m_InactiveQuests.AddRange(inactiveQuests);
    }

    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject) + GetType();
    }

    void Awake()
    {
        // Deactivated before Start can run, so a mismatched version never collects quests.
        gameObject.SetActive(SaveLoadData.VERSION == Version);
        SaveLoadManager.Handle(this);
    }

    void Start()
    {
        m_Quests = GetComponentsInChildren<Quest>(true);
        foreach (Quest q in m_Quests)
        {
            // Quests without Completions stay in m_Quests for save, load and condition routing but
            // get no activation or completion handlers.
            if (q.Completions == null)
            {
                continue;
            }

            q.ActivateEvent += OnQuestUnlocked;
            q.CompleteEvent += OnQuestComplete;
        }
        m_AutoInvokes = GetComponentsInChildren<AutoInvoke>(true);

        Debug.Log("Game has " + m_Quests.Length + " quests!");
    }

    public IObservableCollection<Quest> activeQuests
    {
        get { return m_ActiveQuests; }
    }

    public IObservableCollection<Quest> inactiveQuests
    {
        get { return m_InactiveQuests; }
    }

    public void InvokeCondition<T>(params object[] parameters) where T : Condition
    {
        foreach (var quest in m_Quests)
        {
            quest.InvokeCondition(typeof (T), parameters);
        }
    }

    public Quest[] GetQuestsGroup(string groupId)
    {
        // Union drops duplicates and keeps active quests before finished ones.
        var active = m_ActiveQuests.Where(q => q.GroupId.Equals(groupId));
        var inactive = m_InactiveQuests.Where(q => q.GroupId.Equals(groupId));
        return active.Union(inactive).ToArray();
    }

    private void OnQuestUnlocked(Quest quest)
    {
        // A reactivated quest leaves the finished list and goes to the top of the active one.
        if (m_InactiveQuests.Contains(quest))
        {
            m_InactiveQuests.Remove(quest);
        }

        m_ActiveQuests.Insert(0, quest);

        if (QuestUnlockedEvent != null)
            QuestUnlockedEvent(quest);
        // Raised after listeners are told, with the quest already in the active list.
        this.InvokeCondition<StartedQuestCondition>();
    }

    private void OnQuestComplete(Quest quest)
    {
        m_ActiveQuests.Remove(quest);
        m_InactiveQuests.Insert(0, quest);
    }

    private void SaveChildObjects(Transform parent, Queue<object> data)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            data.Enqueue(child.gameObject.activeSelf);

            SaveChildObjects(child, data);
        }
    }

    private void LoadChildObjects(Transform parent, Queue<object> data)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            child.gameObject.SetActive((bool)data.Dequeue());

            LoadChildObjects(child, data);
        }
    }

    private void OnValidate()
    {
        // Editor check: every StateMachine below the manager, inactive ones included, needs an
        // AutoFinish on the same object.
        var stateMachines = GetComponentsInChildren<StateMachine>(true);
        foreach (var sm in stateMachines)
        {
            if (sm.GetComponent<AutoFinish>() == null)
            {
                Debug.LogError("Quest machine " + sm.stateName + " has no AutoFinish block");
            }
        }
    }
}
