/*
 * A floor picker for gamepad only, drawn at the player's screen position. The left stick moves the
 * selection to the nearest floor button above or below, Action1 moves the player to the selected
 * floor, and Action2 calls MoveToFloor with the player's current floor. Any mouse input hides it.
 * m_CurrentFloor holds the selected button index, with -1 meaning none, and m_MoveY is a latch
 * that allows one step per stick push until the stick returns to exactly zero.
 */
using UnityEngine;
using UnityEngine.UI;
using InControl;
using System;
using UnityEngine.EventSystems;

public class FloorSelector : BehaviourSingleton<FloorSelector>
{
    public bool Shown { get; private set; }
    /// <summary>
    /// While true, Show does nothing.
    /// </summary>
    public bool Lock;

    [SerializeField] private Button[] m_Buttons;

    [SerializeField] private Image[] m_Images;

    [SerializeField] private GameObject m_Container;

    /// <summary>
    /// The button index doubles as the floor number: Select takes GetFloorNumber() and MoveToFloor
    /// takes this value.
    /// </summary>
    private int m_CurrentFloor = -1;

    /// <summary>
    /// Set true by Show, so stick input is ignored until the stick has gone back to zero.
    /// </summary>
    bool m_MoveY = true;

    private void Awake()
    {
        Shown = false;
    }

    private void Update()
    {
        // Mouse input calls Hide every frame; Hide returns early when the selector is not shown.
        if (InputService.IsMouse())
        {
            Hide();
        }

        if (!Shown)
        {
            return;
        }

        // Re-anchored each frame so the menu follows the player on screen.
        var pos = Camera.main.WorldToScreenPoint(Player.instance.transform.position);
        m_Container.transform.position = new Vector3(pos.x, pos.y, 0);

        // The stick is only read while the latch is open and its Y axis counts as pressed.
        if (!m_MoveY && InputService.action.LeftStickY)
        {
            // Only a push past ±0.5 counts; a smaller one returns without touching the latch.
            var up = InputService.action.LeftStickY > 0.5f;
            var down = InputService.action.LeftStickY < -0.5f;
            if (!up && !down) return;

            int nextFloor = -1;
            float diff = float.MaxValue;

            if (m_CurrentFloor == -1)
            {
                Select(Player.instance.GetFloorNumber());
            }

            // Picks the button with the smallest vertical gap on the pushed side; e.g. with the
            // current button at y=0 and others at y=100 and y=200, pushing up gives diffs -100 and
            // -200, neither is skipped, and the one at 100 wins. Buttons at the same height (diff
            // 0) pass both filters.
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                if (m_CurrentFloor != -1 && m_CurrentFloor != i)
                {
                    var localdiff = m_Buttons[m_CurrentFloor].transform.localPosition.y -
                                    m_Buttons[i].transform.localPosition.y;

                    if (up && localdiff > 0) continue;
                    if (down && localdiff < 0) continue;

                    if (Math.Abs(diff) > Math.Abs(localdiff))
                    {
                        nextFloor = i;
                        diff = Math.Abs(localdiff);
                    }
                }
            }

            // Closing the latch after a move stops a held stick from scrolling every frame; if no
            // button lies that way, the latch stays open.
            if (nextFloor != -1 && nextFloor != m_CurrentFloor)
            {
                Select(nextFloor);
                m_MoveY = true;
            }
        }
        else if (InputService.action.Action1.WasPressed)
        {
            Player.instance.MoveToFloor(m_CurrentFloor);
            Hide();
        }
        else if (InputService.action.Action2.WasPressed)
        {
            Player.instance.MoveToFloor(Player.instance.GetFloorNumber());
            Hide();
        }
        else if (m_MoveY && InputService.action.LeftStickY == 0f)
        {
            // Only a stick fully back at 0 reopens stick navigation.
            m_MoveY = false;
        }
    }

    public void Show()
    {
        if (InputService.IsMouse() || Lock)
        {
            return;
        }

        // Positioned at once so the container does not show for a frame at its previous spot.
        m_Container.SetActive(true);
        var pos = Camera.main.WorldToScreenPoint(Player.instance.transform.position);
        m_Container.transform.position = new Vector3(pos.x, pos.y, 0);
        // All highlights are hidden and then only the player's floor is highlighted; because Hide
        // resets m_CurrentFloor to -1, this branch runs on every Show that follows a Hide.
        foreach (var item in m_Images)
        {
            item.gameObject.SetActive(false);
        }
        if (m_CurrentFloor == -1)
        {
            Select(Player.instance.GetFloorNumber());
            m_Images[Player.instance.GetFloorNumber()].gameObject.SetActive(true);
        }
        m_MoveY = true;
        Shown = true;
    }

    public void Hide(bool changeFloor = false)
    {
        if (InputService.IsMouse() && !Shown)
        {
            return;
        }

        // Hide(true) moves the player only when the selected floor differs; the Hide calls in
        // Update pass false because they have already called MoveToFloor.
        if (changeFloor && Player.instance.GetFloorNumber() != m_CurrentFloor)
        {
            Player.instance.MoveToFloor(m_CurrentFloor);
        }

        // Clearing the selection makes the next Show start again from the player's floor.
        m_CurrentFloor = -1;
        EventSystem.current.SetSelectedGameObject(null);
        m_Container.SetActive(false);

        // Shown is not cleared here; it is set false in the callback given to Misc.NextFrame.
        Misc.NextFrame(this, () => { Shown = false; });
    }

    /// <summary>
    /// id must be a valid index into m_Buttons.
    /// </summary>
    private void Select(int id)
    {
        m_CurrentFloor = id;
        m_Buttons[id].Select();
    }
}
