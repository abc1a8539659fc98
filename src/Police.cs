/*
 * Dispatches police calls to a squad of cops that arrive and leave together in one car. Public
 * Start methods build a PoliceCall, queue it with AddCall and ask CarIn to bring the car. When the
 * car arrives, FindNextCall gives each cop the head of the queue. Update runs each cop's call
 * every frame. A finished call reports back through EventCompleted, which hands that cop the next
 * call or sends it to the car. Once every cop has walked back, CarOut drives the car away. Each
 * call subclass keeps its own progress and decides when it starts, runs, is cancelled and
 * completes.
 */
using FullSerializer;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn.Unity.Example;

public class Police : BehaviourSingleton<Police>, SaveLoadHandler
{
    /// <summary>
    /// Both OnSave and OnLoad check this through SaveLoadData.CheckSavesVersion and do nothing when
    /// it fails, so no call data is written or read.
    /// </summary>
    private static readonly string SAVE_VERSION = "2.3";

    public WayPoint PoliceWaypoint;
    public WayPoint PlayerWaypoint;
    public Npc[] Cops;
    public PoliceCar Car;
    public NPCAction CopOpenDoorAction;
    public NPCAction CopSearchAction;
    public NPCAction CopFindAction;
    public NPCAction CopBeatAction;
    public NPCAction CopKickAction;
    public NPCAction CopGotoCarAction;
    public NPCAction NpcEscortAction;
    public NPCAction CopRemoveBody;
    public NPCAction CopPenaltyNpc;
    public NPCAction CopPenaltyKickNpc;
    public NPCAction CopBeatPlayerAction;
    public NPCAction CopOffencePlayerAction;
    public NPCAction CopArrestOnlyAction;
    public PlayerAction PlayerEscortAction;

    public event Action PoliceCarOut;

    /// <summary>
    /// Free means the car is away, InAction means it is driving in or out, and IsHere means the
    /// cops are on scene.
    /// </summary>
    private enum CarStates { Free, InAction, IsHere };
    private Apartment[] m_Apartments;
    /// <summary>
    /// Counts the cops that CarOut still waits for. The car leaves only when this count reaches
    /// zero.
    /// </summary>
    private int m_CarOut;
    private CarStates m_CarStates = CarStates.Free;
    /// <summary>
    /// Maps each cop to the call it is working on, or to null while it is idle. Start adds every
    /// cop as a key, so indexing by a cop never misses.
    /// </summary>
    private Dictionary<Npc, PoliceCall> m_Calls = new Dictionary<Npc, PoliceCall>();
    /// <summary>
    /// Holds calls not yet given to a cop. AddCall keeps available calls ahead of unavailable ones,
    /// and FindNextCall always takes index 0.
    /// </summary>
    private List<PoliceCall> m_CallQueue = new List<PoliceCall>();

    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        if (!SaveLoadData.CheckSavesVersion(SAVE_VERSION)) {
            return;
        }

        // Gathers both waiting and active calls, leaving out idle cops' null entries and calls
        // that do not opt in through IsSavable.
        List<PoliceCall> calls = m_CallQueue.Concat(m_Calls.Values).Where(c => c != null && c.IsSavable()).ToList();
        // The list goes into the queue first, followed by each call's own fields. OnLoad must take
        // the list out first and then hand the queue to the calls in the same order.
        data.Enqueue(calls);
        calls.Modify(c =>
        {
            c.OnSave(data);
        });
    }

    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        if (!SaveLoadData.CheckSavesVersion(SAVE_VERSION)) {
            return;
        }

        // Every restored call goes to the waiting queue, including calls that were active when
        // saved, so cops pick them up again through FindNextCall.
        m_CallQueue.AddRange((List<PoliceCall>)data.Dequeue());
        if (m_CallQueue.Any()) {
            m_CallQueue.Modify(c =>
            {
                c.OnLoad(data);
            });
            // After restoring calls, this calls CarIn so the car starts driving in to serve them.
            CarIn(false);
        }
    }

    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }

    #region internal

    void Start()
    {
        m_Apartments = Apartment.GetAllApartments();

        // Puts a null entry in for each cop so m_Calls[c] in Update, CarIn and FindNextCall finds
        // a key before any call is assigned.
        foreach (var c in Cops) {
            m_Calls[c] = null;
        }

        // The handler is on a static event, so OnDestroy removes it to stop commands reaching a
        // destroyed object.
        ExampleDialogueUI.CommandEvent += OnDialogCommand;
    }

    void OnDestroy()
    {
        ExampleDialogueUI.CommandEvent -= OnDialogCommand;
    }

    #region action_start

    /// <summary>
    /// Each Start method follows the same pattern: build the call, queue it, call CarIn, and return
    /// the call so the caller can subscribe to its events.
    /// </summary>
    public PoliceSearch StartSearch(Apartment apartment, InventoryItemBase[] items)
    {
        var call = new PoliceSearch(apartment, items);
        AddCall(call);
        CarIn();
        return call;
    }

    public PoliceRemoveProps StartRemoveProps(Apartment apartment, SearchableProps props, NPCData npcData, NPCAction[] npcActions)
    {
        var call = new PoliceRemoveProps(apartment, props, npcData, npcActions);
        AddCall(call);
        CarIn();
        return call;
    }

    public PoliceArrest StartArrest(Npc npc)
    {
        var call = new PoliceArrest(npc);
        AddCall(call);
        CarIn();
        return call;
    }

    public PoliceArrestOnly StartArrestOnly(Npc npc)
    {
        var call = new PoliceArrestOnly(npc);
        AddCall(call);
        CarIn();
        return call;
    }

    public PoliceArrestPlayer StartArrestPlayer(Apartment apartment, bool dontFire = false)
    {
        var call = new PoliceArrestPlayer(apartment, dontFire);
        AddCall(call);
        CarIn(true);
        return call;
    }

    public PolicePenaltyPlayer StartPenaltyPlayer(Apartment apartment)
    {
        // Only one player penalty may exist at a time. If one is queued or active, this returns
        // null and queues nothing.
        if (GetCallsCount<PolicePenaltyPlayer>() > 0) {
            return null;
        }
        var call = new PolicePenaltyPlayer(apartment);
        AddCall(call);
        CarIn(true);
        return call;
    }

    public PoliceBeatPlayer StartBeatPlayer(Apartment apartment)
    {
        var call = new PoliceBeatPlayer(apartment);
        AddCall(call);
        CarIn(true);
        return call;
    }

    public PolicePenalty StartPenalty(Npc npc)
    {
        var call = new PolicePenalty(npc, CopPenaltyNpc);
        AddCall(call);
        CarIn();
        return call;
    }

    public PolicePenalty StartPenaltyKick(Npc npc)
    {
        var call = new PolicePenalty(npc, CopPenaltyKickNpc);
        AddCall(call);
        CarIn();
        return call;
    }


    /// <summary>
    /// Counts calls of type T in both the waiting queue and the cops' active slots. Null slots
    /// never match `is T`, so idle cops are not counted.
    /// </summary>
    public int GetCallsCount<T>() where T : PoliceCall
    {
        return m_CallQueue.Concat(m_Calls.Select(c => c.Value)).Count(c => c is T);
    }

    /// <summary>
    /// Called from PoliceCall.OnComplete. The cop that finished is immediately given the next
    /// queued call or sent back to the car.
    /// </summary>
    public void EventCompleted(PoliceCall call)
    {
        FindNextCall(call.Cop);
    }

    public PoliceRemoveBody StartRemoveBody(Npc npc)
    {
        var call = new PoliceRemoveBody(npc);
        AddCall(call);
        CarIn();
        return call;
    }

    void AddCall(PoliceCall call)
    {
        m_CallQueue.Add(call);
        // The comparison is reversed, so true sorts before false and available calls end up at the
        // front.
        m_CallQueue.Sort((c1, c2) => c2.IsAvailable().CompareTo(c1.IsAvailable()));
    }

    void CarIn(bool force = false)
    {
        // With the car already here, only idle cops are reassigned. Busy cops finish their current
        // call first.
        if (m_CarStates == CarStates.IsHere) {
            foreach (var c in Cops) {
                if (m_Calls[c] == null) {
                    // An idle cop is counted again before FindNextCall, because when it runs out
                    // of calls later it will walk back to the car and call CarOut again.
                    ++m_CarOut;
                    FindNextCall(c);
                }
            }
        }

        // While the car is driving in or out, this only returns. Update calls CarIn again once the
        // state is back to Free and calls are still waiting.
        if (m_CarStates != CarStates.Free) {
            return;
        }

        m_CarStates = CarStates.InAction;
        // When the car arrives, the cops are placed at PoliceWaypoint, made visible and active,
        // and given navigation. Then each cop gets a call. For example, with two cops and one
        // queued call, the first cop takes the call and the second walks back to the car.
        Car.RaceIn(delegate {
            foreach (var c in Cops) {
                c.transform.position = PoliceWaypoint.transform.position;
                c.SetAlpha(1.0f);
                c.gameObject.SetActive(true);
                c.GetComponent<NavMeshAgent>().enabled = true;   
            }
            m_CarStates = CarStates.IsHere;
            foreach (var c in Cops) {
                FindNextCall(c);
            }
            // Sets the count to the whole squad, so the car waits for every cop to return.
            m_CarOut = Cops.Length;            
        }, force);

        BehaviourSingleton<MusicPlayer>.instance.PlayPoliceTrack();
    }

    void CarOut()
    {
        // Each returning cop decrements the count. With three cops, the first two returns bring it
        // to 2 and then 1 and return early, and the third brings it to 0 and sends the car away.
        if (m_CarStates != CarStates.IsHere || --m_CarOut > 0) {
            return;
        }

        // The state stays InAction until RaceOut finishes. Until then CarIn only returns, and
        // calls added meanwhile wait for Update to call CarIn once the car is Free.
        m_CarStates = CarStates.InAction;

        foreach (var c in Cops) {
            c.SetAlpha(0.0f);
            c.gameObject.SetActive(false);
            c.GetComponent<NavMeshAgent>().enabled = false;
        }

        Car.RaceOut(delegate {
            m_CarStates = CarStates.Free;
        });

        if (PoliceCarOut != null) {
            PoliceCarOut();
        }

        BehaviourSingleton<MusicPlayer>.instance.PlayNormalTrack();

    }

    /// <summary>
    /// Ends whatever the cop is doing and clears its action queue, so an interrupted walk to the
    /// car or a stale call action does not keep running.
    /// </summary>
    void FindNextCall(Npc cop)
    {
        cop.ForceActionComplete(cop.CurrentAction);
        cop.ClearActionsQueue();
        if (m_CallQueue.Count > 0) {
            var call = m_CallQueue.First();
            m_CallQueue.RemoveAt(0);
            // A call that is not yet available is still assigned, but the cop walks to the car
            // meanwhile. PoliceCall.Run starts it once IsAvailable turns true.
            if (!call.IsAvailable()) {
                cop.ApplyAction(CopGotoCarAction);
            }
            m_Calls[cop] = call;
        } else {
            m_Calls[cop] = null;
            // When the queue is empty, the cop's slot is cleared and it walks to the car, where
            // its arrival counts down toward CarOut.
            cop.ApplyAction(CopGotoCarAction, null, null, delegate { CarOut(); });
        }          
    }

    #endregion
    #region GLOBAL_EVENTS

    /// <summary>
    /// Searches the apartment and collects every forbidden item found. When the search completes
    /// and npc still exists, a found item queues an arrest and an empty result reports no
    /// punishment through the callback.
    /// </summary>
    public PoliceSearch StartReportSearch(Apartment apartment, Npc npc, InventoryItemBase[] items, Action<bool, ReportResult.NpcPunishment> punishment)
    {
        var search = StartSearch(apartment, items);

        List<InventoryItemBase> remove_items = new List<InventoryItemBase>();

        search.FindItem += delegate(Npc n, InventoryItemBase i) {
            if(BehaviourSingleton<Directives>.instance.IsItemForbidden(i)) {
                remove_items.Add(i);
            }
        };

        // Complete runs this handler before OnComplete reassigns the cop, so the arrest added here
        // is already queued when FindNextCall looks for the next call.
        search.CompleteCallback += delegate(PoliceCall c) {
            if(npc) {
                if(remove_items.Count > 0) {
                    PoliceCall arrest_call;
                    // An NPC with a Dealer component gets the full PoliceArrest, and any other NPC
                    // gets PoliceArrestOnly.
                    if(npc.GetComponent<Dealer>()) {
                        arrest_call = new PoliceArrest(npc);
                    } else {
                        arrest_call = new PoliceArrestOnly(npc);
                    }
                    AddCall(arrest_call);
                    // The forbidden items are removed from the apartment's props and its out box
                    // only after the arrest completes, and only then is punishment reported.
                    arrest_call.CompleteCallback += delegate (PoliceCall cl) {
                        apartment.GetComponentsInChildren<SearchableProps>().Modify(p => p.Inventory.Remove(remove_items.ToArray(), false));
                        if(apartment.m_OutBox) {
                            apartment.m_OutBox.GetComponent<SearchableProps>().Inventory.Remove(remove_items.ToArray(), false);
                        }
                        punishment(true, ReportResult.NpcPunishment.Arrest);
                    };
                } else {
                    punishment(false, ReportResult.NpcPunishment.None);
                }
            }
        };

        return search;
    }

    public void StartGlobalSearch()
    {
        // Searches every rented apartment numbered 1 to 9 for the forbidden items from Directives.
        Apartment.GetAllApartments().Where(a => a.rented && a.number > 0 && a.number < 10).Modify(a => {
            Npc found_npc = null;
            var search = StartSearch(a, BehaviourSingleton<Directives>.instance.GetForbiddenItems());
            bool arrest = false;

            search.FindItem += delegate(Npc n, InventoryItemBase i) {
                // found_npc is overwritten by each find, so it holds the NPC from the last find.
                // arrest stays true once any forbidden item turns up.
                found_npc = n;
                if (BehaviourSingleton<Directives>.instance.IsItemForbidden(i)) {
                    arrest = true;
                }
            };

            search.CompleteCallback += delegate(PoliceCall c) {
                if (found_npc && arrest) {
                    AddCall(new PoliceArrest(found_npc));
                }
            };

        });
     }    


    #endregion
    /// <summary>
    /// Calls are not run while a save is loading, because restored calls may not have their fields
    /// filled yet.
    /// </summary>
    void Update()
    {
        if (SaveLoadManager.IsLoadInProgress)
            return;

        foreach (var c in Cops) {
            var call = m_Calls[c];
            // Run starts, cancels or completes the call as needed. Update is called only while Run
            // reports the call as running.
            if(call != null && call.Run(c)) {
                call.Update();
            }
        }

        // This picks up calls queued while the car was driving away and brings it back once it is
        // Free.
        if(m_CarStates == CarStates.Free && m_CallQueue.Count > 0) {
            CarIn();
        }
    }

    /// <summary>
    /// Handles dialogue commands of the form "police &lt;verb&gt; &lt;target&gt;", where args[0] is
    /// the verb and args[1] the target.
    /// </summary>
    private void OnDialogCommand(string command, string[] args)
    {
        if (command != "police")
            return;

        if (args[0] == "arrest") {
            if (args[1] == "player") {
                // If the player is talking to a cop, the new call goes straight into that cop's
                // slot. It skips the queue, replaces the cop's current call without completing it,
                // and does not call CarIn.
                if (BehaviourSingleton<Player>.instance.Interlocutor.CompareTag("Cop")) {
                    m_Calls[BehaviourSingleton<Player>.instance.Interlocutor] = new PoliceArrestPlayer(null, false);
                   
                } else {
                    StartArrestPlayer(null);
                }
            }
        } 
        else if (args[0] == "beat") {
            if (args[1] == "player") {
                if (BehaviourSingleton<Player>.instance.Interlocutor.CompareTag("Cop")) {
                    m_Calls[BehaviourSingleton<Player>.instance.Interlocutor] = new PoliceBeatPlayer(null);
                } else {
                    StartBeatPlayer(null);
                }
            }
        } 
        else if(args[0] == "arrestonly") {
            // The "arrestonly" command ignores the "player" target. Any other target is taken as
            // an NPC data name.
            if(args[1] == "player") {
                return;
            }
            var npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.name == args[1]);
            if(npc) {
                StartArrestOnly(npc);
        } else {
                Debug.Log("Command arrest_only cannot find npc " + args[1]);
            }
        }
        else if (args[0] == "kickout") {
            BehaviourSingleton<Player>.instance.MoveFromApartment(BehaviourSingleton<Player>.instance.CurrentApartment);
        }
    }

    #endregion
}

/// <summary>
/// A unit of work run by one cop. Run starts it once through OnRun when available, and Update
/// drives it each frame. Complete ends it, notifies subscribers and returns the cop to the
/// dispatcher.
/// </summary>
public abstract class PoliceCall
{
    public event Action<PoliceCall> CompleteCallback;
    [fsIgnore] public bool Cancelled { get; private set; }
    [fsIgnore] public Npc Cop { get; private set; }

    /// <summary>
    /// Set when OnRun has been called. It keeps OnRun from running twice and tells Police whether
    /// to call Update.
    /// </summary>
    private bool m_Run = false;

    protected abstract void OnRun();
    public abstract void Update();
    public abstract bool IsAvailable();
    protected PoliceCall() { }
    protected virtual NPCAction OpenDoorAction
    {
        get
        {
            return BehaviourSingleton<Police>.instance.CopOpenDoorAction;
        }
    }

    protected WayPoint TryOpenDoor(Apartment apartment, Action callback)
    {
        // The door is opened only when an apartment is given and the cop is not already inside it.
        // The waypoint is the apartment's child WayPoint named "outside_way_point".
        WayPoint open_way_point = (!apartment || Cop.CurrentApatment == apartment) ? null : apartment.GetComponentsInChildren<WayPoint>().FirstOrDefault(w => w.name == "outside_way_point");
        if (open_way_point) {
            // The callback runs after the open-door action completes. Without a door waypoint it
            // runs at once, so callers continue the same way in both cases.
            Cop.ApplyAction(OpenDoorAction, open_way_point.transform, null, delegate { callback(); });
        } else {
            callback();
        }
        return open_way_point;
    }

    protected void OnDoorUpdate()
    {
        // Ends the open-door action early once the cop has stopped moving and the Door above its
        // target shows as open. Subclasses call this from Update while no other phase is running.
        if (Cop.CurrentAction == OpenDoorAction && !Cop.IsKeepGoing() && Cop.Target.GetComponentInParent<Door>().IsVisualOpened()) {
            Cop.ForceActionComplete(null);
        }
    }

    public bool Run(Npc cop)
    {
        // Cop is reassigned on every call, because the dispatcher gives the call to a cop only
        // when it is run.
        Cop = cop;
        if (!m_Run && !Cancelled && IsAvailable()) {
            m_Run = true;
            OnRun();
        }
        // This parses as (not cancelled and ShouldBeCancelled) or IsTargetDead, so a dead target
        // ends the call even after a cancel. Cancelling also goes through Complete, so the cop is
        // reassigned.
        if(!Cancelled && ShouldBeCancelled() || IsTargetDead()) {
            m_Run = false;
            Cancelled = true;
            Complete();
        }
        return m_Run;
    }

    protected void Complete()
    {
        if (CompleteCallback != null) {
            CompleteCallback(this);
            // Subscribers are cleared after one invocation, so a second Complete does not notify
            // them again. OnComplete still runs each time.
            CompleteCallback = null;
        }
        OnComplete();
    }

    protected virtual void OnComplete()
    {
        BehaviourSingleton<Police>.instance.EventCompleted(this);
    }

    protected virtual bool ShouldBeCancelled()
    {
        return false;
    }

    protected virtual bool IsTargetDead()
    {
        return false;
    }

    public virtual bool IsSavable()
    {
        return false;
    }

    public virtual void OnSave(Queue<object> data)
    {
        
    }

    public virtual void OnLoad(Queue<object> data)
    {
        
    }

}

/// <summary>
/// Reuses the PoliceCall flow for the Paramedic. It takes that singleton's open-door action and
/// reports completion to it instead of Police.
/// </summary>
public abstract class ParamedicCall : PoliceCall
{
    protected ParamedicCall() {}
    protected override NPCAction OpenDoorAction {  get { return BehaviourSingleton<Paramedic>.instance.OpenDoorAction; } }
    protected override void OnComplete()
    {
        BehaviourSingleton<Paramedic>.instance.EventCompleted(this);
    }
}

public class PoliceSearch : PoliceCall
{
    public event Action<Npc, InventoryItemBase> FindItem;
    private Apartment m_Apartment;
    private NPCAction m_Search;
    private NPCAction m_Find;
    private InventoryItemBase[] m_Items;
    private int m_FindItems;

    public PoliceSearch(Apartment apartment, InventoryItemBase[] items)
    {
        m_Apartment = apartment;
        m_Items = items;
        m_Search = BehaviourSingleton<Police>.instance.CopSearchAction;
        m_Find = BehaviourSingleton<Police>.instance.CopFindAction;
    }

    protected override void OnRun()
    {
        // Only props on layer 0 are searched.
        SearchableProps[] props = m_Apartment.GetProps().Where(p => p.gameObject.layer == 0).ToArray();
        int index = 0;

        System.Action next_action = null;
        // The delegate calls itself through next_action to visit the props in order. For example,
        // with three props it runs three search actions and calls Complete on the fourth
        // invocation.
        next_action = delegate
        {
            if (index < props.Count()) {
                var p = props[index++];
                Cop.ApplyAction(m_Search, Misc.GetNearestValid(p.GetComponentsInChildren<WayPoint>(), Cop.transform.position).transform, null, delegate
                {
                    // Only the first listed item found in a prop, matched by name, is reported for
                    // that prop.
                    InventoryItemBase found = m_Items.FirstOrDefault(it => p.Inventory.Find(it.name));
                    if (found)
                    {
                        m_Find.SetBubbleIcon(found.icon);
                        Cop.ApplyAction(m_Find, null, null, delegate { next_action(); });
                        // The find is reported with the apartment's first roomer, which is null
                        // when the apartment has none.
                        FindItem(m_Apartment.roomers.FirstOrDefault(), found);
                    } else {
                        next_action();
                    }
                });
            } else {
                Complete();
            }
        };

        TryOpenDoor(m_Apartment, next_action);
    }

    public override void Update()
    {
        OnDoorUpdate();
    }

    public override bool IsAvailable()
    {
        return true;
    }

    /// <summary>
    /// Cancelled as soon as the apartment stops being repaired or rented, even mid-search.
    /// </summary>
    protected override bool ShouldBeCancelled()
    {
        return !m_Apartment.repaired || !m_Apartment.rented;
    }
}

public class PoliceRemoveProps : PoliceCall
{
    private Apartment m_Apartment;
    private NPCAction m_Search;
    private SearchableProps m_Props;
    private Npc m_Npc;
    private NPCAction[] m_NpcActions;

    /// <summary>
    /// Leaves every field unset. OnLoad fills them from the save queue.
    /// </summary>
    public PoliceRemoveProps() { }
    public PoliceRemoveProps(Apartment apartment, SearchableProps props, NPCData npcData, NPCAction[] npcActions)
    {
        m_Apartment = apartment;
        m_Props = props;
        m_Npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data == npcData);
        m_NpcActions = npcActions;
    }

    protected override void OnRun()
    {
        m_Search = BehaviourSingleton<Police>.instance.CopSearchAction;
        System.Action action = delegate
        {
            Cop.ApplyAction(m_Search, Misc.GetNearestValid(m_Props.GetComponentsInChildren<WayPoint>(), Cop.transform.position).transform, null, delegate
            {
                // The prop is hidden only after the cop reaches it and the search action
                // completes.
                m_Props.gameObject.SetActive(false);
                Complete();
            });
        };

        TryOpenDoor(m_Apartment, action);
    }

    public override void Update()
    {
        OnDoorUpdate();
    }

    public override bool IsAvailable()
    {
        // Availability is the inverse of cancellation, so a call that would be cancelled is never
        // started.
        return !ShouldBeCancelled();
    }

    protected override bool ShouldBeCancelled()
    {
        // Also cancelled when the prop is already hidden or the linked NPC is currently doing one
        // of the listed actions.
        return !m_Apartment.repaired || !m_Apartment.rented || !m_Props.gameObject.activeSelf ||
        (m_Npc != null && m_NpcActions != null && m_NpcActions.Contains(m_Npc.CurrentAction));
    }

    public override bool IsSavable()
    {
        return true;
    }

    public override void OnSave(Queue<object> data)
    {
        // Objects are saved by name: apartment settings name, prop settings name, NPC data name
        // and action names. OnLoad looks them up again by those names.
        data.Enqueue(m_Apartment.m_Settings.name);
        data.Enqueue(m_Props.m_Settings.name);
        // The placeholder text keeps exactly four entries per call, so OnLoad's four dequeues stay
        // aligned with the queue.
        data.Enqueue(m_Npc != null ? m_Npc.Data.name : "save skipped");
        data.Enqueue(m_NpcActions != null ? m_NpcActions.Select(a => a.name).ToArray() : new [] { "save skipped" });       
    }

    public override void OnLoad(Queue<object> data)
    {
        // Reads the four entries in the order OnSave wrote them. Any change to one method must be
        // matched in the other.
        string apartment = (string)data.Dequeue();
        string props = (string)data.Dequeue();
        string npc = (string)data.Dequeue();
        string[] npcActions = (string[])data.Dequeue();

        m_Apartment = Apartment.GetAllApartments().FirstOrDefault(a => a.m_Settings.name == apartment);
        m_Props = m_Apartment.GetProps().FirstOrDefault(p => p.m_Settings.name == props);
        m_Npc = Npc.GetAllNpcs().FirstOrDefault(n => n.Data.name == npc);
        m_NpcActions = npcActions.Select(actionName => NPCAction.AllNpcActions.FirstOrDefault(a => a.name == actionName)).ToArray();
    }

}

/// <summary>
/// Beats an NPC, then escorts it while its speed slowly drops. When it gets too slow, the cop kicks
/// it and the escort resumes. The call completes once the NPC is no longer a settler.
/// </summary>
public class PoliceArrest : PoliceCall
{
    /// <summary>
    /// Speeds are in NavMeshAgent units per second. Degradation is subtracted per second, and the
    /// escort stops at the kick threshold.
    /// </summary>
    private static float ESCORT_DEGRADATION = 0.1f;
    private static float KICK_THRESHOLD = 0.4f;
    private static float ESCORT_UPDATE_DELAY = 0.01f;
    private static float ESCORT_EPSILON = 1f;

    private Npc m_Npc;
    private NPCAction m_Beat;
    private NPCAction m_Kick;
    private bool m_Escort;
    private bool m_Started;
    private NavMeshAgent m_NpcAgent;
    private NavMeshAgent m_CopAgent;
    private float m_NpcSpeed;
    private float m_CopSpeed;
    private float m_EscortUpdateDelay = ESCORT_UPDATE_DELAY;

    public PoliceArrest(Npc npc)
    {
        m_Npc = npc;
        m_Beat = BehaviourSingleton<Police>.instance.CopBeatAction;
        m_Kick = BehaviourSingleton<Police>.instance.CopKickAction;
        m_Escort = false;
        m_NpcAgent = m_Npc.GetComponent<NavMeshAgent>();
        // The NPC's normal speed is cached at construction and restored after each kick and on
        // off-mesh links.
        m_NpcSpeed = m_NpcAgent.speed;
    }

    protected override void OnRun()
    {
        m_CopAgent = Cop.GetComponent<NavMeshAgent>();
        m_CopSpeed = m_CopAgent.speed;
        // The NPC is paused while the cop opens the door, and resumes before the beat so the beat
        // action can target it.
        m_Npc.Pause();
        m_Npc.Arrest = true;
        TryOpenDoor(m_Npc.CurrentApatment, delegate
        {
            m_Npc.Resume();
            // The escort phase starts only after the beat completes. m_Started also turns off
            // ShouldBeCancelled from then on.
            Cop.ForceApplyAction(m_Beat, null, m_Npc, delegate
            {
                m_Escort = true;
                m_Started = true;
            });
        });
    }

    public override void Update()
    {
        if (m_Escort) {
            // Completion restores the cop's speed. The NPC's speed is left as it is.
            if (!m_Npc.Settler) {
                Complete();
                m_Escort = false;
                m_CopAgent.speed = m_CopSpeed;
                return;
            }

            if (m_NpcAgent.speed > KICK_THRESHOLD) {
                // On an off-mesh link the NPC's speed goes back to its original value and keeps
                // falling again afterwards.
                if (m_NpcAgent.isOnOffMeshLink) {
                    m_NpcAgent.speed = m_NpcSpeed;
                } else {
                    // The cop is slowed to match the NPC. For example, a starting speed of 1.0
                    // falls to the 0.4 threshold after (1.0 − 0.4) / 0.1 = 6 seconds of escort.
                    m_NpcAgent.speed -= Time.deltaTime * ESCORT_DEGRADATION;
                    m_CopAgent.speed = m_NpcAgent.speed;
                }
            } else {
                // At the threshold the NPC stops and cries while the cop walks to its nearest
                // waypoint and kicks it. After the kick, the NPC's original speed is restored and
                // the escort restarts.
                m_CopAgent.speed = m_CopSpeed;
                m_NpcAgent.speed = 0f;
                m_Escort = false;
                m_Npc.SetAnimatorState((int)Npc.NPCActions.Cry);
                Cop.ApplyAction(m_Kick, Misc.GetNearestValid(m_NpcAgent.GetComponentsInChildren<WayPoint>(), Cop.transform.position).transform,
                    null, delegate
                    {
                        m_NpcAgent.speed = m_NpcSpeed;
                        m_Escort = true;
                    });
            }
            Cop.LookAtTarget(m_Npc.transform);
            if ((Cop.transform.position - m_Npc.transform.position).magnitude > ESCORT_EPSILON) {
                // The cop re-paths at most once per 0.01 s. At 60 fps, one frame of about 0.0167 s
                // drops the delay below zero and the next frame re-paths, so re-pathing happens
                // every other frame.
                if (m_EscortUpdateDelay > 0.0f) {
                    m_EscortUpdateDelay -= Time.deltaTime;
                } else {
                    Cop.Target = m_Npc.transform;
                    Cop.UpdateNavMesh();
                    m_EscortUpdateDelay = ESCORT_UPDATE_DELAY;
                }
            }
        } else {
            OnDoorUpdate();
        }
    }

    public override bool IsAvailable()
    {
        return m_Npc.IsAvailable();
    }

    protected override bool ShouldBeCancelled()
    {
        // Before the beat ends, a destroyed or deactivated NPC cancels the arrest. After that,
        // only IsTargetDead or losing settler status ends it.
        return !m_Started && (m_Npc == null || !m_Npc.gameObject.activeSelf);
    }

    protected override bool IsTargetDead()
    {
        // Unity's overloaded == treats a destroyed NPC as null, so a destroyed NPC also counts as
        // dead.
        return m_Npc == null || m_Npc.Dead;
    }

}
