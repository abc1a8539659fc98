/*
 * A single persistent controller that applies user settings on Start and runs scene and save-game
 * loading behind a load screen. The settings it applies are mixer volumes, language, key bindings,
 * quality and vsync. ShowLoadScreen stores the three mixer volumes in fields and mutes the mixers,
 * and HideLoadScreen restores those stored values. Each show must therefore be paired with one
 * hide. Update raises OnNewSave whenever SaveLoadManager reports a finished save.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class SaveLoadController : MonoBehaviour
{
    public static SaveLoadController instance;

    public LoadingScreen LoadScreen;
    /// <summary>
    /// Starts as an empty delegate, so Update can call it without a null check.
    /// </summary>
    public Action OnNewSave = () => { };

    public GameObject AutoSave;
    public GameObject CircleLoad;

    public AudioMixer SoundMixer;
    public AudioMixer EnvironmentMixer;
    public AudioMixer MusicMixer;

    private float m_SoundVolume;
    private float m_EnvironmentVolume;
    private float m_MusicVolume;

    void Awake()
    {
        // The first controller keeps itself across scene loads; a later copy, such as one placed
        // in another scene, destroys its own game object.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }

    }

    // Use this for initialization
    void Start()
    {
        ApplyGameSettings();
    }

    void Update()
    {
        if (SaveLoadManager.IsSaveFinished())
            OnNewSave();
    }

    /// <summary>
    /// ApplyGameSettings and the load screen use whichever mixers are assigned at the moment they
    /// run.
    /// </summary>
    public void UpdateAudioMixers(AudioMixer music, AudioMixer sound, AudioMixer environment)
    {
        MusicMixer = music;
        SoundMixer = sound;
        EnvironmentMixer = environment;
    }

    public void ApplyGameSettings()
    {
        SaveLoadManager.UserSettings.Load();

        // The same default of 14 applies to all three volumes when no value is stored.
        float defval = 14f;
        m_MusicVolume = SaveLoadManager.UserSettings.GetValue("music_volume", defval);
        m_SoundVolume = SaveLoadManager.UserSettings.GetValue("sound_volume", defval);
        m_EnvironmentVolume = SaveLoadManager.UserSettings.GetValue("environment_volume", defval);
        // -1 means no language choice; the language is changed only when the value ends up above
        // -1.
        int localization = SaveLoadManager.UserSettings.GetValue("localization", -1);
        Dictionary<KB.KeyTypes, KeyCode> keys = SaveLoadManager.UserSettings.GetValue("keys", new Dictionary<KB.KeyTypes, KeyCode>());

        MusicMixer.SetFloat("Volume", m_MusicVolume);
        SoundMixer.SetFloat("Volume", m_SoundVolume);
        EnvironmentMixer.SetFloat("Volume", m_EnvironmentVolume);

        Localization.instance.m_Settings.m_CurrentSystemLanguage = (SystemLanguage)SaveLoadManager.UserSettings.GetValue("system_localization", -1);

        SystemLanguage current_language = Application.systemLanguage;
        // On a mismatch, for example on the first run when nothing is stored, the current system
        // language is recorded. It then replaces the stored choice, or falls back to the default
        // language if it is not supported.
        if (Localization.instance.m_Settings.m_CurrentSystemLanguage != current_language)
        {
            Localization.instance.m_Settings.m_CurrentSystemLanguage = current_language;
            SaveLoadManager.UserSettings.SetValue("system_localization", current_language);
            if (Localization.instance.m_Settings.IsSupported(current_language))
                localization = (int)current_language;
            else
                localization = (int)Localization.instance.defaultLanguage;
        }

        if (localization > -1)
        {
            Localization.instance.ChangeLocalization((SystemLanguage)localization);
        }

        foreach (KeyValuePair<KB.KeyTypes, KeyCode> pair in keys)
        {
            KB.BindKey(pair.Key, pair.Value);
        }

        // -1 leaves the current quality level unchanged.
        int quality = SaveLoadManager.UserSettings.GetValue("quality", -1);

        if (quality != -1)
            QualitySettings.SetQualityLevel(quality);

        QualityManager.EnableVSync(SaveLoadManager.UserSettings.GetValue("vsync", false));

    }

    #region SAVE/LOAD

    public void Save()
    {
        // The save runs as a coroutine, and the autosave animators are triggered straight away
        // rather than when saving ends.
        StartCoroutine(SaveLoadManager.Save());

        AutoSave.GetComponentsInChildren<Animator>().Modify((a) => a.SetTrigger("play"));
    }

    public void NewGame()
    {
        // A new game writes its saves with the newest version.
        SaveLoadData.VERSION = SaveLoadData.LAST_VERSION;

        LoadSceneAsync(ChapterSettings.SceneTypes.Cutscene);
       
    }

    public void LoadSceneAsync(ChapterSettings.SceneTypes sceneType, Action callback = null)
    {
        StartCoroutine(LoadScene(sceneType, callback));
    }

    public void LoadSceneAsync(string sceneName, Action callback = null)
    {
        StartCoroutine(LoadScene(sceneName, callback));
    }

    public IEnumerator LoadScene(ChapterSettings.SceneTypes sceneType, Action callback)
    {
        // The scene name comes from the current chapter's settings.
        string name = BalanceSingleton<ChaptersSettings>.instance.CurrentSettings.ScenesNames[sceneType];
        yield return LoadScene(name, callback);
    }

    public IEnumerator LoadScene(string sceneName, Action callback)
    {
        ShowLoadScreen();

        // Loading "empty_scene" in single mode unloads the loaded scenes first; the shader cache,
        // unused assets and managed memory are cleared before the target scene is loaded
        // additively.
        yield return SceneManager.LoadSceneAsync("empty_scene");
        Handheld.ClearShaderCache();
        Resources.UnloadUnusedAssets();
        GC.Collect();

        AsyncOperation res = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        // The load screen receives the operation's progress once per frame until the load is done.
        while (!res.isDone)
        {
            LoadScreen.SetProgress(res.progress);
            yield return new YieldInstruction();
        }

        // The callback runs while the load screen is still shown and before the new scene becomes
        // active.
        if (callback != null)
            callback();

        HideLoadScreen();

        // After the additive load, empty_scene is still the active scene, so the target scene has
        // to be made active by name.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
    }

    public void LoadAutoSave()
    {
        ShowLoadScreen();

        // The first lambda hides the load screen, and the second passes an operation's progress on
        // to the load screen.
        StartCoroutine(SaveLoadManager.LoadAsyncAutosave(() =>
        {
            HideLoadScreen();
        },
        (operation) =>
        {
            LoadScreen.SetProgress(operation.progress);
        }));
    }

    public void Load(SaveLoadData meta)
    {
        ShowLoadScreen();

        StartCoroutine(SaveLoadManager.LoadAsync(meta, () =>
        {
            HideLoadScreen();
        },
        (operation) =>
        {
            LoadScreen.SetProgress(operation.progress);
        }));
    }

    #endregion

    private void ShowLoadScreen()
    {
        // The current volumes are stored before muting to -80; a second call before HideLoadScreen
        // would store -80 in their place.
        MusicMixer.GetFloat("Volume", out m_MusicVolume);
        SoundMixer.GetFloat("Volume", out m_SoundVolume);
        EnvironmentMixer.GetFloat("Volume", out m_EnvironmentVolume);

        MusicMixer.SetFloat("Volume", -80f);
        SoundMixer.SetFloat("Volume", -80f);
        EnvironmentMixer.SetFloat("Volume", -80f);

        LoadScreen.gameObject.SetActive(true);
        LoadScreen.SetProgress(0.0f);
    }

    private void HideLoadScreen()
    {
        // Restores the volumes stored by the last ShowLoadScreen.
        MusicMixer.SetFloat("Volume", m_MusicVolume);
        SoundMixer.SetFloat("Volume", m_SoundVolume);
        EnvironmentMixer.SetFloat("Volume", m_EnvironmentVolume);

        LoadScreen.gameObject.SetActive(false);
    }
}
