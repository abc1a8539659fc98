/*
 * Sends a cop to a flat to carry away a dead tenant. After the door opens, the cop goes to the
 * body's nearest valid waypoint. When that action ends, the tenant is moved out and destroyed, and
 * the call completes.
 */
using UnityEngine;

public class PoliceRemoveBody : PoliceCall {
  private Npc m_Npc;

  private NPCAction m_RemoveBody;

  public PoliceRemoveBody(Npc body) {
    m_Npc = body;

    m_RemoveBody = BehaviourSingleton<Police>.instance.CopRemoveBody;
  }

  override public bool IsAvailable() {
    return true;
  }

  override public void Update() {
    OnDoorUpdate();
  }

  override protected void OnRun() {
    TryOpenDoor(m_Npc.CurrentApatment, () => {
      Cop.ForceApplyAction(m_RemoveBody, m_Npc.GetComponentsInChildren<WayPoint>().GetNearestValid(Cop.transform.position).transform, null, () => {
        new NPCCallbacks.NPCMoveOut().Run(m_Npc, null);
        new NPCCallbacks.NPCDestroy().Run(m_Npc, null);
        Complete();
      });
    });
  }
}
