/*
 * Each frame, mirrors the Animator's current state on layer 0 onto the Spine SkeletonAnimation on
 * the same object. It looks for the skeleton animation whose Animator state name matches and makes
 * it the playing animation. It then copies the state's playback speed into the skeleton's
 * timeScale. Start must have cached both components before Update runs.
 */
using Spine.Unity;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Этот класс копирует Spine.AnimationState на SkeletonAnimation из Animator
/// </summary>
public class AnimationProxy : MonoBehaviour {
	private Animator m_Animator;
	private SkeletonAnimation m_Skeleton;

	/// <summary>
	/// Maps a Spine animation name to the Animator state name when the two differ; names not listed
	/// are used unchanged.
	/// </summary>
	private static readonly Dictionary<string, string> AnimationNameMap = new Dictionary<string, string> {
		{ "clean_gun", "clean_gun_stand" }
	};

	// Use this for initialization
	private void Start() {
		m_Animator = GetComponent<Animator>();
		m_Skeleton = GetComponent<SkeletonAnimation>();
	}

	// Update is called once per frame
	private void Update() {
		var layerIdx = 0;
		// While a transition is in progress, the skeleton keeps its previous animation and speed
		// until the Animator settles on a state.
		if (m_Animator.IsInTransition(layerIdx))
			return;

		var animations = m_Skeleton.skeleton.Data.Animations;
		for (var i = 0; i < animations.Count; i++) {
			var state = animations.Items[i];
			var stateName = AnimationNameMap.ContainsKey(state.name)
				? AnimationNameMap[state.name]
				: state.name;

			if (m_Animator.GetCurrentAnimatorStateInfo(layerIdx).IsName(stateName)) {
				// Compares the Spine name, not the mapped state name, so "clean_gun" is assigned
				// when the Animator is in "clean_gun_stand".
				if (!state.name.Equals(m_Skeleton.AnimationName)) {
					m_Skeleton.AnimationName = state.name;
				}
				// For example, a state speed of 1 with a speedMultiplier of 0.5 gives a timeScale
				// of 0.5.
				m_Skeleton.timeScale = m_Animator.GetCurrentAnimatorStateInfo(layerIdx).speed *
				                       m_Animator.GetCurrentAnimatorStateInfo(layerIdx).speedMultiplier;
			}
		}
	}
}
