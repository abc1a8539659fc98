/*
 * An animator state behaviour that plays a sound when its state is entered and stops it when the
 * state is left, using the first AudioSource under the animator.
 */
using UnityEngine;

public class AnimatorAudioCallback : StateMachineBehaviour
{
	public enum AudioState
	{
		None,
		Play,
		Stop
	}

	public AudioState Action;
	public ActionAudioSettings Audio;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// With Action set to None, the sound plays on enter and stops on exit; Play only plays on
		// enter, and Stop only stops on exit.
		if(Action == AudioState.Stop)
			return;

		var src = animator.GetComponentInChildren<AudioSource>();
		// Without settings, the clip already assigned to the source is played again.
		if(Audio == null)
		{
			src.Play();
		}
		else
		{
			src.PlayActionAudio(Audio.GetActionAudio(ActionAudio.AudioTags.Any));			
		}
	}


	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(Action == AudioState.Play)
			return;

		var src = animator.GetComponentInChildren<AudioSource>();
		src.Stop();
	}
}
