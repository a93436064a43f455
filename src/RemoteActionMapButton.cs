/*
 * Keeps the map's remote-action button in step with the shared receiver. While enabled, it marks
 * the dialog as allowed and shows the button only while an action is active. Update refreshes the
 * countdown each frame, and Click asks the receiver to open the dialog.
 */
using System;
using UnityEngine;

class RemoteActionMapButton : MonoBehaviour
{
	private RemoteActionsReceiver rar = null;

	public GameObject button = null;
	public tk2dTextMesh timerText = null;

	void Awake()
	{
		// Cached in Awake because OnEnable, which runs after it, already uses the receiver.
		rar = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance;
	}

	void Start()
	{
	}

	void OnEnable()
	{
		rar.IsDialogCanBeShowed = true;
	}

	void OnDisable()
	{
		rar.IsDialogCanBeShowed = false;
	}

	void Update()
	{
		rar.IsDialogCanBeShowed = true;

		if (rar.IsActionActive() != button.activeSelf)
		{
			button.SetActive (rar.IsActionActive ());
		}

		double secondsLeft = rar.SecondsLeft;

		// Runs even while the button is hidden; the hour field counts the whole days too.
		TimeSpan timeSpan = TimeSpan.FromSeconds(secondsLeft);
		string countdown = string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);

		timerText.text = countdown;
	}

	void Click()
	{
		rar.OpenRemoteActionDialog();
	}
}
