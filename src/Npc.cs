/*
 * Drives one settler in a Unity scene: a priority-sorted action queue picks what the npc does, the
 * NavMeshAgent walks it to a waypoint chosen for that action, and the action then plays its
 * animation, bubble and audio for its duration before applying stats, items and callbacks. Update
 * is the main loop: while busy it waits for arrival, then for an optional partner, then for the
 * duration timer; when idle, FindNextAction draws from the tail queue, the job timetable, or a
 * random usual or social action after a random pause. Trigger, sight and dialogue callbacks inject
 * reactions through ForceApplyAction. OnSave and OnLoad write and read one fixed sequence of
 * values through a shared queue, so both must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FullInspector;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Random = UnityEngine.Random;

/// <summary>
/// General settler controller
/// </summary>
public class Npc : BaseBehavior, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, SaveLoadHandler
{
	/// <summary>
	/// Raised by MoveOut after the npc has left its apartment and been reparented under RecentNpcs.
	/// </summary>
	public event Action<Npc> OnNpcMoveOut;

	/// <summary>
	/// Values are cast to int and written to the animator's "state" parameter by SetAnimatorState,
	/// and the int is also saved, so reordering members changes what configured and saved states
	/// mean. None (0) is the idle state used by Pause, SetAction and the wait between actions;
	/// Custom instantiates CurrentAction.CustomEffect instead of touching the animator.
	/// </summary>
	public enum NPCActions
	{
		[Tooltip("Actions list")]
		None = 0,

		[Tooltip("Random Actions list")]
		DoSomething,
		Watch,
		ReadBook,
		Sleep,
		Death,

		//these actions can be called
		Visit,
		Fight,
		OpenDoor,
		CloseDoor,
		Offence,
		Kill,
		Phone,

		//UsualActions
		Eat,
		Alcohol,
		BurnLetters,
		CleanGun,
		Clean,
		Coffee,
		Cry,
		Dance,
		DialogAgressive,
		DialogCalm,
		Disease,
		Flag,
		Make,
		Paint,
		PlayViolin,
		Sing,
		SmokeCig,
		SmokeTube,
		Walk,
		Write,
		Piano,
		Joy,
		Sorrow,
		ArrestCryStand,
		ArrestCryDown,
		AddPoster,

		//social
		ChildPlay,
		Kick,
		Beating,
		Suicide,
		MakeLove,

		KillingKnife,
		Poisoning,
		KillingDeath,
		KillingKnifeDeath,
		KillingHusband,
		SleepFloor,

		Spy,

		Paint_prepare,
		Paint_main,

		Destruction_statue,

		Sculpt,
		Sculpt_alone,
		Posing,

		Flagstock,
		Flagshtok_burn,
		Begging_food,
		Fear,
		Scratch,
		Shit,
		Blast,
		Beat_wife,
		Poushen,
		Death_car,
		Suicide_gun,
		Make_potion,
		Explosion_small,
		Statue_turn,
		Cat_eat,
		Custom
	}

    /// <summary>
    /// Cast to int and written to the animator's "walk_state" parameter each frame while the agent
    /// is still moving.
    /// </summary>
    public enum NPCWalkActions
    {
        Walk,
        WalkBag
    }

    //compare action with our type
    private NPCAction GetReleatedAction(InventoryItemBase _item)
    {
        // Returns the first interest action that has a WayPoint-tagged waypoint whose parent
        // object is named like the furniture's prefab; search order is interests, then their
        // actions, then each action's waypoints, and the first hit wins. Items that are not
        // furniture give null.
        InventoryItemFurniture furniture = _item as InventoryItemFurniture;
        if (furniture == null)
            return null;

        foreach (NPCInterest interest in Data.Interests)
        {
            foreach (NPCAction action in interest.Actions)
            {
                foreach (GameObject target in action.WayPoints)
                {
                    if (target.CompareTag("WayPoint"))
                    {
                        Transform parent = target.transform.parent;

                        if (parent != null && parent.name == furniture.Prefab.name)
                            return action;
                    }
                }
            }
        }

        return null;
    }
	#region Saves
	/// <summary>
	/// Write order: data name, active flag, position, Settler, Dead, WaitArrest, ArrestImmune,
	/// DialogId, apartment, the current-action block, the queue, the animator state, the skeleton
	/// block, sale items, blackmailed directives and personal items. OnLoad dequeues and casts in
	/// exactly this order, so adding, removing or reordering a value here must be mirrored there.
	/// </summary>
	void SaveLoadHandler.OnSave(Queue<System.Object> data)
	{
		if (NoSaveLoad)
			return;

		data.Enqueue(this.Data.name);
		data.Enqueue(gameObject.activeSelf);
		data.Enqueue(transform.position);
		data.Enqueue(Settler);
		data.Enqueue(Dead);
		data.Enqueue(WaitArrest);
		data.Enqueue(ArrestImmune);
        data.Enqueue(DialogId);

		// The literal "null" is the sentinel OnLoad compares against for an npc without an
		// apartment.
		data.Enqueue(apartment == null ? "null" : apartment.m_Settings.name);

		if (CurrentAction == null)
		{
			data.Enqueue("null");
		}
		else
		{
			// Finds the queue entry of the running action so its custom target or callback can be
			// checked below.
			QueueElement q = m_ActionsQueue.FirstOrDefault(e => e.action == CurrentAction);

			// OnLoad rebuilds actions from their name alone, with no target, partner or callback,
			// so actions marked NoSaveLoad, player or social actions, partnered actions and
			// entries with a target or callback are stored as "save_skipped" and not restarted.
			if (CurrentAction.NoSaveLoad || CurrentAction is NPCPlayerAction || CurrentAction is NPCSocialAction || m_ActionPartner != null || q != null && (q.target != null || q.callback != null))
			{
				data.Enqueue("save_skipped");
			}
			else
			{
				data.Enqueue(CurrentAction.name);
                // With DontSaveProgress the full duration is written, so the action restarts from
                // its beginning after load; otherwise the remaining seconds are written, e.g. 7.5
                // left of 20.
                data.Enqueue(CurrentAction.DontSaveProgress ? CurrentAction.Duration.seconds : m_CurrentActionDuration);
				data.Enqueue(m_SocialActionWaitTime);
				data.Enqueue(m_WaitActionPartner);
			}
		}

		// The three queues are merged into one list; OnLoad puts every restored element back into
		// m_ActionsQueue, so the tail and deferred distinction is not kept across a save.
		List<QueueElement> actual_queue = this.m_ActionsQueue
			.Concat(this.m_TailQueue)
			.Concat(this.m_DeferredQueue).ToList();
		
		data.Enqueue(actual_queue.Count);

		for (int i = 0; i < actual_queue.Count; i++)
		{
			QueueElement el = actual_queue[i];

			// A "null" placeholder keeps the written count matching the number of entries; OnLoad
			// skips placeholders. Entries are placeholdered when marked NoSaveLoad, when they
			// carry a target or callback, or when they are the running action with a partner and
			// are not a social action with its SocialAction set.
			if (el.action.NoSaveLoad || el.target != null || el.callback != null || CurrentAction == el.action && (!(el.action is NPCSocialAction) || !IsValidSocial(el.action)) && m_ActionPartner != null)
			{
				data.Enqueue("null");
			}
			else
			{
				data.Enqueue(el.action.name);
			}
		}
		
		data.Enqueue(m_AnimatorState);
		
		// The flag tells OnLoad whether three skeleton values follow.
		bool has_skeleton = m_SkeletonAnimation != null;
		data.Enqueue(has_skeleton);
		if (m_SkeletonAnimation != null)
		{
			data.Enqueue(m_SkeletonAnimation.loop);
			data.Enqueue(m_SkeletonAnimation.GetLastAnimtaion());

			// The time of the state's track 0 entry, when present, overrides the skeleton's own
			// time.
			float time = 0;
            if (m_SkeletonAnimation.skeleton != null) {
			    time = m_SkeletonAnimation.skeleton.Time;
            }
            if (m_SkeletonAnimation.state != null && m_SkeletonAnimation.state.GetCurrent(0) != null) {
                time = m_SkeletonAnimation.state.GetCurrent(0).Time;
            }
            // Zero for DontSaveProgress actions so the animation replays from its start, in line
            // with the duration written above.
            data.Enqueue(CurrentAction && CurrentAction.DontSaveProgress ? 0 : time);
        }

		// Sale and personal items write their own sections in a format owned by Inventory.
		SaleItems.OnSave(data);

		// The count comes first so OnLoad knows how many ints to dequeue.
		data.Enqueue(m_BlackmailedDirectives.Count);
		m_BlackmailedDirectives.Modify(d => data.Enqueue(d));

		m_PersonalItems.OnSave(data);
	}

	void SaveLoadHandler.OnLoad(Queue<System.Object> data)
	{
		if (NoSaveLoad)
			return;

		string dataName = (string)data.Dequeue();
		// Looks the data asset up by its saved name among all NPCData; ChangeNPCData then swaps
		// personal items and resets DialogId.
		ChangeNPCData(NPCData.AllNpcData.FirstOrDefault(t => t.name == dataName));

		bool active = (bool)data.Dequeue();
		gameObject.SetActive(active);
		// Inactive npcs are not initialised here; Init is guarded by isInited, so a later Start or
		// OnRent does the work once.
		if (gameObject.activeSelf)
		{
			Init();
		}

		var agent = GetComponent<NavMeshAgent>();

		// Warp moves the agent straight to the saved position without building a path.
		agent.Warp((Vector3)data.Dequeue());
		Settler = (bool)data.Dequeue();
		Dead = (bool)data.Dequeue();
		WaitArrest = (bool)data.Dequeue();
		ArrestImmune = (bool)data.Dequeue();
        DialogId = (string)data.Dequeue();

		string apartment_name = (string)data.Dequeue();
		// An npc saved without an apartment but currently sitting under an apartment hierarchy is
		// moved under RecentNpcs, the same parent MoveOut uses.
		if (apartment_name == "null")
		{
			if (transform.parent.GetComponentInChildren<Apartment>())
			{
				transform.SetParent(GameObject.Find("RecentNpcs").transform);
			}
		}
		else
		{
			// The apartment is matched by its settings asset name, and the npc is parented to the
			// apartment's parent, as in OnRent.
			Apartment a = Apartment.GetAllApartments().FirstOrDefault(t => t.m_Settings.name == apartment_name);
			this.apartment = a;
			if (a != null)
			{
				transform.SetParent(this.apartment.transform.parent);
			}
			else
			{
				Debug.LogError("Npc ("+gameObject.name+") cannot find apartment " + apartment_name);
			}
		}

		// When the running action was not restored, its animator state and skeleton pose are read
		// below but not applied.
		bool currentActionSkipped = false;
		string action_name = (string)data.Dequeue();
		// The current action is normally also in the saved queue, because it stays in
		// m_ActionsQueue until it completes, so it comes back through the queue loop below as well
		// as through SetAction here.
		m_ActionsQueue.Clear();

		if (action_name == "null")
		{
			Debug.Log("Npc ("+ name + ") have no action for load");
		}
		else if (action_name == "save_skipped")
		{
			currentActionSkipped = true;
		}
		else
		{
			NPCAction action = NPCAction.AllNpcActions.FirstOrDefault(a => a.name == action_name);
			if (action == null)
			{
				Debug.LogError("Npc ("+ name +") cannot load action " + action_name);
			}
			else
			{
				QueueElement element = new QueueElement(action, null, null, null);
				if (gameObject.activeSelf)
				{
					// SetAction needs the agent, bubble and listeners set up by Init, so it runs
					// only on active objects.
					SetAction(element);
				}
			}
			// These three values follow the name even when the action lookup failed, keeping the
			// queue aligned; the duration overwrites the full duration that SetAction just set.
			m_CurrentActionDuration = (float)data.Dequeue();
			m_SocialActionWaitTime = (float)data.Dequeue();
			m_WaitActionPartner = (bool)data.Dequeue();
		}

		int queue_amount = (int)data.Dequeue();
		// Post-decrement runs the body exactly queue_amount times, e.g. 3 gives three iterations
		// and 0 gives none.
		while (queue_amount-- > 0)
		{
			string ac = (string)data.Dequeue();
			if (ac == "null")
			{
				Debug.Log("Npc ("+ name +") try to load wrong queue element");
			}
			else
			{
				// Elements come back in saved order without targets, partners or callbacks and
				// without re-sorting by priority.
				m_ActionsQueue.Add(new QueueElement(NPCAction.AllNpcActions.FirstOrDefault(a => a.name == ac), null, null, null));
			}
		}
		
		// The state is dequeued in every case to keep later reads aligned.
		int animator_state = (int)data.Dequeue();
		if (!currentActionSkipped)
		{
			SetAnimatorState(animator_state);
		}

		bool has_skeleton = (bool)data.Dequeue();
		if (has_skeleton)
		{
			bool  loop           = (bool)  data.Dequeue();
			var   animationName  = (string)data.Dequeue();
			float time           = (float) data.Dequeue();
			if (m_SkeletonAnimation != null)
			{
				// The pose is applied when a SkeletonDataSwitcher child raises onLoad, or
				// immediately when there is none; isInited and the skip flag are checked when the
				// closure runs, not when it is built.
				Action load = () => {
                    if (!currentActionSkipped && isInited) {
					    m_SkeletonAnimation.loop  = loop;
					    m_SkeletonAnimation.AnimationName = animationName;

					    // Advancing the freshly set animation by the saved seconds puts it back at
					    // its saved point.
					    m_SkeletonAnimation.Update(time);   
                    }
				};

				var skeletonDataSwitcher = GetComponentInChildren<SkeletonDataSwitcher>();

				if (skeletonDataSwitcher)
					skeletonDataSwitcher.onLoad += load;
				else
					load();
			}
		}

		SaleItems.OnLoad(data);

		// Cleared first so loading into a live npc does not merge old directives with saved ones.
		m_BlackmailedDirectives.Clear();
		int directives_count = (int)data.Dequeue();
		for (int i = 0; i < directives_count; i++)
			m_BlackmailedDirectives.Add((int)data.Dequeue());

		// Police flows for bodies and arrests are restarted from the restored flags, for active
		// npcs only.
		if (Dead && gameObject.activeSelf)
		{
			BehaviourSingleton<Police>.instance.StartRemoveBody(this);
		}

		if (WaitArrest && gameObject.activeSelf)
		{
			BehaviourSingleton<Police>.instance.StartArrest(this);
		}
		
		m_PersonalItems.OnLoad(data);
	}

	string SaveLoadHandler.HandlerID()
	{
		// The id from SaveLoadManager pairs saved data with this game object on load.
		return SaveLoadManager.GetUID(gameObject);
	}
	#endregion

	#region Setup
	//view settings
	private string[] ViewTags = { "NPC", "Player", "Poster" };
	/// <summary>
	/// Sight checks start one unit above the npc's position.
	/// </summary>
	private Vector3 ViewDelta { get { return new Vector3(0, 1, 0); } }
	private Vector3 ViewPoint { get { return transform.position + ViewDelta; } }

	public NPCType NpcType { get { return Data.Type; } }
	public Job Job { get { return Data.Job; } }

	public NPCStats Stats { get; private set; }

	#endregion

	#region Arrest
	/// <summary>
	/// Gate read by FixedUpdate; nothing in this class changes it after construction.
	/// </summary>
	private bool m_UpdateActive = true;

	public bool _ArrestImmune = false;
	public bool ArrestImmune
	{
		get {
			return _ArrestImmune;
		}
		set {
			_ArrestImmune = value;
		}
	}
	[HideInInspector]
	public Inventory<InventoryItemBase> SaleItems = new Inventory<InventoryItemBase>();
	/// <summary>
	/// Last value given to SetAlpha; IsVisible tests it against zero and it starts at 1.
	/// </summary>
	private float m_HiddeKoeff = 1f;
	#endregion

	/// <summary>
	/// Last state set through SetAnimatorState, written by OnSave.
	/// </summary>
	private int m_AnimatorState = 0;

	/// <summary>
	/// Scratch list refilled on every RandomizeAction call.
	/// </summary>
	private List<NPCAction> m_RandomActions = new List<NPCAction>();
	/// <summary>
	/// Cooldown entries; entries are reset or added but never removed, and ActionIsActive treats a
	/// positive Countdown as cooling down.
	/// </summary>
	private List<ActionCountdown> m_CountdownActions = new List<ActionCountdown>();
	/// <summary>
	/// Main queue, kept sorted by descending priority by AddToQueue; FindNextAction starts its
	/// first element, which stays in the list until it completes.
	/// </summary>
	private List<QueueElement> m_ActionsQueue = new List<QueueElement>();
	/// <summary>
	/// Entries interrupted by a reaction; FindNextAction appends them back to the main queue before
	/// choosing.
	/// </summary>
	private List<QueueElement> m_TailQueue = new List<QueueElement>();
	/// <summary>
	/// Important actions that SetAction could not start; they return to the main queue after the
	/// next random pick.
	/// </summary>
	private List<QueueElement> m_DeferredQueue = new List<QueueElement>();

	/// <summary>
	/// Items carried until the npc first enters its own apartment, where OnTriggerEnter spreads
	/// them over the apartment's props.
	/// </summary>
	private Inventory<InventoryItem> m_PersonalItems = new Inventory<InventoryItem>();
	
	public NPCData Data;
	public NPCActionsData ActionsList;
	private List<NPCAction> m_UsualActions = new List<NPCAction>();
	/// <summary>
	/// A set, so adding an existing directive leaves it unchanged and AddBlackmailedDirective
	/// returns false.
	/// </summary>
	private HashSet<int> m_BlackmailedDirectives = new HashSet<int>();

	[HideInInspector]
	public Transform Target;
	
	/// <summary>
	/// Set by SetAction and cleared when an action completes.
	/// </summary>
	public NPCAction CurrentAction{ get; private set; }
	/// <summary>
	/// Apartment whose trigger the npc is currently inside, as opposed to apartment, the one it
	/// rents.
	/// </summary>
	public Apartment CurrentApatment { get; private set; }
	public Apartment apartment { get; private set; }

	public Transform Anchor;
    public Sprite SpriteMoodGood;
    public Sprite SpriteMoodBad;
	
	/// <summary>
	/// Interactability is stored as the object's layer: Default when true, Ignore Raycast when
	/// false; the sight line casts in this class also exclude the Ignore Raycast layer.
	/// </summary>
	[HideInInspector]
	private bool Interactable { get { return gameObject.layer == LayerMask.NameToLayer("Default"); } set { gameObject.layer = value ? LayerMask.NameToLayer("Default") : LayerMask.NameToLayer("Ignore Raycast"); } }

	private bool m_Silent = false;

	[HideInInspector]
	public UnityEvent ActionCallback;
	[HideInInspector]
	public UnityEvent CustomCallback;

	public List<CustomActionCallback> Callbacks = new List<CustomActionCallback>();

	public string DialogId
	{
		get;
		set;
	}

	public bool Settler;
	public bool Dead;
	public bool Arrest;
	public bool WaitArrest;
	public bool NoSaveLoad;

    /// <summary>
    /// Nesting counter: Pause increments, Resume decrements, and the npc stays paused while it is
    /// above zero.
    /// </summary>
    private int m_Paused = 0;
	/// <summary>
	/// True from a successful SetAction until the completion branch of Update.
	/// </summary>
	private bool m_Busy = false;
	/// <summary>
	/// Makes the completion branch call CancelAction and skip the success callbacks and NextAction.
	/// </summary>
	private bool m_ForceComplete;
    /// <summary>
    /// Partner of the running action, resolved by QueueElement.TryPartner.
    /// </summary>
    private Npc m_ActionPartner = null;
    /// <summary>
    /// Set when a partnered action starts and cleared by the partner once it arrives, by timeout or
    /// by force completion.
    /// </summary>
    private bool m_WaitActionPartner = false;

    private string m_Prefab;

    private bool m_InSpyCamera = false;
    private bool m_InSpyCameraRecord = false;

    /// <summary>
    /// Minimum and maximum seconds of idle wait after a random action is queued.
    /// </summary>
    private static Vector2 BetweenActions = new Vector2(1f, 10f);
    /// <summary>
    /// Seconds a non-important action waits for its partner before giving up.
    /// </summary>
    private static float SocialActionWaitTime = 30f;
    public bool DisableAfter;
    /// <summary>
    /// Seconds between reactions to posters or dead npcs.
    /// </summary>
    private static float ReactionWaitTime = 30f;

	private NavMeshAgent m_NavAgent;
	private float m_NavAgentSpeed;
	private Animator m_Animator;
	private SkeletonAnimation m_SkeletonAnimation;
	/// <summary>
	/// Radius of the sight sphere around ViewPoint.
	/// </summary>
	private static int ViewDistance = 3;
	private float m_CurrentActionDuration;
	private float m_SocialActionWaitTime;
	private float m_ReactionWaitTime;
	private BubbleController m_Bubble;
	private Transform m_GlobalWaypoints;
	private float m_BetweenActions;
	private GameObject CustomEffect;
	private Renderer m_Renderer;
	private Door m_CurrentDoor;

	protected override void Awake()
	{
		base.Awake();

		// Registers with SaveLoadManager in Awake, before Start runs Init.
		SaveLoadManager.Handle(this);
	}

	#region callbacks
	/// <summary>
	/// Non-settlers lock camera dragging while pressed and unlock on release; settlers change
	/// neither.
	/// </summary>
	void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
	{
		if (Settler)
			return;

        RTSCameraController.instance.LockDrag = true;
	}

	void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
	{
		if (Settler)
			return;

		RTSCameraController.instance.LockDrag = false;
	}

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // Clicking makes this npc the EventSystem's selected object.
        EventSystem.current.SetSelectedGameObject(gameObject);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        GameCursors.instance.SetCursor(GameCursors.Types.Dialogue);
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        GameCursors.instance.SetCursor(GameCursors.Types.Default);
    }

    #endregion

    void Start()
	{
		// Init is also called from OnLoad and OnRent; its isInited guard makes repeat calls
		// no-ops.
		Init();
	}

	public bool ForceBubbles { get; set; }

	private bool isInited = false;

	/// <summary>
	/// Caches components, creates the bubble icon on Anchor with a fixed offset, fills personal
	/// items and usual actions, applies Data, copies the job's sale items with counts, and adopts
	/// an apartment found under the parent hierarchy.
	/// </summary>
	private void Init()
	{
		if (isInited)
			return;

		Stats = new NPCStats();

		m_GlobalWaypoints = GameObject.Find("GlobalWaypoints").transform;
		m_NavAgent = GetComponent<NavMeshAgent>();
		m_NavAgentSpeed = m_NavAgent.speed;

		m_Animator = GetComponentInChildren<Animator>();
		m_SkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
		if (m_SkeletonAnimation)
		{
			// Spine events drive keyed action audio through OnAnimationEvent.
			m_SkeletonAnimation.state.Event += OnAnimationEvent;
		}

		if (this.Anchor == null)
		{
			Debug.LogError("Npc ("+name+") has wrong Anchor");
		}

		m_Bubble = IconsLayer.instance.CreateBubbles();
		m_Bubble.Init(this);
		m_Bubble.GetComponent<RectTransform>().SetAsLastSibling();

		IconsLayer.instance.AddIcon(m_Bubble.GetComponent<RectTransform>(), Anchor, new Vector3(-0.3f, 0.5f, 0));

        m_Bubble.gameObject.SetActive(true);

		// Personal items start with every generated item from GameSettings; ChangeNPCData adds
		// Data.Items next.
		m_PersonalItems.Add(GameSettings.instance.GeneratedAllItems.Items);
		m_UsualActions.AddRange(this.ActionsList.UsualActions);
		// Passing the current data removes and re-adds Data.Items and resets DialogId to the
		// data's default.
		ChangeNPCData(this.Data);

		if (this.Job != null)
		{
			foreach (KeyValuePair<InventoryItemBase, int> it in this.Job.SaleItems)
			{
				// Add returns the inventory entry, whose count is then set to the job's quantity.
				SaleItems.Add(it.Key).count = it.Value;
			}
		}

        if (transform.parent)
        {
            // The assignment inside the condition stores the found apartment before the rent is
            // forced with its second argument false.
            if ((apartment = transform.parent.GetComponentInChildren<Apartment>()) != null)
            {
                apartment.ForceRent(this, false);
            }
        }

		isInited = true;
		m_Renderer = GetComponentInChildren<Renderer>();
	}

	/// <summary>
	/// Clears the icons attached to Anchor and closes any door the npc is still standing in.
	/// </summary>
	private void OnDestroy()
	{
		if (m_Bubble != null && IconsLayer.instance != null)
		{
            IconsLayer.instance.ClearNpcIcons(Anchor);
		}

		if (!!m_CurrentDoor)
		{
			m_CurrentDoor.Close();
			m_CurrentDoor = null;
		}
	}

	private void OnDisable()
	{
		// Hides the bubble so it does not linger while the npc is disabled.
		if (m_Bubble != null)
		{
			m_Bubble.HideBubble();
		}
	}

	private NpcOptimization m_Optimization;

	private void OnEnable()
	{
		// The optimization object is created on the first enable and notified on later ones;
		// Update reads it, so it must exist before the first Update.
		if (m_Optimization != null)
		{
			m_Optimization.OnEnable();
		}
		else
		{
			m_Optimization = new NpcOptimization(this);
		}

		m_Renderer = GetComponentInChildren<Renderer>();
	}

	public string GetName()
	{
		return Data.GetName();
	}

    public bool IsVisible()
    {
        // False after SetAlpha(0) until a positive value is set again.
        return m_HiddeKoeff > 0;
    }

	public bool IsAvailable()
	{
		// Available means not silenced, alive, active, and with no important action anywhere in
		// the queue.
		if (!m_Silent && !Dead && gameObject.activeSelf)
		{
			for (int i = 0; i < m_ActionsQueue.Count; i++)
			{
				if (m_ActionsQueue[i].action.IsImportant())
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}

	public bool IsKeepGoing()
	{
		// A missing or disabled agent reports not moving, which Update treats as having arrived.
		if (m_NavAgent == null || !m_NavAgent.enabled)
		{
			return false;
		}

		if (m_NavAgent.isOnOffMeshLink)
		{
			// Off-mesh links are crossed instantly by moving to the link's end, and that frame
			// still counts as moving.
			transform.position = m_NavAgent.currentOffMeshLinkData.endPos;
			m_NavAgent.CompleteOffMeshLink();
			return true;
		}

		// pathPending covers the frames after SetDestination before remainingDistance is valid.
		return m_NavAgent.pathPending || m_NavAgent.remainingDistance > m_NavAgent.stoppingDistance;
	}

	public void ThoughtAbout(Sprite _sprite, bool _negative = false)
	{
		// Thought bubble with duration -2, the same value the other thought bubbles in this class
		// pass.
		m_Bubble.ShowBubble(BubbleController.BubbleActions.Thoughts, _sprite, -2, _negative);
	}
	#region DebugView
	private void Update()
	{
        // Skips all logic while a load is restoring state.
        if (SaveLoadManager.IsLoadInProgress)
            return;

        if (!m_Optimization.IsUpdateActive())
			return;

        m_Optimization.Update();

		// Non-settlers do nothing beyond the optimization update.
		if (Settler)
        {
			if (m_Animator)
			{
				// Animator speed and facing are fed from the agent velocity before the pause
				// check, so they update even while paused.
				m_Animator.SetFloat("speed", m_NavAgent.velocity.magnitude);
				m_Animator.SetFloat("z_normal", m_NavAgent.velocity.normalized.z);
			}

			if (IsPaused())
			{
				return;
			}

			// Sight reactions run on every unpaused frame.
			BroadcastVisibleTargets();

			for (int i = 0; i < m_CountdownActions.Count; i++)
			{
				ActionCountdown current = m_CountdownActions[i];
				if (current.Countdown > 0)
				{
					current.Countdown -= Time.deltaTime;
				}
			}
			// Busy phases in order: walking, waiting for a partner, performing for the duration,
			// then completing.
			if (m_Busy)
			{
				if (IsKeepGoing())
				{
					UpdateFlip();
					if (m_Animator)
					{
						m_Animator.SetInteger("walk_state", (int)(CurrentAction.WalkAction));
					}
				}
				else
				{
					// On arrival this npc clears its partner's wait flag, so each side keeps
					// waiting until the other has arrived.
					if (m_ActionPartner)
					{
						m_ActionPartner.m_WaitActionPartner = false;
					}
					if (m_WaitActionPartner)
					{
						LookAtTarget();
						if (CurrentAction is NPCSocialAction)
						{
							SetAnimatorState((int)(CurrentAction as NPCSocialAction).WaitState);
						}
						// Important actions wait for their partner indefinitely; others count down
						// from 30 s and then force the partner to complete, passing the social
						// counterpart when one is set, and zero the duration so the next frame
						// completes.
						if (!CurrentAction.IsImportant())
						{
							if (m_SocialActionWaitTime > 0 && !m_ForceComplete)
							{
								m_SocialActionWaitTime -= Time.deltaTime;
							}
							else
							{
								if (m_ActionPartner)
								{
									if (IsValidSocial(CurrentAction))
										m_ActionPartner.ForceActionComplete((CurrentAction as NPCSocialAction).SocialAction);
									else
										m_ActionPartner.ForceActionComplete(null);

									m_ActionPartner = null;
								}
								m_CurrentActionDuration = 0;
								m_WaitActionPartner = false;

							}
						}
					}
					else if (m_CurrentActionDuration > 0)
					{
						// Performing: the duration counts down by deltaTime, and the first frame
						// runs one-time setup gated by m_ActionInited.
						LookAtTarget();
						NpcDossier npc_dossier = Dossier.instance.GetDossier(this);

						// Once the action or its interest is in the dossier, the bubble is no
						// longer flagged as forbidden or interesting.
						bool npc_dossier_has_action = npc_dossier.HasAction(CurrentAction) || npc_dossier.IsInterestInDossierAlready(CurrentAction);

	                    if (!m_ActionInited)
	                    {
							m_ActionInited = true;

	                        CurrentAction.PreAction(this);

	                        if (m_SkeletonAnimation)
	                        {
	                            m_SkeletonAnimation.loop = CurrentAction.LoopAnimation;
	                        }

	                        if (CurrentAction.Hide)
	                        {
	                            SetAlpha(0);
	                        }
	                        SetAnimatorState((int)CurrentAction.Action);
	                        m_Bubble.ShowBubble(CurrentAction.Bubble, CurrentAction.GetBubbleIcon(), m_CurrentActionDuration, false, !npc_dossier_has_action && Directives.instance.IsActionForbidden(CurrentAction), !npc_dossier_has_action && Data.Interests.SelectMany(i => i.Actions).Any(a => a.name == CurrentAction.name));

						    // Audio starts here only when the action has no key for this npc's
						    // audio tag; keyed audio starts from the Spine event in
						    // OnAnimationEvent. The last argument is elapsed seconds, e.g.
						    // duration 20 with 15 left gives 5.
						    if (CurrentAction.Audio && string.IsNullOrEmpty(CurrentAction.Audio.GetKey(Data.AudioTag)))
						    {
						        ActionAudioPlayer.PlayActionAudio(this, CurrentAction.Audio, Data.AudioTag, 0.0f, CurrentAction.Duration.seconds - m_CurrentActionDuration);
						    }
						}

						// Refreshed every frame because directives or the dossier can change
						// during the action.
						m_Bubble.ActionIsForbidden = !npc_dossier_has_action && Directives.instance.IsActionForbidden(CurrentAction);

                        m_CurrentActionDuration -= Time.deltaTime;
					}
					else
					{
						// Completion order: crafted items, stat modifiers, unhide, cooldown, queue
						// removal, audio stop, waypoint release and bubbles; removal runs before
						// NextAction is queued, so a NextAction equal to the current action is not
						// removed with it.
						UpdateItems();
						ApplyStats(CurrentAction.Modifiers);

						if (CurrentAction.Hide)
						{
							SetAlpha(1);
						}
						CountDownAction(CurrentAction);
						RemoveFromQueue(CurrentAction);

						ActionAudioPlayer.StopActionAudio(this);

						UnlockTarget();

						m_Bubble.HideAll();

						// A forced completion cancels the action and skips ActionCallback,
						// matching Callbacks and NextAction; CustomCallback below still runs.
						if (m_ForceComplete)
						{
							CurrentAction.CancelAction(this);
						}
						else
						{
							ActionCallback.Invoke();

							if (Callbacks != null)
							{
								Callbacks.Where((c) => c.Action == CurrentAction).Modify(c => c.Callback.Invoke());
							}

							if (CurrentAction.NextAction)
							{
								ApplyAction(CurrentAction.NextAction);
							}
						}
						if (m_SkeletonAnimation)
						{
							// Looping is turned back on for living npcs; dead ones keep a
							// non-looping animation.
							m_SkeletonAnimation.loop = !Dead;
						}

						CustomCallback.Invoke();

						// Clearing these returns the npc to FindNextAction on the next frame.
						m_Busy = false;
						CurrentAction = null;
						m_ForceComplete = false;
						m_ActionPartner = null;
						m_WaitActionPartner = false;
					}
				}
			}
			else
			{
				FindNextAction();
			}
		}
	}

    private bool IsValidSocial(NPCAction _action)
    {
        // True for a social action whose SocialAction counterpart is set.
        return _action is NPCSocialAction && (_action as NPCSocialAction).SocialAction != null;
    }

	private bool RandomizeAction(NPCAction[] _actions)
	{
		m_RandomActions.Clear();
		for (int i = 0; i < _actions.Length; i++)
		{
			NPCAction a = _actions[i];
			// Social actions are admitted without checks here; others need a waypoint, no running
			// cooldown and passing stat conditions.
			if (a is NPCSocialAction || (FindWaypoint(a) != null && ActionIsActive(a) && CheckStats(a.Conditions)))
			{
				m_RandomActions.Add(a);
			}
		}

        if (m_RandomActions.Count > 0)
        {
            // One candidate is picked at random and queued; false when none qualify.
            NPCAction act = m_RandomActions.RandomElement();
            AddToQueue(act, null, null, null);
            return true;
        }

		return false;
	}

	private void FindNextAction()
	{
		// Interrupted entries rejoin the main queue first, so they are counted before the empty
		// check.
		this.m_ActionsQueue.AddRange(m_TailQueue);
        m_TailQueue.Clear();

        if (m_ActionsQueue.Count == 0)
		{
            // With an empty queue the job timetable is queued when the npc is outside any
            // apartment or its apartment has no Target; actions failing their conditions are not
            // queued.
            if (this.Job != null)
            {
                if (CurrentApatment == null || CurrentApatment.Target == null)
                {
                    foreach (NPCAction action in this.Job.Timetable)
                    {
                        if (action == null) {
                            Debug.LogError("Npc ("+name+") Timetable "+ Job.Name +" has null action!");
                        } else {
                            ApplyAction(action);
                        }
                    }
                }
            }

			// Idle wait: the npc stands in state None and keeps its facing updated until the timer
			// runs out.
			if (m_BetweenActions > 0)
			{
                m_BetweenActions -= Time.deltaTime;

                SetAnimatorState((int)NPCActions.None);
                UpdateFlip();
			}
			else
			{
				//re-init
				List<NPCAction> action_list = new List<NPCAction>();

				action_list.AddRange(m_UsualActions);

				// Social actions join the candidates only when the current apartment has bound
				// npcs.
				if (CurrentApatment && CurrentApatment.GetBoundedNpcs().Count > 0)
				{
					//add interactions
					action_list.AddRange(this.ActionsList.SocialActions);
				}

				if (RandomizeAction(action_list.ToArray()))
				{
					// Float range, e.g. a value between 1 and 10 seconds of idle after the action
					// just queued.
					m_BetweenActions = Random.Range(BetweenActions.x, BetweenActions.y);
				}

				// Deferred important actions are appended without re-sorting, so they follow the
				// random action until the next AddToQueue sorts the list.
				this.m_ActionsQueue.AddRange(m_DeferredQueue);
                m_DeferredQueue.Clear();
			}

		}
		else
		{
			// The first element has the highest priority because AddToQueue sorts in descending
			// order.
			QueueElement element = this.m_ActionsQueue.First();
			SetAction(element);
		}
	}

	private bool ActionIsActive(NPCAction _action)
	{
		// Returns true when no cooldown entry for this action, matched by instance id, is still
		// positive.
		bool is_active = false;
		for (int i = 0; i < m_CountdownActions.Count; i++)
		{
			ActionCountdown current = m_CountdownActions[i];
			if (current.Countdown > 0 && current.Action.GetInstanceID() == _action.GetInstanceID())
			{
				is_active = true;
				break;
			}
		}
		return !is_active;
	}

    public WayPoint FindWaypoint(NPCAction action, Npc partner = null)
    {
		// Collects WayPoints from several places, keeps those named like the WayPoints under the
		// action's waypoint objects and not held by another npc, and returns the nearest one lying
		// within 0.1 of the NavMesh, or else the nearest of all; null when the action lists no
		// waypoints.
		if (action.WayPoints == null || action.WayPoints.Length == 0)
        {
            return null;
        }

        WayPoint[][] points = new WayPoint[5][];

        //Waypoints in prefab
        if (this.m_ActionPartner != null)
            partner = this.m_ActionPartner;

        // Slot 0 is the rented apartment, or its parent when that parent is tagged WayPoint;
        // without one it is the partner's points, plus the partner's current apartment in slot 3,
        // or the current apartment.
        if (this.apartment != null)
        {
            if (this.apartment.transform.parent.CompareTag("WayPoint"))
                points[0] = this.apartment.transform.parent.GetComponentsInChildren<WayPoint>(); //from this apartment
            else
                points[0] = this.apartment.GetComponentsInChildren<WayPoint>(); //from this apartment
        }
        else if (partner)
        {
            points[0] = partner.GetComponentsInChildren<WayPoint>(true);
            if (partner.CurrentApatment)
                points[3] = partner.CurrentApatment.GetComponentsInChildren<WayPoint>();
        }
        else
        {
            if (this.CurrentApatment != null)
                points[0] = this.CurrentApatment.GetComponentsInChildren<WayPoint>(); //from current apartment
        }
        points[1] = m_GlobalWaypoints.GetComponentsInChildren<WayPoint>(); //from global
        // Slot 2 reads WayPoints under the Player-tagged object, including inactive ones.
        points[2] = GameObject.FindWithTag("Player").GetComponentsInChildren<WayPoint>(true); //from player

		//Global waypoints
		HashSet<string> waypoint_names = new HashSet<string>();
		foreach (GameObject gameObject in action.WayPoints)
		{
			if (gameObject == null)
			{
				Debug.LogError("Npc (" + name + ") Action " + action + " has null waypoint");
				continue;
			}
			WayPoint[] array = gameObject.GetComponentsInChildren<WayPoint>();
			if (array.Length == 0)
			{
				Debug.LogError(CurrentAction + " has wrong waypoints [" + gameObject + "]!");
			}
			foreach (WayPoint wayPoint in array)
			{
				waypoint_names.Add(wayPoint.name);
			}
		}

		WayPoint nearest_available = null;
		float nearest_distance = float.PositiveInfinity;

		WayPoint nearest_all = null;
		float nearest_all_distance = float.PositiveInfinity;

		for (int i = 0; i < points.Length; i++)
		{
			if (points[i] == null)
			{
				continue;
			}

			for (int j = 0; j < points[i].Length; j++)
			{
				WayPoint point = points[i][j];

				if ((point.Holder != null && point.Holder != this) || !waypoint_names.Contains(point.name))
				{
					continue;
				}

				float distance = Vector3.Distance(point.transform.position, transform.position);

				NavMeshHit hit;

                // Distance is straight-line; the NavMesh sample runs only for points closer than
                // the best so far.
                if (distance < nearest_distance && NavMesh.SamplePosition(point.transform.position, out hit, 0.1f, NavMesh.AllAreas))
                {
                    nearest_distance = distance;
                    nearest_available = point;
                }

                if (distance < nearest_all_distance)
                {
                    nearest_all_distance = distance;
                    nearest_all = point;
                }
			}
		}

		return nearest_available ?? nearest_all;
	}

	private WayPoint CompareActionWaypoints(NPCAction _action, List<WayPoint> _waypoints, ref bool _navMesh)
    {
        // Like FindWaypoint but over a given list: name-matched, unheld points on the NavMesh win
        // by distance. The ref flag turns true once one is found, after which off-mesh points stop
        // being tracked; a caller passing true skips off-mesh points from the start.
        if (_action == null || _waypoints == null)
            return null;

        Vector3 self_position = this.transform.position;

        float nearest_navmesh_distance = float.MaxValue;
        float nearest_distance = float.MaxValue;
        WayPoint nearest = null;
        WayPoint wayPlace = null;

        foreach (GameObject gameObject in _action.WayPoints)
        {
            if (gameObject == null)
            {
                Debug.LogError("Npc ("+name+") Action " + _action + " has null waypoint");
            }
            WayPoint[] actionWaypoints = gameObject.GetComponentsInChildren<WayPoint>();
            if (actionWaypoints.Length < 1)
            {
                Debug.LogError(CurrentAction + " has wrong waypoints [" + gameObject + "]!");
            }
            for (int i = 0; i < _waypoints.Count; i++)
            {
                WayPoint wayPoint = _waypoints[i];
                string wayPointName = wayPoint.name;

                foreach (WayPoint actionWaypoint in actionWaypoints)
                {
                    if (wayPointName.Equals(actionWaypoint.name))
                    {
                        if (wayPoint.Holder == null || wayPoint.Holder == this)
						{
                            float distance = Vector3.Distance(wayPoint.transform.position, self_position);

							NavMeshHit hit;
                            if (NavMesh.SamplePosition(wayPoint.transform.position, out hit, 0.1f, NavMesh.AllAreas))
                            {
                                if (distance < nearest_navmesh_distance)
                                {
                                    nearest = wayPoint;
                                    nearest_navmesh_distance = distance;
                                    _navMesh = true;
                                }
                            }
                            else if (!_navMesh)
                            {
                                if (distance < nearest_distance)
                                {
                                    wayPlace = wayPoint;
                                    nearest_distance = distance;
                                }
                            }
                        }
                    }
                }
            }
        }
        return nearest != null ? nearest : wayPlace;
    }

    private bool CheckDoors()
    {
        // Handles at most one knock per call: the first knocking door is reset and the open-door
        // action is forced.
        if (CurrentApatment != null)
        {
            foreach (Door door in CurrentApatment.Doors)
            {
                if (door.KnockKnock)
                {
                    door.KnockKnock = false;
                    ForceApplyAction(GameSettings.instance.m_OpenDoorAction);
                    return true;
                }
            }
        }
        return false;
    }

    public void ForceApplyActionForCallbacks(NPCAction _action)
    {
        // Void wrapper for callers that need a method with no return value.
        ForceApplyAction(_action);
    }

    public bool ForceApplyAction(NPCAction _action)
    {
        return ForceApplyAction(_action, null, null, null);
    }

    public bool ForceApplyAction(NPCAction _action, Transform _custom_target)
    {
        return ForceApplyAction(_action, _custom_target, null, null);
    }

    public bool ForceApplyAction(NPCAction _action, Transform _custom_target, Npc _partner, UnityAction _callback = null)
	{
		// The action is queued first and the running action is then forced to end; when that
		// action is important this returns false but the new action stays queued.
		if (ApplyAction(_action, _custom_target, _partner, _callback))
			return ForceActionComplete(null);
		return false;
	}

    public bool ApplyAction(NPCAction _action)
    {
        return ApplyAction(_action, null, null, null);
    }

    public bool ApplyAction(NPCAction _action, Transform _custom_target)
    {
        return ApplyAction(_action, _custom_target, null, null);
    }

    public bool ApplyAction(NPCAction _action, Npc _partner)
    {
        return ApplyAction(_action, null, _partner, null);
    }

	public bool ApplyAction(NPCAction _action, Transform _custom_target, Npc _partner, UnityAction _callback = null)
    {
        // Queued only when a stat condition passes and the action is not cooling down; false
        // otherwise.
        if (CheckStats(_action.Conditions) && ActionIsActive(_action))
        {
            AddToQueue(_action, _custom_target, _partner, _callback);
            return true;
        }
        return false;
    }

    private bool CheckExpendItems(InventoryItemBase[] items)
    {
		// True for an empty list or when any one listed item name is found in a prop inventory of
		// the rented apartment; false with no apartment.
		if (items == null || items.Length == 0)
		{
			return true;
		}

        if (this.apartment != null)
        {
			var searchable_props = this.apartment.GetProps();

			for (int j = 0; j < items.Length; j++)
			{
				string itemName = items[j].name;
				for (int i = 0; i < searchable_props.Length; i++)
				{
					Inventory<InventoryItemBase> inventory = searchable_props[i].Inventory;
					if (inventory != null)
					{
						for (int m = 0; m < inventory.Count; m++)
						{
							InventoryItemBase item = inventory[m];
							if (itemName.Equals(item.name))
							{
								return true;
							}
						}
					}
				}
			}
		}
		return false;
    }

    private InventoryItemBase FindItem(string _id)
    {
        // Search order: rented apartment props, then interest items, then Data.Items, first name
        // match wins.
        if (this.apartment != null)
        {
            SearchableProps[] searchable_props = this.apartment.GetProps();
            for (int i = 0; i < searchable_props.Length; i++)
            {
                InventoryItemBase item = searchable_props[i].Inventory.Find(_id);
                if (item)
                    return item;
            }
        }
        foreach (NPCInterest interest in this.Data.Interests)
        {
            InventoryItem item = interest.InventoryItems.FirstOrDefault(it => it.name == _id);
            if (item)
                return item;
        }
        return this.Data.Items.FirstOrDefault(i => i.name == _id);
    }

	private void AddToQueue(NPCAction _action, Transform _custom_target, Npc _partner, UnityAction _callback = null)
	{
		// Null actions are ignored. After each add the list is sorted by descending priority, e.g.
		// priorities 1, 5, 3 become 5, 3, 1.
		if (_action == null)
        {
			return;
		}

		m_ActionsQueue.Add(new QueueElement(_action, _custom_target, _partner, _callback));
		m_ActionsQueue.Sort((QueueElement a1, QueueElement a2) => {
			return a2.action.Priority.CompareTo(a1.action.Priority);
		});
	}

	public void RemoveFromQueue(NPCAction _action)
	{
		// Removes every entry with this action, duplicates included.
		m_ActionsQueue.RemoveAll((QueueElement a) => a.action.Equals(_action));
	}

	public void ClearActionsQueue()
	{
		m_ActionsQueue.Clear();
	}

	private void LockTarget()
	{
		// Holding the waypoint makes FindWaypoint skip it for other npcs until UnlockTarget clears
		// it at completion.
		if (Target)
		{
			WayPoint point = Target.GetComponent<WayPoint>();
			if (point)
			{
				point.Holder = this;
			}
		}
	}

	public bool IsPaused()
	{
		return m_Paused > 0;
	}

	public void Pause()
    {
        // Only the first of nested pauses stops the agent and idles the animation; e.g. Pause,
        // Pause, Resume leaves the npc paused.
        if (m_NavAgent == null)
            return;
        if (m_Paused++ == 0)
        {
            if (m_NavAgent.isActiveAndEnabled)
            {
                m_NavAgent.Stop();
            }
            SetAnimatorState((int)NPCActions.None);
            if (m_Animator)
            {
                m_Animator.SetFloat("speed", 0);
                m_Animator.SetFloat("z_normal", 0);
            }
        }
    }

    public void Resume()
    {
        if (m_NavAgent == null)
            return;
        // The counter does not go below zero, and the agent resumes whenever the count is zero
        // after the call, extra calls included.
        if (m_Paused > 0)
        {
            m_Paused--;
        }
        if (m_Paused == 0)
        {
            if (m_NavAgent.isActiveAndEnabled)
            {
                m_NavAgent.Resume();
            }
        }
    }

	public bool ForceActionComplete(NPCAction _action = null)
	{
		// A queued action other than the current one is just removed from the queue.
		if (_action && CurrentAction != _action)
		{
			RemoveFromQueue(_action);
			return true;
		}
		else if (CurrentAction == null || !m_Busy || m_ForceComplete)
		{
			return true;
		}
		else if (CurrentAction.IsImportant())
		{
			return false;
		}

		// The flag is set before notifying the partner, so the partner's call back into this npc
		// returns early instead of recursing.
		m_ForceComplete = true;
		if (m_ActionPartner)
		{
            if (IsValidSocial(CurrentAction))
                m_ActionPartner.ForceActionComplete((CurrentAction as NPCSocialAction).SocialAction);
            else
                m_ActionPartner.ForceActionComplete(null);
		}

		if (m_NavAgent.isActiveAndEnabled)
		{
			m_NavAgent.ResetPath();
		}
		// Zero duration and no partner wait send the next Update straight to the completion
		// branch, which cancels the action.
		m_CurrentActionDuration = 0;
		m_WaitActionPartner = false;
		m_ForceComplete = true;

		return true;
	}

	private void UnlockTarget()
	{
		if (Target)
		{
			WayPoint point = Target.GetComponent<WayPoint>();
			if (point)
			{
				point.Holder = null;
			}
		}
	}

	private void SetAction(QueueElement _element)
	{
		// Listeners from the previous action are dropped before new ones are added.
		ActionCallback.RemoveAllListeners();
		CustomCallback.RemoveAllListeners();

		SetAnimatorState((int)NPCActions.None);

		CurrentAction = _element.action;
		Target = _element.target;
		// Partner resolution runs first and short-circuits; without a given target a waypoint is
		// found, otherwise the agent paths to the given target.
		m_Busy = _element.TryPartner(this, out m_ActionPartner) && (Target == null ? UpdateDestination() : UpdateNavMesh());

		if (m_Busy)
		{
			m_CurrentActionDuration = _element.action.Duration.seconds;
			m_SocialActionWaitTime = SocialActionWaitTime;
			m_ActionInited = false;
			// Walking speed is scaled per action, e.g. base 3.5 with WalkScale 0.5 gives 1.75.
			m_NavAgent.speed = m_NavAgentSpeed * CurrentAction.WalkScale;

			LockTarget();

            // SetupAction returns the listener that runs on normal completion through
            // ActionCallback.
            ActionCallback.AddListener(_element.action.SetupAction(this));

            if (_element.callback != null)
            {
                CustomCallback.AddListener(_element.callback);
            }

			if (m_ActionPartner)
			{
                m_Bubble.ShowBubble(BubbleController.BubbleActions.Thoughts, m_ActionPartner.Data.Photo, -2);
				m_WaitActionPartner = true;
			}
			else
			{
                m_Bubble.ShowBubble(BubbleController.BubbleActions.Thoughts, _element.action.GetBubbleIcon(), -2);
			}
		}
		else
		{
			// On failure the element leaves the queue; important ones wait in the deferred queue
			// and others are dropped.
			m_ActionsQueue.Remove(_element);
			if (_element.action.IsImportant())
			{
				m_DeferredQueue.Add(_element);
			}
			return;
			
		}

	}

	public void ApplyStats(NPCActionModifier _modifier)
	{
		ApplyStats(new NPCActionModifier[] { _modifier });
	}

	public void ApplyStats(NPCActionModifier[] _modifiers)
	{
		if (_modifiers == null)
        {
			return;
		}
		// Only the first modifier matching this npc's type or None is applied, so a None entry
		// listed earlier wins over a type-specific one after it.
		for (int i = 0; i < _modifiers.Length; i++)
		{
			NPCActionModifier modifier = _modifiers[i];
			if (modifier.Id == NpcType.Id || modifier.Id == NPCType.NPCTypes.None)
			{
				this.ChangeMood(modifier.Stats.Mood);
				this.ChangePatriotism(modifier.Stats.Patriotism);
				this.ChangeLoyalty(modifier.Stats.Loyalty);
				return;
			}
		}
	}

	public void ChangeMood(float _value)
	{
		Stats.Mood += _value;
		// Each stat is clamped to 0 to 100, e.g. mood 95 plus 10 gives 100.
		Stats.Mood = Mathf.Clamp(Stats.Mood, 0, 100);

        Sprite sprite = null;
		if (_value == 0) return;
		else if (_value > 0)
        {
			sprite = SpriteMoodGood;
		}
		else if (_value < 0)
        {
            sprite = SpriteMoodBad;
		}

        // A non-zero change shows the good or bad mood sprite and pauses the npc until the
        // bubble's ShowDelay plus FadeTime have passed.
        if (sprite)
        {
            Pause();
            m_Bubble.ShowBubble(BubbleController.BubbleActions.Thoughts, sprite, m_CurrentActionDuration);
            Misc.DelayedAction(this, m_Bubble.ShowDelay + m_Bubble.FadeTime, delegate ()
            {
                Resume();
            });
        }
	}

	public void ChangePatriotism(float _value)
	{
		Stats.Patriotism += _value;
		Stats.Patriotism = Mathf.Clamp(Stats.Patriotism, 0, 100);
	}

	public void ChangeLoyalty(float _value)
	{
		Stats.Loyalty += _value;
		Stats.Loyalty = Mathf.Clamp(Stats.Loyalty, 0, 100);
	}

	public bool CheckStats(NPCActionCondition[] _conditions)
	{

		// Conditions are alternatives: true when any condition for this type, or for type 0,
		// passes its time window and all three stat ranges; true when the list is null or empty;
		// false when none match.
		if (_conditions == null || _conditions.Length == 0)
        {
			return true;
		}
		for (int i = 0; i < _conditions.Length; i++)
		{
			NPCActionCondition condition = _conditions[i];
            if (condition != null)
            {
                if (condition.Id == NpcType.Id || ((int) condition.Id) == 0)
                {
                    if (CompareTime(condition.Left, condition.Right) &&
                        CompareState(Stats.Mood, condition.Mood) &&
                        CompareState(Stats.Patriotism, condition.Patriotism) &&
                        CompareState(Stats.Loyalty, condition.Loyalty))
                    {
                        return true;
                    }
                }
            }
		}
		return false;
	}

	private bool CompareState(float _value, Vector2 _range)
	{
		// Inclusive range, e.g. (20, 60) accepts 20 and 60; (0, 0) accepts any value.
		return (_range.x <= _value && _range.y >= _value) || _range.magnitude == 0;
	}

	bool m_ActionInited = false;

	private bool CompareTime(float _start_time, float _finish_time)
	{
		// A window of 0 to 0 means no time limit.
		if (_start_time == 0 && _finish_time == 0)
		{
			return true;
		}
		float currentTime = TimeManager.instance.seconds;
		// A finish before the start wraps around: start 80, finish 20 rejects only times strictly
		// between 20 and 80. Otherwise both ends are exclusive: start 20, finish 80 accepts only
		// times strictly between them.
		return _finish_time < _start_time ? !(_start_time > currentTime && currentTime > _finish_time) : _start_time < currentTime && currentTime < _finish_time;
	}

	private bool CompareTime(GameTime _start_time, GameTime _finish_time)
	{
        // A missing bound means no time limit.
        if (_start_time == null || _finish_time == null)
        {
            return true;
        }
		return CompareTime((float)_start_time.seconds, (float)_finish_time.seconds);
	}

	private bool UpdateDestination()
	{
		// Actions without a target succeed where the npc stands; Target is null here, so
		// UpdateNavMesh clears any old path.
		if (CurrentAction.NoTarget())
		{
			UpdateNavMesh();
			return true;
		}
		// Without a waypoint or target the action fails, which makes SetAction drop or defer it.
		WayPoint point = FindWaypoint(CurrentAction);
		if (point)
			Target = point.transform;
		if (Target == null){
			UpdateNavMesh();
			return false;
		}
		return UpdateNavMesh();
	}

    public bool UpdateNavMesh()
    {
        // A null target, or the npc itself, clears the path and succeeds; within stopping distance
        // it succeeds without moving; otherwise it fails when the agent is disabled or
        // SetDestination fails.
        if (Target && Target != transform)
        {
            if ((transform.position - Target.position).magnitude > m_NavAgent.stoppingDistance)
            {
                if (!m_NavAgent.isActiveAndEnabled)
                {
                    Debug.LogError("Npc (" + name + ") has disabled NavMeshAgent!");
                    return false;
                }

				if (!m_NavAgent.SetDestination(Target.position))
                {
                    Debug.LogError("Npc ("+name+") SetDestination FAILED! " + CurrentAction + " has wrong waypoint [" + Target + "]!");
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        else if (m_NavAgent != null)
        {
            if (m_NavAgent.isActiveAndEnabled)
            {
                m_NavAgent.ResetPath();
            }
        }
        return true;
    }

    void FixedUpdate()
    {
        if (SaveLoadManager.IsLoadInProgress)
            return;
        if (!m_UpdateActive)
            return;

        if (Settler)
        {
            if (IsPaused())
            {
                return;
            }

            // Bubbles show when a spy camera touched the npc during the last physics step or
            // ForceBubbles is set. The flags are reset here and OnTriggerStay, which Unity runs
            // after FixedUpdate in each physics step, sets them again.
            m_Bubble.SetFlag(BubbleController.BubbleActions.Thoughts, m_InSpyCamera || ForceBubbles ? 1 : 0);
            m_Bubble.SetFlag(BubbleController.BubbleActions.Action, m_InSpyCamera || ForceBubbles ? 1 : 0);
            m_Bubble.SetFlag(BubbleController.BubbleActions.Conversation, m_InSpyCamera || ForceBubbles ? 1 : 0);
            m_Bubble.SetInteractive(m_InSpyCameraRecord);

            m_InSpyCamera = false;
            m_InSpyCameraRecord = false;
        }
    }

    public bool IsVisibleByCamera()
    {
        // Renderer.isVisible counts any camera rendering this object.
        if (m_Renderer.isVisible)
        {
            return true;
        }
        return false;
    }
#endregion
#region Events
	private void OnTriggerEnter(Collider _collider)
	{
		if (_collider.CompareTag("Door"))
		{
			Door door = _collider.GetComponent<Door>();
			if (door)
			{
				// Doors open using the agent velocity; the door is remembered so OnDestroy can
				// close it.
				door.Open(this.m_NavAgent.velocity);
				m_CurrentDoor = door;
			}
		}
		if (_collider.CompareTag("Apartment"))
		{
			CurrentApatment = _collider.GetComponentInParent<Apartment>();
			// Every door of the apartment counts the npc on enter, and OnTriggerExit decrements
			// it, so the two must stay balanced.
			CurrentApatment.Doors.Modify((Door t) => { t.Settlers++; });

			// On entering its own apartment with personal items, an NPC-tagged npc moves each item
			// to a random prop until none are left; without props the items stay with the npc.
			if (CompareTag("NPC") && this.CurrentApatment == this.apartment && m_PersonalItems.Count > 0)
			{
				var props = this.apartment.GetComponentsInChildren<SearchableProps>().ToList();

				if (props.Any())
				{
					while (m_PersonalItems.Count > 0)
					{
						InventoryItem item = m_PersonalItems.RandomElement();

						props.RandomElement().Inventory.Add(item);
						m_PersonalItems.Remove(item, false);
					}
				}
			}
        }
        // A silencing zone makes the npc non-interactable and unavailable until it leaves.
        if (_collider.CompareTag("NPCSilent") && CompareTag("NPC"))
        {
            Interactable = false;
            m_Silent = true;
        }
    }

    private bool ContainsAction(NPCAction action)
    {
        // Matches queue entries by action reference.
        for (int i = 0; i < m_ActionsQueue.Count; i++)
        {
            if (m_ActionsQueue[i].action == action)
                return true;
        }
        return false;
    }

    public void OffencePlayer()
    {
        // Nothing happens while the police already hold a player-penalty call.
        if (BehaviourSingleton<Police>.instance.GetCallsCount<PolicePenaltyPlayer>() > 0)
            return;

        BehaviourSingleton<MusicPlayer>.instance.PlayWarningTrack();
        BehaviourSingleton<MusicPlayer>.instance.PlayAlarm();

        ForceApplyAction(GameSettings.instance.m_OffenceAction, null, null, null);
        // Reads CurrentApatment.Target, so the npc must be inside an apartment.
        LookAtTarget(CurrentApatment.Target);

        BehaviourSingleton<CloseableWindowsStack>.instance.CloseAllWindows();
        Player.instance.LockMovement();

        // Clearing the target lets FindNextAction queue the job timetable again.
        CurrentApatment.Target = null;
    }

    private void OnTriggerStay(Collider _collider)
    {
		// Spy camera triggers, or any trigger stay on an npc not tagged NPC, set both spy flags
		// that FixedUpdate reads.
		if (_collider.CompareTag("SpyCamera") || _collider.CompareTag("SpyCameraRecord") || !CompareTag("NPC"))
		{
			m_InSpyCamera = true;
            m_InSpyCameraRecord = true;
		}
		else if (_collider.CompareTag("Apartment") && CompareTag("NPC"))
        {
			// In its own apartment and unpaused, an npc not busy with something important queues
			// the wait-for-cops action once while police are present.
			if (apartment != CurrentApatment || IsPaused())
            {
                return;
            }

            if (CurrentAction == null || !CurrentAction.IsImportant())
            {
                if (CurrentApatment.PoliceHere && !ContainsAction(GameSettings.instance.m_WaitCops))
                {
                    ForceApplyAction(GameSettings.instance.m_WaitCops);
                }
            }
        }
    }

	private void OnTriggerExit(Collider _collider)
	{
		if (_collider.CompareTag("Door"))
		{
			// Exit finds the Door on the collider's parents, while enter reads it from the
			// collider itself.
			Door door = _collider.GetComponentInParent<Door>();
			if (door)
			{
				door.Close();
				m_CurrentDoor = null;
			}
		}
		if (_collider.CompareTag("Apartment"))
		{
			CurrentApatment.Doors.Modify((Door t) => { t.Settlers--; });
            CurrentApatment = null;
		}
        if (_collider.CompareTag("NPCSilent") && CompareTag("NPC"))
        {
            Interactable = true;
            m_Silent = false;
        }
    }
#endregion
#region News
    private void OnVisibleTarget(Collider _collider)
    {
        // The cooldown drops once per visible target per frame, so with three visible targets it
        // runs down three times faster.
        if (m_ReactionWaitTime > 0)
        {
            m_ReactionWaitTime -= Time.deltaTime;
            return;
        }
        if (_collider.CompareTag("Poster"))
        {
            PosterController poster = _collider.GetComponent<PosterController>();
            // A walking npc without an important action reacts to a non-empty poster by forcing
            // the see-it action at the nearest valid poster waypoint.
            if (IsKeepGoing() && !CurrentAction.IsImportant() && !poster.IsEmpty())
            {
                WayPoint waypoint = Misc.GetNearestValid(_collider.GetComponentsInChildren<WayPoint>(), transform.position, this);
                if (waypoint)
                {
                    if (ForceApplyAction(GameSettings.instance.m_SeeIt, waypoint.transform))
                    {
                        // The interrupted action's entry is copied to the tail queue before
                        // completion removes it from the main queue, so FindNextAction resumes it
                        // afterwards.
                        m_TailQueue.Add(m_ActionsQueue.FirstOrDefault(a => a.action == CurrentAction));
                    }
                    else
                    {
                        m_Bubble.ShowBubble(BubbleController.BubbleActions.Thoughts, poster.Icon, -2f);
                    }

                    m_ReactionWaitTime = ReactionWaitTime;
                }
            }
        }
        else if (_collider.CompareTag("NPC"))
        {
            if (CurrentAction == null || !CurrentAction.IsImportant())
            {
                Npc settler = _collider.GetComponent<Npc>();
                if (settler.Dead)
                {
                    WayPoint waypoint = Misc.GetNearestValid(settler.transform.GetComponentsInChildren<WayPoint>(), transform.position, this);
                    if (waypoint)
                        ForceApplyAction(GameSettings.instance.m_CryAction, waypoint.transform);
                    // The cooldown starts even when the body has no usable waypoint.
                    m_ReactionWaitTime = ReactionWaitTime;
                }
            }
        }
    }
#endregion

	private void CountDownAction(NPCAction action)
	{
		// Reads CurrentAction rather than the parameter; the caller passes CurrentAction. Entries
		// are matched by name, while ActionIsActive matches by instance id.
		bool isExist = false;
		for (int i = 0; i < m_CountdownActions.Count; i++)
		{
			ActionCountdown current = m_CountdownActions[i];
			if (current.Action.name.Equals(CurrentAction.name))
			{
				current.Countdown = CurrentAction.CountDown.seconds;
				isExist = true;
				break;
			}
		}
		if (!isExist)
		{
			m_CountdownActions.Add(new ActionCountdown(CurrentAction, CurrentAction.CountDown.seconds));
		}
	}

	private void UpdateItems()
	{
		bool canDeplete = this.apartment != null && this.CurrentApatment == this.apartment;

		// Crafted items go to the SearchableProps on the target, or on its parent when the target
		// is a waypoint.
		if (Target)
		{
			SearchableProps component = Target.GetComponent<SearchableProps>();
			if (Target.CompareTag("WayPoint"))
			{
				component = Target.parent.GetComponent<SearchableProps>();
			}
			if (component && component.Inventory != null && CurrentAction.CraftedItems != null)
			{
				InventoryItemBase[] craftedItems = CurrentAction.CraftedItems;
				for (int i = 0; i < craftedItems.Length; i++)
				{
					component.Inventory.Add(craftedItems[i]);
				}
			}
		}
	}

	public void SetAnimatorState(int _state)
	{
		this.m_AnimatorState = _state;

		// Returning to None destroys any custom effect.
		if (_state == (int)NPCActions.None && CustomEffect)
		{
			DestroyImmediate(CustomEffect);
		}
		if (_state == (int)NPCActions.Custom)
		{
            if (CurrentAction.CustomEffect)
            {
                CustomEffect = Instantiate(CurrentAction.CustomEffect);
                CustomEffect.transform.SetParent(transform);
                CustomEffect.transform.localPosition = Vector3.zero;
                CustomEffect.transform.localRotation = Quaternion.identity;

                // The effect copies the sign of the animator's x scale, e.g. -1, so it faces the
                // same way as the sprite.
                CustomEffect.transform.localScale = new Vector3(m_Animator ? Math.Sign(m_Animator.transform.localScale.x) : 1,1,1);
            }
		}
		else if (m_Animator)
		{
			// The animator is written only when the state changes, and the state is mirrored to
			// animators on the target prop.
			if (m_Animator.GetInteger("state") != _state)
			{
				m_Animator.SetInteger("state", _state);
				if (Target)
				{
					Transform target = Target;

					if (Target.CompareTag("WayPoint"))
					{
						target = Target.parent;
					}
					if (target && target.GetComponent<SearchableProps>() != null)
					{
						// A prop is not returned to None while another npc holds one of its
						// waypoints and is not walking.
						if (_state == (int)NPCActions.None && target.GetComponentsInChildren<WayPoint>().FirstOrDefault((WayPoint w) => w.Holder != null && w.Holder != this && !w.Holder.IsKeepGoing()) != null)
						{
							return;
						}
						IEnumerable<Animator> animators = target.GetComponentsInChildren<Animator>();
						foreach (Animator animator in animators)
						{
							animator.SetInteger("state", _state);
						}
					}
				}
			}
		}
	}

	public void LookAtTarget(Transform _target)
	{
		// The sign of the x difference chooses the facing, with the same convention as UpdateFlip.
		Flip(transform.position.x - _target.position.x);
	}

	private void LookAtTarget()
	{
		// Waypoint targets face the waypoint's parent; other targets do not turn the npc; without
		// a target it faces the partner.
		if (Target && Target != transform)
		{
			if (Target.CompareTag("WayPoint"))
			{
				LookAtTarget(Target.parent);
			}
		}
		else if (m_ActionPartner)
		{
			LookAtTarget(m_ActionPartner.transform);
		}
	}

	public bool DontFlip = false;

	private void UpdateFlip()
	{
		// Negated velocity matches LookAtTarget: moving toward +x and a target on the +x side both
		// give a negative value.
		Flip(-m_NavAgent.velocity.x);
	}

	private void Flip(float _koeff)
	{
        if (DontFlip)
            return;
		// Zero keeps the last facing, so a standing npc does not snap around.
		if (_koeff == 0)
		{
			return;
		}

		// Normalized to plus or minus one; the scale magnitude is kept, e.g. 0.8 with -3 becomes
		// -0.8.
		_koeff /= Mathf.Abs(_koeff);

		if (m_Animator)
		{
			Vector3 scale = m_Animator.transform.localScale;
			scale.x = Mathf.Abs(scale.x)*_koeff;
			m_Animator.transform.localScale = scale;
		}
	}

    public void SetAlpha(float _koeff)
    {
        // Any positive value shows everything, and zero hides the bubble, agent, mesh renderers
        // and selection and makes the npc non-interactable; a repeated value does nothing.
        if (m_HiddeKoeff == _koeff)
            return;
        m_Bubble.SetVisible(_koeff > 0);

        m_NavAgent.enabled = _koeff > 0;
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
        for (int j = 0; j < meshRenderers.Length; j++)
        {
            meshRenderers[j].enabled = _koeff > 0;
        }
        MeshSelection component = GetComponent<MeshSelection>();
        if (component)
        {
            component.enabled = (_koeff > 0);
        }

        IconsLayer.instance.HideNpcName();
        Interactable = _koeff > 0;

        m_HiddeKoeff = _koeff;
    }

    #region Dialogs

	public void OnDialogCommand(string command, string[] args)
	{
		// "action" forces the dialogue action whose EventId is args[0], optionally targeting a
		// rented-apartment prop named, or with settings named, args[1].
		if (command == "action")
		{
			NPCAction action_item = GameSettings.instance.m_DialogueActions.FirstOrDefault(a => a.EventId == args[0]);
			SearchableProps searchable_props = this.apartment == null || args.Count() < 2 ? null : this.apartment.GetComponentsInChildren<SearchableProps>().FirstOrDefault(p => args[1] != string.Empty && (p.name == args[1] || p.m_Settings.name == args[1]));

			ForceApplyAction(action_item, searchable_props ? searchable_props.transform : null, null, null);
		}
		else if (command == "addinfo")
		{
            // One argument is an id for this npc; two arguments name an npc by data name, then the
            // id. The id is looked up as an action in that npc's usual actions and as an item via
            // FindItem, falling back to Resources, and each found one is added to the dossier.
            Npc target_npc = this;

            string id = args[0];
            if (args.Length == 2)
            {
                target_npc = Npc.GetAllNpcs().FirstOrDefault((Npc n) => n.Data.name == args[0]);
                id = args[1];
            }

            if (target_npc)
			{
                NPCAction action = target_npc.m_UsualActions.FirstOrDefault(a => a.name == id);
                InventoryItemBase item = target_npc.FindItem(id);
				if (!action)
					action = Resources.Load<NPCAction>(id);
				if (!item)
					item = Resources.Load<InventoryItemBase>(id);

				if (action == null && item == null)
				{
					Debug.LogError("Npc (" + this.gameObject.name + ") 'addinfo' has wrong info id " + id);
				}

				if (action)
					Dossier.instance.AddAction(target_npc, action);
                if (item)
                    Dossier.instance.AddItem(target_npc, item);
            }
            else
            {
                Debug.LogError("Npc (" + this.gameObject.name + ") 'addinfo' can't find npc " + args[0]);
            }
		}
		else if (command == "bubble" || command == "nbubble")
		{
			// "nbubble" shows the Resources sprite as a negative thought.
			Sprite s = Resources.Load<Sprite>(args[0]);
			if (s)
				m_Bubble.ShowBubble(BubbleController.BubbleActions.Thoughts, s, -2, command == "nbubble");
			else
			{
				Debug.LogError("Npc (" + this.gameObject.name + ") Command: " + command + " cannot find sprite " + args[0]);
			}
		}
        else if (command == "show" || command == "hide")
		{
            var id = args[0];
			// Searches inactive props too, so a hidden prop can be shown again.
			SearchableProps searchable_props = apartment.GetComponentsInChildren<SearchableProps>(true).FirstOrDefault((SearchableProps s) => s.name == id || s.m_Settings.name == id);
			if (searchable_props)
			{
				searchable_props.gameObject.SetActive(command == "show");
			}
			else
			{
				Debug.LogError("Npc(" + this.gameObject.name + ") Command: " + command + " cannot find gameObject " + id);
			}
		}
		else if (command == "fullaccess")
		{
			// Grants apartment access and full permission on every door of the rented apartment.
			apartment.FullAccess = true;
            apartment.Access = true;
			apartment.Doors.Modify(d => d.FullPermission = true);
		}
	}

	#endregion

	private void OnDrawGizmos()
	{
        // Editor gizmos: velocity in red, path corners in blue, sight sphere in gray, lines to
        // visible objects, and one cube per queued action, green for the current one, yellow for
        // important ones.
        NavMeshAgent meshAgent = GetComponent<NavMeshAgent>();
        if (meshAgent.enabled)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, transform.position + meshAgent.velocity.normalized);

            Gizmos.color = Color.blue;
            Vector3 start = transform.position;
            foreach (Vector3 corner in meshAgent.path.corners)
            {
                Gizmos.DrawLine(start, corner);
                start = corner;
            }
        }

        Gizmos.color = Color.gray;
        Gizmos.DrawWireSphere(ViewPoint, ViewDistance);

        Collider[] colliders = FindVisibleObjects();
        for (int i = 0; i < colliders.Length; i++)
        {
            Gizmos.DrawLine(ViewPoint, (colliders[i].transform.position));
        }

		for (int i = 0; i < m_ActionsQueue.Count; i++)
		{
			NPCAction queueAction = m_ActionsQueue[i].action;
			if (queueAction == CurrentAction)
			{
				Gizmos.color = Color.green;
			}
			else if (queueAction.IsImportant())
			{
				Gizmos.color = Color.yellow;
			}
			else
			{
				Gizmos.color = Color.white;
			}
			Gizmos.DrawCube(transform.position + new Vector3(0.15f * i, 0, 0), Vector3.one / 10f);
		}
	}

    private Collider[] FindVisibleObjects()
    {
        // Keeps colliders in the sight sphere that are not static, not this npc, carry one of
        // ViewTags and for which Physics.Linecast reports no hit, with triggers and the Ignore
        // Raycast layer excluded.
        Collider[] inRange = Physics.OverlapSphere(ViewPoint, ViewDistance);
        List<Collider> visible = new List<Collider>();
        for (int i = 0; i < inRange.Length; i++)
        {
            Collider target = inRange[i];
            if (!target.gameObject.isStatic && target.gameObject != gameObject)
            {
                for (int j = 0; j < ViewTags.Length; j++)
                {
                    if (target.CompareTag(ViewTags[j]))
                    {
                        Vector3 direction = target.transform.position - ViewPoint;

                        if (!Physics.Linecast(ViewPoint, target.transform.position, ~Physics.IgnoreRaycastLayer, QueryTriggerInteraction.Ignore))
                        {
                            visible.Add(target);
                            break;
                        }
                    }
                }
            }
        }
        return visible.ToArray();
    }

    private void BroadcastVisibleTargets()
    {
        // Only available NPC-tagged npcs with an apartment react to what they see.
        if (!CompareTag("NPC") || !IsAvailable() || apartment == null)
        {
            return;
        }

        Collider[] inRange = Physics.OverlapSphere(ViewPoint, ViewDistance);

        for (int i = 0; i < inRange.Length; i++)
        {
            Collider target = inRange[i];
            if (!target.gameObject.isStatic)
            {
                for (int j = 0; j < ViewTags.Length; j++)
                {
                    if (target.CompareTag(ViewTags[j]))
                    {
                        Vector3 direction = target.transform.position - ViewPoint;

                        if (!Physics.Linecast(ViewPoint, target.transform.position, ~Physics.IgnoreRaycastLayer, QueryTriggerInteraction.Ignore))
                        {
                            OnVisibleTarget(target);
                            break;
                        }
                    }
                }
            }
        }
    }

	#region Apartment
	public void ForceRent(Apartment a)
	{
		// Activates the npc if needed before asking the apartment to force the rent with its
		// second argument true.
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
        apartment = a;
        a.ForceRent(this, true);
    }

    public void OnRent(Apartment a)
    {
        // Activates and initialises as needed, reparents, marks it a settler, enables agent and
        // colliders, queues the go-home action and pauses the npc until something calls Resume,
        // then hands it to the bus line.
        if (!gameObject.activeSelf)
        {
            gameObject.SetActive(true);
            Init();
        }
        transform.SetParent(a.transform.parent);
        apartment = a;
        Settler = true;
        GetComponent<NavMeshAgent>().enabled = true;
        Collider[] components = GetComponentsInChildren<Collider>();
        for (int j = 0; j < components.Length; j++)
        {
            components[j].enabled = true;
        }
        transform.rotation = Quaternion.identity;
		ApplyAction(a.m_Settings.m_GoHomeAction);
        Pause();
		BusLineController.instance.Bring(this);
	}

    public void MoveOut()
    {
        // Clears blackmail records before leaving the apartment.
        if (apartment)
        {
            ReportChecker.instance.CheckBlackmail(this, false, true);
            apartment.RemoveBlackmail(this, true);
            apartment.RemoveNpc(this);
            apartment = null;
        }
        transform.SetParent(GameObject.Find("RecentNpcs").transform);
        if (OnNpcMoveOut != null)
            OnNpcMoveOut(this);
    }

	#endregion

	public bool CanClickBubble(Vector3 _pos)
	{
		NpcDossier npc_dossier = Dossier.instance.GetDossier(this);

		// Clickable while the current action is not yet in the dossier, by itself or through its
		// interest, and is either forbidden or one of the npc's interests.
		return CurrentAction != null && !npc_dossier.HasAction(CurrentAction) && !npc_dossier.IsInterestInDossierAlready(CurrentAction) && (Directives.instance.IsActionForbidden(CurrentAction) || Data.Interests.SelectMany(i => i.Actions).Any(a => a.Equals(CurrentAction)));
	}

	public bool OnClickBubble(Vector3 pos, bool click_interests)
	{
		if (!CanClickBubble(pos)) return false;
		
		// The action is recorded before choosing between the tutorial step and opening the book on
		// this npc's dossier page.
		Dossier.instance.AddAction(this, CurrentAction);

		if (WorktableTutorial.instance.CheckNpcDossier(this) && Directives.instance.IsActionForbidden(CurrentAction) && WorktableTutorial.instance.IsStarted())
		{
			WorktableTutorial.instance.isBookOpened = true;
            WorktableTutorial.instance.EnableStep(WorktableTutorial.Steps.OpenBook);
		}
		else
		{
			Book.instance.Show(true);

			Book.instance.OnClickApartmentIndex(this);
			Book.instance.OpenDossierPage(click_interests);
		}

		return true;
	}

	public void PresentFurniture(InventoryItemFurniture item)
	{
		return;
	}

	public void PresentItem(InventoryItem item)
	{
        // Adds the item to a random prop of the rented apartment; without an apartment it is
        // ignored.
        if (apartment == null)
            return;
        
		Misc.RandomElement(this.apartment.GetProps()).Inventory.Add(item);
	}

	public InventoryItemBase[] GetRequiredItems()
	{
		// Lists expend items of usual actions that no prop inventory of the rented apartment holds
		// by name; an item needed by two actions appears twice; the list is empty without an
		// apartment.
		List<InventoryItemBase> usedItems = new List<InventoryItemBase>();

		List<InventoryItemBase> missedItems = new List<InventoryItemBase>();

		if (this.apartment != null)
		{
			SearchableProps[] searchable_props = this.apartment.GetProps();
			for (int j = 0; j < searchable_props.Length; j++)
			{
				usedItems.AddRange(searchable_props[j].Inventory);
			}
			for (int i = 0; i < m_UsualActions.Count; i++)
			{
				InventoryItemBase[] items = m_UsualActions[i].ExpendItems;
				if (items != null)
				{
					for (int k = 0; k < items.Length; k++)
					{
						InventoryItemBase item = items[k];

						if (usedItems.Count(inv => inv.name.Equals(item.name)) == 0)
						{
							missedItems.Add(item);
						}
					}
				}
			}
		}

		return missedItems.ToArray();
	}

	public virtual void OnSaleItem(InventoryItemBase item)
	{
	}

    private void OnAnimationEvent(Spine.AnimationState state, int idx, Spine.Event e)
    {
        // A "stop" event ends action audio; an event named like the action's audio key for this
        // npc's tag starts it from the beginning.
        if (e.Data.Name == "stop")
        {
            ActionAudioPlayer.StopActionAudio(this);
        }
        else
        {
            if (CurrentAction && CurrentAction.Audio && e.Data.Name.Equals(CurrentAction.Audio.GetKey(Data.AudioTag)))
            {
                ActionAudioPlayer.PlayActionAudio(this, CurrentAction.Audio, Data.AudioTag, 0.0f, 0.0f);
            }
        }
    }

	public void ChangeNPCData(NPCData newData)
	{
		// Reads the old Data before replacing it, so Data must already be set.
		if (Data.Items != null)
		{
			Data.Items.Modify(i => m_PersonalItems.Remove(i, false));
		}
		Data = newData;
		if (Data.Items != null)
		{
			m_PersonalItems.Add(Data.Items);
		}
        DialogId = Data.defaultDialog;
	}

	public bool AddBlackmailedDirective(int directive)
	{
		// False when the directive was already recorded.
		return m_BlackmailedDirectives.Add(directive);
	}

	public static Npc[] GetAllNpcs()
	{
		// FindObjectsOfType returns active npcs only.
		return FindObjectsOfType<Npc>();
	}

    /// <summary>
    /// Queue entry. The partner stays private; TryPartner uses it or asks the action to find one,
    /// and the action decides whether the pairing works. SetAction writes the result straight into
    /// m_ActionPartner.
    /// </summary>
    private class QueueElement
    {
        public NPCAction action;
        public Transform target;
        public UnityAction callback;

        private Npc partner;

        public QueueElement(NPCAction _action, Transform _target, Npc _partner, UnityAction _callback)
        {
            action = _action;
            target = _target;
            partner = _partner;
            callback = _callback;
        }
        public bool TryPartner(Npc _this, out Npc _partner)
        {
            _partner = partner != null ? partner : action.FindPartner(_this);
            return action.TryPartner(_this, _partner);
        }
    }

    public void UnscaleBubblesTime(bool value)
    {
        // Passes the flag to the bubble, whose timing uses it.
        m_Bubble.UnscaledTime = value;
    }

    public void OnTimePaused(bool paused)
    {
        // Forwards time pause changes to the optimization object.
        m_Optimization.OnTimePaused(paused);
    }
}
