/*
 * Unlocks the basement through the RTS camera controller when it runs.
 */
using UnityEngine;

public class BasementUnlock : QuestAction
{
	public override void Run ()
	{
		RTSCameraController.instance.BasementUnlock();
	}
}
