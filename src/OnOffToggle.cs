/*
 * On each state exit, syncs the InventoryWindow on the animator's object with its "visible" flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnOffToggle : StateMachineBehaviour
{
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.transform.GetComponent<InventoryWindow>().Show(animator.GetBool("visible"));
	}
}
