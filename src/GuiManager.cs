/*
 * Drives gamepad navigation over UI split into three columns, each with its own registered
 * selectables, stack of open window outlines, open-window counter, layer number and stack of
 * selections to return to. FocusLeft/FocusCenter/FocusRight count a window in, pick a starting
 * selection and push its outline. The Close methods pop it and, once a column's counter hits zero,
 * ChangeFocus moves to another column, optionally restoring a saved selection. While any column
 * has windows open, Update maps stick, D-pad, trigger and button input to moves, column switches,
 * layer changes and item callbacks, and LateUpdate applies deferred requests.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GuiManager : MonoBehaviour
{
    /// <summary>
    /// Columns of the screen; Count is not a column but the size of every per-column array, so a
    /// new column must be placed before it.
    /// </summary>
    public enum FocusState
    {
        Left,
        Middle,
        Right,
        Count
    }

    private enum SelectDirection
    {
        Left,
        Right,
        Up,
        Down,
    }

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys itself in Awake, so only one
    /// manager survives.
    /// </summary>
    public static GuiManager instance;

    /// <summary>
    /// Latches that make one stick or D-pad push move the selection once; Update clears them only
    /// when that axis reads exactly zero.
    /// </summary>
    private bool m_MoveX;
    private bool m_MoveY;
    /// <summary>
    /// Trigger latches, set on press and cleared on release, so holding a trigger switches columns
    /// only once.
    /// </summary>
    private bool m_LeftTriggerPressed;
    private bool m_RightTriggerPressed;
    private FocusState m_CurrentFocus;
    /// <summary>
    /// Pairs of window outline and the selection to restore when that outline is on top again;
    /// several pairs may share an outline, and GetSavedSelectable takes the earliest.
    /// </summary>
    private List<KeyValuePair<WindowOutline, GamepadSelectable>> m_SavedSelectables;
    private GamepadSelectable m_CurrentSelectable;
    /// <summary>
    /// Open-window count per column; a column at zero is skipped by focus moves, and all three at
    /// zero switch Update and LateUpdate off.
    /// </summary>
    private int[] m_Focus;
    /// <summary>
    /// Layer per column; only 0 and 1 are ever set, 1 meaning a nested group entered from the item
    /// pushed onto m_LastSelectables.
    /// </summary>
    private int[] m_Layers;
    /// <summary>
    /// Deferred requests handled in LateUpdate: need_inc enters layer 1, need_select picks the
    /// first item of the current column.
    /// </summary>
    private bool need_inc = false;
    private bool need_select = false;

    /// <summary>
    /// Per-column containers indexed by FocusState; the arrays exist here but their slots are
    /// filled with empty collections only in Init.
    /// </summary>
    private Stack<GamepadSelectable>[] m_LastSelectables = new Stack<GamepadSelectable>[(int)FocusState.Count];
    private Stack<WindowOutline>[] m_Closables = new Stack<WindowOutline>[(int)FocusState.Count];
    private List<GamepadSelectable>[] m_GamepadSelectables = new List<GamepadSelectable>[(int)FocusState.Count];

    public void SaveSelectable(WindowOutline _outline, GamepadSelectable _selectable)
    {
        KeyValuePair<WindowOutline, GamepadSelectable> pair = new KeyValuePair<WindowOutline, GamepadSelectable>(_outline, _selectable);
        m_SavedSelectables.Add(pair);
    }

    /// <summary>
    /// Remembers the present selection against the window on top of the current column; does
    /// nothing when that column has no windows.
    /// </summary>
    public void SaveSelectable()
    {
        if (m_Closeable.Count > 0)
        {
            KeyValuePair<WindowOutline, GamepadSelectable> pair = new KeyValuePair<WindowOutline, GamepadSelectable>(m_Closeable.Peek(), CurrentSelectable);
            m_SavedSelectables.Add(pair);
        }
    }

    /// <summary>
    /// Finds the first saved pair whose outline is the current column's top window and removes it
    /// whether or not it is used. A saved item that is destroyed, not interactable or disabled
    /// yields null, so callers fall back to another choice.
    /// </summary>
    public GamepadSelectable GetSavedSelectable()
    {
        GamepadSelectable selectable = null;
        if (m_Closeable.Count > 0)
        {
            foreach (KeyValuePair<WindowOutline, GamepadSelectable> pair in m_SavedSelectables)
            {
                if (pair.Key == m_Closeable.Peek())
                {
                    selectable = pair.Value;
                    // Returning right after Remove keeps the foreach from continuing over the
                    // changed list, which would throw.
                    m_SavedSelectables.Remove(pair);

                    if (selectable)
                    {
                        if (!selectable.m_Selectable.IsInteractable() || !selectable.enabled)
                        {
                            return null;
                        }
                    }
                    return selectable;
                }
            }
        }
        return selectable;
    }

    /// <summary>
    /// The setter calls Deselect on the old item and Select on the new one only when the value
    /// actually changes, so assigning the same item again sends nothing.
    /// </summary>
    public GamepadSelectable CurrentSelectable
    {
        get { return m_CurrentSelectable; }
        private set
        {
            var needNotification = m_CurrentSelectable != value;
            var oldSelectable = m_CurrentSelectable;
            m_CurrentSelectable = value;
            if (needNotification)
            {
                if (oldSelectable != null)
                {
                    oldSelectable.Deselect();
                }
                if (m_CurrentSelectable != null)
                {
                    m_CurrentSelectable.Select();
                }
            }
        }
    }

    /// <summary>
    /// These accessors read or write the slot of m_CurrentFocus, so changing the focus changes
    /// which list, layer and stacks they address.
    /// </summary>
    private List<GamepadSelectable> m_CurrentSelectables { get { return m_GamepadSelectables[(int)m_CurrentFocus]; } }

    /// <summary>
    /// True when the current column's top window is modal; ChangeFocus and the column moves refuse
    /// to act while it is.
    /// </summary>
    public bool IsModalOpenned()
    {
        if (m_Closeable.Count > 0)
        {
            return m_Closeable.Peek().IsModal;
        }
        return false;
    }

    private int m_CurrentLayer
    {
        get
        {
            return m_Layers[(int)m_CurrentFocus];
        }
        set
        {
            m_Layers[(int)m_CurrentFocus] = value;
        }
    }
    private Stack<GamepadSelectable> m_LastSelectable { get { return m_LastSelectables[(int)m_CurrentFocus]; } }
    public Stack<WindowOutline> m_Closeable { get { return m_Closables[(int)m_CurrentFocus]; } }

    /// <summary>
    /// A second manager destroys its own GameObject and returns before Init, so only the surviving
    /// one allocates state and subscribes to device changes; DontDestroyOnLoad keeps it across
    /// scene loads.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        instance.Init();
    }

    /// <summary>
    /// Resets the latches, starts on the Left column and allocates every per-column collection; any
    /// method that indexes them depends on this having run.
    /// </summary>
    void Init()
    {
        m_MoveX = false;
        m_MoveY = false;
        m_LeftTriggerPressed = false;
        m_RightTriggerPressed = false;
        m_CurrentFocus = FocusState.Left;
        m_SavedSelectables = new List<KeyValuePair<WindowOutline, GamepadSelectable>>();
        for (int idx = 0; idx < (int)FocusState.Count; ++idx)
        {
            m_LastSelectables[idx] = new Stack<GamepadSelectable>();
            m_Closables[idx] = new Stack<WindowOutline>();
            m_GamepadSelectables[idx] = new List<GamepadSelectable>();
        }
        m_Focus = new int[(int)FocusState.Count];
        m_Layers = new int[(int)FocusState.Count];

        InputManager.OnActiveDeviceChanged += OnActiveDeviceChanged;
    }

    /// <summary>
    /// When the active device changes and input counts as gamepad, re-selects the current item's UI
    /// element in the event system.
    /// </summary>
    void OnActiveDeviceChanged(InputDevice device)
    {
        if (InputService.IsGamepad() && CurrentSelectable != null)
        {
            CurrentSelectable.m_Selectable.Select();
        }
    }

    /// <summary>
    /// Unsubscribes so the static InputManager event no longer refers to a destroyed manager.
    /// </summary>
    void OnDestroy()
    {
        InputManager.OnActiveDeviceChanged -= OnActiveDeviceChanged;
    }

    /// <summary>
    /// Registers the item in the list of its own column, not the current one. With nothing
    /// selected, the pick is deferred to LateUpdate, by which point every item added in the same
    /// frame is in the list.
    /// </summary>
    public void AddSelectable(GamepadSelectable _selectable)
    {
        m_GamepadSelectables[(int)_selectable.m_FocusState].Add(_selectable);
        if (CurrentSelectable == null)
        {
            need_select = true;
        }
    }

    /// <summary>
    /// Removes an item from its column and, if it was selected, picks a replacement: the item that
    /// moved into its old index, else the last one. Example: removing B from [A, B, C] selects C;
    /// removing C selects B.
    /// </summary>
    public void RemoveSelectable(GamepadSelectable _selectable)
    {
        var selectables = m_GamepadSelectables[(int)_selectable.m_FocusState];
        var index = selectables.IndexOf(_selectable);
        selectables.Remove(_selectable);

        // Stays true when no remaining item in the column shares the removed item's layer; in that
        // case nothing is selected in its place.
        bool needSelectNewObject = true;

        for (int idx = 0; idx < selectables.Count; ++idx)
        {
            if (selectables[idx].m_Layer == _selectable.m_Layer)
            {
                needSelectNewObject = false;
                break;
            }
        }

        if (CurrentSelectable == _selectable)
        {
            ClearCurrent();

            if ((index >= 0) && !needSelectNewObject)
            {
                if ((selectables.Count - 1) >= index)
                {
                    SetCurrent(selectables[index]);
                }
                else if (selectables.Count == 1)
                {
                    SetCurrent(selectables[0]);
                }
                else if (selectables.Count > 1)
                {
                    SetCurrent(selectables[selectables.Count - 1]);
                }
            }
        }
    }

    /// <summary>
    /// Reverses what SetCurrent did: turns off a click-on-select toggle, calls OnGamepadDeselect,
    /// drops the item (the setter calls Deselect) and clears the event system's selection. Does
    /// nothing when nothing is selected.
    /// </summary>
    public void ClearCurrent()
    {
        if (CurrentSelectable)
        {
            if (CurrentSelectable.m_ClickOnSelect)
            {
                var toggle = CurrentSelectable.m_Selectable as Toggle;
                if (toggle)
                {
                    toggle.isOn = false;
                }
            }

            if (CurrentSelectable.GetComponent<IGamepadSelectable>() != null)
            {
                CurrentSelectable.GetComponent<IGamepadSelectable>().OnGamepadDeselect();
            }
            CurrentSelectable = null;
            if (EventSystem.current)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

        }
    }

    /// <summary>
    /// Runs only while some column has open windows. Direction handling comes first and each of its
    /// branches returns, so at most one move happens per frame and buttons are read only on frames
    /// without a new push; holding the left trigger turns stick and D-pad moves off.
    /// </summary>
    void Update()
    {
        if (!IsActivated())
            return;
        // Reasserts the current item each frame; SetCurrent with the same item only re-selects its
        // UI element when m_CrutchSelect is set and input counts as gamepad.
        if (CurrentSelectable && CurrentSelectable.m_Selectable && CurrentSelectable.m_Selectable.interactable)
        {
            SetCurrent(CurrentSelectable);
        }

        // A push counts beyond 0.5 on stick or D-pad. An m_EpicButton item swallows it before the
        // latch is set, so it is checked again every frame.
        if (!InputService.action.LeftTrigger && !m_MoveX)
        {
            if (InputService.action.LeftStickX > 0.5f || InputService.action.DPadX > 0.5f)
            {
                if (CurrentSelectable && CurrentSelectable.m_EpicButton)
                {
                    return;
                }
                m_MoveX = true;
                // On an m_ChangeLayerByStick item only a right push enters the nested layer,
                // applied in LateUpdate, instead of moving.
                if (CurrentSelectable && CurrentSelectable.m_ChangeLayerByStick)
                {
                    need_inc = true;
                    return;
                }
                Select(SelectDirection.Right);
                return;
            }
        }
        if (!InputService.action.LeftTrigger && !m_MoveX)
        {
            if (InputService.action.LeftStickX < -0.5f || InputService.action.DPadX < -0.5f)
            {
                if (CurrentSelectable && CurrentSelectable.m_EpicButton)
                {
                    return;
                }
                m_MoveX = true;
                Select(SelectDirection.Left);
                return;
            }
        }

        if (!InputService.action.LeftTrigger && !m_MoveY)
        {
            if (InputService.action.LeftStickY > 0.5f || InputService.action.DPadY > 0.5f)
            {
                if (CurrentSelectable && CurrentSelectable.m_EpicButton)
                {
                    return;
                }
                m_MoveY = true;
                Select(SelectDirection.Up);
                return;
            }
        }

        if (!InputService.action.LeftTrigger && !m_MoveY)
        {
            if (InputService.action.LeftStickY < -0.5f || InputService.action.DPadY < -0.5f)
            {
                if (CurrentSelectable && CurrentSelectable.m_EpicButton)
                {
                    return;
                }
                m_MoveY = true;
                Select(SelectDirection.Down);
                return;
            }
        }

        // Only one of the triggers and Action1 to Action4 acts per frame, checked in that order.
        if (!m_LeftTriggerPressed && InputService.action.LeftTrigger.WasPressed)
        {
            m_LeftTriggerPressed = true;
            MoveFocusLeft();
        }
        else if (!m_RightTriggerPressed && InputService.action.RightTrigger.WasPressed)
        {
            m_RightTriggerPressed = true;
            MoveFocusRight();
        }
        else if (InputService.action.Action1.WasPressed)
        {

            if (CurrentSelectable)
            {
                // Action1 on an m_IncLayer item enters its nested layer via LateUpdate, on an
                // m_DecLayer item returns to layer 0, and otherwise unticks a toggle before
                // calling OnAction1.
                if (CurrentSelectable.m_IncLayer)
                {
                    need_inc = true;
                }
                else if (CurrentSelectable.m_DecLayer)
                {
                    DecLayer();
                }
                else if (CurrentSelectable.GetComponent<IGamepadSelectable>() != null)
                {
                    var toggle = CurrentSelectable.m_Selectable as Toggle;
                    if (toggle)
                    {
                        toggle.isOn = false;
                    }
                    CurrentSelectable.GetComponent<IGamepadSelectable>().OnAction1();
                }
            }
        }
        else if (InputService.action.Action2.WasPressed)
        {
            // Closes the current column's top window when no item is selected inside a nested
            // layer or the item is m_Closable; inside a nested layer it otherwise steps back to
            // layer 0, and on layer 0 it closes the window. OnAction2 then goes to whatever item
            // is selected after that.
            if ((!CurrentSelectable && m_CurrentLayer > 0) ||
               (CurrentSelectable && CurrentSelectable.m_Closable))
            {
                m_Closeable.Peek().GamepadClose();
            }
            else if (m_CurrentLayer > 0)
            {
                DecLayer();
            }
            else if (m_CurrentLayer == 0)
            {
                m_Closeable.Peek().GamepadClose();
            }


            if (CurrentSelectable && CurrentSelectable.GetComponent<IGamepadSelectable>() != null)
            {
                CurrentSelectable.GetComponent<IGamepadSelectable>().OnAction2();
            }
        }
        else if (InputService.action.Action3.WasPressed)
        {
            if (CurrentSelectable && CurrentSelectable.GetComponent<IGamepadSelectable>() != null)
            {
                CurrentSelectable.GetComponent<IGamepadSelectable>().OnAction3();
            }
        }
        else if (InputService.action.Action4.WasPressed)
        {
            if (CurrentSelectable && CurrentSelectable.GetComponent<IGamepadSelectable>() != null)
            {
                CurrentSelectable.GetComponent<IGamepadSelectable>().OnAction4();
            }
        }
        else
        {
            // Latches clear only when stick and D-pad both read exactly 0; the else-if clears at
            // most one axis per frame, and none on frames where a button acted.
            if (m_MoveX && InputService.action.LeftStickX == 0f && InputService.action.DPadX == 0f)
            {
                m_MoveX = false;
            }
            else if (m_MoveY && InputService.action.LeftStickY == 0f && InputService.action.DPadY == 0f)
            {
                m_MoveY = false;
            }

            if (m_LeftTriggerPressed && InputService.action.LeftTrigger.WasReleased)
            {
                m_LeftTriggerPressed = false;
            }
            else if (m_RightTriggerPressed && InputService.action.RightTrigger.WasReleased)
            {
                m_RightTriggerPressed = false;
            }
        }
    }

    /// <summary>
    /// Applies requests made during Update. Entering a layer sets layer 1, pushes the current item
    /// for DecLayer to pop and clears the selection; because the branches exclude each other, the
    /// first layer-1 item is picked on the following LateUpdate.
    /// </summary>
    void LateUpdate()
    {
        if (!IsActivated())
            return;
        if (need_inc)
        {
            m_CurrentLayer = 1;
            m_LastSelectable.Push(CurrentSelectable);
            CurrentSelectable = null;
            need_select = true;
            need_inc = false;
        }
        else if (need_select)
        {
            SelectFirst(m_CurrentFocus);
            need_select = false;
        }
    }

    /// <summary>
    /// Chooses where to continue after a window closes; ignored while the current top window is
    /// modal. If the closed window's parent outline is the top window of a column still counting
    /// open windows, that column wins; otherwise the first column with open windows in Left,
    /// Middle, Right order. With _get_saved, a selection saved for the new top window is restored.
    /// Nothing happens when no column has windows.
    /// </summary>
    public void ChangeFocus(bool _is_closed = false, WindowOutline _closeable = null, bool _get_saved = false)
    {
        if (IsModalOpenned())
        {
            return;
        }
        if (_is_closed && _closeable && _closeable.ParentOutline)
        {
            FocusState state = FocusState.Count;

            for (int i = 0; i < (int)FocusState.Count; ++i)
            {
                if (m_Closables[i].Count > 0
                    && _closeable.ParentOutline.GetInstanceID() == m_Closables[i].Peek().GetInstanceID())
                {
                    state = (FocusState)i;
                    break;
                }
            }
            if (state != FocusState.Count && m_Focus[(int)state] > 0)
            {
                SelectFirst(state, _get_saved);
                return;
            }
        }

        if (m_Focus[(int)FocusState.Left] > 0)
        {
            SelectFirst(FocusState.Left, _get_saved);
        }
        else if (m_Focus[(int)FocusState.Middle] > 0)
        {
            SelectFirst(FocusState.Middle, _get_saved);
        }
        else if (m_Focus[(int)FocusState.Right] > 0)
        {
            SelectFirst(FocusState.Right, _get_saved);
        }
    }

    /// <summary>
    /// Moves one column left, passing over a Middle without windows (Right goes straight to Left);
    /// stays put at Left or when targets have no windows, and never wraps. After a move from Middle
    /// the focus is already Left, so the Right branch cannot also run.
    /// </summary>
    private void MoveFocusLeft()
    {

        if (IsModalOpenned())
        {
            return;
        }
        if (m_CurrentFocus == FocusState.Left) return;

        if (m_CurrentFocus == FocusState.Middle && m_Focus[(int)FocusState.Left] > 0)
        {
            SelectFirst(FocusState.Left);
        }

        if (m_CurrentFocus == FocusState.Right)
        {
            if (m_Focus[(int)FocusState.Middle] > 0)
            {
                SelectFirst(FocusState.Middle);
            }
            else if (m_Focus[(int)FocusState.Left] > 0)
            {
                SelectFirst(FocusState.Left);
            }
        }
    }

    /// <summary>
    /// Mirror of MoveFocusLeft: Left goes to Middle, or to Right when Middle has no windows; no
    /// wrap at Right.
    /// </summary>
    private void MoveFocusRight()
    {
        if (IsModalOpenned())
        {
            return;
        }
        if (m_CurrentFocus == FocusState.Right) return;

        if (m_CurrentFocus == FocusState.Middle && m_Focus[(int)FocusState.Right] > 0)
        {
            SelectFirst(FocusState.Right);
        }


        if (m_CurrentFocus == FocusState.Left)
        {
            if (m_Focus[(int)FocusState.Middle] > 0)
            {
                SelectFirst(FocusState.Middle);
            }
            else if (m_Focus[(int)FocusState.Right] > 0)
            {
                SelectFirst(FocusState.Right);
            }
        }
    }

    /// <summary>
    /// Switches to column _state and picks its starting item. It hides the old column's top window,
    /// clears the selection and shows the new column's top window, even when both are the same
    /// column. Choice order: a selection saved for the new top window if _get_saved; the item
    /// nearest the old top window when that window is not the new column's top; else the highest
    /// eligible item on the current layer.
    /// </summary>
    public void SelectFirst(FocusState _state, bool _get_saved = false, bool selectNearest = true)
    {
        WindowOutline old = null;
        if (m_Closeable.Count > 0)
        {
            m_Closeable.Peek().Hide();

            old = m_Closeable.Peek();
        }
        ClearCurrent();

        m_CurrentFocus = _state;
        if (m_Closeable.Count > 0)
        {
            m_Closeable.Peek().Show();
        }
        GamepadSelectable selectable = null;
        if (_get_saved)
        {
            selectable = GetSavedSelectable();
        }

        if (old && !selectable && selectNearest)
        {
            if (m_Closeable.Count == 0 || old != m_Closeable.Peek())
            {
                selectable = GetNearest(old);
            }
        }

        if (!selectable)
        {
            for (int idx = 0; idx < m_CurrentSelectables.Count; ++idx)
            {
                if (m_CurrentLayer != m_CurrentSelectables[idx].m_Layer)
                {
                    continue;
                }
                if (!m_CurrentSelectables[idx].m_Selectable.IsInteractable() || !m_CurrentSelectables[idx].enabled)
                {
                    continue;
                }
                if (!selectable)
                {
                    selectable = m_CurrentSelectables[idx];
                }
                else
                {
                    Vector3 _vec_1 = selectable.transform.position;
                    Vector3 _vec_2 = m_CurrentSelectables[idx].transform.position;
                    // Example: eligible items at (0,10), (5,10) and (0,3) give (0,10); higher y
                    // wins, and on equal y the smaller x.
                    if (_vec_1.y < _vec_2.y || (_vec_1.y == _vec_2.y && _vec_1.x > _vec_2.x))
                    {
                        selectable = m_CurrentSelectables[idx];
                    }
                }
            }
        }
        // SetCurrent ignores null, so with no eligible item the column switch stands with nothing
        // selected.
        SetCurrent(selectable);
    }

    /// <summary>
    /// Makes _selectable current and moves focus to its column; null is ignored. OnGamepadSelect
    /// runs before the assignment that triggers Select. On a gamepad it also selects the UI element
    /// and, for m_ClickOnSelect, ticks a toggle or invokes a button's onClick; ClearCurrent later
    /// unticks toggles only.
    /// </summary>
    private void SetCurrent(GamepadSelectable _selectable)
    {
        if (_selectable == null)
            return;
        if (CurrentSelectable == _selectable)
        {
            if (_selectable.m_CrutchSelect && InputService.IsGamepad())
            {
                _selectable.m_Selectable.Select();
            }
            return;
        }
        ClearCurrent();
        if (_selectable.GetComponent<IGamepadSelectable>() != null)
        {
            _selectable.GetComponent<IGamepadSelectable>().OnGamepadSelect();
        }
        CurrentSelectable = _selectable;
        m_CurrentFocus = CurrentSelectable.m_FocusState;

        if (InputService.IsGamepad())
        {
            _selectable.m_Selectable.Select();
            if (_selectable.m_ClickOnSelect)
            {
                var toggle = _selectable.m_Selectable as Toggle;
                if (toggle != null)
                {
                    toggle.isOn = true;
                }
                else
                {

                    var button = _selectable.m_Selectable as Button;
                    if (button != null)
                    {
                        button.onClick.Invoke();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Leaves layer 1 for layer 0 and restores the item pushed on entry; does nothing on layer 0.
    /// The item is assigned through the property before SetCurrent, so SetCurrent takes its
    /// same-item path: no OnGamepadSelect and no column update. An m_DecLayer item is not cleared
    /// first, so only the setter's Deselect reaches it.
    /// </summary>
    public void DecLayer()
    {
        if (m_CurrentLayer > 0)
        {
            if (CurrentSelectable && !CurrentSelectable.m_DecLayer)
            {
                ClearCurrent();
            }
            CurrentSelectable = m_LastSelectable.Pop();
            m_CurrentLayer = 0;
            SetCurrent(CurrentSelectable);
        }
    }

    /// <summary>
    /// Requests the same deferred layer entry as Action1 on an m_IncLayer item.
    /// </summary>
    public void IncLayer()
    {
        need_inc = true;
    }

    /// <summary>
    /// Returns the eligible item of the current column and layer closest in straight-line distance
    /// to the outline's position, or null when none qualifies.
    /// </summary>
    GamepadSelectable GetNearest(WindowOutline _from)
    {
        var list = m_CurrentSelectables;
        GamepadSelectable nearest = null;
        if (list.Count > 0)
        {
            Vector3 position_from = _from.transform.position;
            float maxDistance = float.MaxValue;
            for (int idx = 0; idx < list.Count; ++idx)
            {
                if (m_CurrentLayer != m_CurrentSelectables[idx].m_Layer)
                {
                    continue;
                }
                if (!m_CurrentSelectables[idx].m_Selectable.IsInteractable() || !m_CurrentSelectables[idx].enabled)
                {
                    continue;
                }
                Vector3 position_now = list[idx].transform.position;
                float distance = Vector3.Distance(position_from, position_now);
                if (distance < maxDistance)
                {
                    maxDistance = distance;
                    nearest = list[idx];
                }
            }
        }
        return nearest;
    }

    /// <summary>
    /// Moves the selection one step within the current column and layer. If no item in the column
    /// is on the current layer, the layer falls back to 0; with nothing selected, SelectFirst first
    /// picks a starting item.
    /// </summary>
    void Select(SelectDirection _dir)
    {
        var list = m_CurrentSelectables;
        GamepadSelectable nextSelectable = null;
        Vector2 maxDistance = new Vector2(float.MaxValue, float.MaxValue);
        bool selectFirst = true;

        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].m_Layer == m_CurrentLayer)
            {
                selectFirst = false;
                break;
            }
        }
        if (selectFirst)
        {
            m_CurrentLayer = 0;
        }

        if (CurrentSelectable == null)
        {
            SelectFirst(m_CurrentFocus);
        }

        if (CurrentSelectable)
        {
            for (int idx = 0; idx < list.Count; ++idx)
            {
                var item = list[idx];

                if (CurrentSelectable == item)
                    continue;
                if (item.m_Layer != m_CurrentLayer)
                    continue;
                // vec points from the candidate to the current item, so vec.y < 0 means the
                // candidate is higher. Up and Down accept any horizontal offset; Left and Right
                // accept only candidates at exactly the same height.
                Vector3 vec = CurrentSelectable.transform.position - item.transform.position;

                switch (_dir)
                {
                    case SelectDirection.Up:
                        if (vec.y >= 0f)
                            continue;
                        break;
                    case SelectDirection.Down:
                        if (vec.y <= 0f)
                            continue;
                        break;
                    case SelectDirection.Left:
                        if (vec.x <= 0f || vec.y != 0f)
                            continue;
                        break;
                    case SelectDirection.Right:
                        if (vec.x >= 0f || vec.y != 0f)
                            continue;
                        break;
                }
                if (!list[idx].m_Selectable.IsInteractable() || !list[idx].enabled)
                {
                    continue;
                }

                Vector3 _actual = new Vector3(Mathf.Abs(vec.x), Mathf.Abs(vec.y), 0f);

                // Smallest vertical gap wins, then smallest horizontal gap. Example: from (0,0)
                // going Up, (3,1) beats (0,2) because its vertical gap 1 is below 2.
                if (maxDistance.y > _actual.y || (maxDistance.y == _actual.y && maxDistance.x > _actual.x))
                {
                    maxDistance = _actual;
                    nextSelectable = list[idx];
                }
            }
        }

        if (nextSelectable)
        {
            SetCurrent(nextSelectable);
        }
        else
        {
            // With no candidate, Left and Right become a column switch unless the current item has
            // m_ChangeFocus off; Up and Down do nothing.
            if (CurrentSelectable && !CurrentSelectable.m_ChangeFocus)
            {
                return;
            }
            if (_dir == SelectDirection.Right)
            {
                MoveFocusRight();
            }
            else if (_dir == SelectDirection.Left)
            {
                MoveFocusLeft();
            }
        }
    }
    public void FocusCenter(WindowOutline _closable, bool _inc = true, bool selectNearest = true)
    {
        Focus(_closable, FocusState.Middle, _inc, selectNearest);
    }

    public void FocusLeft(WindowOutline _closable, bool _inc = true, bool selectNearest = true)
    {
        Focus(_closable, FocusState.Left, _inc, selectNearest);
    }

    public void FocusRight(WindowOutline _closable, bool _inc = true, bool selectNearest = true)
    {
        Focus(_closable, FocusState.Right, _inc, selectNearest);
    }

    /// <summary>
    /// Opens closable in column state. With NeedSave the present selection is saved against the
    /// current column's top window for later restore. SelectFirst runs before the push, so the
    /// nearest-item rule measures from the previous top window and is skipped when staying in the
    /// same column, whose top is still that window. The push is skipped when closable is already on
    /// top; inc false leaves the counter alone.
    /// </summary>
    void Focus(WindowOutline closable, FocusState state, bool inc, bool selectNearest)
    {
        if (!closable)
        {
            Debug.LogWarning("Closable is null!");
            return;
        }
        if (closable.NeedSave)
        {
            SaveSelectable();
        }
        if (inc)
        {
            m_Focus[(int)state]++;
        }
        bool getSaved = false;
        SelectFirst(state, getSaved, selectNearest);
        if (m_Closeable.Count == 0 || m_Closeable.Count > 0 && m_Closeable.Peek() != closable)
        {
            m_Closeable.Push(closable);
        }
        m_Closeable.Peek().Show();
    }

    /// <summary>
    /// Closes the current top window as a Left one and, once Left counts zero, hands focus on
    /// through ChangeFocus with saved-selection restore; while Left still has windows the selection
    /// is left as it was.
    /// </summary>
    public void CloseLeft()
    {
        if (m_Closeable.Count == 0)
        {
            Debug.LogWarning("Closable count is 0!");
            return;
        }
        m_Focus[(int)FocusState.Left]--;

        m_CurrentFocus = FocusState.Left;
        m_Closeable.Peek().Hide();
        WindowOutline closed = m_Closeable.Pop();
        if (m_Focus[(int)FocusState.Left] == 0)
        {
            ChangeFocus(true, closed, true);
        }
    }

    /// <summary>
    /// Same steps as CloseLeft, for the Middle column.
    /// </summary>
    public void CloseMiddle()
    {
        if (m_Closeable.Count == 0)
        {
            Debug.LogWarning("Closable count is 0!");
            return;
        }
        m_Focus[(int)FocusState.Middle]--;

        m_CurrentFocus = FocusState.Middle;
        m_Closeable.Peek().Hide();
        WindowOutline closed = m_Closeable.Pop();
        if (m_Focus[(int)FocusState.Middle] == 0)
        {
            ChangeFocus(true, closed, true);
        }
    }

    /// <summary>
    /// Removes one specific outline from anywhere in the Middle stack, hiding it. Emptying into
    /// tmp_stack and pushing back reverses twice, keeping order: top-first [C, B, A] minus B
    /// becomes [C, A]. Every entry that is the same instance goes, and the counter drops by one
    /// whether or not it was found.
    /// </summary>
    public void CloseMiddle(WindowOutline _middle)
    {
        if (_middle == null)
        {
            Debug.LogWarning("Outline is null!");
            return;
        }
        m_Focus[(int)FocusState.Middle]--;
        m_CurrentFocus = FocusState.Middle;
        var tmp_stack = new Stack<WindowOutline>();
        if (m_Closeable.Count > 0)
        {
            int length = m_Closeable.Count;
            for (int idx = 0; idx < length; ++idx)
            {
                var outline = m_Closeable.Pop();
                if (outline.GetInstanceID() != _middle.GetInstanceID())
                {
                    tmp_stack.Push(outline);
                }
                else
                {
                    outline.Hide();
                }
            }
            length = tmp_stack.Count;
            for (int idx = 0; idx < length; ++idx)
            {
                m_Closeable.Push(tmp_stack.Pop());
            }
        }

        if (m_Focus[(int)FocusState.Middle] == 0)
        {
            ChangeFocus(true, _middle, true);
        }
    }

    /// <summary>
    /// Closes the Right column's top window; _dec false leaves the counter unchanged. When Right
    /// reaches zero its layer is reset to 0 before focus moves on, since m_CurrentLayer addresses
    /// Right at that point.
    /// </summary>
    public void CloseRight(bool _dec = true)
    {
        if (_dec)
        {
            m_Focus[(int)FocusState.Right]--;
        }
        m_CurrentFocus = FocusState.Right;
        if (m_Closeable.Count > 0)
        {
            m_Closeable.Peek().Hide();
            var closed = m_Closeable.Pop();
            if (m_Focus[(int)FocusState.Right] == 0)
            {
                m_CurrentLayer = 0;
                ChangeFocus(true, closed, true);
            }
        }
    }
    /// <summary>
    /// Gate for Update and LateUpdate: true while any column counts an open window.
    /// </summary>
    public bool IsActivated()
    {
        return m_Focus[(int)FocusState.Left] > 0 || m_Focus[(int)FocusState.Middle] > 0 || m_Focus[(int)FocusState.Right] > 0;
    }

    public bool IsClear(FocusState _state)
    {
        return m_Closables[(int)_state].Count == 0;
    }

    public GamepadSelectable GetCurrent()
    {
        return CurrentSelectable;
    }

    /// <summary>
    /// Calls GamepadClose on every Middle window, bottom of the stack first. The stack is copied
    /// top-first into array and pushed back from the end, so it is unchanged when each GamepadClose
    /// runs.
    /// </summary>
    public void CloseAllMiddle()
    {
        int length = m_Closables[(int)FocusState.Middle].Count;
        var array = new WindowOutline[length];
        for (int idx = 0; idx < length; ++idx)
        {
            array[idx] = m_Closables[(int)FocusState.Middle].Pop();
        }
        for (int idx = length - 1; idx >= 0; --idx)
        {
            m_Closables[(int)FocusState.Middle].Push(array[idx]);
        }
        for (int idx = length - 1; idx >= 0; --idx)
        {
            array[idx].GamepadClose();
        }
    }

    /// <summary>
    /// Empties every column's window stack; open-window counters, layers and saved selections keep
    /// their values.
    /// </summary>
    public void ClearCloseables()
    {
        for (int i = 0; i < (int)FocusState.Count; ++i)
        {
            m_Closables[i].Clear();
        }
        m_Closeable.Clear();
    }
}
