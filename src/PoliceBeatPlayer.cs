/*
 * Sends a cop into the player's flat to beat the player. When the beating ends, the player gets a
 * bill for the health cost and is moved out of the flat the cop is in, and the call completes.
 */
using UnityEngine;

public class PoliceBeatPlayer : PoliceCall {
  private Apartment m_Apartment;
  private Player m_Player;
  private NPCAction m_BeatPlayer;

  public PoliceBeatPlayer(Apartment apartment) {
    m_Apartment = apartment;

    m_Player = BehaviourSingleton<Player>.instance;
    m_BeatPlayer = BehaviourSingleton<Police>.instance.CopBeatPlayerAction;
  }

  override public bool IsAvailable() {
    return true;
  }

  override public void Update() {
    OnDoorUpdate();
  }

  override protected void OnRun() {
    WayPoint wayPoint = TryOpenDoor(m_Apartment, () => {
      Cop.ApplyAction(m_BeatPlayer, null, null, () => {
        BehaviourSingleton<SceneGui>.instance.GetComponentInChildren<BillWindow>(true).Show("$10923", BalanceSingleton<GameSettings>.instance.HealthCost);
        BehaviourSingleton<Player>.instance.MoveFromApartment(Cop.CurrentApatment);
        Complete();
      });
    });

    // When TryOpenDoor returns a waypoint, warping puts the cop on it at once; a null result
    // leaves the cop where it is.
    if (wayPoint) {
      Cop.GetComponent<NavMeshAgent>().Warp(wayPoint.transform.position);
    }
  }
}
