// Stand-in for the Unity engine (UnityEngine): coroutine handles, yield instructions and AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // A bare YieldInstruction resumes the next frame.
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_MethodName;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done;
        internal Engine.WaitKind m_Wait;
        internal object m_WaitObject;
        internal int m_Frame;
        internal double m_Until;

        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly double m_Until;
        public WaitForSecondsRealtime(float time) { m_Until = Time.s_Realtime + time; }
        public override bool keepWaiting { get { return Time.s_Realtime < m_Until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return !m_Predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting { get { return m_Predicate(); } }
    }

    /// <summary>
    /// Unlike Unity's AsyncOperation, this class has no completed event and no
    /// allowSceneActivation; isDone and progress change only through Complete.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
        }
    }
}
