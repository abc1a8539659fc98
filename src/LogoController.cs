/*
 * Runs the startup logo sequence and then loads the main menu. Each animated logo object is shown
 * in turn and advances when its animation reports "logo_finish" or on a click. After the last one,
 * each video path plays full screen, and then the main menu scene loads. m_CurrentAnimatedLogo
 * holds the index of the logo on screen and starts at -1, so the first advance shows element 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogoController : MonoBehaviour
{
    public GameObject VideoCamera;
    public GameObject[] AnimatedLogos;
    public string[] VideoLogoPaths;

    private bool m_AnimatedLogoPlaying = false;
    private int m_CurrentAnimatedLogo = -1;

    public void Start()
    {
        m_CurrentAnimatedLogo = -1;
        PlayNextAnimatedLogo();
    }

    public void OnLogoAnimationFinished(string state)
    {
        // The isActiveAndEnabled check stops late animation callbacks from advancing after
        // SwitchScene has disabled the component.
        if (state == "logo_finish" && isActiveAndEnabled)
        {
            PlayNextAnimatedLogo();
        }
    }

    public void Update()
    {
        // Click-to-skip works only during the animated phase, because the flag is cleared before
        // the videos start.
        if (m_AnimatedLogoPlaying && Input.GetMouseButtonDown(0))
        {
            PlayNextAnimatedLogo();
        }
    }

    private void PlayNextAnimatedLogo()
    {
        // Hides the previous logo before moving on; at index -1 there is none to hide.
        if (m_CurrentAnimatedLogo >= 0)
        {
            AnimatedLogos[m_CurrentAnimatedLogo].SetActive(false);
        }
        m_CurrentAnimatedLogo++;

        // Past the last element, e.g. index 3 with three logos, the video phase starts; an empty
        // array goes straight to the videos.
        if (m_CurrentAnimatedLogo >= AnimatedLogos.Length)
        {
            m_AnimatedLogoPlaying = false;
            PlayVideoLogos();
        }
        else
        {
            m_AnimatedLogoPlaying = true;
            VideoCamera.SetActive(true);
            AnimatedLogos[m_CurrentAnimatedLogo].SetActive(true);
            AnimatedLogos[m_CurrentAnimatedLogo].GetComponent<Animator>().enabled = true;
        }
    }

    private void PlayVideoLogos()
    {
        StartCoroutine(PlaySecondLogo());
    }
    

    IEnumerator PlaySecondLogo()
    {
        VideoCamera.SetActive(true);
        foreach(string videoPath in VideoLogoPaths)
        {
            // Input can cancel each movie; the half-second and two end-of-frame waits separate one
            // movie from the next and from the scene switch.
            Handheld.PlayFullScreenMovie(videoPath, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFill);
            yield return new WaitForSeconds(0.5f);
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
        }
        
        SwitchScene();
        yield break;
    }

    private void SwitchScene()
    {        
        // Disabling first stops Update and the finish callback from restarting the sequence while
        // the scene loads.
        enabled = false;
        SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.MainMenu, null);
    }
}
