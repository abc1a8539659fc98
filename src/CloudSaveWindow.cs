/*
 * Confirmation window for cloud saving. SaveToCloud starts the save with a busy animation. The
 * save-complete event, subscribed only while the window is shown, hides the animation and closes
 * the window, and a failed save opens m_FailWindow.
 */
using UnityEngine;

public class CloudSaveWindow : MonoBehaviour {

    public GameObject m_Animation;
    public CloudSaveFailWindow m_FailWindow;
    /// <summary>
    /// Stays true from SaveToCloud until either Close runs.
    /// </summary>
    public bool m_IsInProgress = false;
    
    public void Show() {

        CloudSavesManager.OnCloudSaveSaved += OnSaveComplete;
        this.gameObject.SetActive(true);
        this.GetComponent<CloseableWindow>().AddToStack();
    }

    public void Close(bool success) {

        // Unsubscribing here pairs with the subscription in Show, so later saves don't reach a
        // closed window.
        CloudSavesManager.OnCloudSaveSaved -= OnSaveComplete;
        this.gameObject.SetActive(false);
        this.GetComponent<CloseableWindow>().RemoveFromStack();
        if (!success)
        {
            Debug.LogError("CloudSaveWindow: Failed to save to cloud");
            m_FailWindow.Show();
        }
        m_IsInProgress = false;
    }

    public void Close()
    {
        CloudSavesManager.OnCloudSaveSaved -= OnSaveComplete;
        this.gameObject.SetActive(false);
        this.GetComponent<CloseableWindow>().RemoveFromStack();
        m_IsInProgress = false;
    }

    public void SaveToCloud()
    {
        m_IsInProgress = true;
        m_Animation.SetActive(true);
        CloudSavesManager.instance.Save();
    }

    void OnSaveComplete(bool success)
    {
        m_Animation.SetActive(false);
        Close(success);
    }
}
