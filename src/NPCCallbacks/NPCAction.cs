/*
 * Defines the data asset for one NPC action and the callbacks it can trigger. An NPCAction carries
 * its animation, walk, bubble, timing, priority, target waypoint and item settings. SetupAction
 * turns it into a UnityAction that, when invoked, takes the expend items out of the NPC's
 * apartment props and then runs the configured NPCActionCallback. Subclasses hook in through the
 * virtual CancelAction, PreAction, FindPartner and TryPartner members. Each callback in
 * NPCCallbacks applies one game effect to the NPC it is given, such as death, arrest, posters,
 * moving out, hiding or restoring a specific roomer.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using FullInspector;
using NPCCallbacks;
using Object = UnityEngine.Object;

/// <summary>
/// The fields are readonly and are filled only by serialization; nothing in this class evaluates
/// them.
/// </summary>
public class NPCActionCondition 
{
    public readonly NPCType.NPCTypes Id;

    public readonly GameTime Left;

    public readonly GameTime Right;

    public readonly Vector2 Mood;

    public readonly Vector2 Patriotism;

    public readonly Vector2 Loyalty;
}



public class NPCAction : BalanceObject
{
    //Static
    static NPCAction[] allNpcActions;

    /// <summary>
    /// The first read scans with Resources.FindObjectsOfTypeAll, which returns every loaded
    /// NPCAction including assets; later reads use the cached array.
    /// </summary>
    public static NPCAction[] AllNpcActions
    {
        get
        {
            if (allNpcActions == null)
            {
                allNpcActions = Resources.FindObjectsOfTypeAll<NPCAction>();
            }

            return allNpcActions;
        }
        // Any assignment ignores the value and only clears the cache, so the next read rescans.
        set
        {
            allNpcActions = null;
        }
    }

    public string EventId;
    public string Name;

    public Npc.NPCActions Action;

    public Npc.NPCWalkActions WalkAction;

    public NPCActionCallback Callback;

    public BubbleController.BubbleActions Bubble;
    // overrides actual icon
    [SerializeField]private Sprite BubbleIcon;
    /// <summary>
    /// Per-chapter icons that GetBubbleIcon consults along with the default BubbleIcon.
    /// </summary>
    [SerializeField]private Dictionary<ChaptersSettings.Chapters, Sprite> OverridedBubbleIcons;

    public Sprite GetBubbleIcon()
    {
        return Misc.GetChapterValue<Sprite>(BubbleIcon, OverridedBubbleIcons);
    }

    public void SetBubbleIcon(Sprite sprite)
    {
        Misc.SetChapterValue<Sprite>(BubbleIcon, ref OverridedBubbleIcons, sprite);
    }

    public float WalkScale = 1.0f;

    public RealTime Duration;

    /// <summary>
    /// Defaults to 30 seconds.
    /// </summary>
    public RealTime CountDown = new RealTime {seconds = 30.0f};

    /// <summary>
    /// Above 1 the action counts as important; NPCSocialAction compares it against a partner's
    /// current action.
    /// </summary>
    public int Priority;
    public bool Hide;

    public bool NoSaveLoad;

    public bool DontSaveProgress;

    public GameObject CustomEffect;


    //Audio
    public ActionAudioSettings Audio;


    //Available if
    public NPCActionCondition[] Conditions;

    //Set NPC TYPE in this action
    public NPCActionModifier[] Modifiers;

    public bool LoopAnimation = true;


    //Targeting
    public GameObject[] WayPoints;

    //CraftResult
    public InventoryItemBase[] CraftedItems;
    
    //Expend
    public InventoryItemBase[] ExpendItems;


    public NPCAction NextAction;


    /// <summary>
    /// Next UnityAction for Action
    /// </summary>
    /// <param name="_npc"></param>
    /// <returns></returns>
    public virtual UnityAction SetupAction(Npc _npc)
    {
        // Building the closure consumes nothing; items are removed and the callback runs only when
        // the returned action is invoked.
        return () =>
        {
            // Items are consumed only for an NPC with an apartment and an action with at least one
            // expend item.
            if (_npc.apartment != null && ExpendItems != null && ExpendItems.Length > 0)
            {
                var expanded = _npc.apartment.GetProps();

                foreach (InventoryItemBase item in ExpendItems)
                {
                    // Matches by item name and takes the first prop holding one; an item with no
                    // match is skipped, and each expend entry removes from one prop only.
                    var prop = expanded.FirstOrDefault(p => p.Inventory.Count(i => i.name.Equals(item.name)) > 0);
                    if (prop != null)
                    {
                        prop.Inventory.Remove(item);
                    }
                }
            }

            // The callback receives both the NPC and this action, so callbacks such as
            // NPCAddPoster can read the action's items.
            if (Callback != null)
            {
                Callback.Run(_npc, this);
            }
        };
    }

    /// <summary>
    /// Empty in the base class; NPCPlayerAction uses it to release the player and camera.
    /// </summary>
    public virtual void CancelAction(Npc _npc)
    {

    }

    /// <summary>
    /// Empty in the base class; NPCPlayerAction uses it to start the player's own action.
    /// </summary>
    public virtual void PreAction(Npc _npc)
    {
        
    }

    /// <summary>
    /// True when no target waypoints are set, whether the array is null or empty.
    /// </summary>
    public bool NoTarget()
    {
        return (WayPoints == null || WayPoints.Length == 0);
    }

    /// <summary>
    /// A priority of 2 and above is important; 0 and 1 are not.
    /// </summary>
    public bool IsImportant()
    {
        return Priority > 1;
    }

    /// <summary>
    /// A plain action has no partner and TryPartner accepts any; NPCSocialAction overrides both.
    /// </summary>
    public virtual Npc FindPartner(Npc _this)
    {
        return null;
    }

    public virtual bool TryPartner(Npc _this, Npc _partner)
    {
        return true;
    }

    protected override void OnValidate()
    {
        base.OnValidate();
    }
}

namespace NPCCallbacks
{
    /// <summary>
    /// Base for effects that the closure built by SetupAction runs with the acting NPC and its
    /// action.
    /// </summary>
    public abstract class NPCActionCallback
    {
        public abstract void Run(Npc n, NPCAction a);
    }

    public class NPCDead : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            // Cleared before the body is handed to police and quests, so the NPC no longer counts
            // as a settler.
            n.Settler = false;
            n.Dead = true;

            if (n.apartment != null)
            {
                // Every other roomer of the apartment is forced into the cry action, aimed at the
                // nearest valid waypoint among the dead NPC's children.
                n.apartment.roomers.Where(npc => npc != n).Modify(npc =>
                {
                    npc.ForceApplyAction(BalanceSingleton<GameSettings>.instance.m_CryAction,
                        n.transform.GetComponentsInChildren<WayPoint>().GetNearestValid(npc.transform.position, npc).transform);
                });
            }

            BehaviourSingleton<Police>.instance.StartRemoveBody(n);
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<NpcDead>(n);
        }
    }

    public class NPCKill : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            // Flags the NPC as waiting for arrest before the police arrest starts.
            n.WaitArrest = true;
            BehaviourSingleton<Police>.instance.StartArrest(n);
        }
    }

    public class NPCAddPoster : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            Transform placeholder = n.Target;

            // When the target is a waypoint, its parent is the object that carries the
            // PosterController.
            if (placeholder.CompareTag("WayPoint"))
            {
                placeholder = placeholder.parent;
            }

            PosterController posterController = placeholder.GetComponent<PosterController>();

            // Any existing poster is taken down first, so the slot holds only the new one.
            if (!posterController.IsEmpty())
            {
                posterController.TakePoster();
            }

            // Uses the first expend item cast to furniture, so the action needs at least one
            // expend item.
            posterController.AddPoster(a.ExpendItems[0] as InventoryItemFurniture);
        }
    }

    public class NPCMoveOut : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            BehaviourSingleton<Dossier>.instance.Remove(n);
            n.MoveOut();
        }
    }

    public class NPCPause : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            n.Settler = false;
        }
    }

    public class NPCDisable : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            // The NPC is hidden and deactivated, then the quest condition for a disabled NPC is
            // raised.
            n.SetAlpha(0.0f);
            n.Settler = false;
            n.gameObject.SetActive(false);
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<NpcDisabled>(n);
        }
    }

    public class NPCDestroy : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            // Same steps as NPCDisable, plus removal from the dossier first and a final hand-off
            // to the respawn controller.
            BehaviourSingleton<Dossier>.instance.Remove(n);
            n.SetAlpha(0.0f);
            n.Settler = false;
            n.gameObject.SetActive(false);
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<NpcDisabled>(n);
            BehaviourSingleton<NPCRespawnController>.instance.DestroyNpc(n);
        }
    }

    public class NPCDisableAnimation : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            var animation = n.GetComponentInChildren<SkeletonAnimation>();
            // Does nothing for NPCs with no skeleton animation in their children.
            if (animation)
            {
                animation.enabled = false;
            }
        }
    }

    public class NPCBreakDoor : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            // The NPC's target is a child of the door, so the Door is read from its parent.
            var door = n.Target.parent.GetComponent<Door>();
            // Opens using the direction from the NPC to the door, then closes straight away; any
            // dark zone reappears after the door's close delay.
            door.Open(door.transform.position - n.transform.position);
            door.Close();

            if (door.DarkZone)
            {
                door.DarkZone.DelayedShow(door.CloseDelay);
            }
        }
    }

    public class NPCFullaccess : NPCActionCallback
    {
        public override void Run(Npc n, NPCAction a)
        {
            // Needs the NPC to have an apartment; it gets full access, and every door in it gets
            // full permission.
            n.apartment.FullAccess = true;
            n.apartment.Access = true;
            n.apartment.Doors.Modify(d => d.FullPermission = true);
        }
    }

    public class NPCChange : NPCActionCallback
    {
        public NPCData Npc;
        public bool Settler;

        public override void Run(Npc n, NPCAction a)
        {
            // Looks among all roomers for the first one whose data equals the configured NPCData.
            var roomer = Apartment.GetAllRoomers().FirstOrDefault(nn => nn.Data.Equals(Npc));
            if (roomer)
            {
                roomer.Settler = Settler;
            }
            else
            {
                // Logs an error and changes nothing when no roomer matches.
                Debug.LogErrorFormat("can't found npc ({0})", Npc.name);
            }
        }
    }

    public class EngineerReturn : NPCActionCallback
    {
        public NPCData Engineer;

        public NPCAction Action;

        public override void Run(Npc n, NPCAction a)
        {
            var roomer = Apartment.GetAllRoomers().FirstOrDefault(nn => nn.Data.Equals(Engineer));
            if (roomer)
            {
                // The matched engineer becomes a settler again before the configured action is
                // applied to it.
                roomer.Settler = true;
                roomer.ApplyAction(Action);
            }
            else
            {
                Debug.LogErrorFormat("can't found npc ({0})", Engineer.name);
            }

        }
    }
}
