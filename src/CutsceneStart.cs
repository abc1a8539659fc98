/*
 * Holds the cutscene on an any-key prompt. The first key press fires the animator's "change"
 * trigger. A skip prompt fades in three seconds after that. When the animation reports its end,
 * the game scene loads once and the screen sleep setting is restored.
 */
using UnityEngine;
using UnityEngine.UI;

public class CutsceneStart : MonoBehaviour 
{
    public GameObject AnyKeyText;
    public TextMesh LetterText;
    public float SkipDelay;
    public float FadeSpeed = 0.1f;
    public Text Skip;
    public Text SkipTimer;
    Animator anim;
    bool m_Started;
    float m_PreSkipDelay = 3.0f;

    void Start()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        anim = GetComponent<Animator>();
        AnyKeyText.SetActive(true);

        Skip.CrossFadeAlpha(0.0f, 0.0f, true);
        Skip.gameObject.SetActive(false);
        SkipTimer.gameObject.SetActive(false);
    }

    void Update()
    {
        // The countdown runs only after the key press, so the prompt never appears while waiting.
        // At 60 fps, three seconds is about 180 frames.
        if (m_Started && !Skip.isActiveAndEnabled)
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

        // m_Started makes only the first key press fire the trigger.
        if (Input.anyKeyDown && !m_Started)
        {
            m_Started = true;
            anim.SetTrigger("change");
            AnyKeyText.SetActive(false);
        }
    }

    public void OnAnimationFinish()
    {
        // After the first call, enabled is false, so later finish events do nothing.
        if (!enabled)
            return;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.Game, null);

        enabled = false;
    }

    public void UpdateLetterText()
    {
        // The text is refitted after each change because the new string's length can differ.
        LetterText.text = LC.T(8924);
        LetterText.GetComponent<WrappedTextMesh>().FitToWidth();
    }
}
