/*
 * Plays an opening cutscene straight away, with the screen kept awake. A skip prompt fades in
 * after three seconds. When the animation reports its end, the game scene loads once and the
 * component turns itself off.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutsceneDLCStart : MonoBehaviour
{
    public float SkipDelay;
    public float FadeSpeed = 0.1f;
    public Text Skip;
    public Text SkipTimer;

    float m_PreSkipDelay = 3.0f;

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // A zero-length fade sets alpha to 0 at once, so the fade to 1 in Update starts from
        // invisible.
        Skip.CrossFadeAlpha(0.0f, 0.0f, true);
        Skip.gameObject.SetActive(false);
        SkipTimer.gameObject.SetActive(false);
    }
        
    void Update()
    {
        // Skip stays inactive until the countdown ends. Once it is shown, this branch stops, so
        // the fade starts only once.
        if (!Skip.isActiveAndEnabled)
        {
            if (m_PreSkipDelay > 0.0f)
            {
                m_PreSkipDelay -= Time.deltaTime;
            }
            else
            {
                Skip.gameObject.SetActive(true);
                Skip.CrossFadeAlpha(1.0f, FadeSpeed, true);
            }
        }
    }

    public void OnAnimationFinish()
    {
        // Clearing enabled below makes repeated finish events load the scene only once.
        if (!enabled)
            return;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.Game, null);

        enabled = false;
    }
}
