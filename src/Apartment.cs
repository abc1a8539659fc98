/*
 * Models one rentable apartment: its repair timer, its roomers, player access and the UI stripes
 * that show its state. Repair, rent and eviction calls change m_Repaired, m_RepairTime and
 * m_Roomers, and most of them end in UpdateState, which derives stripe, timer, sound, dark-zone
 * and props visibility from the repaired, repairing and rented properties. Update counts the
 * repair timer down each frame and answers door knocks. Trigger callbacks track the player, NPCs
 * and cops inside the volume and decide when doors close. All apartments share a static array
 * sorted by number, and save and load pass through a queue in one fixed field order.
 */
using System;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;


public class Apartment: MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IBeginDragHandler, IDragHandler, IEndDragHandler , IDropHandler, SaveLoadHandler
{	

    public void OnPointerDown (PointerEventData eventData)
    {
		
    }
	
	public void OnPointerUp(PointerEventData eventData)
    {

    }

	public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks that arrive as part of a drag do not open the window.
        if (eventData.dragging) return;

        // The window opens only for a broken apartment or a rentable one; rented or repairing
        // apartments ignore clicks.
        if (IsBroken() || CanRent())
            ShowInfo();
	}

    /// <summary>
    /// Enqueues six entries in the exact order OnLoad reads them back. NPCs are written as lists of
    /// scene UIDs rather than object references.
    /// </summary>
    public void OnSave(Queue<object> data)
    {
        Func<Npc, string> getUid = npc => SaveLoadManager.GetUID(npc.gameObject);

        data.Enqueue(m_Repaired);
        data.Enqueue(m_RepairTime.seconds);
        data.Enqueue(FullAccess);
        data.Enqueue(PoliceHere);
        // The same NPC can appear more than once in the blackmail list, and each copy is saved as
        // its own UID entry.
        data.Enqueue(m_Blackmails.Select(n => getUid(n)).ToList());
        data.Enqueue(m_Roomers.Select(n => getUid(n)).ToList());
    }

    public void OnLoad(Queue<object> data)
    {
        // Each UID is resolved by scanning every Npc in the scene; a UID with no match becomes
        // null in the rebuilt list.
        var npcs = Misc.GetAllObjectsInScene<Npc>();
        Func<string, Npc> getByUid = uid => npcs.FirstOrDefault(n => SaveLoadManager.GetUID(n.gameObject) == uid);

        // Each cast must match the type OnSave enqueued at the same position; a different order or
        // type throws InvalidCastException.
        m_Repaired = (bool)data.Dequeue();
        m_RepairTime.seconds = (float)data.Dequeue();
        FullAccess = (bool)data.Dequeue();
        PoliceHere = (bool)data.Dequeue();
        if (PoliceHere && number == 3)
        {
            Debug.Log("Apartment 3: PoliceHere");
        }

        var blackmailUids = (List<string>)data.Dequeue();
        m_Blackmails = blackmailUids.Select(uid => getByUid(uid)).ToList();
        // The marker is only switched on here; an empty list leaves it as it was.
        if (m_Blackmails.Any())
            m_Blackmail.SetActive(true);

        var roomerUids = (List<string>)data.Dequeue();
        m_Roomers = roomerUids.Select(uid => getByUid(uid)).ToList();

        // Visuals are refreshed only after every flag is restored, because repaired, rented and
        // repairing each combine several of them.
        UpdateState();
    }

    /// <summary>
    /// Saved data is keyed by this GameObject's scene UID, the same scheme used for NPC references.
    /// </summary>
    public string HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnDrag(PointerEventData eventData)
    {
    }

    public void OnDrop(PointerEventData eventData)
    {
    }

    public Transform Target { get; set; }
    
    /// <summary>
    /// Seconds the label stripes and timer take to fade when the player enters or leaves.
    /// </summary>
    const float m_FadeTime = 0.3f;

    public ApartmentSettings m_Settings;
    public RentWindow m_RentWindow;
    public Image m_RentStripe;
    public Image m_RepairStripe;
    public Image m_Timer;
    public Text m_TimerText;
    /// <summary>
    /// Marker object, shown while m_Blackmails has entries.
    /// </summary>
    public GameObject m_Blackmail;
    public GameObject m_Props;
    /// <summary>
    /// Receives the props' inventory when the apartment is vacated; it stays hidden until ItemsOut.
    /// </summary>
    public SearchableProps m_OutBox;
    /// <summary>
    /// AlwaysRented makes rented and repaired true and stops RemoveNpc from emptying the apartment.
    /// AlwaysOpen keeps the Access layer on.
    /// </summary>
    public bool AlwaysRented;
    public bool AlwaysOpen;
    public AudioSource RepairSound;
    
    [HideInInspector]
    public bool FullAccess = true;
    [HideInInspector]
    public List<SearchableProps> SomethingLost = new List<SearchableProps>();

    /// <summary>
    /// The same NPC may be listed more than once; RemoveBlackmail with all set removes every copy.
    /// </summary>
    List<Npc> m_Blackmails = new List<Npc>();

    /// <summary>
    /// Shared by every instance and rebuilt in each Awake, so the last Awake to run sets the final
    /// array.
    /// </summary>
    static Apartment[] s_AllApartments;

    /// <summary>
    /// Remaining repair time. It is positive while repairing and is counted down in Update.
    /// </summary>
    RealTime m_RepairTime = new RealTime();
	
    List<Npc> m_Roomers = new List<Npc>();

    /// <summary>
    /// NPCs currently inside the trigger, added on enter and removed on exit.
    /// </summary>
    List<Npc> m_BoundedNpcs = new List<Npc>();

    public DarkZoneController[] m_DarkZones;

    /// <summary>
    /// Access is stored as the GameObject's layer, and layer 2 means open. The setter forces 2
    /// while AlwaysOpen or FullAccess is set, so with FullAccess true, Access = false still leaves
    /// layer 2.
    /// </summary>
    [HideInInspector]
    public bool Access {
        get { return gameObject.layer == 2; }
        set { gameObject.layer = value || AlwaysOpen || FullAccess ? 2 : 0; }
    }
    
    /// <summary>
    /// Set when a Cop collider enters. Cleared when it exits, on Rent, and when the police car
    /// leaves.
    /// </summary>
    public bool PoliceHere { get; private set; }

    private bool m_Repaired;

    public Door[] Doors { get; private set; }

    void Awake()
    {
        SaveLoadManager.Handle(this);
        // FindObjectsOfType returns only active apartments, so inactive ones are left out of the
        // shared list.
        s_AllApartments = FindObjectsOfType<Apartment>();
        // Sorts ascending by m_Number, so GetAllApartments yields apartments 1, 2, 3 in that order
        // whatever their scene order.
        Array.Sort(s_AllApartments, (a1, a2) =>  a1.number - a2.number);
    }

	void Start () 
	{
        // Doors and dark zones are read from children before UpdateState runs, because UpdateState
        // toggles the dark zones.
        Doors = GetComponentsInChildren<Door>();
        m_DarkZones = GetComponentsInChildren<DarkZoneController>();
        if (m_OutBox != null)
            m_OutBox.gameObject.SetActive(false);
        UpdateState();
        // PoliceHere is cleared whenever the police car leaves, in addition to a cop leaving the
        // trigger.
        BehaviourSingleton<Police>.instance.PoliceCarOut += () => PoliceHere = false;
	}

    public bool IsChildrenDoor(Door _door) {
        foreach (Door door in Doors)
        {
            if ( door == _door )
            return true;
        }
        return false;
    }

    public List<Npc> GetBoundedNpcs()
    {
        // Destroyed or deactivated NPCs are pruned first. Callers receive the internal list
        // itself.
        m_BoundedNpcs.RemoveAll(n => n == null || n.gameObject == null || !n.gameObject.activeSelf);
        return m_BoundedNpcs;
    }

    /// <summary>
    /// The apartment counts as rented if it has any roomer, is the player's own apartment, or is
    /// AlwaysRented.
    /// </summary>
    public bool rented {get { return (m_Roomers != null && m_Roomers.Count > 0) || BehaviourSingleton<Player>.instance.CurrentApartment == this || AlwaysRented; }}
    public int number { get { return m_Settings.m_Number; } }

    public Npc[] roomers { get { return m_Roomers.ToArray();  } }

	public bool IsEmpty()
	{
		return m_Roomers.Count == 0;
	}

    public bool CanRent()
	{
        return repaired && !rented && !repairing;
	}

    /// <summary>
    /// Broken means not repaired with no timer running, so a repairing apartment is neither broken
    /// nor rentable.
    /// </summary>
    public bool IsBroken()
    {
        return !repaired && !repairing;
    }

    /// <summary>
    /// Starts the countdown only from the broken state. A positive time makes repairing true and
    /// Update ticks it down; zero or a negative value leaves the apartment broken.
    /// </summary>
    public void Repair(float _seconds)
    {
        if (!IsBroken())
            return;

        m_RepairTime.seconds = _seconds;
        m_OutBox.gameObject.SetActive(false);
        UpdateState();
    }

    /// <summary>
    /// Revokes door and full access for the new tenants and appends them. Each NPC is notified
    /// before any quest condition fires, so every new roomer is already listed when the conditions
    /// run.
    /// </summary>
    public void Rent(params Npc[] npcs)
    {
        foreach (Door door in Doors)
            door.FullPermission = false;
        FullAccess = false;
        PoliceHere = false;

        m_Roomers.AddRange(npcs);
        
        foreach (Npc npc in npcs)
            npc.OnRent(this);
        foreach (Npc npc in npcs)
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<RentApartmentCondition>(this, npc);

        FullAccess = false;
        UpdateState();
    }

    /// <summary>
    /// Ignores an NPC who already lives here. Unlike Rent, it marks the apartment repaired, moves
    /// the NPC under the apartment's parent, skips OnRent and door permissions, and fires the quest
    /// condition only when moveInAction is set.
    /// </summary>
    public void ForceRent(Npc npc, bool moveInAction = false)
    {
        if (m_Roomers.Contains(npc)) return;

        npc.transform.SetParent(transform.parent);
        m_Roomers.Add(npc);
        m_Repaired = true;
        
        FullAccess = false;
        UpdateState();
        if (moveInAction)
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<RentApartmentCondition>(this, npc);
    }

    /// <summary>
    /// Adds the NPC with no duplicate check and no state refresh.
    /// </summary>
    public void AddNpc(Npc npc)
    {
        m_Roomers.Add(npc);
    }

    /// <summary>
    /// When the last roomer leaves, the props empty into the out box, which is shown only if that
    /// NPC is dead or arrested, and the apartment resets.
    /// </summary>
    public void RemoveNpc(Npc npc)
    {
        m_Roomers.Remove(npc);
        m_BoundedNpcs.Remove(npc);

        if (AlwaysRented)
            return;

        if (m_Roomers.Count == 0) {
            PropsOut(npc.Dead || npc.Arrest);
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<ApartmentEmpty>(this);
        }
        // This runs on every removal, even while this apartment still has roomers. It fires once
        // no apartment other than AlwaysRented ones has a roomer.
        if (!GetAllApartments().Any(a => !a.AlwaysRented && a.roomers.Length > 0))
        {
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<ApartmentsEmpty>();
        }
    }

    /// <summary>
    /// Roomers' bubbles are forced on exactly while the dark zones are hidden.
    /// </summary>
    public void EnableDarkzones(bool enable)
    {
        foreach (DarkZoneController dark in m_DarkZones)
            dark.gameObject.SetActive(enable);
        foreach (Npc npc in roomers)
            npc.ForceBubbles = !enable;
    }

    /// <summary>
    /// With several roomers, only the first gets the social move-out action; a single roomer gets
    /// the plain move-out action.
    /// </summary>
    public void MoveOut()
    {
        if (roomers.Length > 1) 
            roomers.First().ForceApplyAction(BalanceSingleton<GameSettings>.instance.m_MoveOutSocialAction);
        else if (roomers.Length == 1)
            roomers.Last().ForceApplyAction(BalanceSingleton<GameSettings>.instance.m_MoveOutAction);
        else
            Debug.LogError("Apartment has no roomers", this);
    }
	
	/// <summary>
	/// Moves every searchable prop's inventory into the out box, evicts the player, closes access
	/// and marks the apartment unrepaired, then hands over to ReleaseApartment.
	/// </summary>
	void PropsOut(bool show_box)
    {
        var box = m_OutBox.GetComponent<SearchableProps>();
        // The box is cleared first so it holds only the items from this eviction.
        box.Inventory.Clear();
        foreach (var props in GetProps())
        {
            box.Inventory.Add(props.Inventory.ToArray());
            props.Inventory.Clear();
        }
		BehaviourSingleton<SceneGui>.instance.ClosePropsInventory ();

        BehaviourSingleton<Player>.instance.MoveFromApartment(this);
        Access = false;
        EnableDarkzones(false);
        
        m_Repaired = false;
        if (show_box)
            ItemsOut();

        ReleaseApartment();
    }

    void ItemsOut() {
        m_OutBox.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each camera controller whose level is not -1 gives one camera back to the player's
    /// inventory.
    /// </summary>
    void ReleaseApartment() {
        SomethingLost.Clear();
        foreach (var controller in GetComponentsInChildren<CameraDeviceController>().Where(c => c.CurrentLevel() != -1))
            BehaviourSingleton<Player>.instance.inventory.Add(controller.RemCamera(), 1);
        m_Repaired = false;
        UpdateState();
    }

    /// <summary>
    /// The player's current apartment and AlwaysRented ones count as repaired whatever m_Repaired
    /// holds.
    /// </summary>
    public bool repaired { get { return m_Repaired || BehaviourSingleton<Player>.instance.CurrentApartment == this || AlwaysRented; } }
    /// <summary>
    /// With m_Repaired false and 4.2 seconds left, repairing is true; once the count reaches 0 or
    /// below it turns false.
    /// </summary>
    public bool repairing { get { return !repaired && m_RepairTime.seconds > 0f; } }

    public int costs  { get { return m_Settings.m_Costs; } }

    public SearchableProps[] GetProps()
	{
        // Only props that also carry an ActionsList are included.
        return GetComponentsInChildren<SearchableProps>().Where(p => p.GetComponent<ActionsList>()).ToArray();
	}

    public static Apartment[] GetAllApartments()
    {
        return s_AllApartments;
    }

    public static Npc[] GetAllRoomers()
    {
        // Distinct collapses an NPC listed in two apartments into one entry.
        return GetAllApartments().SelectMany(apartment => apartment.roomers).Distinct().ToArray();
    }

    public void ShowInfo()
    {
		BehaviourSingleton<SceneGui>.instance.ShowApartmentWindow(this);
    }

    public void AddBlackmail(Npc npc) {
        // NPCs who don't live here are rejected. Each accepted call adds one more entry,
        // duplicates included.
        if (roomers.All(n => n != npc)) {
            Debug.LogError(npc + " doesn't live in apartment " + this);
            return;
        }

        m_Blackmails.Add(npc);
        m_Blackmail.SetActive(true);
    }

    /// <summary>
    /// The marker is hidden only when exactly one blackmail is recorded; the list itself is left
    /// unchanged.
    /// </summary>
    public void HideBlackmail() {
        if (m_Blackmails.Count == 1) {
            m_Blackmail.SetActive(false);
        }
    }

    public void RemoveBlackmail(Npc npc, bool all = false) {
        // Nothing happens unless the NPC both lives here and has a blackmail entry.
        if (roomers.All(n => n != npc) || m_Blackmails.All(n => n != npc))
            return;

        if (all)
            m_Blackmails.RemoveAll(n => n == npc);
        else
            m_Blackmails.Remove(npc);

        m_Blackmail.SetActive(m_Blackmails.Count > 0);
    }

    /// <summary>
    /// Call this after changing m_Repaired, m_RepairTime or the roomers. Every UI reference here is
    /// optional except m_Props.
    /// </summary>
    public void UpdateState(){
        if (m_RepairStripe)
            m_RepairStripe.gameObject.SetActive(!repaired);
        if (m_Timer)
            m_Timer.gameObject.SetActive(repairing);
        if (RepairSound) {
            if (repairing)
                RepairSound.Play();
            else
                RepairSound.Stop();
        }
        if (m_RentStripe)
            m_RentStripe.gameObject.SetActive(repaired && !rented);
        
        EnableDarkzones(repaired && rented);
        m_Props.SetActive(repaired);
    }

	void Update () 
	{
        // The timer is frozen while a save loads, so restored values are not decremented mid-load.
        if (SaveLoadManager.IsLoadInProgress)
            return;
                
        if (repairing)
        {
            m_RepairTime.seconds -= Time.deltaTime;
            // The label shows game time, converted from the remaining real seconds by RealTime.
            m_TimerText.text = Misc.FormatTimeHM(Mathf.RoundToInt(m_RepairTime.gameTime));
            
            // The fill is remaining time over total time; 2.5 of 10 seconds gives 0.25.
            m_RepairStripe.fillAmount = m_RepairTime.seconds / m_Settings.m_RepairTime.seconds;
            // This is checked again after the decrement, so the frame in which time crosses zero
            // completes the repair once.
            if (!repairing) {
                m_Repaired = true;
                BehaviourSingleton<QuestManager>.instance.InvokeCondition<RepairApartmentCondition>(this);
                UpdateState();
            }
        }
        else if (m_RepairStripe && m_RepairStripe.fillAmount != 1)
            m_RepairStripe.fillAmount = 1;

        CheckDoors();
	}

    /// <summary>
    /// Each knock flag is consumed. A roomer is sent to open the door only if no roomer is already
    /// opening it.
    /// </summary>
    void CheckDoors()
    {
        foreach (Door door in Doors)
        {
            if (door.KnockKnock)
            {
                door.KnockKnock = false;
                if (!IsNpcTryOpenDoor()) 
                {
                    Npc npc = GetTheRoomerNearestToTheDoor();
                    if (npc) 
                        npc.ForceApplyAction(BalanceSingleton<GameSettings>.instance.m_OpenDoorAction);
                }
            }
        }
    }

    bool IsNpcTryOpenDoor()
    {
        return roomers.Any(n => n.CurrentApatment == this && (BalanceObject)n.CurrentAction == BalanceSingleton<GameSettings>.instance.m_OpenDoorAction);
    }

    /// <summary>
    /// Uses the first door as the reference point. Roomers who are at home and available are
    /// ordered by NpcKind, then by squared distance to that door. Returns null when there are no
    /// doors or no candidates.
    /// </summary>
    Npc GetTheRoomerNearestToTheDoor()
    {
        var firstDoor = Doors.FirstOrDefault();
        return firstDoor 
            ? roomers.Where(n => n.CurrentApatment == this && n.IsAvailable()).OrderBy(n => n.Data.NpcKind).ThenBy(n => (firstDoor.transform.position - n.transform.position).sqrMagnitude).FirstOrDefault()
            : null;
    }

    /// <summary>
    /// A player entering opens access and fades the labels out. An NPC is recorded as bound, and if
    /// CheckAccess returns false it may be sent to search lost props. A cop sets PoliceHere.
    /// </summary>
    void OnTriggerEnter(Collider _col) 
	{
		if (_col.CompareTag ("Player"))
		{
			Access = true;
            if (m_RepairStripe)
                m_RepairStripe.CrossFadeAlpha(0f, m_FadeTime, false);
            if (m_RentStripe)
                m_RentStripe.CrossFadeAlpha(0f, m_FadeTime, false);
            if (m_Timer)
                m_Timer.CrossFadeAlpha(0f, m_FadeTime, false);
            if (m_TimerText)
                m_TimerText.CrossFadeAlpha(0f, m_FadeTime, false);
        }
        else if (_col.CompareTag("NPC")) {
            var npc = _col.GetComponent<Npc>();
            m_BoundedNpcs.Add(npc);
            if (!CheckAccess())
                CheckLost(npc);
        }
        else 
            if (_col.CompareTag("Cop"))
                PoliceHere = true;
    }

    void OnTriggerStay(Collider _col) 
	{
		if (_col.CompareTag ("Player"))
		{
			// Target is set only from stay callbacks, so it is null during the player's entry
			// frame.
			Target = _col.transform;
		}
        if (_col.CompareTag ("NPC"))
        {
            CheckAccess();
        }
    }

    /// <summary>
    /// Restores the labels, drops Target, and cancels each roomer's hate-player action: a running
    /// one is completed, a queued one is removed.
    /// </summary>
    void OnTriggerExit(Collider _col) 
	{
		if (_col.CompareTag ("Player"))
		{
			Access = false;
			if (m_RepairStripe)
				m_RepairStripe.CrossFadeAlpha(1f, m_FadeTime, false);
			if (m_RentStripe)
				m_RentStripe.CrossFadeAlpha(1f, m_FadeTime, false);
            if (m_Timer)
                m_Timer.CrossFadeAlpha(1f, m_FadeTime, false);
            if (m_TimerText)
                m_TimerText.CrossFadeAlpha(1f, m_FadeTime, false);
            Target = null;
            foreach (var roomerNpc in roomers)
            {
                if (BalanceSingleton<GameSettings>.instance.m_HatePlayer.Equals(roomerNpc.CurrentAction))
                {
                    roomerNpc.ForceActionComplete(null);
                }
                else
                {
                    roomerNpc.RemoveFromQueue(BalanceSingleton<GameSettings>.instance.m_HatePlayer);
                }
            }
		}
		else if (_col.CompareTag("NPC")) {
		    m_BoundedNpcs.Remove(_col.GetComponent<Npc>());
        }
		else if (_col.CompareTag("Cop"))
            PoliceHere = false;
    }

    /// <summary>
    /// Acts only when access is restricted but currently open. With the player inside, the nearest
    /// available roomer offends the player and the doors close; with none available but a roomer
    /// already opening, the player is dropped as target. Returns true whenever the player is
    /// inside.
    /// </summary>
    bool CheckAccess() {
        if (!FullAccess && !AlwaysOpen && Access) {
        	if (Target) {
        	    var npc = GetTheRoomerNearestToTheDoor();
        	    if (npc) {
        	        npc.OffencePlayer();
        	        CloseDoors();
        	    } else if (IsNpcTryOpenDoor()) {
        	    	Target = null;
        	        CloseDoors();
        	    }
        	    return true;
        	} else 
        	    CloseDoors();
        }
        return false;
    }

    /// <summary>
    /// Chains searches: the "what" action runs first, then each completion callback pops the next
    /// lost prop and sends the NPC to that prop's nearest valid waypoint, until the list is empty.
    /// </summary>
    bool CheckLost(Npc npc) {
        if (SomethingLost.Any()) {
            // The delegate is declared before it is assigned so the lambda can pass itself as its
            // own completion callback.
            UnityAction search = null;
            search = () => {
                if (SomethingLost.Any()) {
                    var lost = SomethingLost.First();
                    SomethingLost.RemoveAt(0);
                    npc.ApplyAction(BalanceSingleton<GameSettings>.instance.m_SearchSomething, Misc.GetNearestValid(lost.GetComponentsInChildren<WayPoint>(), transform.position, npc).transform, null, search);
                }
            };
            npc.ForceApplyAction(BalanceSingleton<GameSettings>.instance.m_What, null, null, search);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Door permissions are kept when this is the player's own apartment.
    /// </summary>
    void CloseDoors() {
        Access = false;
        if (!Equals(BehaviourSingleton<Player>.instance.CurrentApartment))
            Doors.Modify(d => d.FullPermission = false);
    }
    
    /// <summary>
    /// Returns whether funds sufficed at call time. The repair starts only inside the purchase
    /// callback, and a failed purchase shows a message box.
    /// </summary>
    public bool TryRepair ()
    {
        if (IsBroken()) {
            bool canBuy = BehaviourSingleton<Funds>.instance.CanBuy(m_Settings.m_RepairCost, InventoryItemBase.CurrencyInShop.Money);
            BehaviourSingleton<Funds>.instance.BuyRepair(m_Settings.m_RepairCost, number, purchased => {
                if (purchased)
                    Repair(m_Settings.m_RepairTime.seconds);
                else
                    MessageBox.Show("$574");
            });
            return canBuy;
        }
        return false;
    }

    public void TryRent()
    {
        if (CanRent())
            m_RentWindow.Show(this);
    }

}
