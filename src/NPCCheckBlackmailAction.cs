/*
 * Builds the callback an NPC runs when checking blackmail: the blackmail is hidden first, then a
 * wrong blackmail is reported, removed and followed by NextAction, while a correct one forces a
 * fresh copy of PaidAction carrying PayItem on the NPC and delays removal, reporting and the quest
 * condition until that action finishes.
 */
using UnityEngine.Events;

public class NPCCheckBlackmailAction : NPCAction
{
    public NPCAction PaidAction;

    /// <summary>
    /// Hidden from the inspector; the lambda reads it when invoked, not when SetupAction builds it.
    /// </summary>
    [UnityEngine.HideInInspector] public bool CorrectBlackmail;
    [UnityEngine.HideInInspector] public InventoryItem PayItem;

    public override UnityAction SetupAction(Npc _npc)
    {
        return () =>
        {
            _npc.apartment.HideBlackmail();
            if (!CorrectBlackmail)
            {
                BehaviourSingleton<ReportChecker>.instance.CheckBlackmail(_npc, CorrectBlackmail);
                _npc.apartment.RemoveBlackmail(_npc, false);
            }

            if (CorrectBlackmail)
            {
                // A unique copy keeps the assigned CraftedItems on this run instead of on the
                // shared PaidAction.
                NPCAction action = Misc.InstantiateWithUniqueName(PaidAction);
                action.CraftedItems = new InventoryItem[] { PayItem };
                _npc.ForceApplyAction(action, null, null, () =>
                    {
                        _npc.apartment.RemoveBlackmail(_npc, false);
                        BehaviourSingleton<ReportChecker>.instance.CheckBlackmail(_npc, CorrectBlackmail);
                        BehaviourSingleton<QuestManager>.instance.InvokeCondition<SendBlackmailCondition>(_npc);
                    }
                );
            }
            else
            {
                if (NextAction)
                {
                    _npc.ForceApplyAction(NextAction);
                }
            }
        };
    }
}
