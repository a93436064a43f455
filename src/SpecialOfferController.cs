/*
 * Runs one timed special offer at a time and keeps it across app launches through PlayerPrefs.
 * RequestSpecialOffer holds a pending type, and each Update starts it only while IsOnMap is set.
 * Starting builds the descriptor, stores the completion time as text and flags the dialog to open
 * once no window is on top. Update counts secondsLeft down by frame time and ends the offer when
 * it runs out, adding its name to a passed history and stamping the end time. OnEnable restores
 * saved fields and resumes or ends a stored offer; OnDisable and quit save them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// App life consistent special offer controller.
/// </summary>
class SpecialOfferController : Common.SingletonMonoBehaviour<SpecialOfferController>
{
	#region serializable fields

	public string backInTheGameNotificationTitle = "Special offer";

	public string backInTheGameNotificationBody = "Get back in the game for special offer!";

	#endregion

	#region non serializable fields

	/// <summary>
	/// Type of the running offer; it is Undefined between offers and is the name added to the
	/// history when the offer ends.
	/// </summary>
	SpecialOfferType offerType = SpecialOfferType.Undefined;
	
	/// <summary>
	/// Pending request waiting for the map; persisted as its int value, with -1 meaning none.
	/// </summary>
	SpecialOfferType requestedOfferType = SpecialOfferType.Undefined;

	// Descriptor of current special offer
	SpecialOfferDescriptor descriptor;

	// Seconds left before special offer is going to be ended
	double secondsLeft;

	// Each special offer should be shown only once.
	// When player see offer dialog the special offer type is added to passedOffersHistory.
	List<string> passedOffersHistory = new List<string>();

	// Date when the last special offer was passed.
	string lastPassedOfferDate = string.Empty;

	// This flag is overrided every time app is launched.
	bool offerDialogRequested = false;

	// PlayerPrefs keys
	public static string COMPLETION_TIME_KEY = "SpecialOfferCompletionTime";
	/// <summary>
	/// Holds the running offer's type as an int; EndCurrentSpecialOffer writes -1 here.
	/// </summary>
	public static string TYPE_KEY = "SpecialOfferType";
	public static string REQUESTED_OFFER_KEY = "RequestedOfferType";
	/// <summary>
	/// The value is the passed offer names joined by single spaces; enum names are identifiers and
	/// hold no spaces, so Split(' ') in RestoreState gives them back.
	/// </summary>
	public static string PASSED_OFFERS_HISTORY_KEY = "PassedOffersHistory";
	public static string LAST_PASSED_OFFER_DATE_KEY = "LastPassedOfferDate";

	public static int backInTheGameNotificationDayInterval = 5;
	
	string backInTheGameNotificationId = "BACKINTHEGAME";

	// Is set by SpecialOfferMapButton while the map is shown.
	[HideInInspector] public bool IsOnMap = false;

	string returnPackLocalNotificationId = string.Empty;

	/// <summary>
	/// Countdown for the debug-only resync in PeriodicCorrectingSeconds; RestoreState sets it to
	/// the 2-second interval, and it must stay above zero for the countdown to run.
	/// </summary>
	float periodicSecondsCorrectingTimer = 0.01f;
	float periodicSecondsCorrectingInterval = 2f;

	#endregion

	#region public properties

	public double SecondsLeft	{ get { return secondsLeft; } }

	#endregion

	#region public methods

	/// <summary>
	/// False time is added for special purpose offer expecting  
	/// </summary>
	/// <param name='hours'>
	/// Hours.
	/// </param>
	public void RewindForward(float hours)
	{
		// Shifts only the in-memory countdown: 1.5 hours takes 5400 s off, but the stored
		// completion time stays, so ForceCorrectingSeconds or the debug resync brings back the
		// real value. If the result reaches zero or less, the next Update ends the offer.
		if(IsSpecialOfferActive()) { secondsLeft -= hours * 60 * 60;}
	}

	#endregion
		
	#region private methods

	/// <summary>
	/// Starting this instance.
	/// </summary>
	void Start()
	{
		// Starts with no map shown; SpecialOfferMapButton sets and clears the flag from its
		// OnEnable and OnDisable.
		IsOnMap = false;
	}


	/// <summary>
	/// Restart - reset offer
	/// </summary>
	public void Restart()
	{
		// Ending comes first because EndCurrentSpecialOffer adds to the history and saves keys,
		// and the clearing and deletes below then wipe what it wrote.
		if(IsSpecialOfferActive())
		{
			EndCurrentSpecialOffer();
		}
		
		requestedOfferType = SpecialOfferType.Undefined;
		passedOffersHistory.Clear();
		offerDialogRequested = false;
		lastPassedOfferDate = string.Empty;
		PlayerPrefs.DeleteKey(COMPLETION_TIME_KEY);
		PlayerPrefs.DeleteKey(TYPE_KEY);
		PlayerPrefs.DeleteKey(REQUESTED_OFFER_KEY);
		PlayerPrefs.DeleteKey(PASSED_OFFERS_HISTORY_KEY);
		PlayerPrefs.DeleteKey(LAST_PASSED_OFFER_DATE_KEY);
		PlayerPrefs.Save();
	}

	
	
	/// <summary>
	/// Saves the state.
	/// </summary>
	public void SaveState()
	{
		// Only the history, pending request and last end date are written here; the completion
		// time and running type go to PlayerPrefs as soon as an offer starts or ends.
		string joinedHistory = string.Join(" ", passedOffersHistory.ToArray());

		PlayerPrefs.SetString(PASSED_OFFERS_HISTORY_KEY, joinedHistory);
		
		PlayerPrefs.SetInt(REQUESTED_OFFER_KEY, (int)requestedOfferType);
		PlayerPrefs.SetString(LAST_PASSED_OFFER_DATE_KEY, lastPassedOfferDate);
		
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Restores the state.
	/// </summary>
	void RestoreState()
	{
		// Starts as if no offer runs; TryToContinueSpecialOffer below sets secondsLeft and the
		// descriptor again when a stored offer has time left.
		secondsLeft = -1;
		offerType = SpecialOfferType.Undefined;
		offerDialogRequested = false;
		
		// A missing key or the -1 marker leaves the in-memory request as it is.
		if( PlayerPrefs.HasKey(REQUESTED_OFFER_KEY))
		if (PlayerPrefs.GetInt(REQUESTED_OFFER_KEY) != -1)
		{
			requestedOfferType = (SpecialOfferType)PlayerPrefs.GetInt(REQUESTED_OFFER_KEY);
		}
		
		// An empty stored string leaves the current list unchanged instead of splitting it into
		// one empty name.
		if(PlayerPrefs.HasKey(PASSED_OFFERS_HISTORY_KEY))
		if(!String.IsNullOrEmpty(PlayerPrefs.GetString(PASSED_OFFERS_HISTORY_KEY)))
		{
			string joinedHistory = PlayerPrefs.GetString(PASSED_OFFERS_HISTORY_KEY);
			passedOffersHistory = new List<string>(joinedHistory.Split(' '));
		}
		
		if(PlayerPrefs.HasKey(LAST_PASSED_OFFER_DATE_KEY))
		if(!String.IsNullOrEmpty(PlayerPrefs.GetString(LAST_PASSED_OFFER_DATE_KEY)))
		{
			lastPassedOfferDate = PlayerPrefs.GetString(LAST_PASSED_OFFER_DATE_KEY);
		}
		
		// Runs after the history and date load, since ending an expired offer adds to that history
		// and saves it.
		TryToContinueSpecialOffer();

		// The debug resync makes its first recomputation one interval after enabling.
		periodicSecondsCorrectingTimer = periodicSecondsCorrectingInterval;
	}

	
	void OnEnable(){ RestoreState(); }
	void OnDisable(){ SaveState(); }
	void OnApplicationQuit() {	SaveState(); }

	void CancelReturnPackLocalNotification()
	{
	}

	void FireReturnPackLocalNotification()
	{
	}


	/// <summary>
	/// Requests the special offer.
	/// (The offer may be not showed or showed later)
	/// </summary>
	/// <param name='_type'>
	/// _type.
	/// </param>
	public void RequestSpecialOffer(SpecialOfferType _type)
	{
		// Requests made during a running offer, or of Undefined, are dropped; a later request
		// replaces an earlier pending one.
		if(!IsSpecialOfferActive())
		{
			if(_type != SpecialOfferType.Undefined)
			{
				requestedOfferType = _type;
			}
		}
	}

	/// <summary>
	/// Tries to continue special offer started in past.
	/// </summary>
	void TryToContinueSpecialOffer()
	{
		// An empty completion time is what EndCurrentSpecialOffer leaves, so it means there is no
		// offer to resume.
		if(PlayerPrefs.HasKey(COMPLETION_TIME_KEY))
		if(!String.IsNullOrEmpty(PlayerPrefs.GetString(COMPLETION_TIME_KEY)))
		{
			string completionTimeString = PlayerPrefs.GetString(COMPLETION_TIME_KEY);
			DateTime completionTime = DateTime.Parse(completionTimeString);
			DateTime now = DateTime.Now;

			if(PlayerPrefs.HasKey(TYPE_KEY))
			{
				// Read before the expiry check so that an expired offer is still added to the
				// history under its own name.
				offerType = (SpecialOfferType)PlayerPrefs.GetInt(TYPE_KEY);
			}

			// Example: two and a half hours before completion leaves 9000 seconds; at or after
			// completion the offer is ended instead.
			if(DateTime.Compare(now, completionTime) < 0)
			{
				TimeSpan span = completionTime - now;
				secondsLeft = span.TotalSeconds;

				descriptor = ConfigureOfferDescriptor(offerType);
			}
			else
			{
				// Timer is expired. 
				EndCurrentSpecialOffer();
			}
		}
	}

	
	
	void PeriodicCorrectingSeconds()
	{
		// Runs only in debug builds; every periodicSecondsCorrectingInterval seconds it recomputes
		// secondsLeft from the stored completion time, undoing drift and any RewindForward shift.
		if(Common.SingletonMonoBehaviour<Common.BuildVersions>.Instance.IsDebug == true)
		if( IsSpecialOfferActive() &&
		    PlayerPrefs.HasKey(COMPLETION_TIME_KEY) &&
		    !String.IsNullOrEmpty(PlayerPrefs.GetString(COMPLETION_TIME_KEY)) &&
		    periodicSecondsCorrectingTimer > 0f)
		{
			periodicSecondsCorrectingTimer -= Time.deltaTime;
			if(periodicSecondsCorrectingTimer < 0f)
			{
				periodicSecondsCorrectingTimer = periodicSecondsCorrectingInterval;

				string completionTimeString = PlayerPrefs.GetString(COMPLETION_TIME_KEY);
				DateTime completionTime = DateTime.Parse(completionTimeString);
				DateTime now = DateTime.Now;
				TimeSpan span = completionTime - now;
				secondsLeft = span.TotalSeconds;
			}
		}
	}
	
	/// <summary>
	/// Same recomputation without the debug or interval gate; SpecialOfferMapButton calls it on app
	/// pause and resume so the countdown follows the clock rather than summed frame time.
	/// </summary>
	public void ForceCorrectingSeconds()
	{
		if( IsSpecialOfferActive() &&
		   PlayerPrefs.HasKey(COMPLETION_TIME_KEY) &&
		   !String.IsNullOrEmpty(PlayerPrefs.GetString(COMPLETION_TIME_KEY)))
		{
			string completionTimeString = PlayerPrefs.GetString(COMPLETION_TIME_KEY);
			DateTime completionTime = DateTime.Parse(completionTimeString);
			DateTime now = DateTime.Now;
			TimeSpan span = completionTime - now;
			secondsLeft = span.TotalSeconds;
		}
	}


	/// <summary>
	/// Configures the offer descriptor.
	/// </summary>
	/// <returns>
	/// The offer descriptor.
	/// </returns>
	/// <param name='specialOfferType'>
	/// Special offer type.
	/// </param>
	SpecialOfferDescriptor ConfigureOfferDescriptor(
		SpecialOfferType specialOfferType
		)
	{
		// Types without a case, Undefined among them, get this default descriptor, which is not
		// null.
		SpecialOfferDescriptor descr = new SpecialOfferDescriptor();
		
		switch (specialOfferType)
		{
		case SpecialOfferType.BeginnersPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 24,
				gold       = 250,
				mcoins     = 150,
				medkits    = 6,
				resurrections = 2,
				economyPercent = 50,
				packageName = Common.Purchases.PurchaseNames.BeginnersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.SurvivorsPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 12,
				gold       = 350,
				mcoins     = 1000,
				medkits    = 12,
				resurrections = 5,
				fireworks = 2,
				airstrikes = 2,
				economyPercent = 50,
				packageName = Common.Purchases.PurchaseNames.SurvivorsPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.DefendersPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 12,
				gold       = 450,
				mcoins     = 2000,
				medkits    = 20,
				resurrections = 10,
				fireworks = 5,
				airstrikes = 4,
				economyPercent = 50,
				packageName = Common.Purchases.PurchaseNames.DefendersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.LeadersPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 12,
				gold       = 550,
				mcoins     = 4500,
				medkits    = 30,
				resurrections = 20,
				fireworks = 10,
				airstrikes = 8,
				economyPercent = 60,
				packageName = Common.Purchases.PurchaseNames.LeadersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.CommandersPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 12,
				gold       = 650,
				mcoins     = 7200,
				medkits    = 40,
				resurrections = 30,
				fireworks = 12,
				airstrikes = 10,
				economyPercent = 60,
				packageName = Common.Purchases.PurchaseNames.CommandersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.SaviorsPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 12,
				gold       = 750,
				mcoins     = 10000,
				medkits    = 70,
				resurrections = 50,
				fireworks = 30,
				airstrikes = 25,
				economyPercent = 70,
				packageName = Common.Purchases.PurchaseNames.SaviorsPack,
				title      = "SPECIAL OFFER"
			};
			break;
		// All four ReturnersPack levels share one purchase name and differ only in contents,
		// duration and economyPercent.
		case SpecialOfferType.ReturnersPack1:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 24,
				gold       = 850,
				mcoins     = 150,
				medkits    = 7,
				resurrections = 6,
				fireworks = 2,
				airstrikes = 2,
				economyPercent = 66,
				packageName = Common.Purchases.PurchaseNames.ReturnersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.ReturnersPack2:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 24,
				gold       = 950,
				mcoins     = 200,
				medkits    = 10,
				resurrections = 7,
				fireworks = 3,
				airstrikes = 2,
				economyPercent = 75,
				packageName = Common.Purchases.PurchaseNames.ReturnersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.ReturnersPack3:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 24,
				gold       = 1150,
				mcoins     = 250,
				medkits    = 14,
				resurrections = 10,
				fireworks = 3,
				airstrikes = 3,
				economyPercent = 80,
				packageName = Common.Purchases.PurchaseNames.ReturnersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		case SpecialOfferType.ReturnersPack4:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 24,
				gold       = 1250,
				mcoins     = 300,
				medkits    = 20,
				resurrections = 15,
				fireworks = 4,
				airstrikes = 4,
				economyPercent = 85,
				packageName = Common.Purchases.PurchaseNames.ReturnersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		// Same contents as BeginnersPack but sold under the returners purchase name.
		case SpecialOfferType.Returners_BeginnersPack:
			descr = new SpecialOfferDescriptor()
			{
				type       = specialOfferType,
				durationsInHours = 24,
				gold       = 250,
				mcoins     = 150,
				medkits    = 6,
				resurrections = 2,
				economyPercent = 50,
				packageName = Common.Purchases.PurchaseNames.ReturnersPack,
				title      = "SPECIAL OFFER"
			};
			break;
		}

		return descr;
	}



	public bool IsOfferAlreadyPassed(SpecialOfferType _type)
	{
		// Matches by enum name, the form EndCurrentSpecialOffer stores.
		bool result = passedOffersHistory.Contains(_type.ToString());
		return result;
	}


	/// <summary>
	/// Determines whether last offer passed more than day ago.
	/// </summary>
	/// <returns>
	/// true / false.
	/// </returns>
	public bool IsLastOfferPassedMoreThanDayAgo()
	{
		// With no recorded end the answer is true, so the first offer is not held back.
		bool result = true;

		if(!String.IsNullOrEmpty(lastPassedOfferDate))
		{
			DateTime lastOfferPassed = DateTime.Parse(lastPassedOfferDate);
			DateTime now = DateTime.Now;
			double hours = (now - lastOfferPassed).TotalHours;

			// The 24-hour wait is shortened by the profile's cheat-hour correction: with a
			// correction of 2, 22 hours since the last end already return true.
			result = hours >= (24 - ProfileService.instance.everyDayManager.GetCheatHoursCorrection());
		}

		return result;
	}
	


	#endregion
	
	#region public methods

	/// <summary>
	/// Starts the special offer.
	/// </summary>
	public void StartSpecialOffer(SpecialOfferType _offerType)
	{
		// Only one offer runs at a time; calls during an active offer change nothing.
		if(IsSpecialOfferActive()){ return; }
		
		offerType = _offerType;
		PlayerPrefs.SetInt(TYPE_KEY, (int)_offerType);
		
		descriptor = ConfigureOfferDescriptor(_offerType);
		
		DateTime completionTime = DateTime.Now.AddHours(descriptor.durationsInHours);
		// Stored as local-time text and read back with DateTime.Parse on resume and resync, so the
		// deadline holds across launches.
		PlayerPrefs.SetString(COMPLETION_TIME_KEY, completionTime.ToString());
		PlayerPrefs.Save();

		TimeSpan span = TimeSpan.FromHours(descriptor.durationsInHours);
		// 24 hours gives 86400 seconds, 12 hours gives 43200.
		secondsLeft = span.TotalSeconds;

		// Update opens the dialog once no window is on top.
		offerDialogRequested = true;
	}
	
	/// <summary>
	/// Ends the current special offer.
	/// </summary>
	public void EndCurrentSpecialOffer()
	{
		// The empty string and -1 mark that no offer is stored, for TryToContinueSpecialOffer on
		// the next launch.
		PlayerPrefs.SetString(COMPLETION_TIME_KEY, string.Empty);
		PlayerPrefs.SetInt(TYPE_KEY, -1);
		
		secondsLeft = -1;
		descriptor = null;
		// Added before offerType is cleared below, so the ended offer's name is recorded; repeated
		// ends add repeated entries.
		passedOffersHistory.Add(offerType.ToString());
		
		lastPassedOfferDate = DateTime.Now.ToString();
		
		offerType = SpecialOfferType.Undefined;
		
		SaveState();
	}

	/// <summary>
	/// Determines whether ther is any active special offer.
	/// </summary>
	/// <returns>true/false</returns>
	public bool IsSpecialOfferActive()
	{
		// Both checks count: after EndCurrentSpecialOffer the descriptor is null, and a descriptor
		// whose time has run out is not active.
		bool result = descriptor != null && secondsLeft > 0;
		return result;
	}

	public void OpenSpecialOfferDialog()
	{
		WindowPanelController controller = WindowManager.instance.OpenWindow(WindowTypes.SpecialOffer);
		SpecialOffer so = controller.mainWindowScript as SpecialOffer;
		// SetOffer runs before Init so the window has the descriptor and remaining time when it
		// initialises.
		so.SetOffer(descriptor, secondsLeft);
		so.Init();
	}
	
	/// <summary>
	/// Chechs the requested special offer.
	/// </summary>
	void CheckRequestedSpecialOffer()
	{
		if(IsSpecialOfferActive() == false)
		{
			if(requestedOfferType != SpecialOfferType.Undefined)
			{
				// A request waits here until the map is shown; once started it is cleared in
				// memory and in PlayerPrefs so it is not started again after relaunch.
				if(IsOnMap)
				{
					StartSpecialOffer(requestedOfferType);
					requestedOfferType = SpecialOfferType.Undefined;
					PlayerPrefs.SetInt(REQUESTED_OFFER_KEY, -1);
				}
			}
		}
	}

	void Update()
	{
		CheckRequestedSpecialOffer();

		// The dialog waits while any window is open, then opens once and the flag is cleared.
		if(offerDialogRequested == true)
		{
			if(WindowManager.instance.TopWindow == null)
			{
				OpenSpecialOfferDialog();
				offerDialogRequested = false;
			}
		}

		PeriodicCorrectingSeconds();

		// The frame that takes secondsLeft below zero ends the offer; if it is already zero or
		// less while a descriptor remains, as after RewindForward or a resync past the deadline,
		// the else branch ends it.
		if(secondsLeft > 0)
		{
			secondsLeft -= Time.deltaTime;
			if(secondsLeft < 0)
			{
				EndCurrentSpecialOffer();
			}
		}
		else if(descriptor != null)
		{
			EndCurrentSpecialOffer();
		}
	}


	
	#endregion
}
