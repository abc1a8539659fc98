/*
 * Sends the paramedic to sanitise a flat, and cancels the call if the flat is no longer rented.
 */
using UnityEngine;
using System;
using System.Linq;

public class ParamedicSanitation : ParamedicCall {
  private Apartment m_Apartment;
  private NPCAction m_Action;

  public ParamedicSanitation(Apartment apartment) {
    m_Apartment = apartment;
    m_Action = BehaviourSingleton<Paramedic>.instance.SanitationAction;
  }

  override protected void OnRun() {
    Action openDoor = () => {
      // Waypoints are matched by name: only those under the apartment's parent that share a name
      // with one of the action's waypoints qualify, and the nearest valid one to the paramedic is
      // used. If none qualifies, no action runs and Complete is not reached.
      var actionWaysNames = from w in m_Action.WayPoints select w.name;

      WayPoint[] wayPoints = (from wp in m_Apartment.transform.parent.GetComponentsInChildren<WayPoint>()
                                where actionWaysNames.Contains(wp.name)
                                select wp).ToArray();

      var wayPoint = wayPoints.GetNearestValid((Cop.transform.position));
      if (wayPoint) {
        Cop.ApplyAction(m_Action, wayPoint.transform, null, () => {
          Complete();
        });
      }
    };

    TryOpenDoor(m_Apartment, openDoor);
  }

  override public void Update() {
    OnDoorUpdate();
  }

  override public bool IsAvailable() {
    return true;
  }

  override protected bool ShouldBeCancelled() {
    return !m_Apartment.rented;
  }
}
