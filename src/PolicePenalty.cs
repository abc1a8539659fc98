/*
 * Makes a cop apply a given penalty action to a tenant. The tenant is paused until the flat's door
 * is opened, then resumed, and the call completes when the penalty action finishes.
 */
using UnityEngine;

public class PolicePenalty : PoliceCall {
  private Npc m_Npc;
  private NPCAction m_Penalty;

  public PolicePenalty(Npc npc, NPCAction penalty) {
    m_Npc = npc;
    m_Penalty = penalty;
  }

  override protected void OnRun() {
    m_Npc.Pause(); // Stop fucking around there!
    
    TryOpenDoor(m_Npc.CurrentApatment, () => {
      // Make it continue
      m_Npc.Resume();
      Cop.ForceApplyAction(m_Penalty, null, m_Npc, () => {
        Complete();
      });
    });
  }

  override public void Update() {
    OnDoorUpdate();
  }

  override public bool IsAvailable() {
    return m_Npc.IsAvailable();
  }
}
