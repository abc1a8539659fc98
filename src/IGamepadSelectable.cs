/*
 * A UI item that reacts to gamepad focus and to the four gamepad action buttons while focused
 * (GuiManager finds it with GetComponent on the current selectable).
 */
public interface IGamepadSelectable
{
    void OnGamepadSelect();

    void OnGamepadDeselect();

    void OnAction1();

    void OnAction2();

    void OnAction3();

    void OnAction4();
}
