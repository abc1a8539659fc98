/*
 * Singleton game clock. It advances a DateTimeOffset by scaled frame time, counts days and raises
 * day start and day end events. Pausing and speed-up work through Time.timeScale. The clock ticks,
 * dayNow and day are saved and loaded through SaveLoadManager in a fixed order. Pauses nest: only
 * the first Pause(true) freezes time and only the matching last Pause(false) restores it. Each of
 * these changes is broadcast to NPCs, the player, camera, icons and doors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TimeManager : BehaviourSingleton<TimeManager>, SaveLoadHandler
{
    /// <summary>
    /// Time.timeScale used while speed-up is on.
    /// </summary>
    public  float   m_SpeedUpValue = 10f;

    void SaveLoadHandler.OnSave( Queue<object> data )
    {
        // The order must match OnLoad: ticks, dayNow, day.
        data.Enqueue( m_Clock.Ticks );
        data.Enqueue( dayNow );
        data.Enqueue( day );
    }

    void SaveLoadHandler.OnLoad( Queue<object> data )
    {
        m_Clock = new DateTimeOffset( (long) data.Dequeue(), new TimeSpan( 0 ) );
        dayNow = (bool) data.Dequeue();
        day = (int) data.Dequeue();
    }

    string SaveLoadHandler.HandlerID()
    {
        return SaveLoadManager.GetUID( gameObject );
    }

    private void Awake()
    {
        SaveLoadManager.Handle( this );
    }

    private void Start()
    {
        Time.timeScale = 1f;

        // Starts at the configured date and day start hour with day 0 and dayNow false, so the
        // first Update inside that hour begins day 1.
        m_Clock = new DateTimeOffset( 
            BalanceSingleton<GameSettings>.instance.m_StartYear, 
            BalanceSingleton<GameSettings>.instance.StartMonth, 
            BalanceSingleton<GameSettings>.instance.StartDay, 
            BalanceSingleton<GameSettings>.instance.m_DayStartHour, 
            0, 0, new TimeSpan( 0 ) );
    }
    
    public System.Action<int>   DayStartedEvent;
    public System.Action<int>   DayCompleteEvent;

    public DateTime     DateTime{ get { return m_Clock.DateTime; } }
    /// <summary>
    /// Seconds since midnight, for example 14:30:05 gives 50400 + 1800 + 5 = 52205.
    /// </summary>
    public int          seconds { get { return DateTime.Hour * 3600 + DateTime.Minute * 60 + DateTime.Second; } }

    public int          day     { get; private set; }

    public bool         dayNow  { get; private set; }

    public float        gameTimeDelta { get { return Time.deltaTime * BalanceSingleton<GameSettings>.instance.timeKoefficient; } }

    public bool         paused  { get { return m_PauseCount > 0; } }

    public void Pause( bool pause )
    {
        if( pause )
        {
            // Post-increment means only the 0-to-1 step saves the current scale and freezes time,
            // so an active speed-up comes back after the pause.
            if( m_PauseCount++ == 0 )
            {
                m_TempScale = Time.timeScale;
                Time.timeScale = 0f;
                TimePaused( paused );
            }
        }
        else
        if( ( --m_PauseCount ) == 0 )
        {
            // Only the call that brings the count back to zero restores the scale saved by the
            // first pause.
            Time.timeScale = m_TempScale;
            TimePaused( paused );
        }
    }

    public void SpeedUp( bool on )
    {
        // Ignored while paused, so speed-up cannot unfreeze time.
        if( m_PauseCount == 0 )
        {
            if( on ) Time.timeScale = m_SpeedUpValue;
            else Time.timeScale = 1f;
        }
    }

    public bool speedUp { get { return Time.timeScale > 1f; } }

    /// <summary>
    /// Day 1 maps to the start date and day 3 to two days later, always at the day start hour.
    /// </summary>
    public DateTime GetDate( int day )
    {
        return new DateTimeOffset( 
            BalanceSingleton<GameSettings>.instance.m_StartYear, 
            BalanceSingleton<GameSettings>.instance.StartMonth, 
            BalanceSingleton<GameSettings>.instance.StartDay, 
            BalanceSingleton<GameSettings>.instance.m_DayStartHour, 
            0, 0, new TimeSpan( 0 ) ).AddDays( day - 1 ).DateTime;
    }

    void Update()
    {
        if( m_PauseCount == 0 )
        {
            // Adds real frame time times timeKoefficient in 100 ns ticks; deltaTime already
            // includes timeScale, so 0.02 s at a factor of 60 adds 1.2 game seconds, and speed-up
            // multiplies that.
            m_Clock = m_Clock.AddTicks( (long) ( Time.deltaTime * BalanceSingleton<GameSettings>.instance.timeKoefficient * 10000000 ) );
            if( !dayNow )
            {
                // Only the hour is compared, so the day starts in the first frame inside the start
                // hour; dayNow stops it firing again within that hour.
                if( DateTime.Hour == BalanceSingleton<GameSettings>.instance.m_DayStartHour )
                {
                    day++;
                    dayNow = true;
                    if( DayStartedEvent != null )
                    {
                        DayStartedEvent( day );
                    }
                }
            }

            if( dayNow )
            {
                // Ends the day in the first frame inside the end hour; clearing dayNow lets the
                // next start hour begin a new day.
                if( DateTime.Hour == BalanceSingleton<GameSettings>.instance.m_DayEndHour )
                {
                    dayNow = false;
                    if( DayCompleteEvent != null )
                    {
                        DayCompleteEvent( day );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends the pause state to every NPC, the player, camera, icons layer and every apartment
    /// door.
    /// </summary>
    void TimePaused( bool paused )
    {
        foreach( var npc in Npc.GetAllNpcs() )
        {
            npc.OnTimePaused(paused);
        }

        Player.instance.OnTimePaused(paused);

        RTSCameraController.instance.OnTimePaused(paused);
        IconsLayer.instance.OnTimePaused(paused);

		foreach( var apartment in Apartment.GetAllApartments() ) 
		{
			foreach( Door d in apartment.Doors )
			{
                d.OnTimePaused(paused);
			}
		}
    }

    int         m_PauseCount;
    float       m_TempScale;

    DateTimeOffset   m_Clock;
}
