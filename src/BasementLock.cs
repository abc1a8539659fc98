/*
 * Locks the basement through the RTS camera controller when it runs.
 */
using UnityEngine;

public class BasementLock : QuestAction
{
	public override void Run ()
	{
		RTSCameraController.instance.BasementLock();
	}
}
