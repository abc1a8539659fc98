/*
 * A list that raises ChangedEvent (untyped items) and ChangedEventT (typed items) after every
 * change, with the items the change touched: Add/AddRange/Insert raise Insert, Remove/RemoveRange
 * raise Remove (only for items that were there), Clear raises Clear with the items it removed, the
 * indexer setter raises Replace with the new item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ObservableList<T> : IObservableCollection<T>
{
    /// <summary>
    /// Every mutation goes through this list and then through Raise, so handlers always run after
    /// the change and see the list in its new state.
    /// </summary>
    private readonly List<T> m_Items = new List<T>();

    public event Action<ObservableCollectionEvent, object[]> ChangedEvent;

    public event Action<ObservableCollectionEvent, T[]> ChangedEventT;

    public int Count
    {
        get { return m_Items.Count; }
    }

    public T this[int index]
    {
        get { return m_Items[index]; }
        set
        {
            // The old item is overwritten without being reported: Replace carries only the new
            // value, so a listener that needs the old one must keep its own copy.
            m_Items[index] = value;
            Raise(ObservableCollectionEvent.Replace, new[] { value });
        }
    }

    public void Add(T item)
    {
        m_Items.Add(item);
        Raise(ObservableCollectionEvent.Insert, new[] { item });
    }

    public void AddRange(IEnumerable<T> items)
    {
        // The sequence is copied once, so a lazy source is read only a single time. An empty range
        // raises no event.
        T[] added = items.ToArray();
        if (added.Length == 0) return;
        m_Items.AddRange(added);
        Raise(ObservableCollectionEvent.Insert, added);
    }

    public void Insert(int index, T item)
    {
        m_Items.Insert(index, item);
        // The event carries no index, so Insert looks like Add to a listener. ListView copes with
        // this by re-reading the whole collection on every event.
        Raise(ObservableCollectionEvent.Insert, new[] { item });
    }

    public bool Remove(T item)
    {
        if (!m_Items.Remove(item)) return false;
        Raise(ObservableCollectionEvent.Remove, new[] { item });
        return true;
    }

    public void RemoveRange(IEnumerable<T> items)
    {
        // Each argument item removes one occurrence at most. For the list [a, a, b] and items [a,
        // c], one a goes and Remove is raised with [a]. Absent items are left out, and nothing is
        // raised if none were removed.
        T[] removed = items.ToArray().Where(i => m_Items.Remove(i)).ToArray();
        if (removed.Length == 0) return;
        Raise(ObservableCollectionEvent.Remove, removed);
    }

    public void Clear()
    {
        // The snapshot is taken before clearing so that the event can name the removed items. An
        // empty list still raises Clear, with an empty array.
        T[] removed = m_Items.ToArray();
        m_Items.Clear();
        Raise(ObservableCollectionEvent.Clear, removed);
    }

    public bool Contains(T item)
    {
        return m_Items.Contains(item);
    }

    public int IndexOf(T item)
    {
        return m_Items.IndexOf(item);
    }

    public T Find(Predicate<T> match)
    {
        return m_Items.Find(match);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return m_Items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    private void Raise(ObservableCollectionEvent operation, T[] items)
    {
        // Untyped listeners get a fresh object[] with value types boxed, while ChangedEventT gets
        // the caller's own array.
        if (ChangedEvent != null) ChangedEvent(operation, items.Cast<object>().ToArray());
        if (ChangedEventT != null) ChangedEventT(operation, items);
    }
}
