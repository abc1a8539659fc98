/*
 * A state that, in LateUpdate while enabled, fires the inspector-set Callback and then sends
 * FINISHED; only the enabled flag is saved.
 */
using UnityEngine;
using BehaviourMachine;
using UnityEngine.Events;
public class AutoInvoke : StateBehaviour
{
    public UnityEvent Callback;

    void OnEnable()
    {
    }

    void LateUpdate()
    {
        Callback.Invoke();
        SendEvent(GlobalBlackboard.FINISHED);
    }

    #region Save/Load data
    //Запись информации состояния для сохданий
    public void OnSave(System.Collections.Generic.Queue<object> data)
    {
        data.Enqueue(enabled);
    }
    public void OnLoad(System.Collections.Generic.Queue<object> data)
    {
        enabled = (bool)data.Dequeue();
    }
    #endregion
}
