/*
 * Stores stacks of items keyed by their Unity object name in an observable list that list views
 * can bind to through sourceList. Add merges into an existing entry with the same name, or inserts
 * a clone at the front. Remove lowers an entry's count. AddInternal subscribes each stored item's
 * CountChangedEvent to CountChanged, which raises ItemCountChangedEvent and drops the entry once
 * its count reaches zero. OnSave and OnLoad write and read the same queue layout, a count followed
 * by name and count pairs, so the two must stay in step.
 */
using System;
using System.Linq;
using System.Collections.Generic;

public class Inventory<T> : IEnumerable<T> where T : InventoryItemBase
{
    public delegate void InventoryDlegate(T item);

    /// <summary>
    /// These two are public delegate fields rather than events, so outside code can overwrite or
    /// invoke them directly. ItemCountChangedEvent is a true event.
    /// </summary>
    public InventoryDlegate ItemAddedEvent;
    public InventoryDlegate ItemRemovedEvent;
    public event InventoryDlegate ItemCountChangedEvent;

    private ObservableList<T> m_Items = new ObservableList<T>();

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return m_Items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return m_Items.GetEnumerator();
    }

    // Count items
    public int Count { get { return m_Items.Count(); } }

    // Сохранение
    public void OnSave(Queue<object> data)
    {
        // Writing 0 keeps the layout readable: OnLoad then reads an empty inventory.
        if (m_Items == null)
        {
            data.Enqueue(0);
            return;
        }

        // Layout example: stacks "a"×3 and "b"×1 enqueue 2, "a", 3, "b", 1.
        data.Enqueue(m_Items.Count());
        foreach (T i in m_Items)
        {
            data.Enqueue(i.name);
            data.Enqueue(i.count);
        }
    }

    // Загрузка
    public void OnLoad(Queue<object> data)
    {
        // Clear unhooks CountChanged from the old entries before the list is emptied, so the
        // discarded items no longer call back into this inventory.
        Clear();
        int count = (int)data.Dequeue();
        while (count-- > 0)
        {
            // FindItem resolves the saved name to a template item. The template is cloned so its
            // own count stays untouched, and the clone's count is then overwritten with the saved
            // value.
            var item = InventoryItemBase.FindItem((string)data.Dequeue());
            T elem = (T) item.Clone();
            elem.count = (int)data.Dequeue();
            AddInternal(elem);
        }
    }

    public IObservableCollection<T> sourceList { get { return m_Items; } }

    public void Add(T[] _items)
    {
        foreach (T i in _items)
        {
            Add(i);
        }
    }

    public T Add(T item)
    {
        if(item == null)
        {
            UnityEngine.Debug.LogError(string.Empty);
        }
        // On a merge, AddCount raises the entry's CountChangedEvent, which reaches CountChanged
        // and ItemCountChangedEvent before the explicit raise below.
        T it = Find(item.name);
        if (it != null)
        {
            it.AddCount(item.count);
        }
        else
        {
            // A clone is stored, so later count changes never touch the caller's object. The clone
            // keeps item.count, and AddInternal turns a zero count into 1.
            it = (T)item.Clone();
            AddInternal(it);
        }
        if (ItemAddedEvent != null) ItemAddedEvent(it);
        if (ItemCountChangedEvent != null) ItemCountChangedEvent(it);
        return it;
    }

    public T Add(T item, int count)
    {
        // The count argument replaces the item's own count for a new entry and is added to an
        // existing one. Example: Add(x, 0) for a new name stores count 1 after AddInternal.
        T it = Find(item.name);
        if (it != null)
        {
            it.AddCount(count);
        }
        else
        {
            it = (T)item.Clone();
            it.count = count;
            AddInternal(it);
        }
        if (ItemAddedEvent != null) ItemAddedEvent(it);
        if(ItemCountChangedEvent != null) ItemCountChangedEvent(it);
        return it;
    }

    public T Find(string id)
    {
        return m_Items.Find(i => i.name.Equals(id));
    }

    /// <summary>
    /// Returns an array parallel to the input, with null wherever no stored entry shares the name.
    /// </summary>
    public T[] Remove(T[] _items, bool invokeCallback = false)
    {
        var items = new List<T>();
        foreach (var i in _items)
        {
            items.Add(Remove(i, invokeCallback));
        }

        return items.ToArray();
    }

    public T Remove(T item, bool invokeCallback = false)
    {
        T it = Find(item.name);
        if (it != null)
        {
            // Removing the full count drives it to 0, so CountChanged takes the entry out of the
            // list. The returned object is that detached entry with count 0.
            it.RemCount(it.count);
            if(invokeCallback && ItemRemovedEvent != null)
                ItemRemovedEvent(it);
        }
        return it;
    }

    public T Remove(T item, int count, bool invokeCallback = false)
    {
        T it = Find(item.name);
        if (it != null)
        {
            // RemCount clamps at zero. Example: count 3 minus 5 gives 0, and the entry leaves the
            // list.
            it.RemCount(count);
            if (invokeCallback && ItemRemovedEvent != null)
                ItemRemovedEvent(it);
        }
        return it;
    }

    public void Clear()
    {
        foreach(var i in m_Items)
        {
            i.CountChangedEvent -= CountChanged;
        }
        m_Items.Clear();
    }

    /// <summary>
    /// New entries go to index 0, so the newest item is listed first.
    /// </summary>
    private void AddInternal(T item)
    {
        if(item.count == 0)
            item.count = 1;
        m_Items.Insert(0, item);
        item.CountChangedEvent += CountChanged;
    }

    private void RemoveInternal(T item)
    {
        item.CountChangedEvent -= CountChanged;
        m_Items.Remove(item);
    }

    private void CountChanged(InventoryItemBase item)
    {
        // Listeners are notified while the entry is still in the list, so Find can return it. The
        // entry is removed only afterwards.
        if (ItemCountChangedEvent != null) ItemCountChangedEvent(Find(item.name));
        if (item.count == 0) RemoveInternal((T)item);
    }

    public T this[int index]
    {
        get
        {
            return m_Items[index];
        }

        // The setter writes the list slot directly, without AddInternal's subscription or
        // zero-count handling.
        set { m_Items[index]= value; }
    }
}
