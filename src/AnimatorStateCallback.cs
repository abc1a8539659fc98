/*
 * Forwards animator state entry and exit, tagged with Id, to the AnimatorCallbacks events; that
 * component must sit on the animator's GameObject.
 */
using UnityEngine;

public class AnimatorStateCallback : StateMachineBehaviour
{
	public string Id;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		animator.GetComponent<AnimatorCallbacks>().StateEnterEvent.Invoke(Id);
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { 
		animator.GetComponent<AnimatorCallbacks>().StateExitEvent.Invoke(Id);
	}
}
