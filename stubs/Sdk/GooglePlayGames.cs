// Stand-in for Google Play Games for Unity (GooglePlayGames, GooglePlayGames.BasicApi) and Unity's
// social API (UnityEngine.Social, UnityEngine.SocialPlatforms): the members the game calls. Sign-in
// is local and always succeeds; achievement reports and the achievement and leaderboard screens are
// recorded in PlayGamesStandIn, logged and sent nowhere. Before a platform is activated, Social.Active is
// Unity's own local platform, whose screens do nothing. Answers come at once, in the calling frame.
using System;
using System.Collections.Generic;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        void Authenticate(Action<bool> callback);

        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }

        void ReportProgress(string achievementID, double progress, Action<bool> callback);

        void ShowAchievementsUI();

        void ShowLeaderboardUI();
    }

    /// <summary>
    /// Unity's default social platform where none is activated: a local user, no screens.
    /// </summary>
    public class Local : ISocialPlatform
    {
        private readonly LocalUser m_localUser = new LocalUser();

        public ILocalUser localUser
        {
            get { return m_localUser; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(m_localUser.authenticated);
            }
        }

        public void ShowAchievementsUI()
        {
        }

        public void ShowLeaderboardUI()
        {
        }

        private class LocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true);
                }
            }
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform s_active;

        public static ISocialPlatform Active
        {
            get
            {
                if (s_active == null)
                {
                    s_active = new Local();
                }
                return s_active;
            }
            set { s_active = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform s_instance;

        private readonly PlayGamesLocalUser m_localUser = new PlayGamesLocalUser();

        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled { get; set; }

        /// <summary>
        /// Makes the platform with this configuration; a second call keeps the first platform, as
        /// the plug-in does.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (s_instance == null)
            {
                s_instance = new PlayGamesPlatform();
            }
        }

        public static PlayGamesPlatform Activate()
        {
            InitializeInstance(new PlayGamesClientConfiguration());
            Social.Active = s_instance;
            return s_instance;
        }

        public ILocalUser localUser
        {
            get { return m_localUser; }
        }

        /// <summary>
        /// Records the report when signed in and answers true; without sign-in answers false, as
        /// the plug-in does.
        /// </summary>
        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            if (!m_localUser.authenticated)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }
            PlayGamesStandIn.ReportedAchievements.Add((achievementID, progress));
            Debug.Log("PlayGamesPlatform.ReportProgress " + achievementID + " " + progress);
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ShowAchievementsUI()
        {
            PlayGamesStandIn.ScreensShown.Add("achievements");
            Debug.Log("PlayGamesPlatform.ShowAchievementsUI");
        }

        public void ShowLeaderboardUI()
        {
            PlayGamesStandIn.ScreensShown.Add("leaderboards");
            Debug.Log("PlayGamesPlatform.ShowLeaderboardUI");
        }

        private class PlayGamesLocalUser : ILocalUser
        {
            public bool authenticated { get; private set; }

            /// <summary>
            /// Local sign-in: always succeeds.
            /// </summary>
            public void Authenticate(Action<bool> callback)
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true);
                }
            }
        }
    }

    /// <summary>
    /// The stand-in's records, for tests: no game code calls these.
    /// </summary>
    public static class PlayGamesStandIn
    {
        /// <summary>Every achievement report made while signed in: id and progress.</summary>
        public static readonly List<(string AchievementId, double Progress)> ReportedAchievements = new List<(string AchievementId, double Progress)>();

        /// <summary>The screens asked for, in order: "achievements" or "leaderboards".</summary>
        public static readonly List<string> ScreensShown = new List<string>();
    }
}
