/*
 * Gives static access to one InControl action set built with default bindings, and reports input
 * type Default, IsGamepad false and IsMouse true in every case.
 */
using InControl;
using UnityEngine;


public class InputService
{
    public enum InputTypes
    {
        Default,
        XBoxController,
        PSController,
        UnknownController,
    }

    private static Controller.PlayerActions m_PlayerAction = Controller.PlayerActions.CreateWithDefaultBindings();

    public static Controller.PlayerActions action { get { return m_PlayerAction; } }

    public static InputTypes inputType { get { return InputTypes.Default; } }
    public static bool IsGamepad()
    {
        return false;
    }
    public static bool IsMouse()
    {
        return true;
    }
}
