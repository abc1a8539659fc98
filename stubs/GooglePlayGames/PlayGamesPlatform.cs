// Stand-in for Google Play Games for Unity (GooglePlayGames): a social platform whose sign-in succeeds, with saved games kept as files.
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : StandInSocialPlatform
    {
        static PlayGamesPlatform s_Instance;

        public static bool DebugLogEnabled { get; set; }

        readonly SavedGameClient m_SavedGame;

        PlayGamesPlatform(PlayGamesClientConfiguration configuration)
        {
            m_SavedGame = new SavedGameClient(this, configuration.SavedGamesEnabled);
        }

        public SavedGameClient SavedGame
        {
            get { return m_SavedGame; }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            // This stub replaces any instance that already exists. The plugin ignores a second
            // InitializeInstance call once an instance exists and logs a warning.
            s_Instance = new PlayGamesPlatform(configuration);
        }

        public static PlayGamesPlatform Activate()
        {
            if (s_Instance == null)
                s_Instance = new PlayGamesPlatform(new PlayGamesClientConfiguration());
            Social.Active = s_Instance;
            return s_Instance;
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        internal readonly bool SavedGamesEnabled;

        PlayGamesClientConfiguration(bool savedGamesEnabled)
        {
            SavedGamesEnabled = savedGamesEnabled;
        }

        public class Builder
        {
            bool m_SavedGames;

            public Builder EnableSavedGames()
            {
                m_SavedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(m_SavedGames);
            }
        }
    }
}

namespace GooglePlayGames.OurUtils
{
    public class PlayGamesHelperObject
    {
        // The plugin's game-thread queue: the action runs on the game thread at the start of the next frame.
        public static void RunOnGameThread(System.Action action)
        {
            BuiltinSystems.RunOnGameThread(action);
        }
    }
}
