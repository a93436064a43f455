/*
 * Sends each reported event to Parse analytics, converting every parameter value to text first.
 */
using System.Collections.Generic;
using Parse;
using UnityEngine;

namespace Common.Statistic
{
    public class ParseStatistic : MonoBehaviour, IReporter
    {
        void Awake()
        {
        }

        public void ReportEvent(string eventName, Dictionary<string, object> param)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            foreach (var pair in param)
            {
                var key = string.IsNullOrEmpty(pair.Key) ? string.Empty : pair.Key;
                // Null values become empty strings so the analytics call receives a string for
                // every key.
                var val = pair.Value == null ? string.Empty : pair.Value.ToString();
                dict[key] = val;
            }

            ParseAnalytics.TrackEventAsync(eventName, dict);
        }
    }
}
