// Stand-in for the Unity social API (UnityEngine.Social, UnityEngine.SocialPlatforms): sign-in succeeds, reported progress is recorded.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        static ISocialPlatform s_Active;

        public static ISocialPlatform Active
        {
            get { return s_Active ?? (s_Active = new StandInSocialPlatform()); }
            set { s_Active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }

    public class StandInLocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }

        public void Authenticate(Action<bool> callback)
        {
            // Sign-in succeeds at once here, with no dialog, while the platform's real sign-in can
            // fail or finish later.
            authenticated = true;
            if (callback != null)
                callback(true);
        }
    }

    // The platform Social.Active holds until another is set. Every report accepted from a signed-in user, on this or a
    // derived platform, is appended to ReportedProgress (achievement id, progress) in the order it came.
    public class StandInSocialPlatform : ISocialPlatform
    {
        public static readonly List<KeyValuePair<string, double>> ReportedProgress = new List<KeyValuePair<string, double>>();

        readonly StandInLocalUser m_LocalUser = new StandInLocalUser();

        public ILocalUser localUser
        {
            get { return m_LocalUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool accepted = m_LocalUser.authenticated && !string.IsNullOrEmpty(achievementID);
            if (accepted)
                ReportedProgress.Add(new KeyValuePair<string, double>(achievementID, progress));
            if (callback != null)
                callback(accepted);
        }

        public void ShowAchievementsUI()
        {
            // Only a log line is written here, while the real call opens the platform's
            // achievements screen.
            Debug.Log("Social: achievements UI (" + ReportedProgress.Count + " reports)");
        }
    }
}
