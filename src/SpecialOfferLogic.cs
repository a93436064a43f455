using UnityEngine;
using Common;

/// <summary>
/// Makes decision what special offer to show (or show no offer at all)
/// </summary>
class SpecialOfferLogic : Common.SingletonMonoBehaviour<SpecialOfferLogic>
{
	bool putAsideBeginnersPack = false;

	public string recentlyPlayedMissionName;
	
	#region public methods
	
	/// <summary>
	/// Suppresses the beginners pack offer on the next offers check.
	/// </summary>
	public void PutAsideBeginnersPack()	{ putAsideBeginnersPack = true; }
	
	#endregion
	
	#region private methods
	
	/// <summary>
	/// Starting this instance.
	/// </summary>
	void Start()
	{
	}
	
	
	/// <summary>
	/// Updating this instance.
	/// </summary>
	void Update()
	{
	}
	
	/// <summary>
	/// Checks the offers.
	/// </summary>
	public void CheckOffers()
	{
		SpecialOfferController SOC = SingletonMonoBehaviour<SpecialOfferController>.Instance;
		ProfileService PS = ProfileService.instance;
		
		// These singletons may not exist yet during startup or shutdown, so the check does nothing
		// then.
		if(PS == null || SOC == null) { return; }
		
		if(SOC.IsLastOfferPassedMoreThanDayAgo())
		{
			bool mission02Opened = PS.MissionsData["mission2_01"].opened;
			bool mission03Opened = PS.MissionsData["mission3_01"].opened;
			
			bool beginnersOfferAlreadyPassed = SOC.IsOfferAlreadyPassed(SpecialOfferType.BeginnersPack);
			
			#region beginners pack
			// The branches are exclusive: the survivors pack is considered only when the beginners
			// pack condition fails.
			if(PS.MissionsData["mission_03"].opened && 
				!putAsideBeginnersPack &&
				!beginnersOfferAlreadyPassed)
			{
				if(PS.MissionsData["mission_03"].levelResult == LevelResult.Silver ||
				   PS.MissionsData["mission_03"].levelResult == LevelResult.Bronze)
				{
					// The beginners pack goes only to players who have spent nothing outside
					// special offers.
					if(PS.StatData.MoneySpentWithoutSpecialOffer <= 0)
					{
						SOC.RequestSpecialOffer(SpecialOfferType.BeginnersPack);
					}
				}
				else if(PS.MissionsData["mission_03"].levelResult == LevelResult.Gold &&
				        PS.MissionsData["mission_04"].opened &&
				        PS.MissionsData["mission_04"].levelResult != LevelResult.None &&
				        PS.StatData.MoneySpentWithoutSpecialOffer <= 0)
				{
					SOC.RequestSpecialOffer(SpecialOfferType.BeginnersPack);
				}
			}
			#endregion

			#region survivors pack
			else if(PS.StatData.IsLastNonSpecialOfferPurchaseWasMoreThanThreeDaysAgo() &&
			        SOC.IsOfferAlreadyPassed(SpecialOfferType.BeginnersPack)
			        )
			{
				// Beginner's offer can be played before survivor's one, so the second offer needs a trigger too
				if( 
				   ( PS.MissionsData["mission_08"].played && recentlyPlayedMissionName == "mission_08" ) ||
				   PS.StatData.IsLastTwoLevesFailed()
				   )
				{
					// Spending must be under 4.99, so a player who spent exactly 4.99 does not
					// qualify.
					if(PS.StatData.MoneySpentWithoutSpecialOffer < 4.99f)
					{
						if(!SOC.IsOfferAlreadyPassed(SpecialOfferType.SurvivorsPack))
						{
							// Clears the level history so that the "last two levels failed"
							// trigger does not fire again right away.
							PS.StatData.ResetLevelSuccesHistory();
							SOC.RequestSpecialOffer(SpecialOfferType.SurvivorsPack);
						}
					}
				}
			}
			#endregion

			#region returner pack
			// This is checked separately from the chain above; a request made here overwrites an
			// earlier one from the same check, since RequestSpecialOffer keeps only the last type.
			if(PS.StatData.IsLastPlayingLevelWasMoreThanFiveDaysAgo() &&
				PS.StatData.IsLastNonSpecialOfferPurchaseWasMoreThanThreeDaysAgo())  // Otherwise it can appear instead of DefendersPack just after SurvivorsPack!
			{
				if(!SOC.IsOfferAlreadyPassed(SpecialOfferType.BeginnersPack) && !mission02Opened)
				{
					SOC.RequestSpecialOffer(SpecialOfferType.Returners_BeginnersPack);
				}
				else
				{
					if(PS.MissionsData["mission_06"].levelResult != LevelResult.None &&
					   !mission02Opened &&
						PS.StatData.MoneySpentWithoutSpecialOffer <= 0f)
					{
						SOC.RequestSpecialOffer(SpecialOfferType.ReturnersPack1);
					}
				}
			}

			#endregion
		}
		
		// Both inputs apply to one check only; they are cleared even when the one-day gap has not
		// passed.
		putAsideBeginnersPack = false;
		recentlyPlayedMissionName = string.Empty;
	}
	
	#endregion
}
