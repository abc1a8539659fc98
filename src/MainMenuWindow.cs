/*
 * Main menu controller. Start refreshes the save-dependent and purchase-dependent buttons and
 * subscribes to cloud-load and DLC-purchase events, which are released in OnDestroy. It also
 * resets GUI and time state and enables input after a short delay. Escape opens the exit
 * confirmation when no window is stacked, and otherwise closes the top window. Switching chapter
 * stores the choice and reloads the main menu scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuWindow : MonoBehaviour
{
    public Button ContinuePlayButton;
    public Button NewGameButton;
    public Button LoadGameButton;
    public Button ExitButton;
    public Button BuyButton;
    public ExitConfirmationWindow ConfirmationWindow;
    public UnityEngine.EventSystems.EventSystem events;
    
    public Button BuyDlcButton;
    public Button StartDlcButton;
    public Button BackToMainPartButton;

    void Start()
    {
        UpdateGameButtonsState();

        CloudSavesManager.OnCloudSaveLoaded += UpdateGameButtonsState;

        UpdatePurchaseButtons();
        ServicesController.DlcPurchasedEvent += UpdatePurchaseButtonsCallback;

        // Drops closeable entries left over from the previous scene before focusing the menu.
        GuiManager.instance.ClearCloseables();
        GuiManager.instance.FocusCenter(this.GetComponent<WindowOutline>(), true, true);

        // Sets Unity's time scale to normal speed, whatever state the previous scene left it in.
        Time.timeScale = 1f;

        EndGameController endGameController = FindObjectOfType<EndGameController>();
        // Destroys any EndGameController that is still present, immediately.
        if (endGameController)
        {
            DestroyImmediate(endGameController.gameObject);
        }
        
        // Enables the assigned EventSystem half a second after Start.
        Invoke("EnableInput", 0.5f);

        // Shows the main-part alert at most once. It appears only outside the main chapter, when
        // the setting is unset and no main-chapter save exists. The setting is saved first so that
        // later visits skip the alert.
        if (BalanceSingleton<ChaptersSettings>.instance.CurrentChapter != ChaptersSettings.Chapters.Main &&
            !SaveLoadManager.UserSettings.GetValue<bool>("blissful_sleep_started", false) && !SaveLoadManager.GetSaves(ChaptersSettings.Chapters.Main).Any())
        {
            SaveLoadManager.UserSettings.SetValue<bool>("blissful_sleep_started", true);
            SaveLoadManager.UserSettings.Save();
            
            var alert = transform.FindChild("main_part_alert");
            if ((bool) alert)
            {
                // The alert is activated on the next frame rather than during Start.
                Misc.NextFrame(this, () =>
                {
                    alert.gameObject.SetActive(true);
                });
            }
        }
    }

    void EnableInput()
    {
        this.events.enabled = true;
    }

    void OnDestroy()
    {
        GuiManager.instance.CloseMiddle();

        CloudSavesManager.OnCloudSaveLoaded -= UpdateGameButtonsState;

        ServicesController.DlcPurchasedEvent -= UpdatePurchaseButtonsCallback;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (BehaviourSingleton<CloseableWindowsStack>.instance.IsEmpty())
            {
                ConfirmationWindow.Show();
            }
            else
            {
                // The result is ignored, so a top window without editor OnEscape listeners stays
                // open.
                BehaviourSingleton<CloseableWindowsStack>.instance.CloseTopWindow();
            }
        }
    }

    public void ContinueGame()
    {
        // Checks the first entry returned by GetSaves. The Continue button is only visible when at
        // least one save exists.
        if (NagscreensControler.CanPlayQuest(SaveLoadManager.GetSaves()[0].name))
        {
            SaveLoadController.instance.LoadAutoSave();
        }
        else
        {
            var nagscreens = GetComponentInChildren<NagscreensControler>(true);
            if (nagscreens != null)
            {
                // If the quest is not permitted, the nag screen is shown instead, when one is
                // present.
                nagscreens.Show(false);
            }
        }
    }

    public void NewGame(int mode = 0)
    {
        // Stores the mode in the game settings before starting the new game.
        BalanceSingleton<GameSettings>.instance.CURRENT_MODE = mode;
        SaveLoadController.instance.NewGame();
    }

    public void Credits()
    {
        SaveLoadController.instance.LoadSceneAsync("credits", null);
    }

    public void OnExit()
    {
        Application.Quit();
    }

    private void UpdateGameButtonsState()
    {
        bool haveSave = SaveLoadManager.GetSaves().Length > 0;
        ContinuePlayButton.gameObject.SetActive(haveSave);
        LoadGameButton.gameObject.SetActive(haveSave);
    }

    private void UpdatePurchaseButtonsCallback(ChaptersSettings.Chapters chapter)
    {
        UpdatePurchaseButtons();
    }
    
    private void UpdatePurchaseButtons()
    {
        // The DLC buttons are handled only when both are assigned, and then exactly one of them is
        // visible.
        if ((bool)BuyDlcButton && (bool)StartDlcButton)
        {
            bool isDlcPurchased = ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.BlissfulSleep);
            StartDlcButton.gameObject.SetActive(isDlcPurchased);
            BuyDlcButton.gameObject.SetActive(!isDlcPurchased);
        }
        if ((bool)BuyButton)
        {
            // The Buy button stays visible until the main part is purchased.
            BuyButton.gameObject.SetActive(!ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.Main));
        }
    }

    private void ChangeMenu(ChaptersSettings.Chapters part)
    {
        BalanceSingleton<ChaptersSettings>.instance.CurrentChapter = part;

        // Reloads the main menu so it is rebuilt for the chosen chapter.
        SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.MainMenu, () => { });
    }
    
    public void StartMainPart()
    {
        ChangeMenu(ChaptersSettings.Chapters.Main);
    }

    public void StartDlc()
    {
        // The DLC chapter opens only when both it and the main part are owned; otherwise nothing
        // happens.
        if (ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.BlissfulSleep) && ServicesController.IsDlcPurchased(ChaptersSettings.Chapters.Main))
        {
            ChangeMenu(ChaptersSettings.Chapters.BlissfulSleep);
        }
    }
}
