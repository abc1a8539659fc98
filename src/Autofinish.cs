/*
 * A state that, while its behaviour is enabled, switches off the state machine's whole game object
 * in LateUpdate; only the enabled flag is saved.
 */
using UnityEngine;
using BehaviourMachine;
public class AutoFinish: StateBehaviour
{
    void OnEnable()
    {
    }
    void LateUpdate()
    {
        fsm.gameObject.SetActive(false);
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

    public override void OnValidate()
    {
        base.OnValidate();
        // Strips every transition so this state can never lead to another.
        while (transitions.Length > 0)
        {
            RemoveTransitionAt(0);
        }
        base.color = StateColor.Blue;
        base.stateName = "AutoFinish";
    }

}
