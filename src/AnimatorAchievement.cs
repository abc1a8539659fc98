/*
 * When the animator enters this state, it unlocks AchievementId. If OverriddenIds has entries, it
 * unlocks the id at the current game mode's index instead.
 */
using UnityEngine;

public class AnimatorAchievement : StateMachineBehaviour {
	public string AchievementId;
	public string[] OverriddenIds;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (OverriddenIds == null || OverriddenIds.Length == 0) {
			ServicesController.UnlockAchievement(AchievementId);
		}
		else {
			ServicesController.UnlockAchievement(OverriddenIds[BalanceSingleton<GameSettings>.instance.CURRENT_MODE]);
		}
	}
}
