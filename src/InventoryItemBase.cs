/*
 * Abstract base for every item type, holding shop pricing, display data and a runtime stack count
 * that is kept out of serialization. Count changes go through AddCount and RemCount, which raise
 * CountChangedEvent; Inventory listens to that event. Copies are made with Unity's Instantiate,
 * and items are identified by their object name, both in Compare and in FindItem.
 */
using System;
using System.Linq;
using UnityEngine;
using FullInspector;

public abstract class InventoryItemBase : BalanceObject
{
    /// <summary>
    /// These are the values returned by GetPresentReaction.
    /// </summary>
    public const int ReactionNone = 0;//no gift has been given
    public const int ReactionAccept = 1;//accept gift
    public const int ReactionJoy = 2;//joy, quest can be completed

    public enum CurrencyInShop
    {
        Money = 0,
        StatePoints = 1
    }

    public string Name;
    public CurrencyInShop Currency;
    public int Price;
    public int StatePointsPrice;
	public float LoyalityEffect;
    public string Description;
    public Sprite Preview;
    public Sprite icon { get; protected set; }

    public event Action<InventoryItemBase> CountChangedEvent;

    /// <summary>
    /// Instantiate does not bring this value over, which is why Clone&lt;T&gt; copies it by hand.
    /// </summary>
    [NotSerialized]
    public int count { get; set; }

    public bool IgnoreSteal;

	/// <summary>
	/// Has no clamp, so a negative c lowers the count. The event fires after the new value is
	/// stored, and the method returns that value.
	/// </summary>
	public int AddCount(int c)
	{
        int temp;
		count = temp = count + c;
        if (CountChangedEvent != null) CountChangedEvent(this);
		return temp;
	}

	public int RemCount(int c)
	{
	    // Clamps at zero, so a count of 2 with RemCount(5) gives 0. The event fires even when the
	    // count was already 0.
	    int temp = count = Mathf.Max(0, count - c);
        if (CountChangedEvent != null) CountChangedEvent(this);
		return temp;
	}

    public virtual void Present(Npc npc)
    {

    }

    public virtual int GetPresentReaction(Npc npc)
    {
        return ReactionNone;
    }

    public abstract InventoryItemBase Clone();
    protected T Clone<T>() where T : InventoryItemBase
    {
        // Instantiate gives the copy a name with a "(Clone)" suffix, so the name is restored to
        // keep name-based lookups such as Inventory.Find and Compare matching. Icon has a
        // protected setter and count is not serialized, so both are set here.
        var product = Instantiate<T>((T)this);
        product.name = name;
        product.icon = icon;
        product.count = count;
        return product;
    }

    public bool Compare(InventoryItemBase item)
    {
        return item != null && name.Equals(item.name);
    }

    public static InventoryItemBase FindItem(string name)
    {
        // Resources.FindObjectsOfTypeAll also returns loaded assets and inactive objects. If none
        // matches, the name is tried as a Resources path. The result is null when both searches
        // fail.
        var item = Resources.FindObjectsOfTypeAll<InventoryItemBase>().FirstOrDefault(i => i.name.Equals(name));
        if (!item)
        {
            item = Resources.Load<InventoryItemBase>(name);
        }
        return item;
    }

    public virtual bool NeedForDossier(Npc[] npcs)
    {
        return false;
    }
}
