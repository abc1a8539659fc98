/*
 * Saves a LocalizedText's savableText under its GameObject's UniqueId, and on load assigns the
 * stored string back to its text. RequireComponent guarantees that both components exist.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof (UniqueId))]
[RequireComponent(typeof (LocalizedText))]
public class SaveLoadText : MonoBehaviour, SaveLoadHandler
{
    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        GetComponent<LocalizedText>().text = (string) data.Dequeue();
    }

    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        data.Enqueue(GetComponent<LocalizedText>().savableText);
    }

    string SaveLoadHandler.HandlerID()
    {
        return gameObject.GetUID();
    }

    void Awake()
    {
        this.Handle();
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
