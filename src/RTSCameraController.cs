/*
 * Drives a rig camera through m_SmoothDamp, a desired local position. Mouse drag, keys, the
 * gamepad stick, border scroll, wheel, pinch, double click and target following all change only
 * that vector. LateUpdate then clamps it to the active BoxCollider2D, inset by the half view at
 * the current depth, and keeps z between m_CameraZ.x and CalcMaxZ. It then smooth-damps the real
 * camera toward it. Two colliders give a normal and a locked basement area. BasementLock switches
 * to the locked one once an auto zoom arrives. Save and load use one fixed field order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.EventSystems;
using System.Collections;
using InControl;

[ExecuteInEditMode]
public class RTSCameraController : MonoBehaviour, SaveLoadHandler 
{
	public static RTSCameraController instance { get; private set; }

	/// <summary>
	/// Divides the diagonal in pixels by dpi. A dpi outside 25–1000 is replaced by 150. Example:
	/// 1920×1080 at 150 dpi gives about 2203 / 150 ≈ 14.7 inches.
	/// </summary>
	public float GetDisplayInches() {
		// https://stackoverflow.com/a/46935066
		float dpi = Screen.dpi;
		if (dpi < 25 || dpi > 1000)
		{
			dpi = 150.0f;
		}

		float widthSquared = Screen.width * Screen.width;
		float heightSquared = Screen.height * Screen.height;
		float diagonalPixels = widthSquared + heightSquared;
		diagonalPixels = Mathf.Sqrt (diagonalPixels);
		return diagonalPixels / dpi;
	}

	public void SetTabletZ() {
		if (m_AutoCalculateZMin) {
			// Negative distance at which the full box width fits on screen. The needed height is
			// the width divided by the aspect, and the distance is that height over 2·tan(fov/2).
			// Example: width 40 on 1920×1080 at fov 60 gives 22.5 / 1.155 ≈ -19.5.
			ZMin = -(m_Box.size.x / Screen.width * Screen.height) / (2 * Mathf.Tan(0.5f * Camera.main.fieldOfView * Mathf.Deg2Rad));
		} else {
			ZMin = ZMinTablet;
		}
		ZMax = ZMaxTablet;
		ZMinLock = ZMinLockTablet;
		ZMaxLock = ZMaxLockTablet;
	}

	/// <summary>
	/// Scales the pinch change in pixels into zoom units.
	/// </summary>
	private const float PINCH_DELTA_COEFFICIENT = 0.15f;

	public IconsLayer m_IconsLayer;

	
	public float DragSpeed = 1;
	public float SmoothTime = 1;
	public float ZoomPower = 1;
	public float ScrollSpeed = 1;
	/// <summary>
	/// Viewport fraction at each edge that triggers border scrolling.
	/// </summary>
	public float ScrollShift;
	
	/// <summary>
	/// ZMin is the farthest allowed z and the lower clamp. ZMax is the base of the upper limit
	/// before curves are added.
	/// </summary>
	public float ZMin;
	public float ZMax;

	/// <summary>
	/// Range used while the basement lock is active.
	/// </summary>
	public float ZMinLock;
	public float ZMaxLock;

	public float ZMinTablet;
	public float ZMaxTablet;

	public float ZMinLockTablet;
	public float ZMaxLockTablet;

	public LayerMask BlockingMask;

	/// <summary>
	/// Curve raises the max z by the normalized y position. CurveH does the same by x, but only
	/// where y reaches CurveHTreshold. CalcMaxZ takes the smaller of the two.
	/// </summary>
	public AnimationCurve Curve;
	public float CurvePower = 1;
	public AnimationCurve CurveH;
	public float CurvePowerH = 1;
	public float CurveHTreshold;

	public bool BorderScroll = false;
	[HideInInspector]
	public bool LockDrag = false;

	public Camera CameraObj;


	public GameObject LightZoneFocus;

	/// <summary>
	/// When set, LateUpdate follows it and zoom centres on its screen point.
	/// </summary>
	private Transform m_Target;

	public Transform LockAnchor;

	/// <summary>
	/// Lower and upper base z (x, y); the others are min/max bounds that ApplyBox fills.
	/// </summary>
	private Vector2 m_CameraZ;
	private Vector2 m_CameraX;
	private Vector2 m_CameraY;
	
	private float m_LenghY;
	private float m_LenghX;

	/// <summary>
	/// True until the camera reaches its auto-zoom goal; the callback runs once on arrival.
	/// </summary>
	private bool m_AutoZoom = false;
	private Action m_AutoZoomCallback;



	/// <summary>
	/// Cleared by the basement lock. It disables wheel, pinch and double-click zoom and vertical
	/// drag, and keeps y fixed when following.
	/// </summary>
	public bool m_PlayerCameraFullAccess = true;

	public bool m_AutoCalculateZMin = true;

	private Vector3 m_SmoothDamp;

	/// <summary>
	/// OnLoad reads these in exactly this order. m_LenghX is not stored; it comes from ApplyBox in
	/// Start.
	/// </summary>
	void SaveLoadHandler.OnSave (Queue<object> data) {
		data.Enqueue (CameraObj.transform.localPosition);
		data.Enqueue (m_PlayerCameraFullAccess);
		data.Enqueue (m_CameraX);
		data.Enqueue (m_CameraY);
		data.Enqueue (m_LenghY);
		data.Enqueue (m_CameraZ.x);
		data.Enqueue (m_CameraZ.y);
	}

	void SaveLoadHandler.OnLoad (Queue<object> data) {
		CameraObj.transform.localPosition = (Vector3)data.Dequeue ();
		m_PlayerCameraFullAccess = (bool)data.Dequeue ();
		// The goal is reset to the loaded position so the camera does not glide there from its old
		// spot.
		m_SmoothDamp = CameraObj.transform.localPosition;
		m_CameraX = (Vector2)data.Dequeue ();
		m_CameraY = (Vector2)data.Dequeue ();
		m_LenghY = (float)data.Dequeue ();
		m_CameraZ.x = (float)data.Dequeue ();
		m_CameraZ.y = (float)data.Dequeue ();

		// With auto ZMin and full access, the lower z is recomputed for the current screen and
		// overrides the saved value.
		if(m_AutoCalculateZMin && m_PlayerCameraFullAccess) {
			ZMin = -(m_Box.size.x / Screen.width * Screen.height) / (2 * Mathf.Tan(0.5f * Camera.main.fieldOfView * Mathf.Deg2Rad));
			m_CameraZ.x = ZMin;
		}
	}

	string SaveLoadHandler.HandlerID () {
		return SaveLoadManager.GetUID (gameObject);
	}

	void Awake () {
		SaveLoadManager.Handle (this);
	}

	void Start() {
		instance = this;

		var cam = GetComponentInChildren<Camera> ();
		if (CameraObj == null) {
			CameraObj = cam;
		}

		// Needs at least two BoxCollider2D: index 0 is the normal area, index 1 the basement lock
		// area.
		var colliders = GetComponents<BoxCollider2D> ();
		m_Box = colliders [0];
		m_LockBox = colliders [1];

		// Displays over 7 inches use the tablet z ranges.
		if(GetDisplayInches() > 7) {
			SetTabletZ();
		} else if(m_AutoCalculateZMin) {
			ZMin = -(m_Box.size.x / Screen.width * Screen.height) / (2 * Mathf.Tan(0.5f * Camera.main.fieldOfView * Mathf.Deg2Rad));
		}
		m_CameraZ = new Vector2(ZMin, ZMax);

		ApplyBox (m_Box);
		// The goal starts at the current position, and the following line centres it on the player
		// anchor.
		m_SmoothDamp = CameraObj.transform.localPosition;



		SmoothToTarget (Player.instance.Anchor);

		// Unsubscribed in OnDestroy.
		ExtendedInput.OnMouseDoubleClick += OnDoubleClick;

		if (m_IconsLayer == null) {
			m_IconsLayer = FindObjectOfType<IconsLayer> ();
		}
	}

	public void OnDestroy () {
		ExtendedInput.OnMouseDoubleClick -= OnDoubleClick;
	}

	/// <summary>
	/// Turns box size and offset into min/max bounds. Example: size (40,20) with offset (5,0) gives
	/// x −15..25, y −10..10 and m_LenghY 20.
	/// </summary>
	void ApplyBox (BoxCollider2D _box) {
		Vector2 sizevec = _box.size;
		Vector2 centervec = _box.offset;
		
		m_CameraX.x = -sizevec.x / 2 + centervec.x;
		m_CameraX.y = sizevec.x / 2 + centervec.x;
		
		m_CameraY.x = -sizevec.y / 2 + centervec.y;
		m_CameraY.y = sizevec.y / 2 + centervec.y;
		
		m_LenghY = sizevec.y;
		m_LenghX = sizevec.x;
	}

	void Update () {
		if (SaveLoadManager.IsLoadInProgress) {
			return;
		}

		// Handled before the early returns, so releasing the key always ends the drag and restores
		// the cursor.
		if(Input.GetKeyUp(KB.KC(KB.KeyTypes.CameraDrag))) {
			m_StartDrag = false;
			GameCursors.instance.SetCursor(GameCursors.Types.Default);
		}

		if(IsAutoZoom()) {
			return;
		}

		if(IsBlocked()) {
			return;
		}

		if(HasPinch()) {
			m_WasPinchGesture = true;
			return;
		}
		// After a pinch, the drag origin is reset so the next drag does not jump by the pinch
		// movement.
		if(m_WasPinchGesture) {
			m_MouseDownPosition = Input.mousePosition;
			m_WasPinchGesture = false;
		}

		if(Input.GetKeyDown(KB.KC(KB.KeyTypes.CameraDrag))) {

			m_MouseDownPosition = Input.mousePosition; // Store mouse down position.
			m_StartDrag = true;

		} else if(Input.GetKey(KB.KC(KB.KeyTypes.CameraDrag))) {
			// check if the current mouse position is way off the initial mouse position
			if(Vector3.Distance (m_MouseDownPosition, Input.mousePosition) < (EventSystem.current ? EventSystem.current.pixelDragThreshold : 0)) {
				// Do nothing :O
			} else if(m_StartDrag) { // If the user was pressed the mouse on top of the object
				// Previous minus current moves the camera against the cursor, and resetting the
				// origin keeps each frame's delta incremental.
				CameraDarg (m_MouseDownPosition - Input.mousePosition);
				m_MouseDownPosition = Input.mousePosition;
				GameCursors.instance.SetCursor(GameCursors.Types.HandWrapped);
			}

		} else if(!m_StartDrag) {
			float x = 0;
			float y = 0;

			// Unscaled time keeps panning working while the game is paused or slowed.
			var timeDelta = Time.unscaledDeltaTime;
			// The stick is ignored when paused, without a gamepad, or while the GUI is active.
			// With the right trigger held it zooms instead. Keys always pan, and stick values
			// inside ±0.1 are ignored.
			var blockAxis = TimeManager.instance.paused || !InputService.IsGamepad() || (GuiManager.instance && GuiManager.instance.IsActivated());
			
			if (Input.GetKey (KB.KC(KB.KeyTypes.CameraUp)) || Input.GetKey(KeyCode.UpArrow)) {
				y += timeDelta;
			} else if (!blockAxis && !InputService.action.RightTrigger && InputService.action.RightStickY > 0.1f) {
				y += timeDelta * InputService.action.RightStickY;
			}

			if (Input.GetKey (KB.KC(KB.KeyTypes.CameraDown)) || Input.GetKey(KeyCode.DownArrow)) {
				y -= timeDelta;
			} else if (!blockAxis && !InputService.action.RightTrigger && InputService.action.RightStickY < -0.1f) {
				y += timeDelta * InputService.action.RightStickY;
			}


			if (Input.GetKey (KB.KC(KB.KeyTypes.CameraRight)) || Input.GetKey(KeyCode.RightArrow)) {
				x += timeDelta;
			} else if (!blockAxis && !InputService.action.RightTrigger && InputService.action.RightStickX > 0.1f) {
				x += timeDelta * InputService.action.RightStickX;
			}

			if (Input.GetKey (KB.KC(KB.KeyTypes.CameraLeft)) || Input.GetKey(KeyCode.LeftArrow)) {
				x -= timeDelta;
			} else if (!blockAxis && !InputService.action.RightTrigger && InputService.action.RightStickX < -0.1f) {
				x += timeDelta * InputService.action.RightStickX;
			}

			if(!Mathf.Approximately(x, 0) || !Mathf.Approximately(y, 0)) {
				PlayerActionsUI.instance.Hide();
			}

			// Moves DragSpeed units per second of held input.
			m_SmoothDamp.x += x * DragSpeed;
			m_SmoothDamp.y += y * DragSpeed;
		}
	}

	private void OnDoubleClick (Vector3 position) {
		if(m_PlayerCameraFullAccess) {
			// A goal more than 0.5 away from the max zooms all the way in. Otherwise it zooms out
			// to the minimum, because MoveByZ clamps the ±1000.
			var diff = CalcMaxZ () - m_SmoothDamp.z;
			if(Mathf.Abs(diff) > 0.5) {
				MoveByZ (1000, position);
			} else {
				MoveByZ (-1000, position);
			}
		}
	}

	private float CalcMaxZ () {
		// Example: Curve giving 0.2 at half height with CurvePower 10 yields m_CameraZ.y + 2.
		// Below the threshold the horizontal term is float.MaxValue, so only the vertical curve
		// counts.
		return Math.Min (Curve.Evaluate (m_SmoothDamp.y / m_LenghY) * CurvePower + m_CameraZ.y, m_SmoothDamp.y < CurveHTreshold ? float.MaxValue : CurveH.Evaluate (m_SmoothDamp.x / m_LenghX) * CurvePowerH + m_CameraZ.y);
	}

	void LateUpdate (){

		// Zoom
		Vector2 scroll = Input.mouseScrollDelta;
		if(!m_PlayerCameraFullAccess) {
			scroll = Vector2.zero;
		}

		float aspect = CameraObj.aspect;
		float fov = CameraObj.fieldOfView;


		Vector3 cameraPosition = CameraObj.transform.localPosition;

		var controllerZoom = !TimeManager.instance.paused && InputService.action.RightTrigger && InputService.action.RightStickY;
		var keyboardZoom = Input.GetKey(KeyCode.Minus) || Input.GetKey(KeyCode.Equals) || Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.KeypadMinus);

		if (IsAutoZoom()) {
			// Arrival is within 0.1 of the goal; the callback is cleared so it runs only once.
			if(Mathf.Abs((cameraPosition - m_SmoothDamp).magnitude) < 0.1) {
				if(m_AutoZoomCallback != null) {
					m_AutoZoomCallback ();
					m_AutoZoomCallback = null;
				}
				m_AutoZoom = false;
			}
		} else if(scroll.magnitude != 0 || PinchDelta() != 0 || controllerZoom || keyboardZoom) {
			// No zoom while the pointer is over a blocking layer.
			if(!IsLayer()) {
				float deltaScroll;
				if (controllerZoom) {
					deltaScroll = InputService.action.RightStickY / 3.0f;
				} else if (keyboardZoom) {
					// ±1/ZoomPower becomes ±1 per frame after the multiply below.
					deltaScroll = Input.GetKey(KeyCode.KeypadPlus) || Input.GetKey(KeyCode.Equals) ? 1.0f / ZoomPower : -1.0f / ZoomPower;
				} else{
					deltaScroll = scroll.y;
				}
				var delta = (deltaScroll + PinchDelta()) * ZoomPower;
				
				// Zoom pivots on the followed target if there is one, otherwise on the mouse.
				MoveByZ (delta, m_Target != null ? CameraObj.WorldToScreenPoint (m_Target.position) : Input.mousePosition);
				PlayerActionsUI.instance.Hide();
			}
		}

		if (m_Target != null) {
			SmoothToTarget (m_Target);
		}

		float tanFov = Mathf.Tan(Mathf.Deg2Rad * (fov / 2.0f));
		// Half the visible height at depth |z|; multiplying by aspect gives half the visible
		// width.
		float halfScreenHeight = Mathf.Abs(m_SmoothDamp.z * tanFov);
		float tanFovM = tanFov * aspect;
		float halfScreenHeightM = Mathf.Abs(m_SmoothDamp.z * tanFovM);

		// The box is inset by the half width. If the box is narrower than the view, the bounds
		// swap so the clamp still has min ≤ max. Example: x −10..10 with half width 15 allows
		// −5..5.
		m_SmoothDamp.x = m_CameraX.x + halfScreenHeightM < m_CameraX.y - halfScreenHeightM ? Mathf.Clamp (m_SmoothDamp.x, m_CameraX.x + halfScreenHeightM, m_CameraX.y - halfScreenHeightM) : Mathf.Clamp (m_SmoothDamp.x, m_CameraX.y - halfScreenHeightM, m_CameraX.x + halfScreenHeightM);

		m_SmoothDamp.y = m_CameraY.x + halfScreenHeight < m_CameraY.y - halfScreenHeight ? Mathf.Clamp (m_SmoothDamp.y, m_CameraY.x + halfScreenHeight, m_CameraY.y - halfScreenHeight) : Mathf.Clamp (m_SmoothDamp.y, m_CameraY.y - halfScreenHeight, m_CameraY.x + halfScreenHeight);
		
		m_SmoothDamp.z = Mathf.Clamp (m_SmoothDamp.z, m_CameraZ.x, CalcMaxZ ());

		// Velocity restarts at zero each frame, so each step depends only on SmoothTime and
		// unscaled time.
		Vector3 velocity = Vector3.zero;
		CameraObj.transform.localPosition = Vector3.SmoothDamp (cameraPosition, m_SmoothDamp, ref velocity, SmoothTime, Mathf.Infinity, Time.unscaledDeltaTime);

		// Icons update after the camera has moved.
		m_IconsLayer.UpdateIcons ();
	}

	void MoveByZ(float delta_z, Vector3 target_position) {
		// The delta is trimmed so the new z stays within range.
		delta_z = Mathf.Clamp (m_SmoothDamp.z + delta_z, m_CameraZ.x, CalcMaxZ ()) - m_SmoothDamp.z;
		
		m_SmoothDamp.z += delta_z;
		
		// Shifts x/y by the change in the point under target_position between the two depths, so
		// zoom moves toward that screen point.
		Vector3 shift = CameraObj.ScreenPointToRay (target_position).GetPoint (-CameraObj.transform.localPosition.z + delta_z) - CameraObj.ScreenPointToRay (target_position).GetPoint (-CameraObj.transform.localPosition.z);
		m_SmoothDamp.x += shift.x;
		m_SmoothDamp.y += shift.y;
	}

	public void AutoZoom(Action _callback = null) {
		if(_callback != null) {
			// Callbacks are combined, so several pending callers all run on arrival.
			m_AutoZoomCallback += _callback;
		}
		m_SmoothDamp.z = CalcMaxZ ();
		m_AutoZoom = true;
	}

	public void SetTarget(Transform _target) {

		m_Target = _target;

	}

	public void SmoothToTarget(Transform _target) {
		// Puts the target in the camera's local space through its parent's local position.
		Vector3 position = _target.position - CameraObj.transform.parent.localPosition;
		if (!m_PlayerCameraFullAccess) {
			position.y = m_SmoothDamp.y;
		}
		m_SmoothDamp = new Vector3 (position.x, position.y, m_SmoothDamp.z);

		// The light focus follows the target immediately, not smoothly.
		LightZoneFocus.transform.position = _target.position;
	}

	private BoxCollider2D m_Box;
	private BoxCollider2D m_LockBox;

	/// <summary>
	/// Movement stays locked until the camera reaches LockAnchor. Only then do the lock box and z
	/// range apply. Restricted access starts at once.
	/// </summary>
	public void BasementLock() {
		Player.instance.LockMovement ();

		SmoothToTarget (LockAnchor);

		AutoZoom (() => {
			ApplyBox (m_LockBox);
			m_CameraZ.x = ZMinLock;
			m_CameraZ.y = ZMaxLock;
			
			Player.instance.UnlockMovement ();
		});
		
		m_PlayerCameraFullAccess = false;

		FloorSelector.instance.Lock = true;
	}

	/// <summary>
	/// Restores the normal area at once, without an auto zoom.
	/// </summary>
	public void BasementUnlock() {
		ApplyBox (m_Box);
		m_CameraZ.x = ZMin;
		m_CameraZ.y = ZMax;
		m_PlayerCameraFullAccess = true;

		FloorSelector.instance.Lock = false;
	}

	private bool m_StartDrag;
	private Vector3 m_MouseDownPosition;

	private Vector3 m_Velocity;
	
	private void CameraDarg (Vector3 _delta) {
		if(IsBlocked ()) return;
		if(IsAutoZoom()) return;

		Vector3 mouse_pos = Input.mousePosition;
		
		float pzr;
		float up;

		// Drag speed grows with distance. Example: ZMin −20, ZMax −5 gives pzr −0.025 and up
		// −0.125, so sky is 0.5 at z −5 and 0.875 at z −20.
		pzr = 0.5f / ZMin;
		
		up = -pzr * ZMax;

		float sky = 0.5f + pzr * CameraObj.transform.localPosition.z + up;

		// Converting to viewport space makes the drag independent of screen resolution.
		Vector3 result = CameraObj.ScreenToViewportPoint (_delta) * DragSpeed * sky;
	
		m_SmoothDamp.x += result.x;
		if(m_PlayerCameraFullAccess) {
			m_SmoothDamp.y += result.y;
		}
	}

	void OnMouseOver () {
		if (BorderScroll == false)	return;

		if(LockDrag) return;
		
		if(IsAutoZoom()) return;

		Vector3 viewportPoint = CameraObj.ScreenToViewportPoint (Input.mousePosition);
		// Unlike key panning, this uses scaled time.
		float step = ScrollSpeed * Time.deltaTime;
		float x = 0f;
		float y = 0f;

		if (viewportPoint.x <= ScrollShift) {
			x -= step;
		}

		if (viewportPoint.y <= ScrollShift) {
			y -= step;
		} 

		if (viewportPoint.x >= (1 - ScrollShift)) {
			x += step;
		}

		if (viewportPoint.y >= (1 - ScrollShift)) {
			y += step;
		}
				
		m_SmoothDamp.x += x;
		m_SmoothDamp.y += y;
	}

	/// <summary>
	/// Editor preview: the vertical curve in the y–z plane, the horizontal curve in x–z, and the
	/// threshold in red.
	/// </summary>
	void OnDrawGizmos () {
		Gizmos.color = Color.cyan;
		for (int i = 0; i < Curve.length - 1; i++) {
			Gizmos.DrawLine (this.transform.position + new Vector3 (0, Curve.keys [i].time * m_LenghY, Curve.keys [i].value * CurvePower + ZMax), this.transform.position + new Vector3 (0, Curve.keys [i + 1].time * m_LenghY, Curve.keys [i + 1].value * CurvePower  + ZMax));
		}

		for (int i = 0; i < CurveH.length - 1; i++) {
			Gizmos.DrawLine (this.transform.position + new Vector3 (CurveH.keys [i].time * m_LenghX, 0, CurveH.keys [i].value * CurvePowerH + ZMax), this.transform.position + new Vector3 (CurveH.keys [i + 1].time * m_LenghX, 0, CurveH.keys [i + 1].value * CurvePowerH  + ZMax));
		}
		Gizmos.color = Color.red;
		Gizmos.DrawLine (this.transform.position + new Vector3 (-m_LenghX / 2, CurveHTreshold, ZMax), this.transform.position + new Vector3 (m_LenghX / 2, CurveHTreshold, ZMax));
	}

	bool IsAutoZoom () {
		return m_AutoZoom;
	}

	bool IsLayer () {
		// With the cursor disabled, nothing counts as blocking.
		if (CursorLocker.instance.CursorDisabled) {
			return false;
		}

		List<RaycastResult> raycast = RaycastCache.RaycastFromMousePos ();
		for(int i = 0; i < raycast.Count; i++) {
			// A hit counts only when its layer bit equals the whole mask value.
			if(1 << raycast[i].gameObject.layer == BlockingMask.value) {
				return true;
			}
		}
		return false;
	}

	bool IsBlocked () {
        if (EventSystem.current == null) {
            // Without an EventSystem, UI raycasts are skipped and only LockDrag blocks.
            return LockDrag;
        }
		return LockDrag || IsLayer();
	}

	private float PinchDelta () {
		float result = 0f;
		if(!m_PlayerCameraFullAccess) {
			return result;
		}
		if (Input.touchCount == 2)
		{
			var touchZero = Input.GetTouch(0);
			var touchOne = Input.GetTouch(1);
			
			var oldMinusPos = (touchZero.position - touchZero.deltaPosition) - (touchOne.position - touchOne.deltaPosition);
			var oldMagnitude = oldMinusPos.magnitude;
			
			var minusPos = touchZero.position - touchOne.position;
			var magnitude = minusPos.magnitude;
			
			// Growth in the distance between two touches this frame; spreading zooms in. Example:
			// 200 to 210 gives 10 × 0.15 = 1.5.
			result = magnitude - oldMagnitude;
		}
		return result * PINCH_DELTA_COEFFICIENT;
	}

	private bool HasPinch () {
		return Input.touchCount == 2;
	}
	
	bool m_WasPinchGesture;

	public bool ReversePlayerActionsUI (Vector3 pos) {
		if(!m_PlayerCameraFullAccess) {
			// In lock mode, true for positions more than 1 unit above the lock box centre.
			return pos.y > m_LockBox.bounds.center.y + 1;
		}
		return false;
	}

	public void OnTimePaused (bool paused) {
		// Disabling the component stops both Update and LateUpdate.
		enabled = !paused;
	}
}
