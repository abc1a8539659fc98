// Stand-in for the Unity engine (UnityEngine navigation, in namespace UnityEngine as the game's Unity version has it):
// the whole world is walkable and every path is the straight line to its end; agents move along it each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct OffMeshLinkData
    {
        public Vector3 endPos { get; set; }
    }

    public sealed class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Every point lies on the navigation surface.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { sourcePosition, targetPosition };
            path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> s_Moving = new List<NavMeshAgent>();

        [NonSerialized] NavMeshPath m_Path = new NavMeshPath();
        [NonSerialized] Vector3 m_Destination;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] bool m_HasPath, m_VelocitySet, m_DestinationSet;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        bool isStopped { get; set; }
        public bool pathPending => false;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => new OffMeshLinkData();
        public bool hasPath => m_HasPath;

        public Vector3 destination
        {
            get => m_DestinationSet ? m_Destination : transform.position;
            set => SetDestination(value);
        }

        // Remaining length of the straight path; 0 with no path (so right after a Warp it is within stoppingDistance).
        public float remainingDistance => m_HasPath ? Vector3.Distance(transform.position, m_Destination) : 0f;

        public Vector3 velocity
        {
            get => m_Velocity;
            set { m_Velocity = value; m_VelocitySet = true; Track(); }
        }

        public NavMeshPath path
        {
            get
            {
                if (m_Path == null) m_Path = new NavMeshPath();
                m_Path.corners = m_HasPath ? new[] { transform.position, m_Destination } : new Vector3[0];
                m_Path.status = NavMeshPathStatus.PathComplete;
                return m_Path;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            m_Destination = target;
            m_DestinationSet = true;
            m_HasPath = true;
            Track();
            return true;
        }

        public void ResetPath() { m_HasPath = false; m_Velocity = Vector3.zero; }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        public void Stop() => isStopped = true;
        public void Resume() => isStopped = false;
        public void CompleteOffMeshLink() { }

        void Track() { if (!s_Moving.Contains(this)) s_Moving.Add(this); }

        // Called by the loop once a frame after Update: moves every agent that has a path or a velocity set. An agent
        // that was disabled or deactivated meanwhile loses its path, as in Unity.
        internal static void StepAll()
        {
            foreach (NavMeshAgent a in s_Moving.ToArray())
            {
                if (a == null) { s_Moving.Remove(a); continue; }
                if (!a.isActiveAndEnabled) { a.ResetPath(); a.m_VelocitySet = false; s_Moving.Remove(a); continue; }
                a.Step();
                if (!a.m_HasPath && !a.m_VelocitySet && a.m_Velocity == Vector3.zero) s_Moving.Remove(a);
            }
        }

        internal static void ResetAll() => s_Moving.Clear();

        // Straight towards the destination at `speed` (scaled time) until within stoppingDistance; the path ends there.
        // With no path, a velocity set from outside moves the agent for this frame only.
        void Step()
        {
            float dt = Time.deltaTime;
            if (!m_HasPath)
            {
                if (m_VelocitySet && !isStopped) transform.position += m_Velocity * dt;
                else m_Velocity = Vector3.zero;
                m_VelocitySet = false;
                return;
            }
            m_VelocitySet = false;
            if (isStopped) { m_Velocity = Vector3.zero; return; }
            Vector3 pos = transform.position;
            Vector3 to = m_Destination - pos;
            float left = to.magnitude;
            if (left <= stoppingDistance || left < 1e-4f)
            {
                m_Velocity = Vector3.zero;
                m_HasPath = false;
                return;
            }
            float step = speed * dt;
            if (step >= left - stoppingDistance)
            {
                float move = stoppingDistance > 0f ? left - stoppingDistance : left;
                transform.position = pos + to / left * move;
                m_Velocity = Vector3.zero;
                m_HasPath = false;
                return;
            }
            m_Velocity = to / left * speed;
            transform.position = pos + m_Velocity * dt;
        }
    }
}
