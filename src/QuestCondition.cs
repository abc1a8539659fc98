/*
 * Base for quest conditions, adding activation and per-frame hooks and a description pushed to
 * listeners. ListenChanges subscribes a callback and sends it the current text at once; subclasses
 * call DescriptionChanged and can rewrite the text in DescriptionUpdater.
 */
using UnityEngine;
using System;

public abstract class QuestCondition : Condition
{
    public string Description;

    private event Action<string> m_UpdateDescription;

    public virtual void OnActivated()
    {
    }

    public virtual void Update()
    {
    }

    public void ListenChanges(Action<string> _callback)
    {
        m_UpdateDescription += _callback;
        DescriptionChanged();
    }

    protected void DescriptionChanged()
    {
        if (Description == null || m_UpdateDescription == null)
        {
            return;
        }

        m_UpdateDescription(DescriptionUpdater(Description.T()));
    }

    protected virtual string DescriptionUpdater(string _description)
    {
        return _description;
    }
}
