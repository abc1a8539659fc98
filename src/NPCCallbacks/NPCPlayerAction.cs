/*
 * Extends NPC actions to the player. SetupAction locks player movement and pins the camera on the
 * NPC, and the returned closure releases both through CancelAction before running the base
 * behaviour. PreAction turns the player toward the NPC and starts its PlayerAction. The callbacks
 * below start offence dialogues that end with the player leaving the apartment, a fight with a
 * bill, or the player's death.
 */
using FullInspector;
using NPCCallbacks;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// PlayerAction must be applied to Action
/// </summary>
public class NPCPlayerAction : NPCAction
{
    public PlayerAction PlayerAction;

    public override UnityAction SetupAction(Npc _npc)
    {
        // The lock happens when SetupAction is called, not when the closure runs, so a caller that
        // never invokes the closure must call CancelAction to release it.
        BehaviourSingleton<Player>.instance.LockMovement();

        RTSCameraController.instance.SetTarget(_npc.Anchor);
        RTSCameraController.instance.LockDrag = true;

        var oldAction = base.SetupAction(_npc);

        return () =>
        {
            // The release comes first, so item removal and the callback run with the player and
            // camera already free.
            CancelAction(_npc);
            oldAction();
        };
    }

    public override void CancelAction(Npc _npc)
    {
        BehaviourSingleton<Player>.instance.UnlockMovement();

        RTSCameraController.instance.SetTarget(null);
        RTSCameraController.instance.LockDrag = false;
    }


    public override void PreAction(Npc _npc)
    {
        // Does nothing when no PlayerAction is set.
        if (PlayerAction != null)
        {
            BehaviourSingleton<Player>.instance.RotateToTarget(_npc.transform);
            BehaviourSingleton<Player>.instance.ApplyAction(null, PlayerAction, null, null);
        }
    }
}

namespace NPCCallbacks
{
    public class PlayerOffence : NPCActionCallback
    {
        public static void PlayerOut(Npc n)
        {
            BehaviourSingleton<MusicPlayer>.instance.PlayNormalTrack();
            // The normal track plays for any NPC, but only NPC-tagged objects also unlock the
            // player and move it out of the NPC's apartment.
            if (n.CompareTag("NPC"))
            {
                BehaviourSingleton<Player>.instance.UnlockMovement();
                BehaviourSingleton<Player>.instance.MoveFromApartment(n.apartment);
            }
        }

        public override void Run(Npc n, NPCAction a)
        {
            // The dialogue id comes from the NPC's data, and PlayerOut is passed as the callback
            // argument.
            BehaviourSingleton<Player>.instance.StartDialogue(n.Data.offenceDialog, n, () => PlayerOut(n));
        }
    }

    public class PlayerOffenceCustom : NPCActionCallback
    {
        public string CustomDialogId;

        public override void Run(Npc n, NPCAction a)
        {
            BehaviourSingleton<Player>.instance.StartDialogue(CustomDialogId, n, () => PlayerOffence.PlayerOut(n));
        }
    }

    public class PlayerFight : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            BehaviourSingleton<Player>.instance.Fight();
            // Inactive children are searched too, so a hidden bill window is still found.
            BehaviourSingleton<SceneGui>.instance.GetComponentInChildren<BillWindow>(true)
                .Show("$10923", BalanceSingleton<GameSettings>.instance.HealthCost);
        }
    }

    public class PlayerDead : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            BehaviourSingleton<Player>.instance.Dead();
        }
    }
}
