/*
 * Shows the default background in the main chapter and the DLC background in any other chapter,
 * skipping whichever child is missing.
 */
using UnityEngine;

public class CheatsWindow : MonoBehaviour
{
    void Awake()
    {
        var defaultsBack = transform.Find("back");
        var dlcBack = transform.Find("back_dlc");
        var isMainPart = BalanceSingleton<ChaptersSettings>.instance.CurrentChapter == ChaptersSettings.Chapters.Main;
        
        if (defaultsBack != null)
        {
            defaultsBack.gameObject.SetActive(isMainPart);
        }

        if (dlcBack != null)
        {
            dlcBack.gameObject.SetActive(!isMainPart);
        }
    }
}
