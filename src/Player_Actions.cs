/*
 * Defines one player action as serializable balance data, and drives a radial context menu with
 * one button per action. Show spawns every button at the clicked point's canvas position and fills
 * each one through ShowItem. Sort then stores a fanned-out target for each button, and LateUpdate
 * eases the buttons toward those targets. Clicking a button destroys the others and keeps that one
 * as a progress indicator pinned to the last hit point, until the action's state callback reports
 * that it finished or was cancelled. LateUpdate also times the missing-item bubble and moves
 * gamepad selection left or right. Start must run before Show, because it sets the background
 * image, the camera and the canvas scaler.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Описание одного действия
/// </summary>
[Serializable]
public class PlayerAction : BalanceObject {

	/// <summary>
	/// Used as the button label when the action has no icon and no item and its description is
	/// empty.
	/// </summary>
	public string Id; //Уникальный ключ действия в контексте одного игрового объекта
	public Sprite Icon;
	public Sprite MarkIcon;
	public string Description;
	/// <summary>
	/// When the action starts, the button animator's duration_multiplier becomes 1 / Duration, so 2
	/// seconds gives 0.5.
	/// </summary>
	public float Duration = 1; // Длительность действия
	public bool Loop = true; //Зациклено ли действие
	public Player.ActivityState Action; // Действие, которое будет позднее выполняться
	public Player.ActivityState State; //Состояние игрока после выполнения действия
	public bool Guilty; //Является ли действие криминальным (Грабеж и тд)
	public ActionAudioSettings Audio;
	public Dictionary<ChaptersSettings.Chapters, ActionAudioSettings> ChaptersAudio = null;
	public ActionAudioSettings CompleteAudio;
	/// <summary>
	/// When Icon is null, this item's icon is used on the button; CheckMissingItem also looks it up
	/// in the inventory by name.
	/// </summary>
	public InventoryItemBase Item; //Опциональный ключ, если действия основано на фильтрации по предмету
	/// <summary>
	/// Available decides whether the button is interactable, and TryRun is called on click with a
	/// state callback.
	/// </summary>
	public Player.PlayerActionCallback Callback; //Действия, который будет выполнен при нажатии на иконку действия
	public bool IsVisible { get; private set; } //Показывать/Скрывать из кружочного меню
	public GameObject Waypoint;
	/// <summary>
	/// When set, a click whose Item name is not found in the player's inventory closes the menu and
	/// shows the missing-item bubble instead of running the action; Item must then be set.
	/// </summary>
	public bool CheckMissingItem;
	//Блокировать клик во время действия для данной иконки
	public bool BlockClicks;

}

/// <summary>
/// Управляет меню действий игрока
/// </summary>
public class PlayerActionsUI : MonoBehaviour {
	/// <summary>
	/// Assigned in Start.
	/// </summary>
	public static PlayerActionsUI instance;

	public bool Shown{ get; set; }

	public Button ActionButton; //Префаб самого маленького кружка для действия
	/// <summary>
	/// Distance in canvas units from the clicked point to each fanned button.
	/// </summary>
	public int Radius = 100;
	/// <summary>
	/// Degrees between neighbouring buttons in the fan.
	/// </summary>
	public int MinAngle = 1;
	/// <summary>
	/// SmoothDamp smooth time for the buttons, and also how long the progress button glides before
	/// it snaps.
	/// </summary>
	public float Speed = 0.1f;

	public GameObject MissingItemBubble;

	/// <summary>
	/// Seconds of unscaled time that the bubble stays visible.
	/// </summary>
	public float MissingItemShowTime;

	/// <summary>
	/// Parallel to m_SmoothDump: entry i is the target position of button i, and Hide clears both
	/// lists.
	/// </summary>
	List<Button> m_Button = new List<Button>();
	List<Vector3> m_SmoothDump = new List<Vector3>();

	Button m_CurrentButton;
	/// <summary>
	/// Latch so that one stick push moves the selection only once, until the stick reads exactly 0
	/// again.
	/// </summary>
	bool m_MoveX;

	Image m_Back;
	Vector3 m_LastHitPos;
	Button m_ProgressButton;
	Vector3 m_ProgressButtonPos;
	float m_SmoothDamped;
	/// <summary>
	/// Number of actions started from the menu that have not yet finished; it is clamped at 0.
	/// </summary>
	int m_ProgressCount;
	float m_MissingItemShowTime;
	Camera CameraObj;
	/// <summary>
	/// True from the click until the action reports Started; the delayed waiting animation plays
	/// only while it is still true.
	/// </summary>
	bool m_ActionWaitForPlayer;
	private CanvasScaler m_CanvasScaler;

	/// <summary>
	/// Инициализация иконок. Показать контекстное меню. К каждой иконке добавляется действия при нажатии и закреплется объект
	/// на котором вызвано действие
	/// </summary>
	/// <param name="_actions">Действия</param>
	/// <param name="_transform">Объект, на котором вызвано действие</param>
	/// <param name="_point">Позиция объекта</param>
	/// <param name="_player">Игрок, у которого это меню вызвано</param>
	public void Show(PlayerAction[] _actions, Transform _transform, Vector3 _point, Player _player) {
		// Hide runs first, so old buttons never mix with new ones, and an empty action array
		// simply closes the menu.
		Hide();
		InteractionArea.instance.SelectObject(false);
		if (_actions.Length == 0) {
			return;
		}
		Shown = true;
		m_Back.raycastTarget = true;
		m_LastHitPos = _point;
		// World point to screen pixels, then divided by the canvas scale to get canvas units;
		// pixel x 960 at scale 0.5 becomes 1920.
		Vector3 screenPoint = Camera.main.WorldToScreenPoint(_point);
		screenPoint.x /= m_CanvasScaler.transform.localScale.x;
		screenPoint.y /= m_CanvasScaler.transform.localScale.y;
		foreach (var action in _actions) {
			Button button = Instantiate(ActionButton);
			button.transform.SetParent(transform);
			ShowItem(action, button, _player, _transform);
			var rect = button.transform as RectTransform;
			// Every button starts stacked on the click point; LateUpdate moves each one toward the
			// target that Sort computes.
			rect.anchoredPosition3D = new Vector3(screenPoint.x, screenPoint.y, 0);
			rect.localScale = new Vector3(1.2f, 1.2f, 1f);

			m_Button.Add(button);
		}

		// This overload never reverses the fan.
		Sort(false);
		// A gamepad starts with the first interactable button selected; otherwise all outlines are
		// cleared.
		if (InputService.IsGamepad()) {
			SelectFirst();
		} else {
			Select( null );
		}
	}

	/// <summary>
	/// Инициализация иконок. Показать контекстное меню. К каждой иконке добавляется действия при нажатии и закреплется объект
	/// на котором вызвано действие
	/// </summary>
	/// <param name="_actions">Действия</param>
	/// <param name="_hit">Луч, опрошенный у объекта, на котором вызвано действие</param>
	/// <param name="_player">Игрок, у которого это меню вызвано</param>
	public void Show(PlayerAction[] _actions, RaycastHit _hit, Player _player) {
		Hide();
		InteractionArea.instance.SelectObject(false);
		if(_actions.Length == 0) {
			return;
		}
		Shown = true;
		m_Back.raycastTarget = true;
		m_LastHitPos = _hit.point;
		Vector3 screenPoint = CameraObj.WorldToScreenPoint(_hit.point);
		screenPoint.x /= m_CanvasScaler.transform.localScale.x;
		screenPoint.y /= m_CanvasScaler.transform.localScale.y;
		foreach (var action in _actions) {
			Button button = Instantiate(ActionButton);
			button.transform.SetParent(transform);
			ShowItem(action, button, _player, _hit.transform);
			var rect = button.transform as RectTransform;
			rect.anchoredPosition3D = new Vector3(screenPoint.x, screenPoint.y, 0);
			rect.localScale = new Vector3(1.2f, 1.2f, 1f);

			m_Button.Add(button);
		}
		// The camera controller decides from the hit point whether the fan flips.
		Sort(RTSCameraController.instance.ReversePlayerActionsUI(_hit.point));
		if (InputService.IsGamepad()) {
			SelectFirst();
		} else {
			Select( null );
		}
	}

	//Заполняем иконку контентом в соответсвии с действием и добавляет само действие при нажатии этой иконки
	private void ShowItem(PlayerAction _action, Button _button, Player _player, Transform _target) {
		// Icon choice: the action Icon, else the Item icon, else text (the localized description,
		// or Id when the description is empty); sprites go on both the button image and its child
		// "image".
		Text textAction = _button.GetComponentInChildren<Text>();
		Image image = _button.transform.FindChild("image").GetComponent<Image>();
		if (_action.Icon == null) {
			if (_action.Item != null) {
				_button.image.overrideSprite = _action.Item.icon;
				image.overrideSprite = _action.Item.icon;
			} else if (textAction) {
				if (_action.Description.Length > 0) {
					textAction.text = LC.T(_action.Description);
				} else {
					textAction.text = _action.Id;
				}
			}
		} else {
			_button.image.overrideSprite = _action.Icon;
			image.overrideSprite = _action.Icon;
		}

		_button.onClick.AddListener(() => {
			BehaviourSingleton<ExtendedInput>.instance.ResetActions();
			// On a gamepad, the click proceeds only if Action1 was pressed or released this frame;
			// ResetActions runs in every case.
			if (InputService.IsGamepad() && !(InputService.action.Action1.WasPressed || InputService.action.Action1.WasReleased)) {
				return;
			}

			if (_action.CheckMissingItem && !_player.inventory.Find(_action.Item.name)) {
				Hide();
				ShowMissingItemBubble(_action.Item, _button.transform.position);
				return;
			}
			
			// Captured now because this button survives Hide as the progress indicator.
			var animator = _button.GetComponentInChildren<Animator>(true);
			m_ActionWaitForPlayer = true;
			// If the player still hasn't started after 0.4 s and the button still exists, the
			// waiting animation plays at normal speed.
			StartCoroutine(WaitForSomeTime(() => {
				if (m_ActionWaitForPlayer && _button) {
					animator.gameObject.SetActive(true);
					animator.SetFloat("duration_multiplier", 1f);
					animator.SetBool("WaitPlayer", true);
				}
				}, 0.4f));
			// Started stops the wait and plays the animation at 1/Duration speed. Finished always
			// stops the progress indicator, but Cancelled stops it only once the count reaches 0,
			// so with two pending actions a single cancel keeps it.
			Action<Player.PlayerActionCallback.State> callback = state => {
				switch (state) {
					case Player.PlayerActionCallback.State.Started:
						if (_button) {
							m_ActionWaitForPlayer = false;
							if (animator.GetBool("WaitPlayer") != true) {
								animator.gameObject.SetActive(true);
							} else {
								animator.SetBool("WaitPlayer", false);
							}
							animator.SetFloat("duration_multiplier", 1 / _action.Duration);
						}
						break;
					case Player.PlayerActionCallback.State.Finished:
						if (--m_ProgressCount < 0) {
							m_ProgressCount = 0;
						}
						// Matched by the object name and not by Id.
						if (_action.name == "DoorBreak") {
							BehaviourSingleton<QuestManager>.instance.InvokeCondition<DoorBreakCondition>();
						}
						StopProgress();
						break;
					case Player.PlayerActionCallback.State.Cancelled:
						if (--m_ProgressCount <= 0) {
							m_ProgressCount = 0;
							StopProgress();
						}
						break;
				}
			};
			// Hide turns this button into the progress indicator and the count goes up before
			// TryRun, so any Finished or Cancelled report finds both already set.
			Hide(_button);
			m_ProgressCount++;
			_action.Callback.TryRun(_player, _target, _action, callback);
		});

		// Unavailable buttons lose their hover handler and inner image, and they show the mark
		// icon if one is set.
		_button.interactable = _action.Callback.Available(_player, _target, _action);
		_button.GetComponent<Outline>().enabled = false;
		if (!_button.interactable) {
			_button.GetComponent<PointerEnterHandler>().enabled = false;
			image.gameObject.SetActive(false);
		}

		var mark = _button.transform.FindChild("mark").gameObject;
		if (mark != null) {
			if (_action.MarkIcon != null) {
				var markImage = mark.GetComponent<Image>();
				markImage.overrideSprite = _action.MarkIcon;
				// The mark shows only on non-interactable buttons.
				mark.SetActive(!_button.interactable);
			} else {
				mark.SetActive(false);
			}
		}

		_button.gameObject.SetActive(true);
	}

	/// <summary>
	/// Runs the action after waitSeconds of scaled time; a null action is skipped.
	/// </summary>
	System.Collections.IEnumerator WaitForSomeTime(Action action, float waitSeconds) {
		yield return new WaitForSeconds(waitSeconds);
		if (action != null) {
			action();
		}
	}

	//Позиционирует кружки
	void Sort(bool reverse_icons) {
		// Centres the fan, with integer division: 3 buttons at MinAngle 30 give 45 - 15 = 30, so
		// the angles are 30, 0 and -30.
		int startAngle = m_Button.Count * MinAngle / 2 - MinAngle / 2;
		int n = 0;
		// Reversing negates every offset, which puts the fan on the opposite side of the point; it
		// also reverses the list order that SelectFirst and the target indices use.
		int mul = (reverse_icons ? -1 : 1);
		if (reverse_icons) {
			m_Button.Reverse();
		}
		foreach (var button in m_Button) {
			// Target = start position plus (0, Radius) rotated by the button's angle about z.
			m_SmoothDump.Add((button.transform as RectTransform).anchoredPosition3D + Quaternion.Euler(0, 0, n++ * -MinAngle + startAngle) * new Vector3(0, Radius, 0) * mul);
		}
	}

	/// <summary>
	/// Picks the first interactable button in list order; if none is interactable, nothing is
	/// selected.
	/// </summary>
	void SelectFirst() {
		for (int i = 0; i < m_Button.Count; ++i){
			if (m_Button[i].interactable) {
				Select(m_Button[i]);
				break;
			}
		}
	}

	/// <summary>
	/// Null clears every outline; otherwise the outline moves from the previous selection to the
	/// new one.
	/// </summary>
	void Select(Button _button){
		if (!_button) {
			Misc.Modify(m_Button, b => b.GetComponent<Outline>().enabled = false);
			return;
		}
		
		if(m_CurrentButton && m_CurrentButton.GetComponent<Outline>())
			m_CurrentButton.GetComponent<Outline>().enabled = false;

		m_CurrentButton = _button;
		
		m_CurrentButton.Select();
		if(m_CurrentButton.GetComponent<Outline>())
			m_CurrentButton.GetComponent<Outline>().enabled = true;
	}

	void Update(){
		// A right mouse release or any scroll closes the menu.
		if (Input.GetMouseButtonUp(1) || Input.mouseScrollDelta.magnitude != 0)
			Hide();
	}

	void LateUpdate(){
		// The velocity is reset to zero every frame, so each frame covers a fresh SmoothDamp step
		// toward the target; the count guard skips the loop if there are more targets than
		// buttons.
		for (int i = 0; i < m_SmoothDump.Count && m_SmoothDump.Count <= m_Button.Count; ++i) {
			Vector3 currentVel = Vector3.zero;
			RectTransform rect = m_Button[i].transform as RectTransform;
			rect.anchoredPosition3D = Vector3.SmoothDamp(rect.anchoredPosition3D, m_SmoothDump[i], ref currentVel, Speed);
		}

		if (m_ProgressButton != null) {
			var rect = m_ProgressButton.GetComponent<RectTransform>();
			// The progress button tracks the world point each frame, gliding for the first Speed
			// seconds of unscaled time and then snapping.
			var screenPoint = CameraObj.WorldToScreenPoint(m_ProgressButtonPos);
			screenPoint.x /= m_CanvasScaler.transform.localScale.x;
			screenPoint.y /= m_CanvasScaler.transform.localScale.y;
			if (m_SmoothDamped > 0) {
				Vector3 currentVel = Vector3.zero;
				rect.anchoredPosition3D = Vector3.SmoothDamp(rect.anchoredPosition3D, screenPoint, ref currentVel, Speed);
				m_SmoothDamped -= Time.unscaledDeltaTime;
			}
			else
				rect.anchoredPosition3D = new Vector3(screenPoint.x, screenPoint.y, 0);
		}

		if (m_MissingItemShowTime > 0) {
			MissingItemBubble.SetActive(true);
			m_MissingItemShowTime -= Time.unscaledDeltaTime;
		} else MissingItemBubble.SetActive(false);
		if(Shown && InputService.IsGamepad()) {
			// A push counts only beyond ±0.5.
			if(!m_MoveX && InputService.action.LeftStickX) {
				bool btn_right = InputService.action.LeftStickX > 0.5f;
				bool btn_left = InputService.action.LeftStickX < -0.5f;
				if(!btn_left && !btn_right) return;

				if(!m_CurrentButton)
					SelectFirst();

				var choose = (Button) null;
				float min = float.MaxValue;

				// Among the other enabled, interactable buttons on the pushed side, this picks the
				// one with the smallest horizontal distance in local x.
				for (int i = 0; i < m_Button.Count; ++i) {
					if(m_CurrentButton && m_CurrentButton != m_Button[i]) {
						if(!m_Button[i].enabled || !m_Button[i].interactable)
							continue;
					    float tempX = m_CurrentButton.transform.localPosition.x - m_Button[i].transform.localPosition.x;
						if(btn_left && tempX < 0)
							continue;
						if(btn_right && tempX > 0)
							continue;
						if(Math.Abs(min) > Math.Abs(tempX)) {
							choose = m_Button[i];
							min = Math.Abs(tempX);
						}
					}
				}
				if(choose && choose != m_CurrentButton) {
					Select(choose);
					m_MoveX = true;
				}
			} else if(m_MoveX && InputService.action.LeftStickX == 0f) {
				m_MoveX = false;
			}
		}
	}

	//Закрывает меню действий, теперь оно не доступно. Показывает прогресс бар, если передан _except
	public void Hide(Button _except = null) {
		// Destroys every button except _except and clears both lists, so the kept button leaves
		// the fan loop before StartProgress adopts it.
		m_Back.raycastTarget = false;
		foreach (var button in m_Button) {
			if (button != _except) {
				Destroy(button.gameObject);
			}
		}
		m_Button.Clear();
		m_SmoothDump.Clear();
		if (_except != null) {
			StartProgress(_except);
		}
		Shown = false;
	}

	/// <summary>
	/// Sets the timer, the item sprite and the world position; LateUpdate shows or hides the
	/// bubble.
	/// </summary>
	private void ShowMissingItemBubble(InventoryItemBase item, Vector3 position) {
		m_MissingItemShowTime = MissingItemShowTime;
		MissingItemBubble.transform.FindChild("item").GetComponent<Image>().overrideSprite = item.icon;
		MissingItemBubble.transform.position = position;
	}

	void Start () {
		instance = this;
		m_Back = GetComponent<Image>();
		// Falls back to the main camera.
		if(CameraObj == null) {
			CameraObj = Camera.main;
		}
		m_CanvasScaler = GetComponent<CanvasScaler>();
	}

	/// <summary>
	/// Stops any earlier indicator first, so at most one exists; this one is disabled, loses its
	/// outline and is anchored to the last hit point.
	/// </summary>
	void StartProgress(Button _button) {
		StopProgress();
		m_ProgressButton = _button;
		m_ProgressButton.interactable = false;
		m_ProgressButton.GetComponent<Outline>().enabled = false;
		m_ProgressButtonPos = m_LastHitPos;
		m_SmoothDamped = Speed;
	}

	/// <summary>
	/// Does nothing when no indicator exists; otherwise it deactivates and destroys it and clears
	/// the pinned position.
	/// </summary>
	void StopProgress() {
		if (m_ProgressButton == null) {
			return;
		}
		m_ProgressButton.gameObject.SetActive(false);
		Destroy(m_ProgressButton.gameObject);
		m_ProgressButton = null;
		m_ProgressButtonPos = Vector3.zero;
	}
}
