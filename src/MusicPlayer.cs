/*
 * Plays the background track list in a loop on this object's AudioSource and changes the music's
 * mood through mixer snapshots. The police, warning and end tracks restart their own sources, then
 * fade to their snapshot over SmoothTime seconds; PlayNormalTrack fades back to the track
 * snapshot. Pitch effects go through the exposed MasterPitch parameter of the music and sound
 * mixers.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicPlayer : BehaviourSingleton<MusicPlayer>
{
	public bool RandomTrack = true;
	public float SmoothTime = 3;

	public AudioMixerSnapshot TrackSnapshot;
	public AudioMixerSnapshot PoliceSnapshot;
	public AudioMixerSnapshot WarningSnapshot;
	public AudioMixerSnapshot TheEndSnapshot;

	public AudioMixerGroup MusicMaster;
	public AudioMixerGroup SoundMaster;

	public AudioClip[] TrackList;

	public AudioSource PoliceTrack;
	public AudioSource WarningTrack;
	public AudioSource AlarmTrack;
	public AudioSource TheEndTrack;

	int m_Index;
	AudioSource m_Source;

	void Start()
	{
		if(RandomTrack)
		{
			m_Index = Random.Range(0, TrackList.Length);
		}

		m_Source = GetComponent<AudioSource>();
		PlayNormalTrack();
	}

	void Update()
	{
		// A time of 0 means no clip has played yet or the last one ended, so the next clip starts.
		// For example, with 3 tracks and m_Index at 2, track 2 plays and the index wraps to 0 on
		// the next pass. A paused source keeps its position, so paused music is not replaced.
		if(m_Source.time == 0)
		{
			if(m_Index >= TrackList.Length)
				m_Index = 0;

			m_Source.clip = TrackList[m_Index++];
			m_Source.Play();
		}
	}

	public void Pause()
	{
		m_Source.Pause();
	}

	public void Resume()
	{
		m_Source.UnPause();
	}

	public void PlayPoliceTrack()
	{
		PoliceTrack.Stop();
		PoliceTrack.Play();
		PoliceSnapshot.TransitionTo(SmoothTime);
	}

	public void PlayWarningTrack()
	{
		WarningTrack.Stop();
		WarningTrack.Play();
		WarningSnapshot.TransitionTo(SmoothTime);
	}

	public void PlayTheEndTrack()
	{
		TheEndTrack.Stop();
		TheEndTrack.Play();
		TheEndSnapshot.TransitionTo(SmoothTime);
	}

	public void PlayNormalTrack()
	{
		TrackSnapshot.TransitionTo(SmoothTime);
	}

	public void PlayAlarm()
	{
		AlarmTrack.Play();
	}

	public void MusicShift(float time)
	{
		// Ramps the music mixer's MasterPitch from 1 down to 0.6 over the given time in a
		// coroutine; MusicUnshift runs the same ramp in reverse.
		StartCoroutine(Actions.Lerp(1f, 0.6f, time, 
			(t, f) =>
			{
				MusicMaster.audioMixer.SetFloat("MasterPitch", t);
			}));
	}
	
	public void MusicUnshift(float time)
	{
		StartCoroutine(Actions.Lerp(0.6f, 1f, time, 
		                            (t, f) =>
		                            {
			MusicMaster.audioMixer.SetFloat("MasterPitch", t);
		}));
	}

	public void PauseSounds()
	{
		// Setting the sound mixer's MasterPitch to 0 halts sound effects without touching their
		// sources; UnpauseSounds sets it back to 1.
		SoundMaster.audioMixer.SetFloat("MasterPitch", 0);
	}
	
	public void UnpauseSounds()
	{
		SoundMaster.audioMixer.SetFloat("MasterPitch", 1);
	}
}
