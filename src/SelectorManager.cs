/*
 * Gamepad navigation across a row of buttons handed in through AddButtons. Pushing the left stick
 * past ±0.5 moves to the previous or next interactable button, wrapping at the ends. Action1
 * invokes the current button's click listeners. A null list disables everything, and IsActive
 * reports whether a list is set.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

public class SelectorManager : BehaviourSingleton<SelectorManager>
{
    private List<Button> m_Buttons;
    private int m_CurrentId;
    /// <summary>
    /// Latch that allows one step per push; it rearms only once the stick is released.
    /// </summary>
    bool m_Selected = true;


    private void Start()
    {
        m_Buttons = null;
    }

    private void Update()
    {
        if (m_Buttons == null) return;

        if (m_Selected && InputService.action.LeftStickX < -0.5f)
        {
            // With at most one interactable button there is nowhere to move; with two or more the
            // search loop below always finds one.
            var availableCount = m_Buttons.FindAll(b => b.interactable).Count;
            if (availableCount <= 1)
                return;

            m_Selected = false;
            Deselect();

            do
            {
                // Wraps from the first button to the last: with 4 buttons, index 0 becomes 3.
                if (m_CurrentId <= 0)
                {
                    m_CurrentId = m_Buttons.Count - 1;
                }
                else
                {
                    m_CurrentId--;
                }
            } while (!m_Buttons[m_CurrentId].interactable);

            Select();
        }
        else if (m_Selected && InputService.action.LeftStickX > 0.5f)
        {
            var availableCount = m_Buttons.FindAll(b => b.interactable).Count;
            if (availableCount <= 1)
                return;

            m_Selected = false;
            Deselect();

            do
            {
                // Wraps from the last button to the first.
                if (m_CurrentId >= m_Buttons.Count - 1)
                {
                    m_CurrentId = 0;
                }
                else
                {
                    m_CurrentId++;
                }
            } while (!m_Buttons[m_CurrentId].interactable);

            Select();
        }
        else if (!InputService.action.LeftStickX)
        {
            m_Selected = true;
        }
        if (InputService.action.Action1.WasPressed)
        {
            // Calls the click listeners directly rather than going through the button.
            m_Buttons[m_CurrentId].onClick.Invoke();
        }
    }

    #region Public Methods

    /// <summary>
    /// Keeps the caller's list and starts at index 0; the first button is highlighted only if it is
    /// interactable.
    /// </summary>
    public void AddButtons(List<Button> _buttons)
    {
        m_Buttons = _buttons;
        m_CurrentId = 0;

        if (m_Buttons[m_CurrentId].interactable)
        {
            Select();
        }
    }

    #endregion

    /// <summary>
    /// Gives the button EventSystem focus and enables its Outline if it has one.
    /// </summary>
    private void Select()
    {
        m_Buttons[m_CurrentId].Select();
        if (m_Buttons[m_CurrentId].GetComponent<Outline>())
        {
            m_Buttons[m_CurrentId].GetComponent<Outline>().enabled = true;
        }
    }

    /// <summary>
    /// Only switches the Outline off; EventSystem focus moves when the next button is selected.
    /// </summary>
    private void Deselect()
    {
        if (m_Buttons[m_CurrentId].GetComponent<Outline>())
        {
            m_Buttons[m_CurrentId].GetComponent<Outline>().enabled = false;
        }
    }

    public void ClearButtons()
    {
        m_Buttons = null;
    }

    public bool IsActive()
    {
        return m_Buttons != null;
    }
}
