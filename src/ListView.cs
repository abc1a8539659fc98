/*
 * A list of item views under one parent. SetDataSource binds the list to an observable collection:
 * every item gets a view cloned from m_ItemTemplate, parented as a direct child of the list and
 * placed at the item's position in the source, before the bind callback fills it; after that the
 * list follows the collection's ChangedEvent, adding views for new items and destroying the views
 * of items that left it. With selfRemovingViews the views of items that left are left alone: their
 * owner (GroupedQuestViewsController for the quest lists) removes them. Views destroyed by others
 * are tolerated. A new SetDataSource or Clear destroys every view the list made and drops the old
 * source. Append and CreateItem add views that follow no source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ListView : MonoBehaviour
{
    public GameObject m_ItemTemplate;

    private class Item
    {
        public object data;
        public Component view;
    }

    // Views bound to the source, in source order.
    private readonly List<Item> m_Bound = new List<Item>();
    // Views made by Append and CreateItem.
    private readonly List<Item> m_Unbound = new List<Item>();

    private IObservableCollection m_Source;
    private Action<ObservableCollectionEvent, object[]> m_SourceHandler;
    private bool m_SelfRemovingViews;

    public int Length
    {
        get { return m_Bound.Count(i => i.view != null) + m_Unbound.Count(i => i.view != null); }
    }

    public void SetDataSource<TView, TItem>(IObservableCollection<TItem> source, Action<TView, TItem> bind, bool selfRemovingViews = false) where TView : Component
    {
        Clear();

        m_Source = source;
        m_SelfRemovingViews = selfRemovingViews;
        m_SourceHandler = (operation, items) => Sync(source, bind);
        source.ChangedEvent += m_SourceHandler;

        Sync(source, bind);
    }

    public void Append<TView, TItem>(IEnumerable<TItem> items, Action<TView, TItem> bind) where TView : Component
    {
        foreach (TItem data in items.ToArray())
        {
            TView view = CreateView<TView>(m_ItemTemplate);
            m_Unbound.Add(new Item { data = data, view = view });
            bind(view, data);
        }
    }

    public T CreateItem<T>() where T : Component
    {
        return CreateItem<T>(m_ItemTemplate);
    }

    public T CreateItem<T>(GameObject prefab) where T : Component
    {
        T view = CreateView<T>(prefab);
        m_Unbound.Add(new Item { view = view });
        return view;
    }

    public GameObject CreateItem()
    {
        return CreateItem<Transform>(m_ItemTemplate).gameObject;
    }

    public Component GetItem(object data)
    {
        Item item = m_Bound.Concat(m_Unbound).FirstOrDefault(i => i.view != null && Same(i.data, data));
        return item != null ? item.view : null;
    }

    public void Clear()
    {
        DropSource();

        foreach (Item item in m_Bound.Concat(m_Unbound))
        {
            DestroyView(item.view);
        }
        m_Bound.Clear();
        m_Unbound.Clear();
    }

    void OnDestroy()
    {
        DropSource();
    }

    private void DropSource()
    {
        if (m_Source != null)
        {
            m_Source.ChangedEvent -= m_SourceHandler;
        }
        m_Source = null;
        m_SourceHandler = null;
    }

    // Brings the bound views in line with the source: items still there keep their views, items
    // that left lose theirs, new items get a view placed before the next existing view.
    private void Sync<TView, TItem>(IEnumerable<TItem> source, Action<TView, TItem> bind) where TView : Component
    {
        List<Item> previous = new List<Item>(m_Bound);
        List<Item> added = new List<Item>();
        m_Bound.Clear();

        foreach (TItem data in source.ToArray())
        {
            Item item = previous.FirstOrDefault(i => Same(i.data, data));
            if (item != null)
            {
                previous.Remove(item);
            }
            else
            {
                item = new Item { data = data };
                added.Add(item);
            }
            m_Bound.Add(item);
        }

        foreach (Item gone in previous)
        {
            if (!m_SelfRemovingViews)
            {
                DestroyView(gone.view);
            }
        }

        foreach (Item item in added)
        {
            TView view = CreateView<TView>(m_ItemTemplate);
            item.view = view;

            Item next = m_Bound.Skip(m_Bound.IndexOf(item) + 1).FirstOrDefault(i => i.view != null);
            if (next != null)
            {
                view.transform.SetSiblingIndex(next.view.transform.GetSiblingIndex());
            }
            else
            {
                view.transform.SetAsLastSibling();
            }

            bind(view, (TItem)item.data);
        }
    }

    private T CreateView<T>(GameObject prefab) where T : Component
    {
        GameObject instance = Instantiate(prefab);
        instance.transform.SetParent(transform, false);
        instance.SetActive(true);
        return instance.GetComponent<T>();
    }

    private static void DestroyView(Component view)
    {
        if (view != null)
        {
            view.gameObject.SetActive(false);
            Destroy(view.gameObject);
        }
    }

    private static bool Same(object a, object b)
    {
        return ReferenceEquals(a, b) || (a != null && a.GetType().IsValueType && a.Equals(b));
    }
}
