/*
 * Holds camera key bindings as a dictionary plus an array indexed by the enum, kept in step by the
 * bind methods so KC reads a binding by index. A bind is refused when the new key already belongs
 * to another action.
 */
using System.Collections.Generic;

using UnityEngine;

public static class KB 
{
    public enum KeyTypes
    {
        CameraDrag,
        CameraUp,
        CameraDown,
        CameraLeft,
        CameraRight,
    }

    public enum InputType
    {
        Keyboard,
        Mouse
    }


    static Dictionary<KeyTypes, KeyCode> Keys = new Dictionary<KeyTypes, KeyCode>()
    {
        { KeyTypes.CameraDrag, KeyCode.Mouse1 },
        { KeyTypes.CameraUp, KeyCode.W },
        { KeyTypes.CameraDown, KeyCode.S },
        { KeyTypes.CameraLeft, KeyCode.A },
        { KeyTypes.CameraRight, KeyCode.D }
    };

    /// <summary>
    /// Built from Keys in enum order so that index (int)type matches; a new KeyTypes value must be
    /// added to both in the same order.
    /// </summary>
    static KeyCode[] KeysArray = new[]
    {
        Keys[KeyTypes.CameraDrag],
        Keys[KeyTypes.CameraUp],
        Keys[KeyTypes.CameraDown],
        Keys[KeyTypes.CameraLeft],
        Keys[KeyTypes.CameraRight],

    };

    public static Dictionary<KeyTypes, KeyCode> keys { get { return Keys; } }

    static KeyCode[] MouseButtons = new[]
    {
        KeyCode.Mouse0,
        KeyCode.Mouse1,
        KeyCode.Mouse2, 
        KeyCode.Mouse3,
        KeyCode.Mouse4,
        KeyCode.Mouse5,
        KeyCode.Mouse6,
    };

    public static KeyCode KC(KeyTypes type)
    {
        return KeysArray[(int)type];
    }

    public static void BindKey(KeyTypes type, KeyCode code)
    {
        // Rebinding an action to its own key passes; a key held by a different action is rejected
        // silently.
        if (Keys.ContainsValue(code) && Keys[type] != code)
        {
            return;
        }

        Keys[type] = code;
        KeysArray[(int)type] = code;
    }

    public static void BindMouse(KeyTypes type, int code)
    {
        // code indexes MouseButtons, so a button number outside 0 to 6 throws
        // IndexOutOfRangeException.
        var key = MouseButtons[code];

        if (Keys.ContainsValue(key)&& Keys[type] != key)
        {
            return;
        }

        Keys[type] = key;
        KeysArray[(int)type] = key;
    }
}
