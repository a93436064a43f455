/*
 * Keeps the game's own achievements in step with the platform's through Unity's Social API. Start
 * waits two seconds, activates Google Play Games on Google builds, waits one more second and then
 * authenticates. Platform achievements are loaded only after both a profile-loaded event and a
 * successful login have arrived, and whichever comes last starts the load.
 * ProcessLoadedAchievements then reports any local progress that is ahead of the platform's.
 * Separately, OnAchievementDone reports 100 percent as soon as an achievement is completed.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Common
{
    public class PlatformAchievements : MonoBehaviour
    {
        /// <summary>
        /// Set by the profile-loaded event; together with _logined it gates the achievements load.
        /// </summary>
        private bool _loaded = false;
        /// <summary>
        /// Holds the latest authentication result, so a later failed authentication clears it.
        /// </summary>
        private bool _logined = false;

        private IEnumerator Start()
        {
            yield return new WaitForSeconds(2);
            var bv = SingletonMonoBehaviour<BuildVersions>.Instance;
            if (bv.IsGoogle)
            {
                // Play Games debug logging is turned on only for cheat or debug builds.
                if (bv.IsCheatsEnabled || bv.IsDebug)
                    GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;

                GooglePlayGames.PlayGamesPlatform.Activate();
            }


            yield return new WaitForSeconds(1);
            // ProcessAuthentication receives the result through a callback.
            UnityEngine.Social.localUser.Authenticate(ProcessAuthentication);
        }

        private void OnEnable()
        {
            CommonEvents.AchievementDone += OnAchievementDone;
            CommonEvents.OnProfileLoaded += OnLoadProfile;
        }
        private void OnDisable()
        {
            CommonEvents.AchievementDone -= OnAchievementDone;
            CommonEvents.OnProfileLoaded -= OnLoadProfile;
        }

        private void OnLoadProfile()
        {
            _loaded = true;
            // _loaded was just set, so this waits only on login; ProcessAuthentication makes the
            // same check, so whichever callback comes second starts the load.
            if (_loaded && _logined)
                UnityEngine.Social.LoadAchievements(ProcessLoadedAchievements);
        }

        private void ProcessAuthentication(bool success)
        {
            _logined = success;
            if (success)
            {
                Debug.Log("Authenticated, checking achievements");
            }
            else
            {
                Debug.Log("Failed to authenticate");
            }

            if (_loaded && _logined)
                UnityEngine.Social.LoadAchievements(ProcessLoadedAchievements);
        }

        // This function gets called when the LoadAchievement call completes
        void ProcessLoadedAchievements(IAchievement[] achievements)
        {
            if (achievements.Length == 0)
                Debug.Log("Error: no achievements found");
            else
                Debug.Log("Got " + achievements.Length + " achievements");

            foreach (var myAch in SingletonMonoBehaviour<MyAchievementSystem>.Instance.Achievements)
            {
                if (string.IsNullOrEmpty(myAch.PlatformId))
                    continue; //Play services not support this achievement

                // Progress is a percentage in double arithmetic. A completed achievement counts as
                // 100; otherwise CurrentValue 4 of KeyValue 10 gives 40. A zero or negative value
                // on either side leaves 0.
                var achPercentCompleted = 0d;
                if (myAch.Completed)
                    achPercentCompleted = 100d;
                else if (myAch.KeyValue > 0 && myAch.CurrentValue > 0)
                    achPercentCompleted = 100.0d * myAch.CurrentValue / myAch.KeyValue;

                //Показывается только достижения выполнение которых засчитывается после выполнения всех
                //Для таких достижений прогресс вычисляется сложнее
                if (SingletonMonoBehaviour<BuildVersions>.Instance.IsGoogle && !myAch.Completed)
                    continue;

                var platformAch = achievements.FirstOrDefault(a => a.id == myAch.PlatformId);
                // Progress is reported only when the local percentage is ahead. With no platform
                // entry, any value above 0 is sent. With a platform entry at 25, a local 40 is
                // sent but a local 20 or 25 is not.
                if (platformAch == null && achPercentCompleted > 0 || (platformAch != null && achPercentCompleted > platformAch.percentCompleted))
                {
                    Debug.Log("report not reported completion of achievement " + myAch.Type);
                    UnityEngine.Social.ReportProgress(myAch.PlatformId, achPercentCompleted, (bool result) =>
                    {
                        if (result)
                            Debug.Log("Successfully reported achievement progress");
                        else
                            Debug.Log("Failed to report achievement");
                    });
                }
            }
        }

        private void OnAchievementDone(AchievementTypes type)
        {
            var myach = SingletonMonoBehaviour<MyAchievementSystem>.Instance.GetAchievement(type);
            if (myach == null || string.IsNullOrEmpty(myach.PlatformId))
                return;

            // Completion is reported at once at 100 percent. Achievements that are unknown or have
            // no PlatformId are skipped above.
            UnityEngine.Social.ReportProgress(myach.PlatformId, 100.0f, result =>
            {
                if (result)
                    Debug.Log("Successfully reported achievement progress");
                else
                    Debug.Log("Failed to report achievement");
            });
        }
    }
}
