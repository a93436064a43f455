/*
 * Shows one to three stars each frame from the share of lives left compared with the mission's
 * medal thresholds. A click opens the bank when no other window is open. Emersion and Immersion
 * move the icon and its direct children between two named render layers.
 */
using UnityEngine;

internal class ScreenLivesIcon : BaseBehaviour
{
	public GameObject thirdStar;

	public GameObject secondStar;

	public GameObject firstStar;

	public void Click()
	{
		EventDispatcher.instance.FireEvent(EventTypes.UIButtonPressed);
		WindowPanelController topWindow = WindowManager.instance.TopWindow;
		if (topWindow == null)
		{
			WindowPanelController windowPanelController = WindowManager.instance.OpenWindow(WindowTypes.Bank);
			BankController bankController = windowPanelController.mainWindowScript as BankController;
			bankController.Init(2);
		}
	}

	/// <summary>
	/// With 20 mission lives and 15 left, the share is 0.75 and is checked against the gold
	/// threshold, then the silver one. Any share above 0.001 earns bronze, and zero lives gives
	/// None, which shows no stars. Without level data the result is Gold.
	/// </summary>
	private LevelResult GetCurrentMedal()
	{
		LevelResult result = LevelResult.None;
		CurrentLevelData currentLevelData = ProfileService.instance.currentLevelData;
		if (currentLevelData == null)
		{
			return LevelResult.Gold;
		}
		MissionDescriptor missionDescriptor = GameService.instance.levelManager.missionDescriptor;
		float livesShare = (float)currentLevelData.lives / (float)missionDescriptor.livesCount;
		if (livesShare >= missionDescriptor.goldMedalLivesCoefThresholt)
		{
			result = LevelResult.Gold;
		}
		else if (livesShare >= missionDescriptor.silverMedalLivesCoefThresholt)
		{
			result = LevelResult.Silver;
		}
		else if (livesShare > 0.001f)
		{
			result = LevelResult.Bronze;
		}
		return result;
	}

	private void UpdateStarsCount()
	{
		LevelResult currentMedal = this.GetCurrentMedal();
		// The stars are cumulative: gold shows all three, silver two, bronze one.
		bool showThirdStar = currentMedal == LevelResult.Gold;
		bool showSecondStar = currentMedal == LevelResult.Gold || currentMedal == LevelResult.Silver;
		bool showFirstStar = currentMedal == LevelResult.Gold || currentMedal == LevelResult.Silver || currentMedal == LevelResult.Bronze;
		if (this.thirdStar.activeSelf != showThirdStar)
		{
			this.thirdStar.SetActive(showThirdStar);
		}
		if (this.secondStar.activeSelf != showSecondStar)
		{
			this.secondStar.SetActive(showSecondStar);
		}
		if (this.firstStar.activeSelf != showFirstStar)
		{
			this.firstStar.SetActive(showFirstStar);
		}
	}

	private void Update()
	{
		this.UpdateStarsCount();
	}

	public void Emersion()
	{
		base.gameObject.layer = LayerMask.NameToLayer("BaseHeartsOwnCamera");
		// Only direct children are moved; deeper descendants keep their layer.
		foreach (Transform child in base.transform)
		{
			child.gameObject.layer = LayerMask.NameToLayer("BaseHeartsOwnCamera");
		}
	}

	public void Immersion()
	{
		base.gameObject.layer = LayerMask.NameToLayer("GUI");
		foreach (Transform child in base.transform)
		{
			child.gameObject.layer = LayerMask.NameToLayer("GUI");
		}
	}
}
