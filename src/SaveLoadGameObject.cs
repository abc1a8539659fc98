/*
 * Saves and restores whether this game object is active in itself, as one bool in the queue, keyed
 * by the UID from its UniqueId.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UniqueId))]
public class SaveLoadGameObject : MonoBehaviour, SaveLoadHandler
{
    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        // Reads exactly the one entry that OnSave writes; activeSelf ignores the parents' state,
        // so only this object's own flag is restored.
        gameObject.SetActive((bool)data.Dequeue());
    }
    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        data.Enqueue(gameObject.activeSelf);
    }
    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }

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
