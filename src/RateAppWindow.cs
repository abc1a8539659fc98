/*
 * Shows a rate-the-app prompt unless it was already answered or no rate URL is available. Showing
 * pushes the window onto the closeable stack and pauses time, and Close undoes both. RateNow and
 * RateNever record an answer as a marker file, while RateLater leaves the prompt free to appear
 * again.
 */
using System.IO;
using UnityEngine;

public class RateAppWindow : MonoBehaviour
{
    public static void ShowRateWindow()
    {
        // The window is found as the "rate_window" child of the scene GUI.
        RateAppWindow window = BehaviourSingleton<SceneGui>.instance.FindChildObject("rate_window").GetComponent<RateAppWindow>();
        window.Show();
    }

    public void Show()
    {
        // TryRateMyApp always returns false, so this check never stops the window.
        if (TryRateMyApp())
        {
            return;
        }
        if (IsRated())
        {
            return;
        }
        if (string.IsNullOrEmpty(SocialManager.instance.GetRateAppUrl()))
        {
            return;
        }

        gameObject.SetActive(true);
        GetComponent<CloseableWindow>().AddToStack();        
        BehaviourSingleton<TimeManager>.instance.Pause(true);
    }

    public void RateNow()
    {
        string url = SocialManager.instance.GetRateAppUrl();

        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }

        OnRate();

        Close();
    }

    public void RateLater()
    {
        Close();
    }

    public void RateNever()
    {
        OnRate();

        Close();
    }

    private void Close()
    {
        gameObject.SetActive(false);
        GetComponent<CloseableWindow>().RemoveFromStack();
        BehaviourSingleton<TimeManager>.instance.Pause(false);
    }

    static string RatedFile
    {
        get
        {
            // Only the file's existence matters; its content is never read.
            return SaveLoadManager.GetPersonalPath() + "/rated";
        }
    }
    
    /// <summary>
    /// Get is application was rated
    /// </summary>
    static bool IsRated()
    {
        return File.Exists(RatedFile);
    }

    static void OnRate()
    {        
        // Closing the returned stream releases the file handle right away.
        File.Create(RatedFile).Close();
    }

    /// <summary>
    /// Deleting the marker lets Show display the prompt again.
    /// </summary>
    public static void Unrate()
    {
        if (IsRated())
        {
            File.Delete(RatedFile);
        }
    }
    
    static bool TryRateMyApp()
    {
        return false;
    }
}
