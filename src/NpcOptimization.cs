/*
 * Reduces per-frame Spine work for one Npc. It stops applying animation state while the Npc is off
 * camera and stops all skeleton updates while game time is paused. The Spine pause fields are
 * treated as counters that are raised and lowered by one, so each pause added here is later
 * removed by the opposite call.
 */
using Spine.Unity;
using UnityEngine;

public class NpcOptimization {
	private Npc m_Npc;
	private Renderer m_Renderer;
	private SkeletonRenderer m_SkeletonRenderer;
	private SkeletonAnimation m_SkeletonAnimation;

	private bool m_UpdateActive = true;
	
	public NpcOptimization(Npc npc) {
		m_Npc = npc;
		// OnEnable looks up the child components, so they are available from construction on.
		OnEnable();
	}

	public void OnEnable() {
		m_Renderer = m_Npc.GetComponentInChildren<Renderer>();
		m_SkeletonRenderer = m_Npc.GetComponentInChildren<SkeletonRenderer>();
		m_SkeletonAnimation = m_Npc.GetComponentInChildren<SkeletonAnimation>();

		// Forces the visible state and runs one animation Update and renderer LateUpdate, so the
		// current pose is drawn at once rather than after the next visibility check.
		UpdateVisability(true);
		if (m_SkeletonAnimation)
			m_SkeletonAnimation.Update();
		if (m_SkeletonRenderer)
			m_SkeletonRenderer.LateUpdate();
	}
	
	public void Update() {
		if (!m_UpdateActive)
			return;
		
		// Skipped while time is paused, so visibility changes during a pause do not alter the
		// counters.
		UpdateVisability(m_Npc.IsVisibleByCamera());
	}
	
	private void UpdateVisability(bool visible) {
		// Changes the counters only when visibility disagrees with the current state. For example,
		// visible false with pauseApplyState 0 adds 1; a second false call then sees 1, finds no
		// mismatch and does nothing.
		if (m_SkeletonAnimation && visible != (m_SkeletonAnimation.pauseApplyState == 0)) {
			var add = visible ? -1 : 1;

			m_SkeletonAnimation.pauseApplyState += add;
			if (m_SkeletonRenderer)
				m_SkeletonRenderer.pauseUpdate += add;
		}
	}
	
	public void OnTimePaused(bool paused) {
		// Each call shifts the counters by one without checking the current state, so paused and
		// unpaused calls must come in matching pairs for the counters to return to their earlier
		// values.
		var add = paused ? 1 : -1;

		m_UpdateActive = !paused;
		
		if (m_SkeletonAnimation)
			m_SkeletonAnimation.pauseUpdate += add;
		if (m_SkeletonRenderer)
			m_SkeletonRenderer.pauseUpdate += add;

		// The AnimationProxy is disabled as well, so it does not change the skeleton's animation
		// or timeScale during the pause.
		var animationProxy = m_Npc.GetComponentInChildren<AnimationProxy>();
		if (animationProxy)
			animationProxy.enabled = !paused;
	}

	public bool IsUpdateActive() {
		return m_UpdateActive;
	}
}
