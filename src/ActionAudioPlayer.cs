/*
 * Extension methods that play ActionAudio data. The MonoBehaviour overloads reduce settings to one
 * entry with GetActionAudio and look up the first AudioSource in the object's children. They then
 * play that entry, or stop the source when there is nothing to play. The GameObject helpers play
 * or stop every child AudioSource at once.
 */
using UnityEngine;

public static class ActionAudioPlayer
{
	public static void PlayActionAudio(this AudioSource src, ActionAudio audio, float delay = 0, float time = 0)
	{
		src.clip = audio.Clip;
		src.loop = audio.Loop;
		src.volume = audio.Volume;
		src.pitch = audio.Pitch;
		// The start position is Shift plus the caller's time, clamped so that at least 0.1 s of
		// the clip remains. For example, Shift 2 and time 5 on a 4 s clip gives 7, which is
		// clamped to 3.9.
		float shift = audio.Shift + time;
		shift = Mathf.Clamp(shift, 0, audio.Clip.length - 0.1f);
		src.time = shift;
		// The two delays add up: a clip Delay of 0.5 with a delay of 1 starts playback after 1.5
		// s.
		src.PlayDelayed(audio.Delay + delay);
	}

	/// <summary>
	/// A call with settings and a single float resolves to this overload, which forwards with the
	/// tag Any.
	/// </summary>
	public static void PlayActionAudio(this MonoBehaviour behaviour, ActionAudioSettings settings, float delay, float time = 0)
	{
		behaviour.PlayActionAudio(settings, ActionAudio.AudioTags.Any, delay, time);
	}

	public static void PlayActionAudio(this MonoBehaviour behaviour, ActionAudioSettings settings, ActionAudio.AudioTags type = ActionAudio.AudioTags.Any, float delay = 0, float time = 0)
	{
		// This uses Unity's object truth test, so missing or destroyed settings stop the sound
		// instead of leaving the previous clip playing.
		if(settings)
		{
			behaviour.PlayActionAudio(settings.GetActionAudio(type), delay, time);
		}
		else
		{
			behaviour.StopActionAudio();
		}
	}

	public static void PlayActionAudio(this MonoBehaviour behaviour, ActionAudio audio, float delay = 0, float time = 0)
	{
		var src = behaviour.GetComponentInChildren<AudioSource>();
		if(!src)
		{
			Debug.LogError("Object " + behaviour + " has no Audio Soure");
		}
		else
		{
			// A null entry, such as when no tag matched, stops the source.
			if(audio != null)
				src.PlayActionAudio (audio, delay, time);
			else
				src.Stop();
		}
	}
	
	public static void PlayActionAudio(this MonoBehaviour behaviour)
	{
		var src = behaviour.GetComponentInChildren<AudioSource>();
		if(!src)
		{
			Debug.LogError("Object " + behaviour + " has no Audio Soure");
		}
		else
		{
			src.Play();
		}
	}
	
	public static void StopActionAudio(this MonoBehaviour behaviour)
	{
		var src = behaviour.GetComponentInChildren<AudioSource>();
		if(!src)
		{
			Debug.LogError("Object " + behaviour + " has no Audio Soure");
		}
		else
		{
			src.Stop();
		}
	}

	public static void PlayAllAudio(this GameObject gameObject)
	{
		var sources = gameObject.GetComponentsInChildren<AudioSource>();
		if(sources.Length == 0)
		{
			Debug.Log("Object " + gameObject + " has no Audio Soure");
		}
		else
		{
			foreach(var item in sources)
			{
				item.Play();
			}
		}
	}
	
	public static void StopAllAudio(this GameObject gameObject)
	{
		var sources = gameObject.GetComponentsInChildren<AudioSource>();
		if(sources.Length == 0)
		{
			Debug.Log("Object " + gameObject + " has no Audio Soure");
		}
		else
		{
			foreach(var item in sources)
			{
				item.Stop();
			}
		}
	}
}
