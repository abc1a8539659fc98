/*
 * One possible outcome of a quest, finished once all of its CompleteConditions are complete. Init
 * wires each condition to OnCompleteCondition and stores the owner's callback, so each condition
 * completion rechecks the whole set and fires the callback when every one holds. The owner
 * forwards updates, activation, condition events and save/load through it, and OnSave and OnLoad
 * walk the conditions in the same order so the shared queue stays aligned.
 */
using FullInspector;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class QuestCompletion
{
    [InspectorDisabled]
    public string id;
    public string AchievementId;
    public string[] OverriddenIds;
    public int ChangeMoney;
    public int ChangeStatePoints;
    public List<EndGame.EndGameValue> ChangeEndings;
    public QuestCondition[] CompleteConditions;
    public bool Show;

    private event Action<QuestCompletion> m_CompleteEvent;

    public void UpdateId(int index)
    {
        // For example index 2 gives FINISHED2.
        id = "FINISHED" + index;
    }

    public void Init(int index, Action<QuestCompletion> complete)
    {
        for (int i = 0; i < CompleteConditions.Length; i++)
        {
            CompleteConditions[i].Init(OnCompleteCondition);
        }

        // Assigned rather than added, so a second Init replaces the earlier callback.
        m_CompleteEvent = complete;
    }

    public void Reset()
    {
        for (int i = 0; i < CompleteConditions.Length; i++)
        {
            CompleteConditions[i].Reset();
        }
    }

    /// <summary>
    /// False as soon as any slot is null; an empty array is valid.
    /// </summary>
    public bool IsValid()
    {
        for (int i = 0; i < CompleteConditions.Length; i++)
        {
            if (CompleteConditions[i] == null)
            {
                return false;
            }
        }

        return true;
    }

    public void InvokeCondition(Type conditionType, params object[] parameters)
    {
        for (int i = 0; i < CompleteConditions.Length; i++)
        {
            CompleteConditions[i].OnCondition(conditionType, parameters);
        }
    }

    public void Update()
    {
        for (int i = 0; i < CompleteConditions.Length; i++)
        {
            var condition = CompleteConditions[i];
            if (!condition.complete)
            {
                condition.Update();
            }
        }
    }

    public void OnActivate()
    {
        for (int i = 0; i < CompleteConditions.Length; i++)
        {
            var condition = CompleteConditions[i];
            // Already completed conditions replay their Callback instead of being activated again.
            if (condition.complete)
            {
                if (condition.Callback != null)
                {
                    condition.Callback.Invoke();
                }
            }
            else
            {
                condition.OnActivated();
            }
        }
    }

    public bool IsComplete()
    {
        // All returns true for an empty array, so a completion with no conditions counts as
        // complete.
        return CompleteConditions.All(c => c.complete);
    }

    private void OnCompleteCondition(Condition condition)
    {
        if (IsComplete())
        {
            m_CompleteEvent(this);
        }
    }

    public void OnSave(Queue<object> data)
    {
        // Id comes first, then each condition's entries in array order.
        data.Enqueue(id);
        if (CompleteConditions != null)
        {
            for (int i = 0; i < CompleteConditions.Length; i++)
            {
                CompleteConditions[i].OnSave(data);
            }
        }
    }

    public void OnLoad(Queue<object> data)
    {
        // Reading id consumes its queue slot; the id field keeps its current value.
        var id = (string) data.Dequeue();
        if (CompleteConditions != null)
        {
            for (int i = 0; i < CompleteConditions.Length; i++)
            {
                CompleteConditions[i].OnLoad(data);
            }
        }
    }
}
