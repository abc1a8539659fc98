/*
 * Drives a Spine skeleton's pose from a 0–1 fill value, in the editor as well as in play. It poses
 * the skeleton at time fill within the named animation.
 */
using UnityEngine;
using Spine;


[RequireComponent(typeof(SkeletonRenderer))]
[ExecuteInEditMode]
public class SpineGauge : MonoBehaviour {
	[Range(0f, 1f)]
	public float fill;

	[SpineAnimation("", "")]
	public string fillAnimationName;

	private Spine.Animation fillAnimation;
	private SkeletonRenderer skeletonRenderer;

	void Start () {
		skeletonRenderer = GetComponent<SkeletonRenderer>();
	}
	
	void Update () {
		Skeleton skeleton = skeletonRenderer.skeleton;
		if(skeleton == null) return;
		
		if (fillAnimation == null) {
			// Looked up lazily and cached; an unknown name is retried every frame and leaves the
			// pose unchanged.
			fillAnimation = skeleton.Data.FindAnimation(fillAnimationName);
			if(fillAnimation == null) return;
		}
		
		// Fill is used directly as the time in seconds, so for a 1 second animation a fill of 0.5
		// shows its midpoint.
		fillAnimation.Apply(skeleton, 0, fill, false, null);
		skeleton.Update(Time.deltaTime);
		skeleton.UpdateWorldTransform();
	}
}
