/*
 * Sends statistic events to Flurry's Android plugin. The static Initialized flag makes the session
 * start only once, even when several of these components exist.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common.Statistic
{
    public class FlurryReporter : MonoBehaviour, IReporter
    {
        //просто чтобы не создавать FlurryReporter компонент нескольршь раз. Все равно FlurryAndroid глобальное
        public static bool Initialized = false;

        void Start()
        {
            if (Initialized)
                return;
            Debug.Log("initializing flurry android");

            var flurryApiKey = SingletonMonoBehaviour<BuildVersions>.Instance.GetSetting("FlurryApiKey");
            FlurryAndroid.onStartSession(flurryApiKey, false, false);

            Initialized = true;
        }

        public void ReportEvent(string eventName, Dictionary<string, object> param)
        {
            var dict = new Dictionary<string, string>();
            // Flurry takes string values only, so each value becomes its ToString() and null
            // becomes empty. For example, {"level": 3, "mode": null} becomes {"level": "3",
            // "mode": ""}.
            foreach (var pair in param)
            {
                var key = string.IsNullOrEmpty(pair.Key) ? string.Empty : pair.Key;
                var value = pair.Value == null ? string.Empty : pair.Value.ToString();
                dict[key] = value;
            }

            FlurryAndroid.logEvent(eventName, dict);
        }

        public static void LogError(string errorId, string message, string errorClass)
        {
            FlurryAndroid.onError(errorId, message, errorClass);
            // Null arguments are shown as empty in the local log line.
            Debug.Log(string.Format("FlurryLogError: {0}:\t{1}:\t{2}", errorId ?? string.Empty, message ?? string.Empty, errorClass ?? string.Empty));
        }
    }
}
