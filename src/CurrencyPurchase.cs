/*
 * Scales a currency purchase's base amount by the percent bonus of an active remote "InApp" action
 * naming it, giving the bonus alone or a total rounded to tens.
 */
using UnityEngine;
using System;

[System.Serializable]
public class CurrencyPurchase
{
	public Common.Purchases.PurchaseNames Name;
	
	public MyAchievement.RewardType Currency;
	
	private int amount;
	
	public CurrencyPurchase() {}

	/// <summary>
	/// Yields 1 unless an "InApp" action lists this Name under "inapp" with a "percent"; 20 gives
	/// 1.2.
	/// </summary>
	private float GetActionedCoef()
	{
		float actionCoef = 1;

		RAction ac = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
		if (ac != null && ac.TypeName == "InApp") 
		{
			Parameter nameParam = ac.parameters.Find(p => (p.Param == "inapp" && p.Value == Name.ToString()));
			
			if (nameParam != null) 
			{
				Parameter priceCoefParam = ac.parameters.Find(p => (p.Param == "percent"));
				if (priceCoefParam != null)
				{
					actionCoef = 1 + float.Parse (priceCoefParam.Value) * 0.01f; 
				}
			} 
			
		}	

		return actionCoef;
	}

	/// <summary>
	/// E.g. 95 at 20 percent gives 19.
	/// </summary>
	public int GetActionedExtra()
	{
		
		float actionCoef = GetActionedCoef();
		
		float coef = (actionCoef - 1);
		
		return (int)Math.Round (amount * coef);	
	}

	public int GetAmountWithoutExtra()
	{
		return amount;
	}

	public int Amount
	{
		get
		{	
			// E.g. 95 at 1.2 gives 114, 11.4 rounds to 11, so 110.
			return (int)(Math.Round(amount * GetActionedCoef() * 0.1 ) * 10);
		}
		set
		{
			amount = value;
		}
	}
}
