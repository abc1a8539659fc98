/*
 * Base for quest goals. A game event reaches OnCondition with the goal's type and arguments,
 * reflection picks the matching CheckCondition overload on the subclass, and a true result runs
 * OnComplete. OnComplete marks the goal done and notifies Callback, the action given to Init and
 * CompleteEvent listeners. Once complete, later events are ignored until Reset. OnSave and OnLoad
 * push and pop in the same order, and subclasses add their fields after the base flag.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using System;
using System.Reflection;

public abstract class Condition
{
    public UnityEvent Callback;

    private Action<Condition> m_CompleteAction;

    [HideInInspector]
    public bool complete { get; protected set; }
    public event Action<Condition> CompleteEvent;

    protected Condition() { }
    public virtual void Init(Action<Condition> complete)
    {
        m_CompleteAction = complete;
    }

    public void Reset()
    {
        complete = false;
        OnReset();
    }

    protected virtual void OnReset() { }

    /// <summary>
    /// The UnityEvent runs before complete is set, so its listeners still see false, while the Init
    /// action and CompleteEvent run afterwards and see true.
    /// </summary>
    protected void OnComplete()
    {
        if (Callback != null)
            Callback.Invoke();

        complete = true;
        if (m_CompleteAction != null)
            m_CompleteAction(this);
        if (CompleteEvent != null)
            CompleteEvent(this);
    }

    #region Check conditions
    public void OnCondition(Type conditionType, params object[] parameters)
    {
        if (complete)
            return;

        // The type must match exactly, so events raised for a parent type are not passed to
        // subclasses.
        if (conditionType.Equals(this.GetType()))
        {
            MethodInfo conditionMethod = null;
            if (parameters!=null && parameters.Length>0)
            {
                Type[] types = new Type[parameters.Length];
                for(int i=0;i<parameters.Length;i++)
                { 
                    types[i]=parameters[i].GetType();
                }
                conditionMethod = conditionType.GetMethod("CheckCondition",types);
            }
            else
                conditionMethod = conditionType.GetMethod("CheckCondition", Type.EmptyTypes);

            if (conditionMethod == null)
            {
                Debug.Log("Can't find method CheckCondition for type"+conditionType.ToString());
                return;
            }
            if (conditionMethod.ReturnType != typeof(bool))
            {
                Debug.Log("Method CheckCondition for type" + conditionType.ToString()+"not return bool value");
                return;
            }

            if ((bool)conditionMethod.Invoke(this,parameters))
                OnComplete();
        }
    }
    #endregion

    #region Save/Load data
    //Запись информации состояния для сохданий
    public virtual void OnSave(Queue<object> data)
    {
        data.Enqueue(complete);
    }
    public virtual void OnLoad(Queue<object> data)
    {
        complete = (bool)data.Dequeue();
    }
    #endregion
}
