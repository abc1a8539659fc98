/*
 * Balance data for one job: its name and id, a timetable of NPC actions, the items it needs, its
 * level, a rent multiplier and sale items each mapped to an integer.
 */
using UnityEngine;
using System.Collections.Generic;


public class Job : BalanceObject 
{
    public string Name;

    public string SreId;

    public NPCAction[] Timetable;

    //Things job requires to work
    public InventoryItem[] Items;

    public int Level;
    public float RentKoefficient = 1.0f;

    public Dictionary<InventoryItemBase, int> SaleItems = new Dictionary<InventoryItemBase, int>();
}
