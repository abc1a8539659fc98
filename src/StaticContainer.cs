/*
 * Holds one global float, RunningTime, readable and writable from anywhere.
 */
using UnityEngine;

public class StaticContainer
{
	public static float RunningTime;
}
