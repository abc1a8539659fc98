/*
 * Shows a settings dialog that loads the current quality, fullscreen, vsync, resolution, volumes,
 * language and key bindings into its controls, and the volume sliders change the audio mixers
 * live. Show records the starting volumes, language and bindings, and Close writes those records
 * back, so closing without applying reverts any change. ApplySettings applies the chosen graphics
 * options, replaces the records with the new values, saves them to user settings and then calls
 * Close, whose restore step then reapplies the saved values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Slider = UnityEngine.UI.Slider;

public class SettingsWindow : MonoBehaviour{

	public ValuesList Quality;
	public ValuesList Fullscreen;
	public ValuesList Resolution;
	public ValuesList vSync;
	public ValuesList Languages;
	public Slider MusicVolume;
	public Slider SoundVolume;

    /// <summary>
    /// Key bindings captured in Show. Close rebinds each of them, and ApplySettings empties this so
    /// the new bindings survive Close.
    /// </summary>
    private Dictionary<KB.KeyTypes, KeyCode> m_BindsBackup = new Dictionary<KB.KeyTypes, KeyCode>();
	/// <summary>
	/// Mixer volumes in decibels, taken in Show or ApplySettings, which Close writes back to the
	/// mixers.
	/// </summary>
	private float m_DefaultMusicValue = 0;
	private float m_DefaultSoundValue = 0;
	/// <summary>
	/// Ratio of environment volume to sound volume on the linear 0–100 scale, so the environment
	/// mixer follows the sound slider.
	/// </summary>
	private float m_EnvironmentMultiplier = 0;
	private SystemLanguage m_Language;

	private void Start(){
		MusicVolume.onValueChanged.AddListener(OnMusicValueChanged);
		SoundVolume.onValueChanged.AddListener(OnSoundValueChanged);
	}

	private void Update(){
		if (Input.GetKeyDown(KeyCode.Return)){
			ApplySettings();
		}
	}

	public void Show(){
		gameObject.SetActive(true);
		GuiManager.instance.IncLayer();
		GuiManager.instance.FocusCenter(GetComponent<WindowOutline>());
		GetComponent<CloseableWindow>().AddToStack();
		
		Quality.SetCurrentElement(QualitySettings.GetQualityLevel());
		Fullscreen.SetCurrentElement(Screen.fullScreen ? 1 : 0);
		vSync.SetCurrentElement(QualityManager.vSync ? 1 : 0);
		Resolution.ClearValues();

		// The saved resolution is stored as width "x" height and defaults to "0x0". A value in any
		// other form makes int.Parse throw.
		var savedResolution = SaveLoadManager.UserSettings.GetValue<string>("resolution", "0x0").Split('x').Select(v => int.Parse(v)).ToArray();
		var savedIndex = -1;
		var resolutionIndex = -1;
		Screen.resolutions.ModifyIndexed((res, i) => {
			var element = Resolution.AddPrefabElement();
			element.GetComponent<Text>().text = res.width + "x" + res.height;
			if (res.width == Screen.width && res.height == Screen.height) {
				resolutionIndex = i;
			}
			if (res.width == savedResolution[0] && res.height == savedResolution[1]) {
				savedIndex = i;
			}
		});
		// Prefers the entry that matches the current screen size, then the saved one, then the
		// first entry. For example, if the current size is unlisted and the saved size sits at
		// index 3, index 3 is selected.
		if (savedIndex == -1 && resolutionIndex == -1) {
			Resolution.SetCurrentElement(0);
		} else if (resolutionIndex == -1) {
			Resolution.SetCurrentElement(savedIndex);
		} else {
			Resolution.SetCurrentElement(resolutionIndex);
		}

		float value;
		SaveLoadController.instance.MusicMixer.GetFloat("Volume", out value);
		m_DefaultMusicValue = value;
		// The slider shows the mixer's dB value on the 0–100 scale, so 0 dB becomes 10.
		MusicVolume.value = DbToLinear(value);

		SaveLoadController.instance.SoundMixer.GetFloat("Volume", out value);
		m_DefaultSoundValue = value;
		SoundVolume.value = DbToLinear(value);

		SaveLoadController.instance.EnvironmentMixer.GetFloat("Volume", out value);
		// Example: sound at 0 dB gives 10 and environment at -20 dB gives 1, so the multiplier is
		// 0.1 and environment stays at one tenth of sound.
		m_EnvironmentMultiplier = DbToLinear(value) / SoundVolume.value;

		var languageIndex = -1;
		m_Language = Localization.instance.currentLanguage;
		Languages.ClearValues();
		Localization.instance.m_Settings.SupportedLanguages.ModifyIndexed((l,i) => {
			var element = Languages.AddPrefabElement();
			element.GetComponent<Text>().text = l.SreID;
			if (m_Language == l.Lang) {
				languageIndex = i;
			}
		});
		// If the current language is not listed, the index stays -1 and ValuesList clamps it to
		// the first entry.
		Languages.SetCurrentElement(languageIndex);

		m_BindsBackup.Clear();
		foreach (var b in KB.keys) {
            m_BindsBackup.Add(b.Key, b.Value);
        }

        if(TimeManager.instance != null) TimeManager.instance.Pause(true);
    }

	public void Close(){
		SaveLoadController.instance.MusicMixer.SetFloat("Volume", m_DefaultMusicValue);
		SaveLoadController.instance.SoundMixer.SetFloat("Volume", m_DefaultSoundValue);
		SaveLoadController.instance.EnvironmentMixer.SetFloat("Volume", GetEnvironmentVolume(m_DefaultSoundValue));

		Localization.instance.ChangeLocalization(m_Language);

		foreach (var b in m_BindsBackup) {
			KB.BindKey(b.Key, b.Value);
		}

		gameObject.SetActive(false);
		GuiManager.instance.CloseMiddle();
		GetComponent<CloseableWindow>().RemoveFromStack();

        if (TimeManager.instance != null) TimeManager.instance.Pause(false);
	}

	public void OnSoundValueChanged(float value){
		var db = LinearToDb(value);
		// The environment mixer gets the same change, scaled by the stored multiplier.
		SaveLoadController.instance.SoundMixer.SetFloat("Volume", db);
		SaveLoadController.instance.EnvironmentMixer.SetFloat("Volume", GetEnvironmentVolume(db));
	}

	public void OnMusicValueChanged(float value){
		SaveLoadController.instance.MusicMixer.SetFloat("Volume", LinearToDb(value));
	}

	public void ApplySettings(){
		// Each graphics option is applied only when its control is shown. Fullscreen is applied
		// only together with the resolution.
		if (Quality.isActiveAndEnabled) QualitySettings.SetQualityLevel(Quality.currentIndex);
		if (Resolution.isActiveAndEnabled){
			// Width and height are read back from the label text that Show wrote.
			var values = Resolution.currentObject.GetComponent<Text>().text.Split('x');
			var width = int.Parse(values[0]);
			var height = int.Parse(values[1]);
			Screen.SetResolution(width, height, Fullscreen.currentIndex == 1);
		}
		if (vSync.isActiveAndEnabled) QualityManager.EnableVSync(vSync.currentIndex == 1);

		// The records are updated before Close so that its restore step keeps the new values
		// instead of reverting them.
		m_DefaultMusicValue = LinearToDb(MusicVolume.value);
		m_DefaultSoundValue = LinearToDb(SoundVolume.value);
		// The index lines up with SupportedLanguages because Show filled the list in that order.
		m_Language = Localization.instance.m_Settings.SupportedLanguages[Languages.currentIndex].Lang;
		m_BindsBackup.Clear();

		SaveLoadManager.UserSettings.SetValue("music_volume", m_DefaultMusicValue);
		SaveLoadManager.UserSettings.SetValue("sound_volume", m_DefaultSoundValue);
		SaveLoadManager.UserSettings.SetValue("environment_volume", GetEnvironmentVolume(m_DefaultSoundValue));
		SaveLoadManager.UserSettings.SetValue("localization", (int)m_Language);
		SaveLoadManager.UserSettings.SetValue("keys", KB.keys);
		SaveLoadManager.UserSettings.SetValue("vsync", QualityManager.vSync);
		if (Resolution.isActiveAndEnabled) SaveLoadManager.UserSettings.SetValue("resolution", Resolution.currentObject.GetComponent<Text>().text);
		if (Quality.isActiveAndEnabled) SaveLoadManager.UserSettings.SetValue("quality", Quality.currentIndex);
		SaveLoadManager.UserSettings.Save();

		Close();
	}

	public void OpenLink(string _url){
		Application.OpenURL(_url);
	}

	private float GetEnvironmentVolume(float soundVolume) {
		return LinearToDb(m_EnvironmentMultiplier * DbToLinear(soundVolume));
	}

	private static float LinearToDb(float value){
		// Maps the 0–100 scale to decibels: 10 gives 0 dB and 100 gives 20 dB. A value of 0 gives
		// negative infinity, which is clamped to -80.
		return Mathf.Clamp(((float)Math.Log10(value / 10)) * 20f, -80f, 20f);
	}

	private static float DbToLinear(float value){
		// The inverse mapping: 0 dB gives 10, 20 dB gives 100 and -80 dB gives 0.001.
		return Mathf.Clamp(((float)Math.Pow(10, value / 20f)) * 10, 0f, 100f);
	}
}
