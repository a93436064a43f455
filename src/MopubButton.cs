/*
 * Turns a tk2dButton into a rewarded-video button. Clicks are redirected to show the Video unit's
 * interstitial, and the button is grayed and unclickable unless that ad is loaded. After a
 * successful show it grants the configured reward and forwards the button's original message to
 * its original target.
 */
using Common.Marketing;
using Common.Statistic;
using UnityEngine;

[RequireComponent(typeof(tk2dButton))]
public class MopubButton : MonoBehaviour
{
	tk2dButton _button;
	string _messageName = string.Empty;
	GameObject _targetObject;
	bool _clicked, _done;

	public int RewardAmount = 1;
	public MyAchievement.RewardType RewardType = MyAchievement.RewardType.Coins;
	public bool RewardOnce;

	void OnEnable()
	{
		Mopub.Instance.MopubUnits[Mopub.VideoId].OnStateChanged += OnStateChanged;
		MopubUnit.InterstitialViewed += OnInterstitialViewed;
	}
	void OnDisable()
	{
		// Skips unsubscribing once the Mopub singleton no longer exists.
		if (!Mopub.DoesInstanceExist())
			return;

		Mopub.Instance.MopubUnits[Mopub.VideoId].OnStateChanged -= OnStateChanged;
		MopubUnit.InterstitialViewed -= OnInterstitialViewed;
	}

	void OnInterstitialViewed(bool isShown)
	{
		if (isShown)
			OnSuccess();
		else
			OnFail();
	}

	void OnStateChanged(MopubUnit mp)
	{
		// The button is active only with a loaded ad and, when RewardOnce is set, only while no
		// reward has been given yet.
		var active = mp.State == MopubUnit.InterstitialState.Loaded && !_done;
		Utils.SetGrayscale(_button.renderer, !active, false, "tk2d/BlendVertexColor");
		collider.enabled = active;
	}

	/// <summary>
	/// Saves the button's original target and message, then points the button at this component's
	/// ShowMopubInterstitial.
	/// </summary>
	void Awake()
	{
		_button = GetComponent<tk2dButton>();
		_targetObject = _button.targetObject;
		_button.targetObject = gameObject;
		_messageName = _button.messageName;
		_button.messageName = "ShowMopubInterstitial";
	}

	void Start()
	{
		// Syncs the look with the current state, since no change event may follow.
		OnStateChanged(Mopub.Instance.MopubUnits[Mopub.VideoId]);
	}

	void ShowMopubInterstitial()
	{
		if (Mopub.Instance.MopubUnits[Mopub.VideoId].State != MopubUnit.InterstitialState.Loaded)
		{
			Debug.LogError("mopub interstitial not loaded but mopub button clicked");
			return;
		}

		_clicked = true;
		Mopub.Instance.MopubUnits[Mopub.VideoId].ShowInterstitial();
	}

	void OnFail()
	{
		_clicked = false;
	}

	void OnSuccess()
	{
		// InterstitialViewed is static and raised by every unit, so _clicked limits rewards to
		// shows started from this button.
		if (!_clicked)
			return;

		if (Utils.GetReward(RewardType, RewardAmount))
			ReportSystem.Instance.ReportEvent("rewardedForVideoInterstitial");

		if (_targetObject != null)
			_targetObject.SendMessage(_messageName);

		_clicked = false;
		if (RewardOnce)
			_done = true;
	}
}
