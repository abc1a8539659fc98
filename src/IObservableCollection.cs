/*
 * A collection that reports every change: ChangedEvent gets the kind of change and the items it
 * touched. The generic form adds typed enumeration, so LINQ and ListView.SetDataSource work on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public interface IObservableCollection : IEnumerable
{
    event Action<ObservableCollectionEvent, object[]> ChangedEvent;
}

public interface IObservableCollection<T> : IObservableCollection, IEnumerable<T>
{
}
