/*
 * Rate prompt window. Its three buttons each report an event with the click, level and result,
 * close the window, and tell the profile's rate data to skip or stop. Any close of the window
 * sends the workflow to the map with levels.
 */
using UnityEngine;
using Common;
using Common.Marketing;
using Common.Statistic;
using Common.Social;

internal class RateMe : MainWindowScript {
	public GameObject GoldText;
	public GameObject SilverText;
	public string Level = string.Empty;
	/// <summary>
	/// Chosen by SetResultText: Gold shows GoldText, any other result shows SilverText.
	/// </summary>
	public LevelResult result = LevelResult.Gold;
	/// <summary>
	/// Passed to SetSkip when the player picks Later.
	/// </summary>
	public int SkipLevelsAfterLate = 2;

	public void SetResultText() {
		if (result == LevelResult.Gold) {
			if (GoldText != null) {
				GoldText.SetActive(true);
			}
			if (SilverText != null) {
				SilverText.SetActive(false);
			}
		} else {
			if (GoldText != null) {
				GoldText.SetActive(false);
			}
			if (SilverText != null) {
				SilverText.SetActive(true);
			}
		}
	}

	public void LaterButtonClick() {
		SingletonMonoBehaviour<ReportSystem>.Instance.ReportEvent("rateMeIosResult", new System.Collections.Generic.Dictionary<string, object>() { 
				{"click", "Later"}, {"level", Level}, {"result", result}
        });
		windowController.Close();
		// Stores the skip count after closing.
		ProfileService.instance.rateMeData.SetSkip(SkipLevelsAfterLate);
	}

	public void NoButtonClick() {
		SingletonMonoBehaviour<ReportSystem>.Instance.ReportEvent("rateMeIosResult", new System.Collections.Generic.Dictionary<string, object>() { 
				{"click", "never"}, {"level", Level}, {"result", result}
		});
		windowController.Close();
		ProfileService.instance.rateMeData.Stop();
	}

	public void YesButtonClick() {
		SingletonMonoBehaviour<ReportSystem>.Instance.ReportEvent("rateMeIosResult", new System.Collections.Generic.Dictionary<string, object>() { 
			{"click", "yes"}, {"level", Level}, {"result", result}
		});
		Application.OpenURL(BuildVersions.Instance.GetSetting("RateMeUrl"));
		windowController.Close();
		ProfileService.instance.rateMeData.Stop();
	}

	/// <summary>
	/// Runs on every state change; any close, whichever button caused it, moves to the map with
	/// levels.
	/// </summary>
	protected override void OnChangeStateHandler(bool isOpened, bool isShown) {
		base.OnChangeStateHandler(isOpened, isShown);

		if (!isOpened) {
			GameService.instance.mainWorkflow.FromLevelToMapWithLevels();
		}
	}	
}
