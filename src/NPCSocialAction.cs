/*
 * An action performed with a partner NPC. FindPartner picks the partner through the FindTarget
 * strategy. TryPartner positions this NPC and gives the partner the paired SocialAction, forcing
 * it only over lower-priority work. OnValidate warns when the paired action is itself social.
 */
using FullInspector;
using UnityEngine;

public class NPCSocialAction : NPCAction
{ 
    //Paired action should be ignored
    [InspectorHeader("Social settings")]
    [InspectorMargin(8)]
    public Npc.NPCActions WaitState;

    public NPCAction SocialAction;

    /// <summary>
    /// FindPartner returns null when this is set to null.
    /// </summary>
    public NPCTarget FindTarget = new NPCFindTarget();

    public override Npc FindPartner(Npc _this)
    {
        return FindTarget == null ? null : FindTarget.FindNpc(_this);
    }

    public override bool TryPartner(Npc _this, Npc _partner)
    {
        // With no paired action no partner is needed, so the attempt succeeds even without one.
        if (SocialAction == null)
        {
            return true;
        }

        if (_partner == null || !_partner.IsAvailable())
        {
            return false;
        }

        //Set proper target
        if (WayPoints == null || WayPoints.Length == 0)
        {
            // With no waypoints of its own, this NPC targets the partner's nearest valid waypoint,
            // and the attempt fails if there is none; otherwise both NPCs must find a waypoint.
            WayPoint wayPoint = _partner.transform.GetComponentsInChildren<WayPoint>().GetNearestValid(_this.transform.position, _this);
            if (wayPoint != null)
            {
                _this.Target = wayPoint.transform;
            }
            else
            {
                return false;
            }
        }
        else if (_this.FindWaypoint(this, null) == null || _partner.FindWaypoint(SocialAction, _this) == null)
        {
            return false;
        }

        // A strictly higher SocialAction priority forces the partner off its current action: 2
        // over 1 is forced, 1 over 1 applies only if the partner is not keep-going, and otherwise
        // the attempt fails.
        if (_partner.CurrentAction)
        {
            if (SocialAction.Priority > _partner.CurrentAction.Priority)
            {
                return _partner.ForceApplyAction(SocialAction, null, _this);
            }

            if (!_partner.IsKeepGoing())
            {
                return _partner.ApplyAction(SocialAction, null, _this);
            }
        }
        else
        {
            return _partner.ApplyAction(SocialAction, null, _this);
        }

        return false;
    }

    protected override void OnValidate()
    {
        base.OnValidate();

        if (SocialAction == null)
        {
            return;
        }

        var socialAction = SocialAction as NPCSocialAction;

        if (socialAction != null)
        {
            // Fires when the paired action is an NPCSocialAction, because the partner side must be
            // a plain NPCAction.
            Debug.LogWarning(name + ": Partner's action MUST be NPCAction.");
        }
    }
}
