/*
 * Polls gamepad actions once per frame in LateUpdate and turns each press into a UI response: the
 * left stick raises OnButtonPressed, the right stick clicks a bubble, the bumpers toggle the
 * inventory and quest book, Back toggles the shop, Start closes windows or opens the in-game menu,
 * and Action4 flips acceleration. While a gamepad is the input, bubble guides are refreshed every
 * frame. Each button check is independent, so several can fire in one frame, and most of them also
 * hide PlayerActionsUI.
 */
using System;
using System.Linq;
using UnityEngine;
using InControl;

public class GamepadUIController : BehaviourSingleton<GamepadUIController>
{
    /// <summary>
    /// Starts with an empty handler so the raise in LateUpdate needs no null check when nobody
    /// subscribes.
    /// </summary>
    public event Action<InControl.PlayerAction> OnButtonPressed = (action => { });

    private static void ActivateRSGuide()
    {
        Func<BubbleController, bool> isInteractable = bubbleController => bubbleController.IsInteractive() && bubbleController.IsClickable();
        // Calls Show on every bubble's guide, passing true only for bubbles that are both
        // interactive and clickable; the true argument to GetComponentInChildren also finds guides
        // on inactive objects.
        IconsLayer.instance.GetComponentsInChildren<BubbleController>().Modify(b => b.m_GamepadGuide.GetComponentInChildren<GamepadGuide>(true).Show(isInteractable(b), true, false));
    }

    public bool IsSceneUIBlocked()
    {
        // With no modal and an empty window stack, Any returns false and scene UI counts as
        // unblocked.
        return GuiManager.instance.IsModalOpenned() || BehaviourSingleton<CloseableWindowsStack>.instance.GetAllWindows().Any(w => w.BlockSceneUi);
    }

    public void LateUpdate()
    {
        if (InputService.IsGamepad())
            ActivateRSGuide();

        if (InputService.action.LeftStickButton.WasPressed)
            OnButtonPressed(InputService.action.LeftStickButton);
        if (InputService.action.RightStickButton.WasPressed && !BehaviourSingleton<TimeManager>.instance.paused)
        {
            // Only the first clickable bubble in child order gets the click; if none is clickable
            // nothing happens.
            var firstBubble = IconsLayer.instance.GetComponentsInChildren<BubbleController>().FirstOrDefault(b => b.IsClickable());
            if (firstBubble != null)
                firstBubble.OnClick(null);
        }
        if (InputService.action.LeftBumper.WasPressed && !GuiManager.instance.IsModalOpenned())
        {
            InventoryWindow.instance.Show(!InventoryWindow.instance.Shown);
            PlayerActionsUI.instance.Hide(null);
        }
        // The Book is checked for existence and active state before use, so the press is ignored
        // without one.
        if (InputService.action.RightBumper.WasPressed && !GuiManager.instance.IsModalOpenned() && BehaviourSingleton<Book>.instance && BehaviourSingleton<Book>.instance.gameObject.activeSelf)
        {
            if (BehaviourSingleton<Book>.instance.Shown)
                BehaviourSingleton<Book>.instance.Show(false);
            else
                BehaviourSingleton<Book>.instance.OpenQuestsPage();
            PlayerActionsUI.instance.Hide(null);
        }
        if (InputService.action.Back.WasPressed && !IsSceneUIBlocked())
        {
            if (BehaviourSingleton<SceneGui>.instance.m_ShopWindow.Shown)
                BehaviourSingleton<SceneGui>.instance.m_ShopWindow.Close();
            else
                BehaviourSingleton<SceneGui>.instance.m_ShopWindow.ShowAll();
            PlayerActionsUI.instance.Hide(null);
        }
        if (InputService.action.Start.WasPressed)
        {
            PlayerActionsUI.instance.Hide(null);
            BehaviourSingleton<FloorSelector>.instance.Hide(false);
            // The in-game menu opens only when CloseTopWindow returns false, so each press first
            // tries to close the top stacked window.
            if (!BehaviourSingleton<CloseableWindowsStack>.instance.CloseTopWindow())
                BehaviourSingleton<SceneGui>.instance.m_IngameMenu.Show();
        }
        if (InputService.action.Action3.WasPressed)
        {
            if (!IsSceneUIBlocked() && !Yarn.Unity.DialogueRunner.instance.isDialogueRunning)
                Debug.LogError("TODO: Need implementation!");
            // Hidden even when scene UI is blocked or a dialogue is running.
            PlayerActionsUI.instance.Hide(null);
        }
        if (InputService.action.Action4.WasPressed)
        {
            if (!IsSceneUIBlocked() && !Yarn.Unity.DialogueRunner.instance.isDialogueRunning)
                BehaviourSingleton<SceneGui>.instance.m_AccelerationButton.isOn = !BehaviourSingleton<SceneGui>.instance.m_AccelerationButton.isOn;
            PlayerActionsUI.instance.Hide(null);
        }
    }
}
