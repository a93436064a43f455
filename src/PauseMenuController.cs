/*
 * In-level pause window: shows and stores volume, and leads to main menu, restart or map through a
 * confirmation dialog. It also opens options, shops and social pages. Each navigation button
 * closes this window first and passes only a confirm callback to the dialog, which clears the
 * current level data before switching the workflow. The shop buttons instead hide this window and
 * bring it back through SubWindowClosed, using the shared newWindowController field. The profile
 * is saved whenever the window is disabled.
 */
using Common.Marketing;
using Common.Social;
using Common.Statistic;
using UnityEngine;

using User = Common.Social.User;
using TWManager = Common.Social.Twitter.TWManager;
using Events = Common.Social.Twitter.Events;
using FBManager = Common.Social.Facebook.FBManager;

internal class PauseMenuController : MainWindowScript {
	public tk2dTextMesh worldTitle;
	public tk2dTextMesh missionTitle;

	public string restartQuestion;
	public string quitQuestion;

	public tk2dButton closeButton;
	public string missionText;

	public tk2dUIScrollbar musicBar;
	public tk2dUIScrollbar soundBar;

	/// <summary>
	/// Last shop window opened; SubWindowClosed unsubscribes from it.
	/// </summary>
	private WindowPanelController newWindowController;
	
	public tk2dTextMesh FbButtonText;
	public tk2dTextMesh TwButtonText;
	
	public void Init() {
		musicBar.Value = ProfileService.instance.options.musicVolume;
		soundBar.Value = ProfileService.instance.options.soundVolume;

		tk2dSpriteExtends.Blick(closeButton);

		FbButtonText.text = "Like";
		TwButtonText.text = "Tweet";
	}

	public void OnMusicScroll() {
		ProfileService.instance.options.musicVolume = musicBar.Value;
	}

	public void OnSoundScroll() {
		ProfileService.instance.options.soundVolume = soundBar.Value;
	}

	/// <summary>
	/// This window closes before the dialog opens; no cancel action is passed.
	/// </summary>
	public void MainMenuButtonClick() {
		windowController.Close();
		WindowPanelController wpc = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
		if (wpc) {
			Dialog dialog = wpc.mainWindowScript as Dialog;
			if (dialog != null) {
				dialog.Init(CompleteMainMenu, null, DialogTextTypes.Quit);
			}
		}
	}

	private void CompleteMainMenu() {
		// Level data is cleared before leaving the level.
		ProfileService.instance.currentLevelData = null;
		GameService.instance.mainWorkflow.FromLevelToMainMenu();
	}
	
	public void RestartButtonClick() {
		windowController.Close();
		WindowPanelController wpc = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
		if (wpc) {
			Dialog dialog = wpc.mainWindowScript as Dialog;
			if (dialog != null) {
				dialog.Init(CompleteRestart, null, DialogTextTypes.Restart);
			}
		}
	}

	private void CompleteRestart() {
		ProfileService.instance.currentLevelData = null;
		GameService.instance.mainWorkflow.RestartLevel();
	}

	/// <summary>
	/// Reuses the Quit dialog text, like the main menu button.
	/// </summary>
	public void MapButtonClick() {
		windowController.Close();
		WindowPanelController wpc = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
		if (wpc) {
			Dialog dialog = wpc.mainWindowScript as Dialog;
			if (dialog != null) {
				dialog.Init(CompleteMap, null, DialogTextTypes.Quit);
			}
		}
	}

	private void CompleteMap() {
		ProfileService.instance.currentLevelData = null;
		GameService.instance.mainWorkflow.FromLevelToMap();
	}

	/// <summary>
	/// Opens options without hiding this window or waiting for it to close.
	/// </summary>
	public void OptionsButtonClick() {
		WindowPanelController wpc = WindowManager.instance.OpenWindow(WindowTypes.Options);
		if (wpc) {
			OptionsController op = wpc.mainWindowScript as OptionsController;
			if (op != null) {
				op.Init();
			}
		}
	}
	
	public void TwitterButtonClick() {
		TWManager twManager = TWManager.Instance;
		if (!Utils.TryShowNoInternetDialog()) {
			if (twManager.GetMe(true) != null) {
				Application.OpenURL(twManager.GroupUrl);
			}
		}
	}
	
	public void FacebookButtonClick() {
		FBManager fbManager = FBManager.Instance;
		if (!Utils.TryShowNoInternetDialog()) {
			if (fbManager.GetMe(true) != null) {
				Application.OpenURL(fbManager.GroupUrl);
			}
		}
	}

	private void OnEnable() {
		Common.Social.Facebook.Events.PlayerLogined += PlayerLogin;
		Events.PlayerLogined += PlayerLogin;

		// Blinks again on re-enable only if the blink controller component is present.
		if (closeButton.gameObject.GetComponent<IWBlickController>() != null) {
			tk2dSpriteExtends.Blick(closeButton);
		}
	}

	private void OnDisable() {
		Common.Social.Facebook.Events.PlayerLogined -= PlayerLogin;
		Events.PlayerLogined -= PlayerLogin;

		SaveLoader.Save(false);
	}

	private void PlayerLogin(User player) {
		if (player == null) {
		    return;
		}

		if (player.Network == NetworkType.Facebook) {
			FbButtonText.text = "Like";
		}
		else if (player.Network == NetworkType.Twitter) {
			TwButtonText.text = "Tweet";
		}
	}

	/// <summary>
	/// Same flow as MagicButtonClick with a different window type; both overwrite
	/// newWindowController.
	/// </summary>
	public void ShopButtonClick() {
		newWindowController = WindowManager.instance.OpenWindow(WindowTypes.UpgradesShop);
		if (newWindowController) {
			Shop shop = newWindowController.mainWindowScript as Shop;
			if (shop != null) {
				shop.Init();
			}
			newWindowController.onChangeState += SubWindowClosed;
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// isOpened false means the shop closed; this window reappears and stops listening.
	/// </summary>
	public void SubWindowClosed(bool isOpened, bool isShown) {
		if (!isOpened) {
			gameObject.SetActive(true);
			newWindowController.onChangeState -= SubWindowClosed;
		}
	}

	public void MagicButtonClick() {
		newWindowController = WindowManager.instance.OpenWindow(WindowTypes.MagicShop);
		if (newWindowController) {
			Shop shop = newWindowController.mainWindowScript as Shop;
			if (shop != null) {
				shop.Init();
			}
			newWindowController.onChangeState += SubWindowClosed;
			gameObject.SetActive(false);
		}
	}
}
