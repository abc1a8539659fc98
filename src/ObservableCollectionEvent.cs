/*
 * Kind of change an observable collection reports with its ChangedEvent: items inserted (Add and
 * Insert), removed, all cleared (with the items that were in it), or one item replaced through the
 * indexer (with the new item).
 */
public enum ObservableCollectionEvent
{
    Insert,
    Remove,
    Clear,
    Replace
}
