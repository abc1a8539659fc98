/*
 * On entering this animator state, asks SaveLoadController to load SceneId when it is non-empty,
 * and otherwise the scene of type SceneType.
 */
using UnityEngine;

public class AnimatorSceneLoader : StateMachineBehaviour
{
	public string SceneId;
    public ChapterSettings.SceneTypes SceneType;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (!string.IsNullOrEmpty(SceneId)) {
			SaveLoadController.instance.LoadSceneAsync(SceneId);
		} 
		else {
            SaveLoadController.instance.LoadSceneAsync(SceneType);
		}
	}
}
