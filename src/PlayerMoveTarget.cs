/*
 * Subclass of BaseBehaviour whose click override ignores the clicked position entirely.
 */
using UnityEngine;

public class PlayerMoveTarget : BaseBehaviour {
	protected override void OnClick(Vector3 pos)
	{
	}
}
