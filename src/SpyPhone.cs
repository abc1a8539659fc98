/*
 * Drives an Animator integer "state" on an Npc: 1 shows a quest icon and 0 hides it. The icon
 * shows only when the phone is not in use and some active quest has GiverFlag set with this Npc's
 * data as its giver. It is recomputed on Start, whenever InUse is set, and whenever the active
 * quest collection changes.
 */
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Npc))]
public class SpyPhone : MonoBehaviour {
    private Animator animator;
    private NPCData data;
    private bool inUse;

    public bool InUse {
        get { return inUse; }
        set {
            inUse = value;
            // Setting InUse refreshes the icon immediately.
            UpdateState();
        }
    }

    // Use this for initialization
    void Start() {
        animator = GetComponentInChildren<Animator>();
        data = GetComponentInChildren<Npc>().Data;
        BehaviourSingleton<QuestManager>.instance.activeQuests.ChangedEvent += OnQuestsChanged;
        UpdateState();
    }

    void OnDestroy() {
        // The QuestManager may already be destroyed, so its existence is checked before
        // unsubscribing.
        if (BehaviourSingleton<QuestManager>.instance)
            BehaviourSingleton<QuestManager>.instance.activeQuests.ChangedEvent -= OnQuestsChanged;
    }

    void OnQuestsChanged(ObservableCollectionEvent operation, object[] objects) {
        UpdateState();
    }

    public void UpdateState() {
        // Giver is compared with Equals against this Npc's NPCData.
        var giveQuest = BehaviourSingleton<QuestManager>.instance.activeQuests.Any(q => q.GiverFlag && data.Equals(q.Giver));
        var showIcon = !InUse && giveQuest;
        animator.SetInteger("state", showIcon ? 1 : 0);
    }
    
}
