/*
 * Shows the offer button and its countdown while a special offer is active, reading state from the
 * SpecialOfferController singleton cached in Awake; being enabled marks the map as shown, which
 * lets the controller start pending offers.
 */
using Common;
using UnityEngine;
using System;

/// <summary>
/// Displays special offer button and its timer on map panel 
/// </summary>
public class SpecialOfferMapButton : MonoBehaviour
{
#region non serializable fields

	// Alias
	SpecialOfferController soc;

#endregion
	
#region serializable fields

	public GameObject button;
	
	public tk2dTextMesh timerText;

#endregion

#region private methods
	
	void Awake()
	{
		soc = Common.SingletonMonoBehaviour<SpecialOfferController>.Instance;
	}
	
	void Start()
	{
	}

	void OnEnable()
	{
		soc.IsOnMap = true;
	}

	void OnDisable()
	{
		soc.IsOnMap = false;
	}

	void OnApplicationPause(bool pause)
	{
		soc.ForceCorrectingSeconds();
	}

	/// <summary>
	/// Updating this instance.
	/// </summary>
	void Update()
	{
		if(soc.IsSpecialOfferActive() != button.activeSelf)
		{
			button.SetActive(soc.IsSpecialOfferActive());
		}

		
		double secondsLeft = soc.SecondsLeft;
		
		// Only hours, minutes and seconds are formatted, so 3725 s shows 01:02:05.
		TimeSpan ts = TimeSpan.FromSeconds(secondsLeft);
		string displayTime = string.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
		
		timerText.text = displayTime;
	}

	void Click()
	{
		soc.OpenSpecialOfferDialog();
	}
	
#endregion
}
