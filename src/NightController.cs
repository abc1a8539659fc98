/*
 * Sets the animator's day flag from the game clock's hour every frame.
 */
using System;
using UnityEngine;

public class NightController : MonoBehaviour
{
	public Animator m_Animator;

	private void Update()
	{
		DateTime dateTime = BehaviourSingleton<TimeManager>.instance.DateTime;
		// With dawn 6 and sundown 20, hours 6 through 19 are day and hour 20 is night.
		bool isDay = dateTime.Hour >= BalanceSingleton<GameSettings>.instance.m_DawnHour && dateTime.Hour < BalanceSingleton<GameSettings>.instance.m_SundownHour;
		this.m_Animator.SetBool("day", isDay);
	}
}
