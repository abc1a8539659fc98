/*
 * Definition of one NPC type: its id, its mood, patriotism and loyalty ranges as Vector2 values,
 * and the items tied to it.
 */
using UnityEngine;

public class NPCType
{
    public enum NPCTypes
    {
        None,
        Sanguine,
        Phlegmatic,
        Holeric,
        Melancholic
    }

    public NPCTypes Id;

    public Vector2 MoodRange;
    public Vector2 PatriotismRange;
    public Vector2 LoyaltyRange;

    public InventoryItem[] Items;
}
