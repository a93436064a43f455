/*
 * Creates one MopubUnit per ad placement (Video, Cbfree, Cheat, Payer) on child objects of the
 * singleton and keeps them in MopubUnits, keyed by placement name. Each unit gets its ad unit id
 * from the build settings. Once the device is online, it reports the app open to MoPub a single
 * time.
 */
using System.Collections.Generic;
using Common;
using Common.Marketing;
using UnityEngine;

namespace Common.Marketing
{
	internal class Mopub : SingletonMonoBehaviour<Mopub>
	{
		/// <summary>
		/// Each placement name serves as a child GameObject name, a MopubUnits key and the prefix
		/// of its build setting key.
		/// </summary>
		internal const string VideoId = "Video";
		internal const string CbfreeId = "Cbfree";
		internal const string CheatId = "Cheat";
		internal const string PayerId = "Payer";

		internal Dictionary<string, MopubUnit> MopubUnits;
		protected override void Awake()
		{
			// Allocated before the singleton check, so even an instance that returns early holds
			// an empty, non-null dictionary.
			MopubUnits = new Dictionary<string, MopubUnit>();
			base.Awake();
			if (Instance != this)
				return;

			var subs = new[]
			{
				VideoId, CbfreeId, CheatId, PayerId,
			};
			foreach (var sub in subs)
			{
				var go = new GameObject(sub);
				go.transform.parent = transform;
				DontDestroyOnLoad(go);

				var unit = go.AddComponent<MopubUnit>();
				// The setting key is the placement name plus "MopubId", for example "VideoMopubId"
				// for the Video unit.
				unit.Init(BuildVersions.Instance.GetSetting(sub + "MopubId"));

				MopubUnits[sub] = unit;
			}
		}
		void Start()
		{
			StartCoroutine(ReportAppOpen());
		}
		System.Collections.IEnumerator ReportAppOpen()
		{
			yield return null;
			// Polls every 20 seconds while offline; the report is sent once, after the first check
			// that finds a network.
			while (Application.internetReachability == NetworkReachability.NotReachable)
			{
				yield return new WaitForSeconds(20);
			}
			Debug.Log(" mopub ReportAppOpen");
            MoPubAndroid.reportApplicationOpen();
		}
	}
}
