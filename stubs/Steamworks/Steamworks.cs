// Stand-in for Steamworks.NET (namespace Steamworks) and its global SteamManager component: no Steam client behind it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool Running;

        /// <summary>
        /// Always succeeds here and only sets Running; Steamworks.NET's SteamAPI.Init returns false
        /// when no Steam client is running.
        /// </summary>
        public static bool Init()
        {
            Running = true;
            return true;
        }

        public static void Shutdown()
        {
            Running = false;
        }
    }

    public static class SteamUserStats
    {
        static bool s_StatsReceived;
        static readonly Dictionary<string, bool> s_Achievements = new Dictionary<string, bool>();

        /// <summary>
        /// Stats count as received at once; with Steamworks they arrive later through a
        /// UserStatsReceived_t callback.
        /// </summary>
        public static bool RequestCurrentStats()
        {
            s_StatsReceived = SteamAPI.Running;
            return s_StatsReceived;
        }

        public static bool StoreStats()
        {
            return SteamAPI.Running && s_StatsReceived;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return SteamAPI.Running && s_StatsReceived && s_Achievements.TryGetValue(pchName, out pbAchieved);
        }

        public static bool SetAchievement(string pchName)
        {
            if (!SteamAPI.Running || !s_StatsReceived)
                return false;
            s_Achievements[pchName] = true;
            return true;
        }

        public static bool ResetAllStats(bool bAchievementsToo)
        {
            if (!SteamAPI.Running)
                return false;
            if (bAchievementsToo)
                s_Achievements.Clear();
            s_StatsReceived = false;
            return true;
        }
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }

    public sealed class Callback<T>
    {
        readonly Action<T> m_Func;

        Callback(Action<T> func)
        {
            m_Func = func;
        }

        /// <summary>
        /// The handler is only stored and never called here, whereas Steamworks.NET registers it to
        /// run from SteamAPI.RunCallbacks.
        /// </summary>
        public static Callback<T> Create(Action<T> func)
        {
            return new Callback<T>(func);
        }
    }
}

public class SteamManager : MonoBehaviour
{
    static SteamManager s_Instance;

    public static bool Initialized
    {
        get { return s_Instance != null && Steamworks.SteamAPI.Running; }
    }

    void Awake()
    {
        if (s_Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        s_Instance = this;
        DontDestroyOnLoad(gameObject);
        Steamworks.SteamAPI.Init();
    }

    void OnDestroy()
    {
        if (s_Instance != this)
            return;
        s_Instance = null;
        Steamworks.SteamAPI.Shutdown();
    }
}
