/*
 * Plays the clip for the current language from a LocalizedAudioData asset, and falls back to the
 * settings' default language when that language has no clip. Playback starts on Awake and again
 * whenever Play(data) swaps the asset.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class LocalizedAudio : MonoBehaviour
{
    public LocalizedAudioData Data;
    private AudioSource m_AudioSource;

    void Awake()
    {
        m_AudioSource = GetComponent<AudioSource>();
        Play();
    }

    public void Play(LocalizedAudioData data)
    {
        Data = data;
        Play();
    }

    public void Stop()
    {
        m_AudioSource.Stop();
    }

    private void Play()
    {
        // With no asset assigned nothing plays; if the default-language clip is also absent, the
        // dictionary indexer throws.
        if (!Data) return;
        if (Data.Clips.ContainsKey(Localization.instance.currentLanguage))
        {
            m_AudioSource.clip = Data.Clips[Localization.instance.currentLanguage];
        }
        else
        {
            m_AudioSource.clip = Data.Clips[Localization.instance.m_Settings.m_DefaultLanguage];
        }
        m_AudioSource.Play();
    }
}
