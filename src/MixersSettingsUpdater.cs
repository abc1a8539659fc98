using UnityEngine.Audio;

public class MixersSettingsUpdater : UnityEngine.MonoBehaviour
{
    public AudioMixer SoundMixer;
    public AudioMixer EnvironmentMixer;
    public AudioMixer MusicMixer;

    private void Start()
    {
        // init mixer refs just in time
        SaveLoadController.instance.UpdateAudioMixers(this.MusicMixer, this.SoundMixer, this.EnvironmentMixer);
        // apply game settings
        SaveLoadController.instance.ApplyGameSettings();
    }
}
