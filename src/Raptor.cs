/*
 * Sets Spine track 1 to "empty", then queues "gungrab" on the same track after a 2 second delay.
 */
using UnityEngine;

public class Raptor : MonoBehaviour {


	public Raptor () {
		
	}
		
	public void Start() {
		SkeletonAnimation skeletonAnimation = this.GetComponent<SkeletonAnimation>();
		skeletonAnimation.state.SetAnimation(1, "empty", false);
		skeletonAnimation.state.AddAnimation(1, "gungrab", false, 2f);
	}
}
