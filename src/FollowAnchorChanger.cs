using UnityEngine;

/// <summary>
/// Entering this animator state points the cutscene camera at anchor Index.
/// </summary>
public class FollowAnchorChanger : StateMachineBehaviour
{
    public int Index;

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        FollowAnchor.instance.Current(Index);
    }
}
