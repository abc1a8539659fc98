// Stand-in for the Unity engine (UnityEngine): the frame loop, the registry of live objects, message dispatch,
// coroutines, Invoke and end-of-frame destruction. The host and tests drive it through Engine.Step / Engine.Reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        const int MaxFixedStepsPerFrame = 8;

        static readonly LinkedList<Object> s_Objects = new LinkedList<Object>();
        static readonly Dictionary<Object, LinkedListNode<Object>> s_ObjectNodes = new Dictionary<Object, LinkedListNode<Object>>(ReferenceEqualityComparer.Instance);
        static readonly LinkedList<MonoBehaviour> s_Behaviours = new LinkedList<MonoBehaviour>();
        static readonly Dictionary<MonoBehaviour, LinkedListNode<MonoBehaviour>> s_BehaviourNodes = new Dictionary<MonoBehaviour, LinkedListNode<MonoBehaviour>>(ReferenceEqualityComparer.Instance);
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeCall> s_Invokes = new List<InvokeCall>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<Type> s_EngineBases = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject)
        };

        static bool s_InFrame, s_InEndOfFrame, s_QuitPending;
        static double s_FixedAccumulator;

        sealed class InvokeCall
        {
            public MonoBehaviour owner;
            public string method;
            public double time;
            public double repeat;
            public bool cancelled;
        }

        // ---------------- public API for the host and tests ----------------

        // True once Application.Quit was called; Step does nothing more until Reset.
        public static bool QuitRequested { get; private set; }

        // Runs one frame of deltaTime (unscaled) seconds.
        public static void Step(float deltaTime)
        {
            if (QuitRequested) return;
            if (deltaTime < 0f || float.IsNaN(deltaTime)) deltaTime = 0f;
            s_InFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                Input.BeginFrame();
                SceneManager.ProcessPending();
                BuiltinSystems.FrameStart();
                RunStarts();

                s_FixedAccumulator += Time.deltaTime;
                int steps = 0;
                while (Time.fixedDeltaTime > 0f && s_FixedAccumulator >= Time.fixedDeltaTime && steps < MaxFixedStepsPerFrame)
                {
                    s_FixedAccumulator -= Time.fixedDeltaTime;
                    steps++;
                    Time.s_InFixedUpdate = true;
                    try
                    {
                        CallAll("FixedUpdate");
                        Safe(BuiltinSystems.FixedStep);
                    }
                    finally { Time.s_InFixedUpdate = false; }
                }
                // Unity sets no fixed count of FixedUpdate calls per frame; it limits catch-up
                // through Time.maximumDeltaTime. Here, once eight fixed steps have run in a frame,
                // any time still left in the accumulator is dropped. For example, with
                // fixedDeltaTime 0.02 and a 0.5 s frame, eight steps run and the remaining 0.34 s
                // is lost.
                if (steps == MaxFixedStepsPerFrame) s_FixedAccumulator = 0;

                RunStarts();
                CallAll("Update");
                Safe(BuiltinSystems.FrameStep);
                ResumeCoroutines(WaitKind.Frame);
                RunInvokes();
                CallAll("LateUpdate");
                foreach (Event e in BuiltinSystems.GuiEvents(Input.PressedThisFrame()))
                {
                    Event.current = e;
                    CallAll("OnGUI");
                }
                Event.current = new Event { type = EventType.Layout };
                s_InEndOfFrame = true;
                ResumeCoroutines(WaitKind.EndOfFrame);
                s_InEndOfFrame = false;
                ProcessDestroys();
            }
            finally
            {
                s_InFrame = false;
                s_InEndOfFrame = false;
            }
            if (s_QuitPending) FinishQuit();
        }

        // Forgets every object, scene, scene builder, coroutine, timer and input state (for tests).
        // Objects alive before the reset count as destroyed afterwards (== null), without messages.
        public static void Reset()
        {
            lock (s_Objects)
            {
                foreach (Object o in s_Objects) o.m_Destroyed = true;
                s_Objects.Clear();
                s_ObjectNodes.Clear();
                s_Behaviours.Clear();
                s_BehaviourNodes.Clear();
            }
            s_PendingStart.Clear();
            s_PendingDestroy.Clear();
            foreach (Coroutine c in s_Coroutines) c.m_Done = true;
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_InFrame = s_InEndOfFrame = s_QuitPending = false;
            s_FixedAccumulator = 0;
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Random.Reset();
            Screen.Reset();
            Resources.Reset();
            BuiltinSystems.Reset();
            SceneManager.Reset();
        }

        // A prefab: a GameObject that lives outside every scene (scene invalid, no messages, not found by
        // FindObjectOfType) until Instantiate clones it into the scene. With a parent, a child of that prefab.
        public static GameObject CreatePrefab(string name, Transform parent = null)
        {
            var go = new GameObject(name, true);
            if (parent != null) go.transform.LinkParent(parent);
            else go.m_IsAssetRoot = true;
            return go;
        }

        // ---------------- registry ----------------

        internal static void Register(Object o)
        {
            lock (s_Objects)
            {
                if (s_ObjectNodes.ContainsKey(o)) return;
                s_ObjectNodes[o] = s_Objects.AddLast(o);
                if (o is MonoBehaviour mb && !s_BehaviourNodes.ContainsKey(mb)) s_BehaviourNodes[mb] = s_Behaviours.AddLast(mb);
            }
        }

        internal static void AttachComponent(GameObject go, Component c)
        {
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (c is Transform t && (object)go.m_Transform == null) go.m_Transform = t;
            Register(c);
        }

        static void Unregister(Object o)
        {
            lock (s_Objects)
            {
                if (s_ObjectNodes.TryGetValue(o, out var node)) { s_Objects.Remove(node); s_ObjectNodes.Remove(o); }
                if (o is MonoBehaviour mb && s_BehaviourNodes.TryGetValue(mb, out var bnode)) { s_Behaviours.Remove(bnode); s_BehaviourNodes.Remove(mb); }
            }
        }

        // A snapshot of every live object in creation order.
        internal static Object[] LiveObjects()
        {
            lock (s_Objects)
            {
                var a = new Object[s_Objects.Count];
                s_Objects.CopyTo(a, 0);
                return a;
            }
        }

        static MonoBehaviour[] LiveBehaviours()
        {
            lock (s_Objects)
            {
                var a = new MonoBehaviour[s_Behaviours.Count];
                s_Behaviours.CopyTo(a, 0);
                return a;
            }
        }

        internal static bool IsFindable(Object o)
        {
            if (o is GameObject g) return !g.IsAsset && g.activeInHierarchy;
            if (o is Component c) return (object)c.m_GameObject != null && !c.m_GameObject.IsAsset && c.m_GameObject.activeInHierarchy;
            return true;
        }

        internal static void Forget(Object o) { MarkDestroyed(o); }

        static void MarkDestroyed(Object o)
        {
            o.m_Destroyed = true;
            Unregister(o);
        }

        // ---------------- messages ----------------

        internal static bool IsEngineBase(Type t) { return s_EngineBases.Contains(t); }

        // The most-derived declaration of a parameterless method with that name (a subclass's method hides the base's).
        internal static MethodInfo FindMessage(Type type, string name)
        {
            var key = (type, name);
            if (s_Messages.TryGetValue(key, out var cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool any = false;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    any = true;
                    if (m.GetParameters().Length == 0 && !m.ContainsGenericParameters && !m.IsAbstract) found = m;
                }
                if (any) break;
            }
            s_Messages[key] = found;
            return found;
        }

        internal static object Send(Object target, string message)
        {
            MethodInfo m = FindMessage(target.GetType(), message);
            return m == null ? null : InvokeSafe(target, m, null);
        }

        internal static void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static object InvokeSafe(Object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception e) { Debug.LogException(e, target); return null; }
        }

        // SendMessage / BroadcastMessage: the most-derived method of that name taking the argument (or none).
        internal static bool SendMessageTo(MonoBehaviour target, string name, object value)
        {
            for (Type t = target.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                MethodInfo none = null, one = null;
                bool any = false;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.ContainsGenericParameters) continue;
                    any = true;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) none = m;
                    else if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType || Nullable.GetUnderlyingType(ps[0].ParameterType) != null
                                                               : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
                }
                if (!any) continue;
                if (one != null) { InvokeSafe(target, one, new[] { value }); return true; }
                if (none != null) { InvokeSafe(target, none, null); return true; }
                return false;
            }
            return false;
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in LiveBehaviours())
            {
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnableCalled) continue;
                MethodInfo m = FindMessage(mb.GetType(), message);
                if (m != null) InvokeSafe(mb, m, null);
            }
        }

        // ---------------- activation ----------------

        internal static bool IsDeferred(GameObject go) { return go.IsAsset || SceneManager.IsDeferred(go); }

        // Called when go may have become active in the hierarchy: Awake (once) and OnEnable for its behaviours.
        internal static void ActivateTree(GameObject go)
        {
            if (go.m_Destroyed || !go.activeInHierarchy || IsDeferred(go)) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_Destroyed) ActivateBehaviour(mb);
                if (go.m_Destroyed || !go.activeInHierarchy) return;
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) ActivateTree(child.m_GameObject);
        }

        internal static void ActivateBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, "Awake");
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
            }
            if (mb.m_Enabled && !mb.m_EnableCalled)
            {
                mb.m_EnableCalled = true;
                Send(mb, "OnEnable");
                if (!mb.m_Started && !mb.m_StartQueued)
                {
                    mb.m_StartQueued = true;
                    s_PendingStart.Add(mb);
                }
            }
        }

        // Called after go stopped being active in the hierarchy: OnDisable, coroutines stop.
        internal static void DeactivateTree(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    DisableBehaviour(mb);
                    StopAllCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform.m_Children.ToArray()) DeactivateTree(child.m_GameObject);
        }

        internal static void DisableBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_EnableCalled) return;
            mb.m_EnableCalled = false;
            Send(mb, "OnDisable");
        }

        internal static void InitScriptableObject(ScriptableObject so)
        {
            if (so.m_Awoken) return;
            so.m_Awoken = true;
            Send(so, "Awake");
            so.m_EnableCalled = true;
            Send(so, "OnEnable");
        }

        static void RunStarts()
        {
            while (s_PendingStart.Count > 0)
            {
                MonoBehaviour[] batch = s_PendingStart.ToArray();
                s_PendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_EnableCalled) continue;
                    mb.m_Started = true;
                    if (Send(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, null);
                }
            }
        }

        // ---------------- destruction ----------------

        internal static void QueueDestroy(Object o, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(o, Time.s_Time + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object o)
        {
            if (o == null) return;
            switch (o)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    if (so.m_EnableCalled) { so.m_EnableCalled = false; Send(so, "OnDisable"); }
                    if (so.m_Awoken) Send(so, "OnDestroy");
                    MarkDestroyed(so);
                    break;
                default:
                    MarkDestroyed(o);
                    break;
            }
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.m_Children) CollectTree(child.m_GameObject, into);
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed || go.m_Destroying) return;
            var all = new List<GameObject>();
            CollectTree(go, all);
            foreach (GameObject g in all) g.m_Destroying = true;
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) DisableBehaviour(mb);
            foreach (GameObject g in all)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed) Send(mb, "OnDestroy");
            go.transform.UnlinkParent();
            SceneManager.RemoveRoot(go);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    if (c is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); }
                    MarkDestroyed(c);
                }
                MarkDestroyed(g);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                DisableBehaviour(mb);
                if (mb.m_Awoken) Send(mb, "OnDestroy");
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
            }
            c.m_GameObject?.m_Components.RemoveAll(x => ReferenceEquals(x, c));
            MarkDestroyed(c);
        }

        static void ProcessDestroys()
        {
            for (int round = 0; round < 100 && s_PendingDestroy.Count > 0; round++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_PendingDestroy.Count; i++)
                {
                    if (s_PendingDestroy[i].Value <= Time.s_Time)
                    {
                        due.Add(s_PendingDestroy[i].Key);
                        s_PendingDestroy.RemoveAt(i--);
                    }
                }
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        // ---------------- quit ----------------

        internal static void RequestQuit()
        {
            s_QuitPending = true;
            if (!s_InFrame) FinishQuit();
        }

        static void FinishQuit()
        {
            s_QuitPending = false;
            if (QuitRequested) return;
            foreach (MonoBehaviour mb in LiveBehaviours())
                if (!mb.m_Destroyed && mb.m_Awoken) Send(mb, "OnApplicationQuit");
            QuitRequested = true;
        }

        // ---------------- coroutines ----------------

        internal enum WaitKind { Frame, Seconds, EndOfFrame, Custom, Async, Coroutine }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.m_Done)
            {
                if (c.m_Stack.Count == 0)
                {
                    c.m_Done = true;
                    ResumeWaiters(c);
                    return;
                }
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e, c.m_Owner);
                    c.m_Done = true;
                    return;
                }
                if (c.m_Done) return;
                if (!moved) { c.m_Stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { c.m_Stack.Push(nested); continue; }
                SetWait(c, y);
                return;
            }
        }

        // A coroutine that yielded another one goes on as soon as that one ends.
        static void ResumeWaiters(Coroutine finished)
        {
            foreach (Coroutine w in s_Coroutines.ToArray())
                if (!w.m_Done && w.m_Wait == WaitKind.Coroutine && ReferenceEquals(w.m_WaitObject, finished)
                    && !w.m_Owner.m_Destroyed && w.m_Owner.m_GameObject.activeInHierarchy)
                    Advance(w);
        }

        static void SetWait(Coroutine c, object y)
        {
            c.m_WaitObject = y;
            c.m_Frame = Time.frameCount;
            switch (y)
            {
                case WaitForSeconds w:
                    c.m_Wait = WaitKind.Seconds;
                    c.m_Until = Time.s_Time + w.m_Seconds;
                    break;
                case WaitForEndOfFrame _:
                    c.m_Wait = WaitKind.EndOfFrame;
                    c.m_Frame = s_InFrame && !s_InEndOfFrame ? Time.frameCount : Time.frameCount + 1;
                    break;
                case CustomYieldInstruction _:
                    c.m_Wait = WaitKind.Custom;
                    break;
                case AsyncOperation _:
                    c.m_Wait = WaitKind.Async;
                    break;
                case Coroutine _:
                    c.m_Wait = WaitKind.Coroutine;
                    break;
                default:
                    c.m_Wait = WaitKind.Frame;
                    break;
            }
        }

        static bool IsReady(Coroutine c, WaitKind pass)
        {
            switch (c.m_Wait)
            {
                case WaitKind.EndOfFrame: return pass == WaitKind.EndOfFrame && Time.frameCount >= c.m_Frame;
            }
            if (pass != WaitKind.Frame) return false;
            switch (c.m_Wait)
            {
                case WaitKind.Frame: return Time.frameCount > c.m_Frame;
                case WaitKind.Seconds: return Time.frameCount > c.m_Frame && Time.s_Time >= c.m_Until;
                case WaitKind.Custom: return Time.frameCount > c.m_Frame && !((CustomYieldInstruction)c.m_WaitObject).keepWaiting;
                case WaitKind.Async: return Time.frameCount > c.m_Frame && ((AsyncOperation)c.m_WaitObject).isDone;
                case WaitKind.Coroutine: return ((Coroutine)c.m_WaitObject).m_Done;
            }
            return false;
        }

        static void ResumeCoroutines(WaitKind pass)
        {
            if (s_Coroutines.Count == 0) return;
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { c.m_Done = true; continue; }
                if (IsReady(c, pass)) Advance(c);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in s_Coroutines)
                if (ReferenceEquals(c.m_Owner, owner) && match(c)) c.m_Done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour owner) { StopCoroutine(owner, c => true); }

        // ---------------- Invoke ----------------

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            // With a repeat of zero or less the call stays one-shot: RunInvokes cancels it after
            // it fires once, so InvokeRepeating with such a rate acts like Invoke here. Unity
            // instead throws for a repeat rate that small.
            s_Invokes.Add(new InvokeCall { owner = owner, method = method, time = Time.s_Time + Math.Max(0f, time), repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeCall i in s_Invokes)
                if (ReferenceEquals(i.owner, owner) && (method == null || i.method == method)) i.cancelled = true;
            s_Invokes.RemoveAll(i => i.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeCall i in s_Invokes)
                if (!i.cancelled && ReferenceEquals(i.owner, owner) && (method == null || i.method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            if (s_Invokes.Count == 0) return;
            foreach (InvokeCall i in s_Invokes.ToArray())
            {
                if (i.cancelled) continue;
                if (i.owner.m_Destroyed) { i.cancelled = true; continue; }
                if (i.time > Time.s_Time) continue;
                if (i.repeat > 0) i.time += i.repeat;
                else i.cancelled = true;
                MethodInfo m = FindMessage(i.owner.GetType(), i.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else InvokeSafe(i.owner, m, null);
            }
            s_Invokes.RemoveAll(i => i.cancelled);
        }
    }
}
