/*
 * Pause menu. Show pauses time, takes focus, joins the window stack and raises the GUI layer, and
 * OnCloseButtonPressed undoes these steps. The cheat button appears only in debug builds, and the
 * cloud save button only when cloud saves are enabled.
 */
using UnityEngine;

using UnityEngine.UI;

public class InGameMenuWindow : MonoBehaviour
{
    public Button m_ContinueButton;
    public Button m_NewGameButton;
    public GameObject m_CloudSaveButton;
    public GameObject m_CheatButton;
    bool m_IsLegendShown;

    public void Show()
    {
        // Returning early when the menu is already open stops a second call from pausing and
        // stacking it twice.
        if (this.gameObject.activeSelf)
            return;

        // Clears pending input actions before the menu opens.
        BehaviourSingleton<ExtendedInput>.instance.ResetActions();
        
        if (Debug.isDebugBuild)
        {
            m_CheatButton.SetActive(true);
        }

        gameObject.SetActive(true);
        BehaviourSingleton<TimeManager>.instance.Pause(true);
        GuiManager.instance.FocusCenter(this.GetComponent<WindowOutline>(), true, true);

        this.GetComponent<CloseableWindow>().AddToStack();

        GuiManager.instance.IncLayer();
    }

    void Start()
    {
        m_ContinueButton.gameObject.SetActive(true);
        m_NewGameButton.gameObject.SetActive(false);
        m_CloudSaveButton.SetActive(CloudSavesManager.instance.IsEnabled());
    }

    public void OnNewGameButtonPressed()
    {
        SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.Game, null);
    }

    public void OnCloseButtonPressed()
    {
        // Returning early when the menu is already hidden stops a second call from resuming time
        // and popping the stack again.
        if (!this.gameObject.activeSelf)
            return;
        

        
        gameObject.SetActive(false);
        BehaviourSingleton<TimeManager>.instance.Pause(false);
        GuiManager.instance.CloseMiddle(this.GetComponent<WindowOutline>());

        this.GetComponent<CloseableWindow>().RemoveFromStack();
    }
}
