/*
 * Sends a cop into the player's flat to apply the player offence action, and completes the call
 * when that action finishes. If TryOpenDoor hands back a waypoint, the cop is warped straight onto
 * it.
 */
using UnityEngine;

public class PolicePenaltyPlayer : PoliceCall {
  private Apartment m_Apartment;
  private NPCAction m_OffencePlayer;

  public PolicePenaltyPlayer(Apartment apartment) {
    m_Apartment = apartment;
    m_OffencePlayer = BehaviourSingleton<Police>.instance.CopOffencePlayerAction;
  }

  override public bool IsAvailable() {
    return true;
  }

  override public void Update() {
    OnDoorUpdate();
  }

  override protected void OnRun() {
    WayPoint wayPoint = TryOpenDoor(m_Apartment, () => {
      Cop.ApplyAction(m_OffencePlayer, null, null, () => {
        Complete();
      });
    });

    if (wayPoint) {
      Cop.GetComponent<NavMeshAgent>().Warp(wayPoint.transform.position);
    }
  }
}
