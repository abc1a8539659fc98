/*
 * Countdown that runs its action once when ticked down to zero; Stop zeroes it without running the
 * action.
 */
using UnityEngine;
using System;

public class GameTimer
{
    public bool isComplete
    {
        get{ return m_Time == 0f; }
    }

    public GameTimer( float time, Action timeoutAction )
    {
        m_Time   = time;
        m_Action = timeoutAction;
    }

    public void Stop()
    {
        m_Time   = 0f;
        m_Action = null;
    }

    public void Tick( float ticks )
    {
        // Subtracts at most the time left, so it lands on exactly zero: 1.5 left with a tick of 2
        // gives 0.
        m_Time -= Mathf.Min( ticks, m_Time );

        if( m_Time == 0f && m_Action != null )
        {
            m_Action();
            // Cleared after running, so further ticks on a finished timer do nothing.
            m_Action = null;
        }
    }

    private float  m_Time;
    private Action m_Action;
};
