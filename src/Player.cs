/*
 * Controls the player character: mouse clicks, gamepad sticks and dialogue commands become
 * NavMeshAgent movement, context actions on doors, props, spy cameras, posters, mailboxes, phones
 * and NPCs, and dialogues played with game time paused. A chosen PlayerAction goes through
 * ApplyAction. It walks the agent to a waypoint, and Update then fires the arrival callback,
 * counts down the action duration and runs the finish callback. The nested PlayerActionCallback
 * subclasses use that finish callback to re-check availability and apply their effect. Trigger
 * enter and exit events track the current apartment with a room counter, which theft rules, door
 * permissions and action filtering all read. Position, penalties, theft counters and both
 * inventories are saved and restored in one fixed queue order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Linq;
using UnityStandardAssets.ImageEffects;
using UnityEngine.EventSystems;

/// <summary>
/// Singleton component for the player character; it also registers itself with SaveLoadManager in
/// Awake so its state goes into saves.
/// </summary>
public class Player : BehaviourSingleton<Player>, SaveLoadHandler
{
    public Sprite Avatar;
    public bool FixedZ = false;
    public Transform Pointer;
    public Transform Anchor;
    public LayerMask Mask;
    public LayerMask BlockingMask;
    public ActionAudioSettings TalkToNpcSound;
    public string AchievementThief;
    public string AchievementDeadMan;

    /// <summary>
    /// Update writes the integer value of the current state to the animator parameter "state" every
    /// frame, so member order fixes the animator mapping: IdleOrWalk is 0, SpyPeep 1, Search 2 and
    /// so on up to Potion 13. Inserting or reordering a member shifts every later value.
    /// </summary>
    public enum ActivityState
    {
        IdleOrWalk = 0,
        SpyPeep,
        Search,
        KnockKnock,
        Beating,
        Killing,
        Poisoning,
        InstallingCamera,
        Seat,
        KillingDart,
        KillingKnife,
        DeathBomb,
        DoorOpen,
        Potion,
    }

    #region SaveLoadHandler methods
    /// <summary>
    /// Writes the player state as a flat queue. OnLoad dequeues and casts in exactly this order, so
    /// adding, removing or reordering an Enqueue here needs the same change there, or every later
    /// value is read with the wrong type.
    /// </summary>
    void SaveLoadHandler.OnSave(Queue<object> data)
    {
        data.Enqueue(transform.position);
        data.Enqueue(GlobalPenalties);
        data.Enqueue(Penalties);
        data.Enqueue(m_FirstSteal);
        data.Enqueue(m_DailyStealedItems);
        data.Enqueue(m_GlobalStealedItems);
        m_StealedItems.OnSave(data);
        inventory.OnSave(data);
    }
    /// <summary>
    /// Warp moves the agent straight to the saved position instead of pathing there. The casts
    /// follow the layout written by OnSave, and the two inventories read their own entries last.
    /// </summary>
    void SaveLoadHandler.OnLoad(Queue<object> data)
    {
        this.GetComponent<NavMeshAgent>().Warp((Vector3)data.Dequeue());
        GlobalPenalties = (int)data.Dequeue();
        Penalties = (int)data.Dequeue();
        m_FirstSteal = (bool)data.Dequeue();
        m_DailyStealedItems = (int)data.Dequeue();
        m_GlobalStealedItems = (int)data.Dequeue();
        m_StealedItems.OnLoad(data);
        inventory.OnLoad(data);
    }
    /// <summary>
    /// Saves identify this handler by the UID that SaveLoadManager gives the player's game object.
    /// </summary>
    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID(gameObject);
    }
    #endregion

    public int GlobalPenalties { get; private set; }                // глобальные штрафы игры
    public int Penalties { get; private set; }                      // локальные штрафы игры (только при повторных возвращениях после штрафа)

    public bool InApartment { get;  private set; }
    public Apartment CurrentApartment { get { return m_Apartment; } }

    private readonly Vector3 m_RunDistance = new Vector3(8, 6, 12);
    /// <summary>
    /// Number of Apartment trigger volumes the player currently stands in. OnTriggerEnter
    /// increments it and OnTriggerExit decrements it, and the current apartment is dropped only
    /// when it returns to 0, so overlapping triggers do not clear it early.
    /// </summary>
    private int m_Rooms = 0;
    /// <summary>
    /// Seconds left of the running action animation. Update subtracts deltaTime and runs
    /// m_ActionCallback once the value is no longer above zero.
    /// </summary>
    private float m_Duration = 0.0f;
    private NavMeshAgent m_NavAgent = null;                         // объект навигации
    private Animator m_Animator = null;                             // аниматор
    private Animator m_PointerAnim = null;                          // аниматор указателя
    private SkeletonAnimation m_Skeleton;                           // анимация скелета персонажа
    private Action m_NavFinishCallback = null;                      // вызов делегата после передвижения для запуска анимации
    private Action m_ActionCallback = null;                         // вызов диалогового окна после выбранной анимации
    /// <summary>
    /// CancelAction invokes all handlers together and then clears the event. ApplyAction adds the
    /// caller's cancel handler plus its own, and a finished action removes only its own handler.
    /// </summary>
    private event Action m_CancelCallback;                          // отменительный вызов, если выбрано новое действие
    private Apartment m_Apartment = null;                           // текущая квартира
    /// <summary>
    /// Copied from PlayerAction.Guilty when ApplyAction starts an action, and reset by CancelAction
    /// and TalkToNpc.
    /// </summary>
    private bool m_Guilty = false;                                  // совершаемое действие считается преступлением
    private ActivityState m_ActivityState = ActivityState.IdleOrWalk;// статус действия

    public float RunSpeed = 4.0f;                                 // скорость движения
    public float NormalSpeed = 2.0f;
    /// <summary>
    /// MouseClick compares this value with the squared distance between the previous and the new
    /// destination. With a value of 1, a second click within 1 unit of the running destination
    /// switches the agent to RunSpeed.
    /// </summary>
    public float RunSpeedEpsilon = 1.0f;
    /// <summary>
    /// World point of the last move click. LateUpdate keeps the Pointer marker on its screen
    /// position every frame.
    /// </summary>
    private Vector3 m_HitPosition;
    /// <summary>
    /// Theft counter that only a penalty resets. The daily counter below is also reset at each day
    /// start, and TakeItem compares the product of the two with StealLimit.
    /// </summary>
    private int m_GlobalStealedItems = 0;
    private int m_DailyStealedItems = 0;
    /// <summary>
    /// Stolen items taken in the apartment the player is in, each listed once. The list is cleared
    /// when the player leaves the last apartment trigger, and by Confiscate, which also removes
    /// these items from the inventory.
    /// </summary>
    private Inventory<InventoryItemBase> m_StealedItems = new Inventory<InventoryItemBase>();
    private Camera CameraObj;
    private int m_NavAgentMask;
    /// <summary>
    /// While this is true, the first theft attempt only shows a message and takes nothing. The
    /// message box callback sets it to false, so the item has to be taken again.
    /// </summary>
    private bool m_FirstSteal = true;
    private int m_Floor;

    /// <summary>
    /// Objects tagged "Floor", sorted by ascending y in Start, so index 0 is the lowest floor.
    /// GetFloorNumber and MoveToFloor both index into this array.
    /// </summary>
    GameObject[] m_NavigationPoints;
    private bool m_IsFollow = false;
    private bool m_ChangeFloor = false;
    /// <summary>
    /// True while walking to a floor point from MoveToFloor. LateUpdate clears it and recentres the
    /// camera on arrival, and while it is set, a Teleport trigger does not reopen the floor
    /// selector.
    /// </summary>
    public bool m_IsMovingOnFloor = false;
    /// <summary>
    /// Set when a left trigger press opens the floor selector, so that releasing the trigger in
    /// LateUpdate closes it again.
    /// </summary>
    bool m_LeftTriggerPressed = false;
    Camera m_MainCamera;
    /// <summary>
    /// Animator update modes saved by TimePause and restored by TimeUnpause when the dialogue ends.
    /// </summary>
    AnimatorUpdateMode m_NpcUpdateModeTmp;
    AnimatorUpdateMode m_PlayerUpdateModeTmp;
    /// <summary>
    /// Created in Start, so it is null until Start has run.
    /// </summary>
    public Inventory<InventoryItemBase> inventory { get; private set; }

    /// <summary>
    /// Base class for the per-action behaviours. TryRun checks Available once before the walk. The
    /// subclasses check it again through TryApplyAction after the walk and animation, because the
    /// door, prop or inventory may have changed in the meantime.
    /// </summary>
    public abstract class PlayerActionCallback
    {
        /// <summary>
        /// Starts as a no-op, so StateCallback can be invoked without a null check.
        /// </summary>
        private Action<State> _StateCallback = delegate (State state) { };
        public Action<State> StateCallback
        {
            get
            {
                return _StateCallback;
            }
            // A null value is replaced by a no-op, so a TryRun call without a state callback still
            // leaves StateCallback callable. Each TryRun overwrites the callback left by the
            // previous caller.
            private set
            {
                _StateCallback = value == null ? delegate (State state) { } : value;
            }
        }

        public enum State
        {
            Started,
            Finished,
            Cancelled
        }

        /// <summary>
        /// Reports Cancelled at once if the action is unavailable. Otherwise Run starts the walk;
        /// ApplyAction later reports Started on arrival and Finished or Cancelled at the end.
        /// </summary>
        public void TryRun(Player _player, Transform _target, PlayerAction _action, Action<State> _state_callback = null)
        {
            StateCallback = _state_callback;
            if (Available(_player, _target, _action))
            {
                Run(_player, _target, _action);
            }
            else
            {
                StateCallback(State.Cancelled);
            }
        }

        protected abstract void Run(Player _player, Transform _target, PlayerAction _action);
        public abstract bool Available(Player _player, Transform _target, PlayerAction _action);

        /// <summary>
        /// Runs the effect only if the action is still available. Otherwise CancelAction on the
        /// player fires the registered cancel handlers, and one of them reports Cancelled.
        /// </summary>
        protected void TryApplyAction(Player _player, Transform _target, PlayerAction _action, Action _do_action)
        {
            if (Available(_player, _target, _action))
            {
                _do_action();
            }
            else
            {
                _player.CancelAction();
            }
        }
    }

    public class UnlockDoor : PlayerActionCallback
    {
        /// <summary>
        /// Available only for a "Door"-tagged target whose door is shut both logically and visually
        /// and lacks full permission. The player must approach from outside (InApartment false),
        /// and the apartment must be occupied or always rented.
        /// </summary>
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            if (_target.CompareTag("Door"))
            {
                Door door = _target.GetComponent<Door>();
                Apartment apartment = door.GetComponentInParent<Apartment>();

                if (!door.FullPermission && !door.IsOpened() && !door.IsVisualOpened() && !_player.InApartment)
                {
                    if (!apartment.IsEmpty() || apartment.AlwaysRented)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            Door door = _target.GetComponent<Door>();
            _player.ApplyAction(
                 _target,
                 _action,
                 () =>
                 {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							// The door gets FullPermission and is opened and closed at once, and
							// its apartment gets Access with the player as Target. Target is
							// cleared again from the callback of the dark zone's delayed show,
							// which is given CloseDelay.
							if (door)
							{
								door.FullPermission = true;
								door.Open(_player.transform);
								door.Close();
								Apartment apartment = door.GetComponentInParent<Apartment>();
								apartment.Access = true;
								apartment.Target = _player.transform;

								door.DarkZone.DelayedShow(door.CloseDelay, () =>
									{
										apartment.Target = null;
									});
							}
						});
                 }
            );
        }
    }

    public class KnockKnockDoor : PlayerActionCallback
    {
        /// <summary>
        /// Available for a closed door of a rented apartment, approached from outside.
        /// </summary>
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            if (_target.CompareTag("Door"))
            {
                Door door = _target.GetComponent<Door>();
                Apartment apartment = door.GetComponentInParent<Apartment>();
                
                if (!door.IsOpened() && apartment.rented && !door.IsVisualOpened() && !_player.InApartment)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            Door door = _target.GetComponent<Door>();
            _player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							// The knock only takes effect when at least one settler lives behind
							// the door; with zero settlers the animation plays and nothing else
							// changes.
							if (door && door.Settlers > 0)
							{
								door.KnockKnock = true;
							}
						});
                }
                );
        }
    }

    public class PeepDoor : PlayerActionCallback
    {
        /// <summary>
        /// Requires an active dark zone and a peep cone that is not already shown, so a second peep
        /// cannot start while one is open.
        /// </summary>
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            if (_target.CompareTag("Door"))
            {
                Door door = _target.GetComponent<Door>();
                if (door && !door.IsOpened() && door.DarkZone != null && door.DarkZone.isActiveAndEnabled && !door.PeepCone.activeSelf && !door.IsVisualOpened() && !_player.InApartment)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            Door door = _target.GetComponent<Door>();
            _player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
                            () =>
                            {
                                // When the peep closes, its callback cancels the action.
                                // Cancelling runs the HidePeep handler passed below as the cancel
                                // callback, so closing the peep and walking away both hide it.
                                door.ShowPeep(() =>
                                {
                                    _player.CancelAction();
                                });
                            });
                },
                () =>
                {
                    door.HidePeep();
                }
                );
        }
    }

    public class Search : PlayerActionCallback
    {
        /// <summary>
        /// Offered for searchable props that are not broken. Repair covers the broken case, so only
        /// one of the two actions passes Available for a given prop.
        /// </summary>
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            SearchableProps search = _target.GetComponent<SearchableProps>();

            if (search && !search.Broke)
            {
                return true;
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            SearchableProps search = _target.GetComponent<SearchableProps>();
            _player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							search.Search();
						});
                }
                );
        }
    }

    public class Repair : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            SearchableProps search = _target.GetComponent<SearchableProps>();
            if (search && search.Broke)
            {
                return true;
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            SearchableProps search = _target.GetComponent<SearchableProps>();
			_player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							// Consumes one unit of the item named by the action: a stack above 1
							// is decremented and the last unit is removed. If the item is no
							// longer in the inventory, nothing is repaired and no NPC reacts.
							InventoryItemBase has_item = _player.inventory.Find(_action.Item.name);

                            if (has_item)
                            {
                                if (has_item.count > 1)
                                {
                                    has_item.count--;
                                }
                                else
                                {
                                    _player.inventory.Remove(has_item, false);
                                }

                                search.Repair();

                                // Reads the player's current apartment, so the repair happens
                                // inside one. Only roomers whose current apartment is their own
                                // react. Each one walks to the nearest valid waypoint under the
                                // prop, or to the prop itself when none is valid, to play the
                                // repaired reaction.
                                IEnumerable<Npc> reactors = _player.m_Apartment.roomers.Where(n => n.CurrentApatment == n.apartment);
                                WayPoint[] points = search.transform.GetComponentsInChildren<WayPoint>();

                                foreach (Npc npc in reactors)
                                {
                                    WayPoint point = points.GetNearestValid(npc.transform.position, npc);
                                    npc.ApplyAction(BalanceSingleton<GameSettings>.instance.m_RepairedAction, point == null ? search.transform : point.transform);
                                }
                            }
                        });
                }
                );
        }
    }

    public class OpenWorktable : PlayerActionCallback
    {
        /// <summary>
        /// Always available; the effect opens the worktable window once the walk and animation end.
        /// </summary>
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            return true;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            _player.ApplyAction(
				_target,
				_action,
				() =>
				{
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							BehaviourSingleton<SceneGui>.instance.ShowWorktable();
						});
				}
            );
        }
    }

    public class InstallCamera : PlayerActionCallback
    {
        /// <summary>
        /// Needs the action's item in the inventory as a camera-type spy device. Its level must
        /// differ from the level already installed, so installing the same level again is not
        /// offered.
        /// </summary>
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            if (_action.Item == null)
            {
                return false;
            }
            InventoryItemBase has_item = _player.inventory.Find(_action.Item.name);
            CameraDeviceController camera = _target.GetComponent<CameraDeviceController>();

            if (camera && has_item && has_item is InventoryItemSpyDevice)
            {
                InventoryItemSpyDevice device = has_item as InventoryItemSpyDevice;
                if (device.Type == InventoryItemSpyDevice.DeviceType.Camera && device.Level != camera.CurrentLevel())
                {
                    return true;
                }
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
			CameraDeviceController camera = _target.GetComponent<CameraDeviceController>();
			InventoryItemSpyDevice device = _player.inventory.Find(_action.Item.name) as InventoryItemSpyDevice;
            _player.ApplyAction(
				_target,
				_action,
				() =>
				{
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							Apartment apartment = camera.GetComponentInParent<Apartment>();
							// In an apartment that is not always open and has bound NPCs, the
							// install is refused and the apartment loses FullAccess instead.
							// Otherwise any installed camera (level above -1) goes back to the
							// inventory first, and the device and quest progress are consumed only
							// if SetCamera succeeds.
							if (apartment != null && !apartment.AlwaysOpen && apartment.GetBoundedNpcs().Count > 0)
							{
								apartment.FullAccess = false;
							}
							else
							{
								if (camera.CurrentLevel() > -1)
								{
									_player.inventory.Add(camera.RemCamera(), 1);
								}
								if (camera.SetCamera(device))
								{
									device.RemCount(1);
									BehaviourSingleton<QuestManager>.instance.InvokeCondition<InstallSpyDeviceCondition>(device, _target.GetComponentInParent<Apartment>(), -1);
								}
							}
						});
				}
            );
        }
    }

    public class UninstallCamera : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            CameraDeviceController camera = _target.GetComponent<CameraDeviceController>();

            // Any level above -1 counts as an installed camera; removing it returns the device to
            // the inventory and reports it to the quest condition.
            if (camera && camera.CurrentLevel() > -1)
            {
                return true;
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            CameraDeviceController camera = _target.GetComponent<CameraDeviceController>();
			_player.ApplyAction(
				_target,
				_action,
				() =>
				{
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							InventoryItemSpyDevice device = camera.RemCamera();
							_player.inventory.Add(device, 1);
							BehaviourSingleton<QuestManager>.instance.InvokeCondition<InstallSpyDeviceCondition>(device, _target.GetComponentInParent<Apartment>(), 1);
						});
				}
            );
        }
    }

    public class InstallTap : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            if (_action.Item == null)
            {
                return false;
            }

            // Available when the target has SearchableProps and the action's item is in the
            // inventory as a spy device; unlike InstallCamera, device type and level are not
            // checked.
            SearchableProps props = _target.GetComponent<SearchableProps>();
            InventoryItemBase has_item = _player.inventory.Find(_action.Item.name);

            if (has_item && has_item is InventoryItemSpyDevice && props)
            {
                return true;
            }

            return false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            _player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
						});
                }
                );
        }
    }

    public class AddPoster : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            // Reads _action.Item.name, so this action must carry an Item; availability only
            // requires an inventory entry with that name.
            return _player.inventory.Find(_action.Item.name) != null;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
			_player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							InventoryItemFurniture item = _player.inventory.Find(_action.Item.name) as InventoryItemFurniture;
							item.RemCount(1);
							PosterController poster = _target.GetComponent<PosterController>();

							// An occupied slot is emptied first, so the new poster replaces the
							// old one, and one unit of the furniture item is consumed.
							if (!poster.IsEmpty())
							{
								poster.TakePoster();
							}
							poster.AddPoster(item);
							BehaviourSingleton<QuestManager>.instance.InvokeCondition<AddPosterCondition>(item, -1);
						});
                }
                );
        }
    }

    public class RemovePoster : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            // Available when the target's PosterController holds a poster; the target must carry a
            // PosterController.
            return _target.GetComponent<PosterController>().IsEmpty() == false;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
			_player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() => 
						{
							InventoryItemFurniture item = _target.GetComponent<PosterController>().TakePoster();
							_player.inventory.Add(item);
							BehaviourSingleton<QuestManager>.instance.InvokeCondition<AddPosterCondition>(item, 1);
						});
                }
                );
        }
    }

    public class OpenMailbox : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            return true;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
			_player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							BehaviourSingleton<SceneGui>.instance.AccelerationOff();
							// The mailbox window is looked up among children including inactive
							// ones, so it can start hidden in the scene.
							_target.GetComponentInChildren<MailboxWindow>(true).Show();
						});
                }
                );
        }
    }

    public class Callphone : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            return true;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
			_player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							BehaviourSingleton<SceneGui>.instance.AccelerationOff();
							Npc npc = _target.GetComponent<Npc>();
							SpyPhone phone = _target.GetComponent<SpyPhone>();
							// The target must carry both Npc and SpyPhone. The phone stays marked
							// in use until the dialogue's completion callback clears the flag.
							phone.InUse = true;
							_player.StartDialogue(npc.DialogId, npc, () => { phone.InUse = false; });
							BehaviourSingleton<QuestManager>.instance.InvokeCondition<AnswerPhoneCondition>();
						});
                }
                );
        }
    }

    public class RemoveBox : PlayerActionCallback
    {
        public override bool Available(Player _player, Transform _target, PlayerAction _action)
        {
            return true;
        }

        protected override void Run(Player _player, Transform _target, PlayerAction _action)
        {
            _player.ApplyAction(
                _target,
                _action,
                () =>
                {
					TryApplyAction(
						_player,
						_target,
						_action,
						() =>
						{
							// The box's contents are cleared before it is deactivated, so they are
							// discarded rather than moved anywhere.
							_target.GetComponent<SearchableProps>().Inventory.Clear();
							_target.gameObject.SetActive(false);
						});
                }
                );
        }
    }
    #region system functions
    /// <summary>
    /// Caches Camera.main and looks it up again only when the cached reference is missing or
    /// destroyed.
    /// </summary>
    Camera GetMainCamera()
    {
        if(!m_MainCamera)
        {
            m_MainCamera = Camera.main;
        }

        return m_MainCamera;
    }
    /// <summary>
    /// Registering in Awake, before any Start runs, puts the player on SaveLoadManager's list of
    /// saved objects.
    /// </summary>
    private void Awake()
    {
        SaveLoadManager.Handle(this);
    }

    /// <summary>
    /// Orders objects by world y, ascending. The two floats go through CaseInsensitiveComparer,
    /// which uses ordinary comparison for values that are not strings.
    /// </summary>
    public int YComparer(GameObject _a, GameObject _b )
    {
        float ay = _a.transform.position.y;
        float by = _b.transform.position.y;
        return new CaseInsensitiveComparer().Compare(ay, by);
    }

    /// <summary>
    /// Caches the agent, animator and skeleton, creates the inventory, and subscribes to item
    /// additions, dialogue commands, day start and mouse clicks. OnDestroy removes the click and
    /// command subscriptions again.
    /// </summary>
    void Start()
    {
        if (CameraObj == null)
        {
            CameraObj = Camera.main;
        }
        inventory = new Inventory<InventoryItemBase>();

        m_NavAgent = gameObject.GetComponent<NavMeshAgent>();
        m_NavAgentMask = m_NavAgent.areaMask;
        m_Animator = GetComponentInChildren<Animator>();
        m_Skeleton = GetComponentInChildren<SkeletonAnimation>();

        if(Pointer)
        {
            m_PointerAnim = Pointer.GetComponent<Animator>();
        }

        // Money items are not kept: half a second after being added, they are removed and their
        // Nominal is credited as blackmail money. Every added item, money included, also reports
        // the inventory quest condition.
        inventory.ItemAddedEvent += (item) =>
        {
            if (item is InventoryItemMoney)
            {
                this.DelayedAction(0.5f, ()=>
                {
                   inventory.Remove(item, false);
                   BehaviourSingleton<Funds>.instance.AddBlackmailMoney((item as InventoryItemMoney).Nominal);
                });
            }
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<GetToInventoryObjectCondition>(item);
        };
        m_NavigationPoints = GameObject.FindGameObjectsWithTag("Floor");
        Array.Sort(m_NavigationPoints, YComparer);

        Yarn.Unity.Example.ExampleDialogueUI.CommandEvent += new Action<string, string[]>(OnDialogCommand);
        // Only the daily theft counter resets at day start; the global counter keeps growing until
        // a penalty.
        BehaviourSingleton<TimeManager>.instance.DayStartedEvent += (time) =>
        {
            m_DailyStealedItems = 0;
        };

        ExtendedInput.OnMouseClick += MouseClick;
    }

    /// <summary>
    /// Both events are reached through their types, so without these removals they would keep
    /// calling into a destroyed player.
    /// </summary>
    public void OnDestroy()
    {
        ExtendedInput.OnMouseClick -= MouseClick;
        Yarn.Unity.Example.ExampleDialogueUI.CommandEvent -= OnDialogCommand;
    }

    /// <summary>
    /// Set by StartDialogue for the length of a dialogue and cleared in its completion callback.
    /// </summary>
    public Npc Interlocutor {get;private set;}

    public void TakeItem(InventoryItemBase item)
    {
        // Moves one unit of the item into the inventory and applies the theft rules. A stolen item
        // already listed in m_StealedItems is still taken, but the counters do not rise again.
        bool is_stealed = IsItemStolen(item);

        if (m_FirstSteal && is_stealed)
        {
            MessageBox.Show("$9141", () =>
            {
                m_FirstSteal = false;
            });
            return;
        }
        item.RemCount(1);
        inventory.Add(item, 1);

        if (is_stealed && !item.IgnoreSteal)
        {
            if (!m_StealedItems.Contains(item))
            {
                m_StealedItems.Add(item);
            }
            else
            {
                return;
            }

            m_GlobalStealedItems++;
            m_DailyStealedItems++;
            // m_LastTarget is the prop of the current action and is expected to carry
            // SearchableProps. The prop is added once to the apartment's lost list.
            SearchableProps search = m_LastTarget.GetComponent<SearchableProps>();

            if (!m_Apartment.SomethingLost.Contains(search))
            {
                m_Apartment.SomethingLost.Add(search);
            }

            // A penalty starts when the product of the daily and global counts exceeds StealLimit.
            // With StealLimit 10, counts of 3 and 3 give 9 and pass; the next new theft gives 4 ×
            // 4 = 16. Windows close, both penalty counters rise, the theft counts and the lost
            // list reset, and the police penalty and alarm start.
            if (m_DailyStealedItems * m_GlobalStealedItems > BalanceSingleton<GameSettings>.instance.StealLimit)
            {
                BehaviourSingleton<CloseableWindowsStack>.instance.CloseAllWindows();
                GlobalPenalties++;
                Penalties++;
                m_GlobalStealedItems = 0;
                m_DailyStealedItems = 0;
                m_Apartment.SomethingLost.Clear();
                ServicesController.UnlockAchievement(AchievementThief);
                BehaviourSingleton<Police>.instance.StartPenaltyPlayer(m_Apartment);
                BehaviourSingleton<MusicPlayer>.instance.PlayAlarm();
            }
        }
    }

    private void Confiscate()
    {
        // Removes every listed stolen item from the player's inventory, then empties the list so
        // nothing is removed twice.
        foreach (var item in m_StealedItems)
        {
            inventory.Remove(item, false);
        }
        m_StealedItems.Clear();
    }

    public bool IsItemStolen(InventoryItemBase item)
    {
        // Counts as stolen only inside an apartment that is not always open, and only when the
        // price is above 0. Free items, and anything taken outside apartments, are never stolen.
        return m_Apartment && !m_Apartment.AlwaysOpen && item.Price > 0;
    }
    public bool CanTakeAll()
    {
        // True outside apartments and in always-open ones: exactly the places where IsItemStolen
        // is false for every item.
        return !m_Apartment || m_Apartment.AlwaysOpen;
    }

    private void ResetPath()
    {
        // Returns to idle and drops the pending arrival callback. The agent's path is reset only
        // while the agent is enabled, because ResetPath is not valid on a disabled agent.
        m_ActivityState = ActivityState.IdleOrWalk;
        if (m_NavAgent.enabled)
            m_NavAgent.ResetPath();
        m_NavFinishCallback = null;
    }
    public void AccessDoor(Door door)
    {
        if (door && door.NavigationMask > 0)
        {

            // NavigationMask holds a navmesh area index that is shifted into a bit. For example,
            // index 3 adds bit 8 to the agent's area mask, so paths may cross that door's area. An
            // index of 0 is ignored.
            m_NavAgent.areaMask = m_NavAgent.areaMask | (1 << door.NavigationMask);
        }
    }
    public void DenyDoor(Door door)
    {
        if (door && door.NavigationMask > 0)
        {
            // Clears the same bit that AccessDoor sets and hides the action menu, whose entries
            // may point through the door.
            m_NavAgent.areaMask = m_NavAgent.areaMask & ~(1 << door.NavigationMask);
            PlayerActionsUI.instance.Hide();
        }
    }

    private void OnTriggerEnter(Collider _collider)
    {
        if (_collider.CompareTag("Door"))
        {
            Door door = _collider.GetComponent<Door>();
            if (door)
            {
                // The agent's velocity is passed so the door can open in the direction the player
                // is walking.
                door.Open(m_NavAgent.velocity);
            }
        }
        else if (_collider.CompareTag("Apartment"))
        {
            if ((++m_Rooms) > 0)
            {
                // Each Apartment trigger entered makes its apartment current and grants
                // FullPermission to the door beneath that trigger.
                m_Apartment = _collider.GetComponentInParent<Apartment>();
                Door door = _collider.GetComponentInChildren<Door>();
                if (door)
                {
                    door.FullPermission = true;
                }
            }
        }
        else if (_collider.CompareTag("Teleport"))
        {
            if (false == m_IsMovingOnFloor)
            {
                // Walking into a teleport opens the floor selector, except while a MoveToFloor
                // walk is under way.
                BehaviourSingleton<FloorSelector>.instance.Show();
            }
        }
    }

    void Guilty()
    {
        if (m_Guilty)
        {
        }
    }
    /// <summary>
    /// Permission is revoked only when the player is inside no apartment trigger, so leaving a door
    /// trigger from within a room keeps it.
    /// </summary>
    private void CloseDoor(Door door)
    {
        if (door && m_Rooms == 0)
        {
            door.FullPermission = false;
        }
    }

    private void OnTriggerExit(Collider _collider)
    {
        if (_collider.CompareTag("Door"))
        {
            // Leaving a door trigger closes the door. When the player is in no apartment trigger,
            // that door's apartment also loses FullAccess, Access and its Target.
            Door door = _collider.GetComponentInParent<Door>();
            if (door)
            {
                door.Close();
                CloseDoor(door);
            }
            if (m_Rooms == 0)
            {
                Apartment app = door.GetComponentInParent<Apartment>();
                app.FullAccess = false;
                app.Access = false;
                app.Target = null;
            }
        }
        else if (_collider.CompareTag("Apartment"))
        {
            // When the last apartment trigger is left, the current apartment is dropped, loses
            // FullAccess and Access and updates its state. The stolen list is cleared, so
            // Confiscate no longer affects items taken there.
            if ((--m_Rooms) == 0)
            {
                CloseDoor(_collider.GetComponentInChildren<Door>());
                Apartment apartment = m_Apartment;
                m_Apartment = null;
                apartment.FullAccess = false;
                apartment.Access = false;
                apartment.UpdateState();
                m_StealedItems.Clear();
            }
        }
    }

    private bool RightRaycast(out RaycastHit _hit)
    {
        // Casts from the mouse through Mask and ignores trigger colliders. While movement is
        // locked, Mask is 0 and no ray hits anything.
        if (Physics.Raycast(CameraObj.ScreenPointToRay(Input.mousePosition), out _hit, Mathf.Infinity, Mask.value, QueryTriggerInteraction.Ignore))
        {
            return true;
        }

        return false;
    }

    private bool InteractRaycast(out RaycastHit _hit, Vector3 _pos)
    {
        // Projects a world point to the screen and casts back through it, so the hit is the first
        // Mask collider between the camera and that point, trigger colliders included.
        if (Physics.Raycast(GetMainCamera().ScreenPointToRay(GetMainCamera().WorldToScreenPoint(_pos)), out _hit, Mathf.Infinity, Mask.value))
        {
            return true;
        }

        return false;
    }

    private bool LeftRaycast(out RaycastHit _hit)
    {
        // Same mouse ray as RightRaycast, but trigger colliders can be hit.
        if (Physics.Raycast(CameraObj.ScreenPointToRay(Input.mousePosition), out _hit, Mathf.Infinity, Mask.value))
        {
            return true;
        }

        return false;
    }

    private bool IsBlocked()
    {
        // Returns false while the cursor is disabled. A UI hit blocks only when 1 << its layer
        // equals the whole BlockingMask value: with BlockingMask holding just layer 5 (value 32),
        // a hit on layer 5 blocks.
        if (CursorLocker.instance.CursorDisabled)
        {
            return false;
        }
        List<RaycastResult> results = RaycastCache.RaycastFromMousePos();
        for(int i = 0;i < results.Count;++i)
        {
            if(1 << results[i].gameObject.layer == BlockingMask.value)
            {
                return true;
            }
        }

        return false;
    }

    private Transform NearestWaypoint(Transform _obj, string _waypoint_name = null)
    {
        // Without a name, only active child waypoints are considered. With a name, inactive ones
        // are included and narrowed to that name if any match; otherwise all are kept. The nearest
        // one valid for the current area mask wins, and the object itself is returned when none is
        // valid.
        WayPoint[] waypoints = _obj.GetComponentsInChildren<WayPoint>();
        Func<WayPoint, bool> hasName = wp => wp.name == _waypoint_name;
        if (!String.IsNullOrEmpty(_waypoint_name))
        {
            waypoints = _obj.GetComponentsInChildren<WayPoint>(true);
            if (waypoints.Any(hasName))
            {
                waypoints = waypoints.Where(hasName).ToArray();
            }
        }

        WayPoint nearest = waypoints.GetNearestValid(transform.position, m_NavAgent.areaMask);
        return nearest != null ? nearest.transform : _obj;
    }

    public void StartDialogue(string _id, Npc _npc, Action _complete = null)
    {
        // Closes windows, locks camera drag and movement and pauses the NPC before SetupDialogue
        // starts Yarn; the completion callback set up there undoes each of these steps.
        BehaviourSingleton<CloseableWindowsStack>.instance.CloseAllWindows();
        BehaviourSingleton<FloorSelector>.instance.Hide(false);
        RotateToTarget(_npc.transform);
        m_ActivityState = ActivityState.IdleOrWalk;
        RTSCameraController.instance.SetTarget(Anchor);
        RTSCameraController.instance.LockDrag = true;
        LockMovement();
        BehaviourSingleton<QuestManager>.instance.InvokeCondition<TalkNpcCondition>(_npc, TalkNpcCondition.TalkType.BeginDialog);
        BehaviourSingleton<SceneGui>.instance.ClosePropsInventory();
        _npc.Pause();
        if (_npc.CompareTag("NPC"))
        {
            // Only NPC-tagged speakers turn toward the player and play the talk sound; other
            // speakers, such as phones, skip both.
            _npc.LookAtTarget(transform);
            ActionAudioPlayer.PlayActionAudio(_npc, TalkToNpcSound, _npc.Data.AudioTag);
        }

        // Tells the dialogue UI which side to face: true when the NPC stands to the right of the
        // player.
        Yarn.Unity.DialogueRunner.instance.dialogueUI.SendMessage("SetOrientation", _npc.transform.position.x > transform.position.x);
        Yarn.Unity.DialogueRunner.instance.dialogueUI.SendMessage("SetAvatar", _npc.Data.Photo);

        if (_id == null || _id == string.Empty)
        {
            _id = _npc.Data.defaultDialog;
        }
        Interlocutor = _npc;
        // The NPC receives dialogue commands only while this dialogue runs; the completion
        // callback unsubscribes it.
        Yarn.Unity.Example.ExampleDialogueUI.CommandEvent += _npc.OnDialogCommand;
        SetupDialogue(_id, _npc, _complete);
    }
    void TimePause(Npc _npc)
    {
        // Switches the NPC's and the player's animation to unscaled time so they keep moving while
        // game time is paused. The vignette is then ramped from 1.0 toward 5.0, with chromatic
        // aberration at three times that value, and the TimeManager pauses only on the callback
        // call where f is true.
        var skeleton = _npc.GetComponentInChildren<SkeletonAnimation>();
        if (skeleton != null)
        {
            skeleton.UnscaledTime = true;
        }
        var nmAnimator = _npc.GetComponentInChildren<Animator>();
        if (nmAnimator != null)
        {
            // The NPC's previous update mode is held in a single field until TimeUnpause restores
            // it.
            m_NpcUpdateModeTmp = nmAnimator.updateMode;
            nmAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
        }
        _npc.UnscaleBubblesTime(true);
        GetComponentInChildren<SkeletonAnimation>().UnscaledTime = true;
        m_PlayerUpdateModeTmp = m_Animator.updateMode;
        m_Animator.updateMode = AnimatorUpdateMode.UnscaledTime;

        var vig = CameraObj.GetComponent<VignetteAndChromaticAberration>();
        StartCoroutine(Actions.Lerp(1.0f, 5.0f, 0.5f, (t, f) =>
            {
                if (vig != null)
                {
                    vig.intensity = t;
                    vig.chromaticAberration = t * 3;
                }
                if (f)
                {
                    BehaviourSingleton<TimeManager>.instance.Pause(true);
                }
            }));
    }
    void TimeUnpause(Npc _npc)
    {
        // Reverses TimePause. Time resumes and the animators return to scaled time only on the
        // final callback call, so they keep running unscaled while the effect fades out.
        SkeletonAnimation skeleton = _npc.GetComponentInChildren<SkeletonAnimation>();
        Animator nmAnimator = _npc.GetComponentInChildren<Animator>();
        _npc.UnscaleBubblesTime(false);
        var vig = CameraObj.GetComponent<VignetteAndChromaticAberration>();
        StartCoroutine(Actions.Lerp(5.0f, 1.0f, 0.5f, (t, f) =>
            {
                if (vig != null)
                {
                    vig.intensity = t;
                    vig.chromaticAberration = t * 3;
                }
                if (f)
                {
                    BehaviourSingleton<TimeManager>.instance.Pause(false);
                    if (skeleton != null)
                    {
                        skeleton.UnscaledTime = false;
                    }
                    if (nmAnimator != null)
                    {
                        nmAnimator.updateMode = m_NpcUpdateModeTmp;
                    }

                    GetComponentInChildren<SkeletonAnimation>().UnscaledTime = false;
                    m_Animator.updateMode = m_PlayerUpdateModeTmp;
                }
            }));
    }

    void SetupDialogue(string _id, Npc _npc, Action _complete = null)
    {
        // Pauses time and hides the log before the dialogue starts. The completion callback resets
        // input, unpauses, resumes the NPC, clears Interlocutor, unsubscribes its commands,
        // reports the dialogue end, unlocks the camera and movement, shows the log, and runs
        // _complete last.
        TimePause(_npc);
        Log.Show(false);
        Yarn.Unity.DialogueRunner.instance.StartDialogue(_id, () =>
        {
            BehaviourSingleton<ExtendedInput>.instance.ResetActions();
            TimeUnpause(_npc);
            _npc.Resume();
            Interlocutor = null;
            Yarn.Unity.Example.ExampleDialogueUI.CommandEvent -= _npc.OnDialogCommand;
            BehaviourSingleton<QuestManager>.instance.InvokeCondition<TalkNpcCondition>(_npc, TalkNpcCondition.TalkType.EndDialog);
            RTSCameraController.instance.LockDrag = false;
            RTSCameraController.instance.SetTarget(null);
            UnlockMovement();
            Log.Show(true);
            if (_complete != null)
            {
                _complete();
            }
        });
    }

    private bool InteractWithTransform(RaycastHit _hit, Transform _object)
    {
        // Gamepad twin of Interact for an explicitly chosen transform; the menu is placed at the
        // hit point instead of taking the whole hit.
        ActionsList actions = _object.GetComponent<ActionsList>();
        #region new chanes for make less clutter in player actions view
        // Apartment volumes and apartment labels count as handled with no menu, so the caller does
        // not treat the click as a move.
        if (_object.CompareTag("Apartment"))
            return true;
        if(_object.GetComponent<ApartmentLabel>() != null)
            return true;
        #endregion

        if (actions && !BehaviourSingleton<TimeManager>.instance.paused)
        {
            List<PlayerAction> available_actions = new List<PlayerAction>();
            foreach (PlayerAction action in actions.Actions)
            {
                if (ActionAvalible(action))
                {
                    available_actions.Add(action);
                }
            }

            if (_object.CompareTag("Door"))
            {
                Door door = _object.GetComponent<Door>();
                // Set just before the menu opens and read by the door callbacks' Available checks.
                // It is true when the door belongs to the apartment the player is in, so unlock,
                // knock and peep are hidden from inside.
                InApartment = (m_Apartment && m_Apartment.IsChildrenDoor(door));
            }

            PlayerActionsUI.instance.Show(available_actions.ToArray(), _object, _hit.point, this);
        }
        else
        {
            // Objects without actions, or any object while time is paused, fall through to
            // TalkToNpc. It returns false for anything that is not an NPC, and that false makes
            // MouseClick walk to the point.
            if (!TalkToNpc(_object))
            {
                return false;
            }
        }
        return true;
    }

    private bool Interact(RaycastHit _hit)
    {
 
        // Handles a clicked object: filters its actions, opens the action menu or talks to an NPC,
        // and returns false only when the click should become a move.
        ActionsList actions = _hit.transform.GetComponent<ActionsList>();
        #region new chanes for make less clutter in player actions view
        if (_hit.transform.CompareTag("Apartment"))
            return true;
        if (_hit.transform.GetComponent<ApartmentLabel>() != null)
            return true;
        #endregion
        if (actions && !BehaviourSingleton<TimeManager>.instance.paused)
        {
            List<PlayerAction> available_actions = new List<PlayerAction>();
            foreach (PlayerAction action in actions.Actions)
            {
                if (ActionAvalible(action))
                {
                    available_actions.Add(action);
                }
            }

            if (_hit.transform.CompareTag("Door"))
            {
                Door door = _hit.transform.GetComponent<Door>();
                InApartment = (m_Apartment && m_Apartment.IsChildrenDoor(door));
            }
            PlayerActionsUI.instance.Show(available_actions.ToArray(), _hit, this);
        }
        else
        {
            if (!TalkToNpc(_hit.transform))
            {
                return false;
            }
        }
        return true;
    }
    
    private bool ActionAvalible(PlayerAction _action)
    {
        // An action is offered only if it has a callback and either needs no item, finds that item
        // in the inventory, or is marked IsVisible.
        return _action.Callback != null && (_action.Item == null || inventory.Find(_action.Item.name) || _action.IsVisible);
    }
    #endregion
    public void Present(Npc npc, InventoryItemBase item)
    {
    }

    /// <summary>
    /// Этаж персонажа
    /// </summary>
    public int GetFloorNumber()
    {
        // Needs at least five sorted floor points. For points at y 0, 3, 6, 9 and 12 and the
        // player at y 4, the loop picks n = 1. Since |3 − 4| = 1 is not above |6 − 4| = 2, the
        // result is 1; at y 5 it would be 2. At or above the fifth point, 4 is returned directly.
        float y = transform.position.y;
        int n = 0;

        for (int i = 0; i < 4; i++)
        {
            if (m_NavigationPoints[i].transform.position.y <= y)
            {
                if(y < m_NavigationPoints[i + 1].transform.position.y)
                {
                    n = i;
                }
            }

            if (i == 3)
            {
                if (y >= m_NavigationPoints[i + 1].transform.position.y)
                {
                    return 4;
                }
            }
        }

		if (Math.Abs(m_NavigationPoints[n].transform.position.y - y) > Math.Abs(m_NavigationPoints[n + 1].transform.position.y - y))
		{
			return n + 1;
		}
        return n;
    }
    
    private bool IsMoving()
    {
        // Counts as moving while crossing a link, while a path is still being computed, or while
        // the remaining distance exceeds the stopping distance; a disabled agent never moves.
        return m_NavAgent.isActiveAndEnabled && (m_NavAgent.isOnOffMeshLink || m_NavAgent.pathPending  || m_NavAgent.remainingDistance > m_NavAgent.stoppingDistance);
    }

    private void Update()
    {
        // Skipped during loading so animator parameters and callbacks do not run on half-restored
        // state.
        if (SaveLoadManager.IsLoadInProgress)
        {
            return;
        }
        m_Animator.SetInteger("state", (int)m_ActivityState);

        if (m_NavAgent.isActiveAndEnabled)
        {
            m_Animator.SetFloat("speed", m_NavAgent.velocity.magnitude);
            m_Animator.SetFloat("z_normal", m_NavAgent.velocity.normalized.z);

            // The branch order matters. A pending action animation is served first, then off-mesh
            // links, then walking, and only a stopped agent with no action pending fires the
            // arrival callback.
            if (m_ActionCallback != null)
            {
                if (m_Duration > 0.0f)
                {
                    m_Duration -= Time.deltaTime;
                }
                else
                {
                    // A finished duration waits while time is paused, so the action's effect runs
                    // only once time resumes.
                    if (!BehaviourSingleton<TimeManager>.instance.paused)
                    {
                        InvokeAction();
                    }
                }
            }
            else if (m_NavAgent.isOnOffMeshLink)
            {
                // Links are crossed instantly: the player is placed at the link end and the link
                // is completed in the same frame.
                transform.position = m_NavAgent.currentOffMeshLinkData.endPos;
                m_NavAgent.CompleteOffMeshLink();
            }
            else if (m_NavAgent.pathPending || m_NavAgent.remainingDistance > m_NavAgent.stoppingDistance)
            {
                Flip(m_NavAgent.velocity.x);
            }
            else if (m_NavFinishCallback != null)
            {
                // Cleared after running, so the arrival callback fires once. It usually sets
                // m_ActionCallback, which the first branch then serves.
                m_NavFinishCallback();
                m_NavFinishCallback = null;
            }

            // спрятать окошко с действиями, если она существует и клик был не по ней
            if (!IsBlocked())
            {
                if (Input.GetMouseButtonDown(0))
                {
                    PlayerActionsUI.instance.Hide();
                }
            }
        }
    }

    private void LateUpdate()
    {
        if (SaveLoadManager.IsLoadInProgress)
        {
            return;
        }
        // Closes the floor selector when the trigger that opened it is released.
        if (m_LeftTriggerPressed && InputService.action.LeftTrigger.WasReleased)
        {
            m_LeftTriggerPressed = false;
            if(BehaviourSingleton<FloorSelector>.instance.Shown)
            {
                BehaviourSingleton<FloorSelector>.instance.Hide();
            }
        }
        if(Pointer)
        {
            // Pointer is a screen-space marker, so it is moved to the screen projection of the
            // last click point.
            Pointer.position = CameraObj.WorldToScreenPoint(m_HitPosition);
        }

        // движение камеры за персонажем
        if (m_IsFollow)
        {
            // Stick movement sets this flag each frame the stick is held, so the camera glides
            // back to the anchor and the flag is consumed.
            m_IsFollow = false;
            RTSCameraController.instance.SmoothToTarget(Anchor);
        }

        // Gamepad input counts only when camera drag is free, no GUI is active, nothing blocking
        // is under the pointer and movement is not locked.
        if (RTSCameraController.instance.LockDrag == false && !GuiManager.instance.IsActivated() && !IsBlocked() && !IsLocked)
        {
            if (m_LeftTriggerPressed == false && InputService.action.LeftTrigger.WasPressed)
            {
                m_LeftTriggerPressed = true;
                BehaviourSingleton<FloorSelector>.instance.Show();
                PlayerActionsUI.instance.Hide();
            }
            // stick buttons movement
            else if (!PlayerActionsUI.instance.Shown && !GuiManager.instance.IsActivated() && !(bool)InputService.action.LeftTrigger && !BehaviourSingleton<FloorSelector>.instance.Shown && (InputService.action.LeftStick) && !Book.IsBookTop())
            {
                // Deadzones are 0.2 on x and 0.3 on y, with a minimum magnitude of 0.4. Stick x of
                // 0.25 gives vx 0.4, x of 0.8 gives 0.8, and x of 0.1 gives 0.
                float vx = 0;
                float vz = 0;
                if ((float)InputService.action.LeftStickX > 0.2)
                {
                    vx = Mathf.Max(0.4f, (float)InputService.action.LeftStickX);
                }
                if ((float)InputService.action.LeftStickY > 0.3)
                {
                    vz = Mathf.Max(0.4f, (float)InputService.action.LeftStickY);
                }
                if ((float)InputService.action.LeftStickX < -0.2)
                {
                    vx = Mathf.Min(-0.4f, (float)InputService.action.LeftStickX);
                }
                if ((float)InputService.action.LeftStickY < -0.3)
                {
                    vz = Mathf.Min(-0.4f, (float)InputService.action.LeftStickY);
                }


                // The vertical component takes the larger of vx and vz: for vx −0.5 and vz 0.4, vy
                // is 0.4.
                float vy = Mathf.Max(vx, vz);
                var target = m_NavAgent.transform.position + new Vector3(vx, vy, vz);
                m_NavAgent.speed = NormalSpeed;
                if (InputService.action.Action1.IsPressed)
                {
                    target += new Vector3((float)InputService.action.LeftStickX, 0, (float)InputService.action.LeftStickY);
                    m_NavAgent.speed = RunSpeed;
                }
                // Any pending action is cancelled and the path replaced by a direct velocity, so
                // stick input always overrides a click walk or an action walk.
                CancelAction();
                m_NavAgent.ResetPath();
                m_NavAgent.velocity = new Vector3(vx, vy , vz) * m_NavAgent.speed;
                Flip(m_NavAgent.velocity.x);
                m_IsFollow = true;
                InteractionArea.instance.ManualSelection(false);
            }
            // stick button action
            else if (InputService.action.Action1.WasPressed && !PlayerActionsUI.instance.Shown && !BehaviourSingleton<FloorSelector>.instance.Shown && !IsMoving())
            {
                // Only when no menu or floor selector is open and the player stands still. The
                // object selected by InteractionArea is hit by a ray through the centre of its
                // bounds and handled like a click on it.
                var part = InteractionArea.instance.GetCurrentObject();
                if (!part)
                {
                    return;
                }
                // Clears the press so the same input is not processed again this frame by other
                // readers.
                InputService.action.Action1.ClearInputState();
                RaycastHit hit;
                if (InteractRaycast(out hit, part.bounds.center))
                {
                    InteractWithTransform(hit, part.transform);
                }
            }
            else if (InputService.action.Action2.WasPressed)
            {
                // Action2 closes the action menu and cancels the running action, which fires its
                // cancel handlers.
                PlayerActionsUI.instance.Hide();
                CancelAction();
            }
            else if (InputService.action.LeftStickButton.WasPressed)
            {
                RTSCameraController.instance.SmoothToTarget(Anchor);

            }
            else if (!(bool)InputService.action.LeftStickY)
            {
                m_ChangeFloor = false;
            }
        }

        // Arrival of a MoveToFloor walk: once the path is computed, the agent is within stopping
        // distance, and it has no path or has stopped, the camera recentres and the flag clears.
        if (!m_NavAgent.pathPending)
        {
            if(m_IsMovingOnFloor)
            {
                if (m_NavAgent.remainingDistance <= m_NavAgent.stoppingDistance)
                {
                    if (!m_NavAgent.hasPath || m_NavAgent.velocity.sqrMagnitude == 0f)
                    {
                        RTSCameraController.instance.SmoothToTarget(Anchor);
                        m_IsMovingOnFloor = false;
                    }
                }
            }
        }
    }

    private void MouseClick(Vector3 position)
    {
        // Clicks over blocking UI are ignored so the UI receives them.
        if (IsBlocked())
        {
            return;
        }
        PlayerActionsUI.instance.Hide();
        RaycastHit hit_click;
        if (Physics.Raycast(CameraObj.ScreenPointToRay(position), out hit_click, Mathf.Infinity, Mask.value))
        {
            m_NavAgent.speed = NormalSpeed;
            if (!Interact(hit_click))
            {
                // A click on the IgnoreMove layer that is not an interaction neither moves the
                // player nor cancels the current action.
                if (hit_click.collider.gameObject.layer == LayerMask.NameToLayer("IgnoreMove"))
                {
                    return;
                }
                if (Pointer)
                {
                    m_PointerAnim.SetTrigger("show");
                }
                m_HitPosition = hit_click.point;
                CancelAction();
                // The old destination is taken before Move replaces it. If the agent is still
                // walking and the new point lies within RunSpeedEpsilon (squared) of that
                // destination, the repeated click switches to running.
                Vector3 prev_destination = m_NavAgent.destination;
                Move(hit_click.point);
                if (m_NavAgent.velocity.sqrMagnitude > 0)
                {
                    if ((prev_destination - m_NavAgent.destination).sqrMagnitude < RunSpeedEpsilon)
                    {
                        m_NavAgent.speed = RunSpeed;
                    }
                }
            }
        }
    }

    /// <summary>
    /// With FixedZ set, the player keeps its current z and only x and y follow the point.
    /// SetDestination also cancels any pending action.
    /// </summary>
    private bool Move(Vector3 _point, bool _IsMovingOnFloor = false)
    {
        GamepadCameraController.instance.Deselect();
        m_IsMovingOnFloor = _IsMovingOnFloor;
        return SetDestination(new Vector3(_point.x, _point.y, FixedZ ? transform.position.z : _point.z));
    }

    /// <summary>
    /// Without a target, no walk starts, and the action plays where the player stands once Update
    /// sees the agent stopped.
    /// </summary>
    public void ApplyAction(PlayerAction _action)
    {
        ApplyAction(null, _action);
    }

    public void ApplyAction(Transform _target, PlayerAction _action, Action _callback = null, Action _cancel_callback = null)
    {
        // Runs on arrival and reports Started or Cancelled depending on whether the action is
        // still available at that moment.
        Action StartCallback = () =>
        {
            if (_action.Callback != null)
            {
                if (_action.Callback.Available(this, _target, _action))
                {
                    _action.Callback.StateCallback(PlayerActionCallback.State.Started);
                }
                else
                {
                    _action.Callback.StateCallback(PlayerActionCallback.State.Cancelled);
                }
            }
        };

        Action cancelCallback = () =>
        {
            // An action that blocks clicks holds one movement lock, which both the cancel and the
            // finish path release.
            if (_action.BlockClicks)
            {
                UnlockMovement();
            }

            if (_action.Callback != null)
            {
                _action.Callback.StateCallback(PlayerActionCallback.State.Cancelled);
            }
        };

        Action FinishCallback = () =>
        {
            if (_action.BlockClicks)
            {
                UnlockMovement();
            }
            if (_callback != null)
            {
                _callback();
            }
            if (_action.Callback != null)
            {
                _action.Callback.StateCallback(PlayerActionCallback.State.Finished);
            }
            // Only this action's own handler is removed. The caller's _cancel_callback stays in
            // the event until the next CancelAction fires it.
            m_CancelCallback -= cancelCallback;
        };

        if (_action.BlockClicks)
        {
            // The lock is taken before walking. LockMovement's ResetPath runs only when no lock is
            // held yet, and Action below sets a fresh path anyway.
            LockMovement();
        }
        // Action calls SetDestination, which runs CancelAction before the handlers below are
        // added. This fires the previous action's cancel handlers and leaves this action's
        // handlers in place.
        Action(_target, _action.Action, _action.State, _action.Duration, _action.Loop, Misc.GetChapterValue(_action.Audio, _action.ChaptersAudio), _action.CompleteAudio, StartCallback, FinishCallback, _action.Waypoint);
        m_Guilty = _action.Guilty;
        m_CancelCallback += _cancel_callback;
        m_CancelCallback += cancelCallback;
    }
    Transform m_LastTarget;
    /// <summary>
    /// Walks to the target's nearest waypoint, or to the named _waypoint, and queues the rest. On
    /// arrival the player faces the target, plays _action for _duration seconds with its audio, and
    /// calls _start_callback; then the state becomes _state, the completion audio plays and
    /// _finish_callback runs. If SetDestination fails, nothing is queued.
    /// </summary>
    private void Action(Transform _target, ActivityState _action, ActivityState _state = ActivityState.IdleOrWalk, float _duration = 0, bool _loop = true, ActionAudioSettings _clip = null, ActionAudioSettings _complete_clip = null, Action _start_callback = null, Action _finish_callback = null, GameObject _waypoint = null)
    {
        if (SetDestination(_target, _waypoint))
        {
            // Remembered so TakeItem can tell which prop an item came from; CancelAction clears
            // it.
            m_LastTarget = _target;
            m_NavFinishCallback = () =>
            {
                m_ActivityState = _action;
                RotateToTarget(_target);
                BehaviourSingleton<SceneGui>.instance.AccelerationOff();
                m_Duration = _duration;
                GetComponentInChildren<SkeletonAnimation>().loop = _loop;
                ActionAudioPlayer.PlayActionAudio(this, _clip, ActionAudio.AudioTags.Any);
                if (_start_callback != null)
                {
                    _start_callback();
                }
                m_ActionCallback = () =>
                 {
                     m_ActivityState = _state;
                     ActionAudioPlayer.PlayActionAudio(this, _complete_clip, ActionAudio.AudioTags.Any);
                     if (_finish_callback != null)
                     {
                         _finish_callback();
                     }
                 };
            };
        }
    }

    private bool SetDestination(Transform _transform, GameObject _waypoint)
    {
        // A null target counts as success without moving or cancelling anything;
        // ApplyAction(PlayerAction) relies on this.
        if (_transform == null)
        {
            return true;
        }

        Transform target = NearestWaypoint(_transform, _waypoint != null ? _waypoint.name : null);

        return SetDestination(target.position);
    }

    private bool SetDestination(Vector3 _point)
    {
        // A point the agent cannot path to leaves the current action running and returns false.
        if (!m_NavAgent.SetDestination(_point))
        {
            Debug.LogError("SetDestination FAILED! Player has wrong destination!");
            return false;
        }
        // Cancelling after a successful SetDestination drops the old action's callbacks. Callers
        // set their new arrival callback only after this returns.
        CancelAction();
        return true;
    }

    private void InvokeAction()
    {
        // Cleared after running, so the finish step of an action fires once.
        if (m_ActionCallback != null)
        {
            m_ActionCallback();
            m_ActionCallback = null;
        }
    }
    
    private void CancelAction()
    {
        // Runs all registered cancel handlers once, then resets animation looping, duration,
        // callbacks, state, guilt, last target and action audio to idle.
        if (m_CancelCallback != null)
        {
            m_CancelCallback();
            m_CancelCallback = null;
        }
        GetComponentInChildren<SkeletonAnimation>().loop = true;
        m_Duration = 0.0f;
        m_ActionCallback = null;
        m_NavFinishCallback = null;
        m_ActivityState = ActivityState.IdleOrWalk;
        m_Guilty = false;
        m_LastTarget = null;
        ActionAudioPlayer.StopActionAudio(this);
    }

    private void Flip(float direction)
    {
        // Horizontal speeds below 0.1 keep the current facing, so near-vertical movement does not
        // flicker the sprite.
        if(Mathf.Abs(direction) < 0.1f)
        {
            return;
        }
        var scale = m_Skeleton.transform.localScale;
        // Positive direction gives a negative x scale and negative direction a positive one; the
        // magnitude of the scale is kept.
        scale.x = -Mathf.Abs(scale.x) * Mathf.Sign(direction);
        m_Skeleton.transform.localScale = scale;
    }

    public void RotateToTarget(Transform _target)
    {
        if (_target == null)
        {
            return;
        }
        // Waypoints are positioned beside their object, so the player faces the waypoint's parent
        // rather than the waypoint itself.
        if (_target.CompareTag("WayPoint"))
        {
            _target = _target.parent;
        }
        float direction = (_target.position - transform.position).x;

        Flip(direction);
    }
    private int m_MovementLocksCount = 0;
    /// <summary>
    /// Counts nested locks. For example, two locks and one unlock leave the count at 1 and movement
    /// still locked. A decrement below 0 is logged and clamped to 0.
    /// </summary>
    public bool IsLocked {
        get { return m_MovementLocksCount > 0; }
        private set
        {
            if (value) { m_MovementLocksCount++; }
            else { m_MovementLocksCount--;}
            if (m_MovementLocksCount < 0)
            {
                UnityEngine.Debug.LogError("movement locks error");
                m_MovementLocksCount = 0;
            }

        }
    }
    int m_MaskTmp;
    /// <summary>
    /// Only the first lock saves Mask and sets it to 0, which makes every click raycast hit
    /// nothing; later locks just add to the count.
    /// </summary>
    public void LockMovement()
    {
        if (!IsLocked)
        {
            ResetPath();
            m_MaskTmp = Mask.value;
            Mask.value = 0;
        }
        IsLocked = true;
    }

    public void UnlockMovement()
    {
        // Mask is restored only when the last lock is released, so nested lockers do not unlock
        // each other early.
        IsLocked = false;
        if (!IsLocked)
            Mask.value = m_MaskTmp;
    }
#region quests methods
    /// <summary>
    /// quest harlict method
    /// </summary>
    public void Dead()
    {
        // Freezes the player's animation, stops this component's updates, unlocks the death
        // achievement and hands over to the end-of-game flow.
        GetComponentInChildren<AnimationProxy>().enabled = false;
        GetComponentInChildren<Animator>().speed = 0.0f;
        GetComponentInChildren<SkeletonAnimation>().timeScale = 0.0f;
        enabled = false;
        ServicesController.UnlockAchievement(AchievementDeadMan);
        EndGameController.instance.Death();
    }

    /// <summary>
    /// quest harlict method
    /// </summary>
    public void Fight()
    {
        // Charges the fight penalty using the HealthCost from GameSettings.
        BehaviourSingleton<Funds>.instance.FightPenalty(BalanceSingleton<GameSettings>.instance.HealthCost);
    }

    /// <summary>
    /// quest harlict method
    /// </summary>
    public void Trash()
    {
    }
#endregion
    public bool TalkToNpc(Transform _target)
    {
        Transform nearest = NearestWaypoint(_target);
          
        if (_target.CompareTag("NPC"))
        {

            var npc = _target.GetComponent<Npc>();
            // The NPC always gets the thought bubble, flagged by its unavailability. The walk and
            // dialogue follow only when it is available.
            npc.ThoughtAbout(Avatar, !npc.IsAvailable());

            if (npc.IsAvailable())
            {
                npc.Pause();
                IconsLayer.instance.ShowNpcName(npc);
                // The NPC is paused and named while the player walks up, and the dialogue starts
                // from the finish callback on arrival.
                Action(_target, ActivityState.IdleOrWalk, ActivityState.IdleOrWalk, 0, true, null, null, null, () =>
                {
                    IconsLayer.instance.HideNpcName();
                    npc.Resume();
                    // Cleared before the dialogue starts, so the name-hiding handler added below
                    // is not run again by a later CancelAction.
                    m_CancelCallback = null;
                    StartDialogue(npc.DialogId, npc);
                });
                m_Guilty = false;
                // If the walk is cancelled, the name is hidden and the NPC resumes. This is added
                // after Action, whose own CancelAction would otherwise clear it.
                m_CancelCallback += () =>
                    {
                        IconsLayer.instance.HideNpcName();
                        npc.Resume();
                    };
            }

            // Returns true for any NPC-tagged target, available or not, so clicking a busy NPC
            // never turns into a move.
            return true;
        }

        return false;
    }

    public void MoveFromApartment(Apartment apartment)
    {
        // Does nothing without an apartment or while it has FullAccess. The player is escorted
        // only out of the apartment they are in, to its child waypoint named "outside_way_point",
        // using the police escort action.
        if (!apartment || apartment.FullAccess) { return; }

        if (apartment.Equals(CurrentApartment))
        {
            var wayPoint = CurrentApartment.GetComponentsInChildren<WayPoint>().FirstOrDefault(w => w.name == "outside_way_point");
            if (wayPoint)
            {
                ApplyAction(wayPoint.transform, BehaviourSingleton<Police>.instance.PlayerEscortAction);
            }
        }
    }

    public void MoveToFloor(int _floor)
    {
        // The floor index selects from the height-sorted floor points. The flag set by Move makes
        // LateUpdate recentre the camera on arrival.
        m_ChangeFloor = true;
        Move(m_NavigationPoints[_floor].transform.position, true);                                                      
    }

    private void OnDialogCommand(string command, string[] args)
    {
        // Commands other than nopenalties and confiscate need at least one argument. Failures are
        // logged and change nothing.
        if (command.Equals("give_item") && args.Length >= 1)
        {
            var defName = args[0];

            var item = inventory.Find(defName);
            if (!item)
            {
                UnityEngine.Debug.LogError(String.Format("item {0} not found in player inventory", defName));
            }
            else
            {
                // The quest condition sees the item before one unit is removed from the inventory.
                BehaviourSingleton<QuestManager>.instance.InvokeCondition<GiveFromInventoryObjectCondition>(item);
                inventory.Remove(item, 1, false);
            }

        }
        else if (command.Equals("get_item") && args.Length >= 1)
        {
            var defName = args[0];
            var item = InventoryItemBase.FindItem(defName);
            if (!item)
            {
                UnityEngine.Debug.LogError(String.Format("get_item: item {0} not found", defName));
            }
            else
            {
                inventory.Add(item, 1);
                InventoryWindow.instance.Show(true);
                InventoryWindow.instance.CurrentPropsWindow = null;
                // After adding, the inventory window opens, scrolls to the new item's view found
                // by name and pulses it; the item is selected when the pulse ends.
                var view = InventoryWindow.instance.InventoryItems.FirstOrDefault(it => it.item.name.Equals(item.name));
                InventoryWindow.instance.GetComponentInChildren<MoveableScrollRect>().CenterOnItem(view);
                view.PulseImage(() => { view.m_SelectButton.isOn = true; });
                BehaviourSingleton<QuestManager>.instance.InvokeCondition<TakeObjectCondition>(item, -1);
            }
        }
        else if (command.Equals("money") && args.Length >= 1)
        {

            int moneyCount = 0;
            if (!int.TryParse(args[0], out moneyCount))
            {
                UnityEngine.Debug.LogError(String.Format("bad money value: {0}", args[0]));
            }
            else
            {
                // The argument must parse as an integer; otherwise no money is added.
                BehaviourSingleton<Funds>.instance.AddDialogueMoney(moneyCount);

            }
        }
        else if (command.Equals("state_points") && args.Length >= 1)
        {
            int statePointsCount = 0;
            if (!int.TryParse(args[0], out statePointsCount))
            {
                UnityEngine.Debug.LogError(String.Format("bad state_points value: {0}", args[0]));
            }
            else
            {
                BehaviourSingleton<Funds>.instance.AddDialogueSP(statePointsCount);
            }
        }
        else if (command.Equals("nopenalties"))
        {
            // Clears only the local Penalties; GlobalPenalties stays. It reads CurrentApartment,
            // so the command is expected inside an apartment, and the player is escorted out only
            // when NPCs are bound there.
            Penalties = 0;
            if (CurrentApartment.GetBoundedNpcs().Count > 0)
            {
                MoveFromApartment(CurrentApartment);
            }
        }
        else if (command.Equals("confiscate"))
        {
            Confiscate();
        }
    }

    public void OnTimePaused(bool paused)
    {

        // Disabling the component stops Update and LateUpdate. The skeleton pause counters move by
        // 1 per call, so each pause needs a matching unpause to bring them back.
        enabled = !paused;
        int delta = paused ? 1 : -1;
        m_Skeleton.pauseUpdate += delta;
        var skeletonRenderer = GetComponentInChildren<SkeletonRenderer>();
        if (skeletonRenderer)
        {
            skeletonRenderer.pauseUpdate += delta;
        }
        GetComponentInChildren<AnimationProxy>().enabled = !paused;
    }

    public void OnGoToNpc()
    {
        // Drops the action menu and any running action when the player is sent toward an NPC.
        PlayerActionsUI.instance.Hide();
        CancelAction();
    }
}
