// Stand-in for InControl: player actions whose key and mouse bindings read the stand-in engine's Input, and whose
// gamepad bindings read a stand-in device on which nothing is ever pressed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public enum BindingSourceType { None, DeviceBindingSource, KeyBindingSource, MouseBindingSource }

    /// <summary>
    /// Only Escape exists in this stub, while InControl's Key enum covers the whole keyboard.
    /// </summary>
    public enum Key { Escape }

    /// <summary>
    /// Only the left button exists here, while InControl's Mouse enum also has the other buttons,
    /// the wheel and pointer movement.
    /// </summary>
    public enum Mouse { LeftButton }

    public enum InputControlType
    {
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Start, Back, Menu, View, Options, Share, TouchPadTap
    }

    // A binding reports whether its input is down this frame and whether it was down the frame before; both come
    // from the engine's per-frame input state, so edges need no history here.
    public abstract class BindingSource
    {
        public abstract BindingSourceType BindingSourceType { get; }
        internal abstract bool IsPressed { get; }
        internal abstract bool WasPressedLastFrame { get; }
    }

    public class KeyBindingSource : BindingSource
    {
        readonly KeyCode code;

        public KeyBindingSource(Key key)
        {
            code = key switch
            {
                Key.Escape => KeyCode.Escape,
                _ => throw new ArgumentOutOfRangeException(nameof(key))
            };
        }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }
        internal override bool IsPressed { get { return Input.GetKey(code); } }
        internal override bool WasPressedLastFrame
        {
            get { return (Input.GetKey(code) && !Input.GetKeyDown(code)) || Input.GetKeyUp(code); }
        }
    }

    public class MouseBindingSource : BindingSource
    {
        readonly int button;

        public MouseBindingSource(Mouse mouse)
        {
            button = mouse switch
            {
                Mouse.LeftButton => 0,
                _ => throw new ArgumentOutOfRangeException(nameof(mouse))
            };
        }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }
        internal override bool IsPressed { get { return Input.GetMouseButton(button); } }
        internal override bool WasPressedLastFrame
        {
            get
            {
                return (Input.GetMouseButton(button) && !Input.GetMouseButtonDown(button)) || Input.GetMouseButtonUp(button);
            }
        }
    }

    public class DeviceBindingSource : BindingSource
    {
        readonly InputControlType control;

        public DeviceBindingSource(InputControlType control) { this.control = control; }

        public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }
        internal override bool IsPressed { get { return InputManager.ActiveDevice.GetControl(control).IsPressed; } }
        internal override bool WasPressedLastFrame
        {
            get { return InputManager.ActiveDevice.GetControl(control).LastValue != 0f; }
        }
    }

    public class PlayerAction
    {
        readonly PlayerActionSet owner;
        readonly List<BindingSource> bindings = new List<BindingSource>();
        int clearedFrame = -1;

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            this.owner = owner;
        }

        public string Name { get; }

        public void AddDefaultBinding(Key key) { bindings.Add(new KeyBindingSource(key)); }
        public void AddDefaultBinding(Mouse mouse) { bindings.Add(new MouseBindingSource(mouse)); }
        public void AddDefaultBinding(InputControlType control) { bindings.Add(new DeviceBindingSource(control)); }

        public void ClearBindings() { bindings.Clear(); }

        // Until the next frame the action reads as released, with no edges.
        public void ClearInputState() { clearedFrame = Time.frameCount; }

        bool Cleared { get { return clearedFrame == Time.frameCount; } }

        public bool IsPressed
        {
            get
            {
                if (Cleared)
                    return false;
                foreach (var binding in bindings)
                {
                    if (binding.IsPressed)
                    {
                        // Here the last input type changes only when some code reads IsPressed and
                        // finds a binding down, while InControl tracks it as the action set
                        // updates each frame.
                        owner.NoteInput(binding.BindingSourceType);
                        return true;
                    }
                }
                return false;
            }
        }

        internal bool LastState
        {
            get
            {
                if (Cleared)
                    return false;
                foreach (var binding in bindings)
                    if (binding.WasPressedLastFrame)
                        return true;
                return false;
            }
        }

        public bool WasPressed { get { return IsPressed && !LastState; } }
        public bool WasReleased { get { return !Cleared && !IsPressed && LastState; } }
        /// <summary>
        /// Value is only 0 or 1 here, because bindings report just pressed or not, while in
        /// InControl an action bound to an analog control carries the control's analog value.
        /// </summary>
        public float Value { get { return IsPressed ? 1f : 0f; } }

        internal float LastValue { get { return LastState ? 1f : 0f; } }

        public static implicit operator bool(PlayerAction action) { return action.IsPressed; }
        public static implicit operator float(PlayerAction action) { return action.Value; }
    }

    public class PlayerOneAxisAction
    {
        readonly PlayerAction negative, positive;

        internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
        {
            this.negative = negative;
            this.positive = positive;
        }

        public float Value { get { return positive.Value - negative.Value; } }

        public static implicit operator bool(PlayerOneAxisAction action) { return action.Value != 0f; }
        public static implicit operator float(PlayerOneAxisAction action) { return action.Value; }
    }

    public class PlayerTwoAxisAction
    {
        readonly PlayerAction left, right, down, up;

        internal PlayerTwoAxisAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up)
        {
            this.left = left;
            this.right = right;
            this.down = down;
            this.up = up;
        }

        bool IsPressed { get { return right.Value - left.Value != 0f || up.Value - down.Value != 0f; } }
        bool LastState { get { return right.LastValue - left.LastValue != 0f || up.LastValue - down.LastValue != 0f; } }

        public bool WasPressed { get { return IsPressed && !LastState; } }
        public bool WasReleased { get { return !IsPressed && LastState; } }

        public static implicit operator bool(PlayerTwoAxisAction action) { return action.IsPressed; }
    }

    public abstract class PlayerActionSet
    {
        BindingSourceType lastInputType = BindingSourceType.None;

        public event Action<BindingSourceType> OnLastInputTypeChanged;

        public PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }

        public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive)
        {
            return new PlayerOneAxisAction(negative, positive);
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction left, PlayerAction right, PlayerAction down, PlayerAction up)
        {
            return new PlayerTwoAxisAction(left, right, down, up);
        }

        // Called when an action is found pressed through a binding: the kind of input last used changes with it.
        internal void NoteInput(BindingSourceType type)
        {
            if (type == lastInputType)
                return;
            lastInputType = type;
            OnLastInputTypeChanged?.Invoke(type);
        }
    }

    public class InputControl
    {
        public float Value { get; }
        public float LastValue { get; }
        public bool IsPressed { get { return Value != 0f; } }
        public bool WasReleased { get { return Value == 0f && LastValue != 0f; } }
    }

    // The stand-in gamepad: its controls keep a value that nothing moves, so it reports nothing pressed.
    public class InputDevice
    {
        readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name) { Name = name; }

        public string Name { get; }

        public InputControl GetControl(InputControlType type)
        {
            if (!controls.TryGetValue(type, out var control))
                controls[type] = control = new InputControl();
            return control;
        }

        public bool AnyButtonWasReleased
        {
            get
            {
                foreach (var control in controls.Values)
                    if (control.WasReleased)
                        return true;
                return false;
            }
        }

        // No motor behind the stand-in device.
        public void Vibrate(float intensity) { }
        public void StopVibration() { }
    }

    public static class InputManager
    {
        static readonly InputDevice device = new InputDevice("None");

        public static InputDevice ActiveDevice { get { return device; } }

        // The active device never changes here, so nothing raises this.
        public static event Action<InputDevice> OnActiveDeviceChanged;
    }
}
