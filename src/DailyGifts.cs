using System;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
[DataContract]
public class DailyGifts
{
    [DataMember]
	public int _previousTimeRewarded = -864000;//we subtract 10 days, to have availability to get reward from the very begining 
    
    public DailyGifts()
    {
    }
	static readonly int[] defPresents = new[]
	{
		3, 2, 1, 1
	};

	/// <summary>
	/// True once DaysFromTime reports at least one day since the last reward.
	/// </summary>
	public bool GivePresent()
	{
		//If it is another day
		return (ProfileService.instance.everyDayManager.DaysFromTime(_previousTimeRewarded)>0);
	}

    /// <summary>
    /// If we want to provide some reward for long break - we can call it in this place
    /// </summary>
    /// <returns></returns>
	public int[] GetReward()
	{	
		float degressionMult = 1;
		int[] result = new int[defPresents.Length];
		// Index i is cast to BonusTypes, so defPresents must follow the order of the first four
		// BonusTypes values. Locked types get 0.
		for (int i = 0; i < defPresents.Length; i++)
		{
			if (GameService.instance.shopDescriptorCollection.GetBonusDescriptor((BonusTypes)i).minLevels <= ProfileService.instance.commonData.completedLevels)
            	result[i] = (int)(defPresents[i]*degressionMult);
		}		
		// Recording the time makes GivePresent false until another day passes.
		_previousTimeRewarded = ProfileService.instance.everyDayManager.LastSavedTime;
		return result;
	}
}
