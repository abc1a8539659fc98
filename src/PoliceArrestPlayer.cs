/*
 * Handles a police arrest of the player. Once the door opens and the cop's beating action ends,
 * the camera is pinned to the cop, player movement is locked and Update switches from door
 * handling to following the player. The escort action then walks the player to the police
 * waypoint, and its callback frees the camera. With dontFire the call completes at once; otherwise
 * the fired window is shown.
 */
using UnityEngine;

public class PoliceArrestPlayer : PoliceCall {
  private static float ESCORT_UPDATE_DELAY = 0.01f;
  /// <summary>
  /// The cop only retargets once it is more than 0.5 units from the player, which is closer than
  /// the tenant escort.
  /// </summary>
  private static float ESCORT_EPSILON = 0.5f;

  private Apartment m_Apartment;
  private Player m_Player;

  private NPCAction m_BeatPlayer;
  private PlayerAction m_PlayerEscort;

  private bool m_Escort;

  private float m_EscortUpdateDelay;

  private bool m_DontFire;

  public PoliceArrestPlayer(Apartment apartment, bool dontFire = false) {
    m_Apartment = apartment;

    m_Player = BehaviourSingleton<Player>.instance;
    m_BeatPlayer = BehaviourSingleton<Police>.instance.CopBeatPlayerAction;
    m_PlayerEscort = BehaviourSingleton<Police>.instance.PlayerEscortAction;

    m_EscortUpdateDelay = ESCORT_UPDATE_DELAY;

    m_DontFire = dontFire;
  }

  override public bool IsAvailable() {
    return true;
  }

  override public void Update() {
    if (m_Escort) {
      Cop.LookAtTarget(m_Player.transform);
      if ((Cop.transform.position - m_Player.transform.position).magnitude > ESCORT_EPSILON) {
        if (m_EscortUpdateDelay > 0.0f) {
          m_EscortUpdateDelay -= Time.deltaTime;
        } else {
          // Each refresh syncs the player's agent speed to the cop's, so both move at the cop's
          // pace.
          m_Player.GetComponent<NavMeshAgent>().speed = Cop.GetComponent<NavMeshAgent>().speed;

          Cop.Target = m_Player.transform;
          Cop.UpdateNavMesh();

          m_EscortUpdateDelay = ESCORT_UPDATE_DELAY;
        }
      }
    } else {
      OnDoorUpdate();
    }
  }

  override protected void OnRun() {
    WayPoint wayPoint = TryOpenDoor(m_Apartment, () => {
      Cop.ApplyAction(m_BeatPlayer, null, null, () => {
        RTSCameraController.instance.SetTarget(Cop.Anchor);
        RTSCameraController.instance.LockDrag = true;

        m_Escort = true;
        m_Player.LockMovement();

        if (m_DontFire) {
          Complete();
        }
        else {
          FiredWindow.Show(112);
        }

        m_Player.ApplyAction(BehaviourSingleton<Police>.instance.PlayerWaypoint.transform, m_PlayerEscort, () => {
          RTSCameraController.instance.SetTarget(null);
          RTSCameraController.instance.LockDrag = false;
        }, null);
      });
    });

    if (wayPoint) {
      Cop.GetComponent<NavMeshAgent>().Warp(wayPoint.transform.position);
    }
  }
}
