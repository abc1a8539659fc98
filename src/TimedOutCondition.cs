/*
 * Once activated, counts m_Time down in game time and reports the remaining and total seconds
 * through Tick. It completes once the counter runs out.
 */
using UnityEngine;
using System.Collections.Generic;
using FullSerializer;

public class TimedOutCondition : QuestCondition
{
	public GameTime	m_Time = new GameTime();
	public bool		ShowTime = true;

	public event System.Action<float, float> Tick;
	
	private float m_Counter;
	
	public override void OnActivated()
	{
		m_Counter = m_Time.seconds;
	}

	/// <summary>
	/// A reset drops all Tick listeners.
	/// </summary>
	protected override void OnReset()
	{
		Tick = null;
	}
	
	public override void Update()
	{
		// Completion comes on the Update after the counter reaches zero or below, and complete
		// stops it firing twice. For example, 5 seconds with 2-second steps goes 5, 3, 1, -1, then
		// completes on the next Update.
		if(m_Counter > 0)
		{
			m_Counter -= BehaviourSingleton<TimeManager>.instance.gameTimeDelta;
			
			if(Tick != null)
				Tick(m_Counter, m_Time.seconds);
		}
		else if(!complete)
		{
			Tick = null;
			complete = true;
			OnComplete();
		}
	}
	
	/// <summary>
	/// The remaining seconds are saved, so a loaded timer resumes where it stopped.
	/// </summary>
	public override void OnSave (Queue<object> data)
	{
		base.OnSave (data);
		data.Enqueue(m_Counter);
	}
	
	public override void OnLoad (Queue<object> data)
	{
		base.OnLoad (data);
		m_Counter = (float)data.Dequeue();
	}
}
