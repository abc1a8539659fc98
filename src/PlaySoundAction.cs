/*
 * Enables Audio before calling Play when it runs.
 */
using UnityEngine;

public class PlaySoundAction : QuestAction
{
	public AudioSource Audio;

	public override void Run ()
	{
		Audio.enabled = true;
		Audio.Play();
	}
}
