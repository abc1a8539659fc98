/*
 * Balance asset describing one NPC: gender, kind, audio tag, names, photo, age, descriptions,
 * dialogue ids, item lists, type, job and interests. AllNpcData lazily caches every loaded
 * NPCData, and GetName builds the localized full name.
 */
using System;
using FullInspector;
using UnityEngine;


public class NPCData : BalanceObject
{
    public enum NPCGender
    {
        Man,
        Woman
    }

    public enum NPCKind
    {
        Adult,
        Child,
        Animal
    }

    public NPCGender Gender;

    public NPCKind NpcKind;

    public ActionAudio.AudioTags AudioTag;

    public string FirstName;
    public string LastName;

    public Sprite Photo;

    public int Age;
    
    public string Description;
    public string RentDescription;

    public string defaultDialog;

    public string offenceDialog;

    public string ImmuneMessage;

    [InspectorName("Багаж")]
    public InventoryItem[] Items;

    public NPCType Type;

    public Job Job;

    // Компромат
    [InspectorName("Компромат")]
    public InventoryItem[] Сompromising = new InventoryItem[0];

    public InventoryItem[] BlackmailCraftedItems;


    public NPCInterest[] Interests = new NPCInterest[0]; 


    // Static
    static NPCData[] allNpcData;

    public static NPCData[] AllNpcData
    {
        get
        {
            if (allNpcData == null)
            {
                // Scanned once and then served from the cache until the setter clears it.
                allNpcData = Resources.FindObjectsOfTypeAll<NPCData>();
            }

            return allNpcData;
        }
        set
        {
            allNpcData = null;
        }
    }

    private void OnValidate()
    {
        
    }


    public string GetName()
    {
        // Each part is localized on its own and the two are joined with one space.
        return LC.T(FirstName, false) + " " + LC.T(LastName, false);
    }
}
