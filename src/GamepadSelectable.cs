/*
 * Marks a UI element as a gamepad navigation target that registers with GuiManager while enabled
 * and carries public per-element flags. Select and Deselect raise OnSelectionChanged with true or
 * false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InControl;
using System;

public class GamepadSelectable : MonoBehaviour, IEventSystemHandler
{
    public int m_Layer;
    public GuiManager.FocusState m_FocusState;
    public bool m_IncLayer;
    public bool m_DecLayer;
    public bool m_Closable;
    public bool m_ChangeLayerByStick;
    public bool m_CrutchSelect;
    public bool m_EpicButton;
    public bool m_ClickOnSelect;

    public Selectable m_Selectable;

    public bool m_ChangeFocus = true;

    /// <summary>
    /// Starts with an empty delegate so raising it with no subscribers does not throw.
    /// </summary>
    public event Action<bool> OnSelectionChanged = delegate { };

    public void Select()
    {
        this.OnSelectionChanged(true);
    }

    public void Deselect()
    {
        OnSelectionChanged(false);
    }

    /// <summary>
    /// Registration is skipped if GuiManager.instance is not yet set at enable time.
    /// </summary>
    void OnEnable()
    {
        if (GuiManager.instance)
        {
            GuiManager.instance.AddSelectable(this);
        }
    }

    void OnDisable()
    {
        if (GuiManager.instance)
        {
            GuiManager.instance.RemoveSelectable(this);
        }
    }
}
