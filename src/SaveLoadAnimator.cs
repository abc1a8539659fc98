/*
 * Saves and restores the value of every parameter on the object's Animator through the shared
 * queue. OnSave writes the parameter count, then a name and a value for each parameter, and OnLoad
 * reads that same sequence back and applies each value by name. The component registers with
 * SaveLoadManager in Awake and is keyed by the UID of its game object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(UniqueId))]
public class SaveLoadAnimator : MonoBehaviour, SaveLoadHandler
{
    #region SAVE HANDLING
    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        Animator animator = GetComponent<Animator>();

        data.Enqueue(animator.parameterCount);

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            data.Enqueue(parameter.name);
            // Bool and Trigger parameters both reach the else branch, so each is saved as a bool
            // read with GetBool.
            if (parameter.type == AnimatorControllerParameterType.Float)
            {
                data.Enqueue(animator.GetFloat(parameter.name));
            }
            else if (parameter.type == AnimatorControllerParameterType.Int)
            {
                data.Enqueue(animator.GetInteger(parameter.name));
            }
            else
            {
                data.Enqueue(animator.GetBool(parameter.name));
            }
        }
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        Animator animator = GetComponent<Animator>();
        // The count must match what OnSave wrote, because every name/value pair has to leave the
        // queue for the next handler to read its own data.
        int size = (int)data.Dequeue();

        while (size-- > 0)
        {
            string id = (string)data.Dequeue();
            // The value is dequeued before the lookup, so a parameter that is no longer on the
            // controller still uses up its entry and the queue stays aligned.
            object value = data.Dequeue();

            AnimatorControllerParameter parameter = animator.parameters.FirstOrDefault((p) => p.name == id);

            if (parameter != null)
            {
                if (parameter.type == AnimatorControllerParameterType.Float)
                {
                    animator.SetFloat(id, (float)value);
                }
                else if (parameter.type == AnimatorControllerParameterType.Int)
                {
                    animator.SetInteger(id, (int)value);
                }
                else if (parameter.type == AnimatorControllerParameterType.Bool)
                {
                    animator.SetBool(id, (bool)value);
                }
            }
            else
            {
                Debug.LogError("Parameter " + id + " not available");
            }
        }
    }

    string SaveLoadHandler.HandlerID()
    {
        // The id comes from the required UniqueId component on the same game object.
        return SaveLoadManager.GetUID(gameObject);
    }
    #endregion
    // Use this for initialization
    void Awake()
    {
        SaveLoadManager.Handle(this);
    }

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (SaveLoadManager.IsLoadInProgress)
            return;

    }
}
