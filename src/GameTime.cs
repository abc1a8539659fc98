/*
 * Serializable game-time span in whole seconds, with comparisons and derived hours, minutes and
 * real-time seconds.
 */
using UnityEngine;

[System.Serializable]
public class GameTime
{
    public int seconds = 0;
    /// <summary>
    /// Integer division runs before conversion, so 5400 seconds gives 1 hour, not 1.5; minutes
    /// gives (5400 / 60) % 60 = 30.
    /// </summary>
    public float  hours     { get { return seconds / 3600; } }
    public float  minutes   { get { return ( seconds / 60 ) % 60; } }
    /// <summary>
    /// Divides by timeKoefficient, the inverse of RealTime.gameTime.
    /// </summary>
    public float  realTime { get { return seconds / BalanceSingleton<GameSettings>.instance.timeKoefficient; } }

    public static bool operator > ( GameTime x, GameTime y )
    {
        return x.seconds > y.seconds;
    }

    public static bool operator < ( GameTime x, GameTime y )
    {
        return x.seconds < y.seconds;
    }

    public static bool operator >= ( GameTime x, GameTime y )
    {
        return x.seconds >= y.seconds;
    }

    public static bool operator <= ( GameTime x, GameTime y )
    {
        return x.seconds <= y.seconds;
    }
};
