/*
 * Runs a police call that arrests one tenant and then has the cop follow them out. OnRun pauses
 * the tenant and flags the arrest, opens the flat's door, resumes the tenant and forces the arrest
 * action on the cop. That action's callback switches Update from door handling to escorting. The
 * escort ends, and the call completes, once the tenant is no longer a settler. Only the tenant's
 * data name is saved; loading finds the tenant by that name and rebuilds everything else through
 * Init.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PoliceArrestOnly : PoliceCall {
  /// <summary>
  /// Seconds between path refreshes while escorting. At 60 fps a deltaTime of about 0.0167 drops it
  /// below zero in one frame, so the cop retargets every second frame.
  /// </summary>
  private static float ESCORT_UPDATE_DELAY = 0.01f;
  private static float ESCORT_EPSILON = 1.0f;

  private Npc m_Npc;
  private NPCAction m_Arrest;

  private bool m_Escort;

  private NavMeshAgent m_NpcAgent;
  private NavMeshAgent m_CopAgent;
  private float m_NpcSpeed;
  private float m_CopSpeed;

  private float m_EscortUpdateDelay;

  public PoliceArrestOnly() {} // Used by deserializer
  public PoliceArrestOnly(Npc npc) {
    Init(npc);
  }

  private void Init(Npc npc) {
    m_Npc = npc;
    m_Arrest = BehaviourSingleton<Police>.instance.CopArrestOnlyAction;

    m_Escort = false;

    m_NpcAgent = m_Npc.GetComponent<NavMeshAgent>();
    m_NpcSpeed = m_NpcAgent.speed;
    m_EscortUpdateDelay = ESCORT_UPDATE_DELAY;
  }

  override protected void OnRun() {
    m_CopAgent = Cop.GetComponent<NavMeshAgent>();
    m_CopSpeed = m_CopAgent.speed;

    m_Npc.Pause();
    m_Npc.Arrest = true;

    TryOpenDoor(m_Npc.CurrentApatment, () => {
      m_Npc.Resume();

      Cop.ForceApplyAction(m_Arrest, null, m_Npc, () => {
        m_Escort = true;
        // Matching speeds keeps the cop at the tenant's pace during the escort. The cop's own
        // speed, stored in OnRun, is restored when the escort ends.
        m_CopAgent.speed = m_NpcAgent.speed;
      });
    });
  }

  override public void Update() {
    if (m_Escort) {
      if (!m_Npc.Settler) {
        Complete();
        m_Escort = false;
        m_CopAgent.speed = m_CopSpeed;

        return;
      }

      Cop.LookAtTarget(m_Npc.transform);
      if ((Cop.transform.position - m_Npc.transform.position).magnitude > ESCORT_EPSILON) {
        if (m_EscortUpdateDelay > 0.0f) {
          m_EscortUpdateDelay -= Time.deltaTime;
        } else {
          Cop.Target = m_Npc.transform;
          Cop.UpdateNavMesh();

          m_EscortUpdateDelay = ESCORT_UPDATE_DELAY;
        }
      }
    } else {
      OnDoorUpdate();
    }
  }

  override public bool IsAvailable() {
    return m_Npc.IsAvailable();
  }


  override public bool IsSavable() {
    return true;
  }

  override public void OnSave(Queue<object> data) {
    data.Enqueue(m_Npc.Data.name);
  }

  override public void OnLoad(Queue<object> data) {
    string npcDataName = (string)data.Dequeue();
    Npc npc = (from n in Misc.GetAllObjectsInScene<Npc>()
                  where n.Data.name.Equals(npcDataName)
                  select n).FirstOrDefault();

    Init(npc);
  }
}
