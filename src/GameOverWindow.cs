/*
 * Pauses time and shows the given game-over text. The player can either quit through Level after
 * time is resumed, or reload the game scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameOverWindow : MonoBehaviour
{
    public Text m_Text;

    public void Show(string text)
    {
        BehaviourSingleton<TimeManager>.instance.Pause(true);
        gameObject.SetActive(true);
        m_Text.text = text;
    }

    void Start()
    {
    }

    public void OnExit()
    {
        BehaviourSingleton<TimeManager>.instance.Pause(false);
        BehaviourSingleton<Level>.instance.ApplicationQuit();
    }
    
    public void OnRestart()
    {
        SaveLoadController.instance.LoadSceneAsync(ChapterSettings.SceneTypes.Game, null);
    }
}
