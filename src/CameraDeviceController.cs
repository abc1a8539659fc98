/*
 * Runs a map spot that can hold one spy camera device. Mounting a device shows the child object
 * for that device's level and asks the dark-zone renderer to rebuild. Hovering outlines the spot.
 * The save system records whether the spot is active, the name of the mounted device and whether
 * the collider is on. On load it dequeues them in that order and finds the device again by asset
 * name. A preinstalled device is mounted in Start.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class CameraDeviceController : SelectableBehaviour, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, SaveLoadHandler
{
    [SerializeField]
    public GameObject[] CameraLevels;
    [SerializeField]
    public InventoryItemSpyDevice Preinstall;

    InventoryItemSpyDevice m_Camera;
    DarkZoneController m_DarkZone;

    #region SelectableBehaviour functions

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        OutlineSpriteRenderer.Select(gameObject);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        OutlineSpriteRenderer.Unselect(gameObject);
    }
    #endregion

    #region SaveLoadHandler functions

    /// <summary>
    /// Field order here must match the Dequeue order in OnLoad. The string "null" marks an empty
    /// spot.
    /// </summary>
    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        data.Enqueue(gameObject.activeSelf);
        data.Enqueue(m_Camera == null ? "null" : m_Camera.name);
        data.Enqueue(GetComponent<Collider>().enabled);
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        gameObject.SetActive((bool) data.Dequeue());

        // The mounted device is removed first, so its level object is switched off before the
        // saved one is applied.
        if (m_Camera != null)
        {
            RemCamera();
        }

        string id = (string) data.Dequeue();
        if (id != "null")
        {
            // FindObjectsOfTypeAll also finds assets that are not placed in the scene, so any
            // loaded device asset can be found by name.
            InventoryItemSpyDevice item = Resources.FindObjectsOfTypeAll<InventoryItemSpyDevice>().FirstOrDefault(i => i.name.Equals(id));

            if (item == null || !SetCamera(item))
            {
                Debug.LogError("Cannot load camera device " + id);
            }
        }

        GetComponent<Collider>().enabled = (bool)data.Dequeue();
    }

    String SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }
    #endregion

    void Awake()
    {
        // Registering in Awake puts the handler on file before any load can reach it.
        SaveLoadManager.Handle(this);
    }

    // Use this for initialization
    void Start()
    {
        if (Preinstall)
            SetCamera(Preinstall);
    }

    public bool SetCamera(InventoryItemSpyDevice _item)
    {
        // Level must be between 0 and CameraLevels.Length - 1. Otherwise nothing changes and false
        // is returned.
        if (_item.Level < CameraLevels.Length && _item.Level > -1)
        {
            CameraLevels[_item.Level].SetActive(true);

            m_Camera = _item;

            DarkZoneRenderer.instance.NeedRefresh = true;

            ActionAudioPlayer.PlayActionAudio(this);

            return true;
        }
        return false;
    }

    public int CurrentLevel()
    {
        // Returns -1 for an empty spot.
        if (m_Camera == null)
            return -1;

        return m_Camera.Level;
    }

    public InventoryItemSpyDevice RemCamera()
    {
        // Needs a mounted device, because removedCamera.Level is read without a null check.
        var removedCamera = m_Camera;
        m_Camera = null;
        CameraLevels[removedCamera.Level].SetActive(false);
        DarkZoneRenderer.instance.NeedRefresh = true;
        return removedCamera;
    }

    // Update is called once per frame
    void Update()
    {
        if (SaveLoadManager.IsLoadInProgress)
            return;
    }
}
