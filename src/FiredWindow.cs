/*
 * Static entry point for a dismissal notice. Show finds the window once and caches it, then
 * ShowWindow pauses time, closes every other stacked window and displays the localized message.
 * Closing the window hands over to EndGameController.Arrest.
 */
using UnityEngine;
using UnityEngine.UI;

public class FiredWindow : MonoBehaviour
{
    public Text Message;
    static FiredWindow instance = null;
    public static void Show(int id)
    {
        if (instance == null)
            instance = GameObject.Find("OverlappingWindows").GetComponentInChildren<FiredWindow>(true);
        instance.ShowWindow(id);
    }
    void ShowWindow(int id)
    {
        gameObject.SetActive(true);
        Message.text = LC.T(id);
        BehaviourSingleton<TimeManager>.instance.Pause(true);
        // Runs before this window joins the stack, so the window is not closed along with the
        // rest.
        BehaviourSingleton<CloseableWindowsStack>.instance.CloseAllWindows();
        GetComponent<CloseableWindow>().AddToStack();

        GuiManager.instance.IncLayer();
        GuiManager.instance.FocusCenter(GetComponent<WindowOutline>(), true, true);
    }
    public void Close()
    {
        EndGameController.instance.Arrest();
        gameObject.SetActive(false);
        GuiManager.instance.CloseMiddle();
        GetComponent<CloseableWindow>().RemoveFromStack();
    }

}
