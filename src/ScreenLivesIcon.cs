using UnityEngine;

/// <summary>
/// Lives HUD element: it shows one to three stars for the medal the current lives would earn and
/// opens the bank when clicked.
/// </summary>
internal class ScreenLivesIcon : BaseBehaviour
{
	public GameObject thirdStar;

	public GameObject secondStar;

	public GameObject firstStar;

	public void Click()
	{
		EventDispatcher.instance.FireEvent(EventTypes.UIButtonPressed);
		WindowPanelController topWindow = WindowManager.instance.TopWindow;
		// Opens the bank only when no other window is open.
		if (topWindow == null)
		{
			WindowPanelController windowPanelController = WindowManager.instance.OpenWindow(WindowTypes.Bank);
			BankController bankController = windowPanelController.mainWindowScript as BankController;
			bankController.Init(2);
		}
	}

	private LevelResult GetCurrentMedal()
	{
		LevelResult result = LevelResult.None;
		CurrentLevelData currentLevelData = ProfileService.instance.currentLevelData;
		if (currentLevelData == null)
		{
			// With no level data, the icon shows full stars.
			return LevelResult.Gold;
		}
		GameService instance = GameService.instance;
		NewLevelManager levelManager = instance.levelManager;
		MissionDescriptor missionDescriptor = levelManager.missionDescriptor;
		// 15 of 20 lives gives 0.75, which is then compared against the mission's gold and silver
		// thresholds.
		float num = (float)currentLevelData.lives / (float)missionDescriptor.livesCount;
		if (num >= missionDescriptor.goldMedalLivesCoefThresholt)
		{
			result = LevelResult.Gold;
		}
		else if (num >= missionDescriptor.silverMedalLivesCoefThresholt)
		{
			result = LevelResult.Silver;
		}
		else if (num > 0.001f)
		{
			result = LevelResult.Bronze;
		}
		return result;
	}

	private void UpdateStarsCount()
	{
		LevelResult currentMedal = this.GetCurrentMedal();
		bool flag = currentMedal == LevelResult.Gold;
		bool flag2 = currentMedal == LevelResult.Gold || currentMedal == LevelResult.Silver;
		bool flag3 = currentMedal == LevelResult.Gold || currentMedal == LevelResult.Silver || currentMedal == LevelResult.Bronze;
		if (this.thirdStar.activeSelf != flag)
		{
			this.thirdStar.SetActive(flag);
		}
		if (this.secondStar.activeSelf != flag2)
		{
			this.secondStar.SetActive(flag2);
		}
		if (this.firstStar.activeSelf != flag3)
		{
			this.firstStar.SetActive(flag3);
		}
	}

	private void Update()
	{
		this.UpdateStarsCount();
	}

	/// <summary>
	/// Moves the icon and its direct children, but not deeper descendants, onto a layer drawn by
	/// its own camera; Immersion moves them back to GUI.
	/// </summary>
	public void Emersion()
	{
		base.gameObject.layer = LayerMask.NameToLayer("BaseHeartsOwnCamera");
		foreach (object obj in base.transform)
		{
			Transform transform = (Transform)obj;
			transform.gameObject.layer = LayerMask.NameToLayer("BaseHeartsOwnCamera");
		}
	}

	public void Immersion()
	{
		base.gameObject.layer = LayerMask.NameToLayer("GUI");
		foreach (object obj in base.transform)
		{
			Transform transform = (Transform)obj;
			transform.gameObject.layer = LayerMask.NameToLayer("GUI");
		}
	}
}
