/*
 * Options window: shows and stores music and sound volume, and opens a restart-all confirmation,
 * the credits window, a support mail and the social pages. Restart and credits hide this window
 * while their window is open. SubWindowClosed shows it again when that window reports it is
 * closed, through the wpc field those methods share. Volume changes go straight into the profile
 * options, which are saved whenever the window is disabled.
 */
using Common;
using Common.Marketing;
using Common.Statistic;
using Common.Social;
using Common.Social.Facebook;
using Common.Social.Twitter;
using UnityEngine;

internal class OptionsController : MainWindowScript {
	public tk2dTextMesh FbButtonText;
	public tk2dTextMesh TwButtonText;	
	public tk2dTextMesh idText;
	public tk2dUIScrollbar musicBar;
	public tk2dUIScrollbar soundBar;
	public tk2dTextMesh versionText;
	
	/// <summary>
	/// Holds the most recent sub-window; SubWindowClosed unsubscribes from whatever it holds when
	/// called.
	/// </summary>
	private WindowPanelController wpc;

	/// <summary>
	/// Must be called after the window is opened; the pause menu does this.
	/// </summary>
	public void Init() {
		Options curOptions = ProfileService.instance.options;
		musicBar.Value = curOptions.musicVolume;
		soundBar.Value = curOptions.soundVolume;

		// Free builds show the Mopub unit only when FakeBanner.TryShow returns false.
		if (!FakeBanner.TryShow()) {
		    if (BuildVersions.Instance.IsFree) {
		        Mopub.Instance.MopubUnits[Mopub.CbfreeId].TryToShow();
		    }		    
		}
		
		// Both labels are optional; they are filled only when assigned.
		if (idText != null) {
			idText.text = "id: " + SystemInfo.deviceUniqueIdentifier;
		}

		if (versionText != null) {
			versionText.text = BuildVersions.Instance.GetSetting("version");
		}

		FbButtonText.text = "Like";
		TwButtonText.text = "Tweet";
	}

	/// <summary>
	/// Written directly into the profile options; persisted when OnDisable saves.
	/// </summary>
	public void OnMusicScroll() {
		ProfileService.instance.options.musicVolume = musicBar.Value;
	}

	public void OnSoundScroll() {
		ProfileService.instance.options.soundVolume = soundBar.Value;
	}

	public void RestartButtonClick() {
		// If no window opens, this window stays visible and nothing is subscribed.
		wpc = WindowManager.instance.OpenWindow(WindowTypes.Dialog);
		if (wpc != null) {
			Dialog dialog = wpc.mainWindowScript as Dialog;
			if (dialog != null) {
				dialog.Init(CompleteRestart, null, DialogTextTypes.RestartAll);
			}
			// Subscribe before hiding, so the close notification can bring this window back.
			wpc.onChangeState += SubWindowClosed;
			gameObject.SetActive(false);
		}		
	}

	/// <summary>
	/// isOpened false means the sub-window closed; isShown is ignored.
	/// </summary>
	public void SubWindowClosed(bool isOpened, bool isShown) {
		if (!isOpened) {
			gameObject.SetActive(true);
			wpc.onChangeState -= SubWindowClosed;
		}
	}

	/// <summary>
	/// Dialog confirm callback. It restarts special offers and hard-resets the profile, closes this
	/// window, returns the map to its worlds view if a map exists, then deactivates and minimizes
	/// zoom.
	/// </summary>
	private void CompleteRestart() {
		SingletonMonoBehaviour<SpecialOfferController>.Instance.Restart();
		// Reset profile
		ProfileService.instance.HardReset();
		windowController.Close();

		var mapGo = GameService.instance.mainWorkflow.GetMap();
		if (mapGo != null) {
			var map = mapGo.GetComponent<Map>();
			map.FromLevelsToWorlds();
		}

		var zoomMechanics = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics;
		zoomMechanics.Active = false;
		zoomMechanics.Minimize();

	}

	public void SupportButtonClick() {
		if (!Utils.TryShowNoInternetDialog()) {
			WriteLetterToSupport();
		}
	}

	/// <summary>
	/// The subject is the localized subject, " v", the version setting, ".", the platform suffix
	/// and the device id, e.g. "&lt;subject&gt; v&lt;version&gt;. iOS Free Id: &lt;id&gt;". Build
	/// types not listed leave the suffix empty.
	/// </summary>
	public static void WriteLetterToSupport() {
		string platformSuffix = string.Empty;

		switch (BuildVersions.Instance.CurrentType) {
			case BuildVersions.Types.GoogleFree:
				platformSuffix = " Android Free";
				break;
			case BuildVersions.Types.GooglePaid:
				platformSuffix = " Android Full";
				break;
			case BuildVersions.Types.IosFree:
				platformSuffix = " iOS Free";
				break;
			case BuildVersions.Types.IosPaid:
				platformSuffix = " iOS Full";
				break;
			case BuildVersions.Types.AmazonFree:
				platformSuffix = " Amazon Free";
				break;
			case BuildVersions.Types.AmazonPaid:
				platformSuffix = " Amazon Full";
				break;
			case BuildVersions.Types.MacFree:
				platformSuffix = " MacOS Free";
				break;
			case BuildVersions.Types.MacPaid:
				platformSuffix = " MacOS Full";
				break;
			case BuildVersions.Types.WP8Paid:
				platformSuffix = " Windows Phone Full";
				break; 
			case BuildVersions.Types.WP8PaidBeta:
				platformSuffix = " Windows Phone Full";
				break;
			case BuildVersions.Types.WP8Free:
				platformSuffix = " Windows Phone Free";
				break;
			case BuildVersions.Types.WP8FreeBeta:
				platformSuffix = " Windows Phone Free";
				break; 
		}

		Utils.SendEmail("support@gamestudio.example",	
		                LanguageDispatcher.instance.GetString("SupportEmailSubject") + 
						" v" + BuildVersions.Instance.GetSetting("version") + "." + platformSuffix + " Id: " + SystemInfo.deviceUniqueIdentifier,
						LanguageDispatcher.instance.GetString("SupportEmailBody"));
	}

	/// <summary>
	/// The page opens only when online and GetMe(true) returns a user; otherwise nothing happens
	/// here.
	/// </summary>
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

	/// <summary>
	/// Login events from either network reset that network's button label.
	/// </summary>
	private void OnEnable() {
		Common.Social.Facebook.Events.PlayerLogined += PlayerLogin;
		Common.Social.Twitter.Events.PlayerLogined += PlayerLogin;
	}

	private void OnDisable() {
		Common.Social.Facebook.Events.PlayerLogined -= PlayerLogin;
		Common.Social.Twitter.Events.PlayerLogined -= PlayerLogin;

		// Also runs when a sub-window hides this one, so the profile is saved then too.
		SaveLoader.Save(false);
	}

	private void PlayerLogin(Common.Social.User player) {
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
	/// Empty recipient; only subject and body are filled.
	/// </summary>
	public void FriendButtonClick() {
		if (!Utils.TryShowNoInternetDialog()) {
		    Utils.SendEmail(string.Empty, LanguageDispatcher.instance.GetString("TellFriendEmailSubject"),
		                    LanguageDispatcher.instance.GetString("TellFriendEmailBody"));
		}        
	}

	/// <summary>
	/// The credits achievement is marked complete before the window opens; a missing achievement is
	/// skipped.
	/// </summary>
	public void CreditsButtonClick() {
		MyAchievement ach = Common.SingletonMonoBehaviour<MyAchievementSystem>.Instance.GetAchievement(AchievementTypes.WatchCredits);
		if (ach != null) {
			ach.Completed = true;
		}

		wpc = WindowManager.instance.OpenWindow(WindowTypes.Credits);
		if (wpc != null) {
			wpc.onChangeState += SubWindowClosed;
			gameObject.SetActive(false);
		}		
	}
		
}
