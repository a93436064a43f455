/*
 * Serialized rate-prompt state kept in the profile. TryShowRateme decides after a level whether to
 * open a rate window: Apple and Windows Phone builds get the RateMe window, others the like
 * dialog. The decision depends on the stop flag, the first mission_03 finish, connectivity and a
 * gold-level counter that IncGoldLevelsCount raises.
 */
using System.Runtime.Serialization;
using Common;
using Common.Marketing;
using Common.Social;
using UnityEngine;

[System.Serializable]
[DataContract]
public class RateMeData {
	[DataMember]
	public bool stop;
	[DataMember]
	public bool started;
	[DataMember]
	public int mark;

	[DataMember]
	public int skipLevels;

	[DataMember]
	public int goldLevelsCount;
	
	public void IncGoldLevelsCount() {
		goldLevelsCount++;
	}
	
	/// <summary>
	/// Checks in order: stopped, first-time start on mission_03, connectivity, then a gold result
	/// with at least two counted gold levels.
	/// </summary>
	public bool TryShowRateme(CurrentLevelData data) {
		if (stop) {
			return false;
		}
		
		// The flow starts at the first mission_03 finish; a result below Gold there returns false,
		// but the flow stays started.
		if (!started && data.MissionName == "mission_03") {
		    started = true;
            if (data.result < LevelResult.Gold) {
                return false;
            }
		}

		if (Application.internetReachability == NetworkReachability.NotReachable) {
            return false;
		}

		if (started) {
			if (data.result == LevelResult.Gold) {
				// With the count at 2 and a gold result, a window opens and the count drops to 0,
				// so two more counted gold levels are needed.
				if (goldLevelsCount >= 2) {

						if (BuildVersions.Instance.IsApple || BuildVersions.Instance.IsWP8) {

							RateMe rc = WindowManager.instance.OpenWindow(WindowTypes.RateMe).mainWindowScript as RateMe;
							rc.Level = data.MissionName;
							rc.result = data.result;
							rc.SetResultText();
						} else {
							LikeDialogWindow wc = WindowManager.instance.OpenWindow(WindowTypes.LikeDialogWindow).mainWindowScript as LikeDialogWindow;
							wc.Init();
							wc.Level = data.MissionName;
							wc.result = data.result;
						}

					SingletonMonoBehaviour<SpecialOfferLogic>.Instance.PutAsideBeginnersPack();

					goldLevelsCount = 0;
					
					return true;
				}
			}
		}
		
		return false;
		
	}

	public void Stop() {
		stop = true;
	}
	
	/// <summary>
	/// Clears the stop flag and gold count; started and skipLevels keep their values.
	/// </summary>
	public void ResetRatemeData() {
		stop = false;
		goldLevelsCount = 0;
	}
	
	public void SetSkip(int count) {
		skipLevels = count;
	}
	
}
