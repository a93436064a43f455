// Stand-in for Google Play Games for Unity (GooglePlayGames.PlayGamesPlatform): a plain stand-in written for this project from its callers.
// Activate makes it UnityEngine.Social's platform; it never signs in: authentication, progress
// reports and achievement loads answer failure (no achievements).
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        readonly LocalUser user = new LocalUser();

        /// <summary>When set, the platform logs what it is asked.</summary>
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Activate()
        {
            if (instance == null) instance = new PlayGamesPlatform();
            UnityEngine.Social.Active = instance;
            Log("activated");
            return instance;
        }

        static void Log(string text) { if (DebugLogEnabled) Debug.Log("PlayGames: " + text); }

        public ILocalUser localUser { get { return user; } }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Log("not signed in, progress of " + achievementID + " not reported");
            if (callback != null) callback(false);
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            Log("not signed in, no achievements");
            if (callback != null) callback(new IAchievement[0]);
        }

        public void ShowAchievementsUI() { Log("not signed in, no achievements UI"); }

        class LocalUser : ILocalUser
        {
            public void Authenticate(Action<bool> callback)
            {
                Log("sign-in failed: no Google Play services on this machine");
                if (callback != null) callback(false);
            }
        }
    }
}
