/*
 * Sends each statistic event to every IReporter found on the Reporters transforms when Start runs.
 * Before Start the list is empty and nothing is sent. Debug and cheat builds drop all events.
 * Common statistics from the profile are merged into the caller's dictionary itself, and that same
 * instance goes to each reporter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Common.Statistic
{
    public class ReportSystem : SingletonMonoBehaviour<ReportSystem>
    {
        public Transform[] Reporters;
        private readonly List<IReporter> _reporters = new List<IReporter>();

        void Start()
        {
            _reporters.Clear();
            foreach (var tr in Reporters)
            {
                // Transforms without an IReporter component are skipped.
                var r = tr.GetComponent(typeof(IReporter)) as IReporter;
                if (r != null)
                    _reporters.Add(r);
            }
        }

        void Update()
        {
        }


        public void ReportEvent(string eventName)
        {
            ReportEvent(eventName, new Dictionary<string, object>());
        }


        public void ReportEvent(string eventName, Dictionary<string, object> param)
        {
            if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug || SingletonMonoBehaviour<BuildVersions>.Instance.IsCheatsEnabled)
                return;

            var common = ProfileService.instance.StatData.GetCommonStatistic();
            foreach (var item in common)
            {
                // On a key clash the caller's value is kept and the clash is logged as an error.
                if (param.ContainsKey(item.Key))
                    Debug.LogError("statistic parameter conflict. Param: " + item.Key);
                else
                    param[item.Key] = item.Value;
            }


            if (SingletonMonoBehaviour<BuildVersions>.Instance.IsDebug)
                Debug.Log("send statistic event: " + eventName);
            foreach (var r in _reporters)
                r.ReportEvent(eventName, param);
        }
    }
}
