/*
 * An object whose state goes into a save. SaveLoadManager finds every scene MonoBehaviour that
 * implements it, calls OnSave with an empty queue, and stores the queue under HandlerID (normally
 * the object's UniqueId). On load the same queue comes back to OnLoad, which must dequeue exactly
 * what OnSave enqueued, in the same order.
 */
using System.Collections.Generic;

public interface SaveLoadHandler
{
    void OnSave(Queue<object> data);

    void OnLoad(Queue<object> data);

    string HandlerID();
}
