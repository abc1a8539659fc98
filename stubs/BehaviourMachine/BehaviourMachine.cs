// Stand-in for BehaviourMachine: states are MonoBehaviours on the state machine's GameObject; the enabled state is
// the current one. SendEvent follows the current state's transition for that event at once: it disables the state
// and enables the destination; an event the state has no transition for goes up to its machine, when that machine
// is itself a state of a bigger one. Event ids by name live in the blackboard (fsmEvents).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviourMachine
{
    public enum StateColor { Grey, Blue, Yellow }

    [Serializable]
    public class FsmEvent
    {
        public int id;
        public string name;
    }

    [Serializable]
    public class FsmTransition
    {
        public int eventID;
        public InternalStateBehaviour destination;
    }

    public class InternalBlackboard : MonoBehaviour
    {
        [SerializeField] private FsmEvent[] m_FsmEvents = new FsmEvent[0];

        public FsmEvent[] fsmEvents
        {
            get { return m_FsmEvents; }
            set { m_FsmEvents = value ?? new FsmEvent[0]; }
        }
    }

    public class Blackboard : InternalBlackboard { }

    public class GlobalBlackboard : InternalBlackboard
    {
        public const int FINISHED = 1;
    }

    public abstract class InternalStateBehaviour : MonoBehaviour
    {
        [SerializeField] private string m_StateName;
        [SerializeField] private StateColor m_Color;
        [SerializeField] private FsmTransition[] m_Transitions = new FsmTransition[0];

        public string stateName
        {
            get { return string.IsNullOrEmpty(m_StateName) ? GetType().Name : m_StateName; }
            set { m_StateName = value; }
        }

        public string fullStateName
        {
            get
            {
                ParentBehaviour p = parent;
                return p != null ? p.fullStateName + "." + stateName : stateName;
            }
        }

        public StateColor color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public FsmTransition[] transitions
        {
            get { return m_Transitions; }
        }

        // The machine this state belongs to: one on the same GameObject, else (and for machines) one above it.
        public ParentBehaviour parent
        {
            get
            {
                if (!(this is ParentBehaviour))
                {
                    ParentBehaviour own = GetComponent<ParentBehaviour>();
                    if (own != null) return own;
                }
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    ParentBehaviour p = t.GetComponent<ParentBehaviour>();
                    if (p != null) return p;
                }
                return null;
            }
        }

        public StateMachine fsm
        {
            get { return parent as StateMachine; }
        }

        // The nearest blackboard on this GameObject or above; the root machine gets one when there is none.
        public InternalBlackboard blackboard
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    InternalBlackboard b = t.GetComponent<InternalBlackboard>();
                    if (b != null) return b;
                }
                InternalStateBehaviour root = this;
                while (root.parent != null) root = root.parent;
                return root.gameObject.AddComponent<Blackboard>();
            }
        }

        public FsmTransition AddTransition(int eventID)
        {
            var transition = new FsmTransition { eventID = eventID };
            Array.Resize(ref m_Transitions, m_Transitions.Length + 1);
            m_Transitions[m_Transitions.Length - 1] = transition;
            return transition;
        }

        public void RemoveTransition(FsmTransition transition)
        {
            int index = Array.IndexOf(m_Transitions, transition);
            if (index >= 0) RemoveTransitionAt(index);
        }

        public void RemoveTransitionAt(int index)
        {
            var list = new List<FsmTransition>(m_Transitions);
            list.RemoveAt(index);
            m_Transitions = list.ToArray();
        }

        public bool SendEvent(int eventID)
        {
            if (!enabled) return false;
            foreach (FsmTransition t in m_Transitions)
            {
                if (t == null || t.eventID != eventID || t.destination == null) continue;
                enabled = false;
                t.destination.enabled = true;
                return true;
            }
            ParentBehaviour p = parent;
            return p != null && p.parent != null && p.SendEvent(eventID);
        }

        public virtual void OnValidate() { }
    }

    public abstract class ParentBehaviour : InternalStateBehaviour { }

    public class StateMachine : ParentBehaviour { }

    public class StateBehaviour : InternalStateBehaviour { }
}
