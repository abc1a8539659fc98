/*
 * Drives the police car in to a stop point and back out, running a callback on arrival. RaceIn
 * shows the car at the start point and heads for the stop. RaceOut heads for the end point and
 * hides the car once the callback has run. Update watches the nav agent, fires the stored callback
 * once on arrival, then disables the agent until the next race.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PoliceCar: MonoBehaviour {
  public Animator m_Animator;

  public Transform m_StartWayPoint;
  public Transform m_StopWayPoint;
  public Transform m_EndWayPoint;

  private NavMeshAgent m_NavAgent;

  private Transform m_CurrentWaypoint;

  private Action m_Callback;

  private bool m_Force;

  List<Npc> m_Prisoners = new List<Npc>();

  void Start () {
    m_NavAgent = GetComponent<NavMeshAgent>();
    m_Animator.gameObject.SetActive(false);
  }

  public void AddPrisoners(Npc[] npcs) {
    m_Prisoners.AddRange(npcs);
  }

  public int prisonersCount {
    get { return m_Prisoners.Count; }
  }


  public void RaceIn(Action action, bool force = false) {
    m_Animator.gameObject.SetActive(true);

    transform.position = m_StartWayPoint.position;
    Race(action, m_StopWayPoint, force);
  }

  public void RaceOut(Action action) {
    Race(() => {
      action();
      m_Animator.gameObject.SetActive(false);
    }, m_EndWayPoint);

    // Prisoners are cleared as soon as the car sets off, not on arrival.
    m_Prisoners.Clear();
  }

  private void Race(Action action, Transform wayPoint, bool force = false) {
    m_NavAgent.enabled = true;
    m_Callback = action;
    m_CurrentWaypoint = wayPoint;
    m_Force = force;

    // A forced race warps to the waypoint and skips both animator triggers. A normal race fires
    // "next" when leaving and again on arrival.
    if (m_Force) {
      m_NavAgent.Warp(wayPoint.position);
    } else {
      m_NavAgent.SetDestination(wayPoint.position);
      m_Animator.SetTrigger("next");
    }
  }

  void Update () {
    if (m_CurrentWaypoint != null) {
      if (!m_NavAgent.pathPending && m_NavAgent.remainingDistance <= m_NavAgent.stoppingDistance) {
        m_CurrentWaypoint = null;

        if (m_Callback != null) {
          m_Callback();
          m_Callback = null;

          m_NavAgent.enabled = false;

          if (!m_Force) {
            m_Animator.SetTrigger("next");
          }
        }
      }
    }
  }

  void OnTriggerEnter(Collider other) {
  }
}
