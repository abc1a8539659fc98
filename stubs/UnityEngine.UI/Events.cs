// Stand-in for the Unity engine's event types (UnityEngine.Events): listeners kept in lists, Invoke really calls them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Persistent listeners stand for the ones a scene sets up in the editor: they survive RemoveAllListeners,
    // are counted by GetPersistentEventCount and run before the runtime listeners. Instantiate copies them (not the
    // runtime ones); a call whose target is an object of the copied hierarchy then runs on the clone's object.
    // The delegate itself sits in a table and the call keeps its index, since Instantiate does not copy delegates.
    [Serializable]
    public abstract class UnityEventBase
    {
        [Serializable]
        private class PersistentCall
        {
            public Object target;
            public int call;
        }

        private static readonly List<Delegate> s_PersistentDelegates = new List<Delegate>();

        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] private List<Delegate> m_Calls = new List<Delegate>();

        public int GetPersistentEventCount() { return Persistent.Count; }

        public void RemoveAllListeners() { Calls.Clear(); }

        protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }

        protected void AddPersistentCall(Delegate call)
        {
            if (call == null) return;
            lock (s_PersistentDelegates)
            {
                s_PersistentDelegates.Add(call);
                Persistent.Add(new PersistentCall { target = call.Target as Object, call = s_PersistentDelegates.Count - 1 });
            }
        }

        // Removes every runtime call to the same method on the same target.
        protected void RemoveCall(Delegate call) { Calls.RemoveAll(c => c.Equals(call)); }

        // Null-safe, for events made without running their initializers (deserialized ones).
        private List<Delegate> Calls { get { return m_Calls ?? (m_Calls = new List<Delegate>()); } }
        private List<PersistentCall> Persistent { get { return m_PersistentCalls ?? (m_PersistentCalls = new List<PersistentCall>()); } }

        // A snapshot, so listeners may add or remove listeners while the event runs. Calls whose target is a
        // destroyed object are skipped, as Unity does.
        protected Delegate[] Snapshot()
        {
            List<Delegate> all = new List<Delegate>();
            foreach (PersistentCall pc in Persistent)
            {
                Delegate d;
                lock (s_PersistentDelegates) d = s_PersistentDelegates[pc.call];
                if (!ReferenceEquals(pc.target, null) && !ReferenceEquals(pc.target, d.Target))
                    d = Delegate.CreateDelegate(d.GetType(), pc.target, d.Method);
                all.Add(d);
            }
            all.AddRange(Calls);
            all.RemoveAll(d => d.Target is Object o && o == null);
            return all.ToArray();
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }

        public void Invoke()
        {
            foreach (Delegate d in Snapshot()) ((UnityAction)d)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void AddPersistentListener(UnityAction<T0> call) { AddPersistentCall(call); }
        // A scene may also bind a method without the argument.
        public void AddPersistentListener(UnityAction call) { AddPersistentCall(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
                if (d is UnityAction<T0> call) call(arg0); else ((UnityAction)d)();
        }
    }
}
