/*
 * Real-time seconds, converted to game seconds by multiplying by timeKoefficient.
 */
using UnityEngine;

[System.Serializable]
public class RealTime
{
    public float seconds = 0f;
    public float gameTime { get { return seconds * BalanceSingleton<GameSettings>.instance.timeKoefficient; } }
};
