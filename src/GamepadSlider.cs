/*
 * Lets the gamepad change a UI Slider while its parent GamepadSelectable is GuiManager's current
 * selectable. Holding the left stick steps the value by 1 every frame, and each D-pad press steps
 * it once.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;

[RequireComponent(typeof(Slider))]
public class GamepadSlider : MonoBehaviour
{
    private Slider m_Slider;

    private GamepadSelectable m_Selectable;

    /// <summary>
    /// True from a stick or D-pad press until its release; a D-pad step clears it at once.
    /// </summary>
    private bool m_IsStick;
    void Start()
    {
        m_Slider = GetComponent<Slider>();
        m_Selectable = GetComponentInParent<GamepadSelectable>();
    }

    void Update()
    {
        if (InputService.IsGamepad() && GuiManager.instance.CurrentSelectable == m_Selectable)
        {
            if (InputService.action.LeftStick.WasPressed || InputService.action.DPad.WasPressed)
            {
                m_IsStick = true;
            }

            if(InputService.action.LeftStick.WasReleased || InputService.action.DPad.WasReleased)
            {
                m_IsStick = false;
            }

            // A stick pushed past 0.2 changes the value by 1 per frame, so at 60 fps a held stick
            // moves it about 60 units per second.
            if (m_IsStick && InputService.action.LeftStickLeft > 0.2f)
            {
                m_Slider.value--;
            }

            if (m_IsStick && InputService.action.DPadLeft > 0.2f)
            {
                m_Slider.value--;
                m_IsStick = false;
            }

            if (m_IsStick && InputService.action.LeftStickRight > 0.2f)
            {
                m_Slider.value++;
            }

            if (m_IsStick && InputService.action.DPadRight > 0.2f)
            {
                m_Slider.value++;
                m_IsStick = false;
            }
        }


    }
}
