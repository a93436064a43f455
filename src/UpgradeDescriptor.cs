/*
 * Describes one level of one tower upgrade. It holds stats filled in by the XML and CSV reader,
 * links to the previous level and to following levels or branches, and derived values: discounted
 * shop price, cumulative build cost, unlock state and sprite names. The discount comes from the
 * currently active remote action and applies only to ShopPrice, not to GoldShopPrice or gamePrice.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class UpgradeDescriptor : IShopDescriptor
{
	public UpgradeTypes type;
	public TowerTypes towerType;
	public UpgradeLevels upgradeLevel;
	public UpgradeDescriptor previous;
	public List<UpgradeDescriptor> next = new List<UpgradeDescriptor>();
	public string name;

	public string description;

	public int generation;

	/// <summary>
	/// Starts as a one-element array because the reader writes a single unlock level straight into
	/// index 0.
	/// </summary>
	public int[] unlockLevels = new int[1];
	public int gamePrice;
	int shopPrice;
	int goldShopPrice;

	public float attackRadius;
	public float attackSpeed;
	public float experience;
	public float expCoefficient;
	public float health;
	public float[] hitCoefficients;
	public float slow;
	public float slow_probability;
	public float slowTime;
	public float[] slowflags;
	public float defense;
	public float defenseTime;

	public string spriteName;
	public string ingameSpriteIndex;

	public float rotationSpeed;

	public float bulletPower;
	public float bulletRange;

	public float self_radius = 20f;
	public int gunsCount = 1;

	public float bulletSpeed;
	public float bulletSplashRadius;

	public string bulletSpriteName;

	public float criticalStrikeProbability;
	public float criticalStrikeMultiplier;

	public float killingProbability;

	public float burnDamagePerSecond;
	public float burningTime;

	public float coneSize;

	public static float repairCoef = 0.2f;
	public static float sellCoef = 0.5f;

	/// <summary>
	/// Returns 1 unless the active remote action is "Research" with a "percent" parameter and a
	/// "page" parameter equal to this tower type's numeric value. In that case, percent 25 gives 1
	/// - 25 * 0.01 = 0.75.
	/// </summary>
	public float GetActionedCoef()
	{
		float result = 1f;
		RAction action = RemoteActionsReceiver.Instance.ActiveAction;
		if (action != null)
			if (action.TypeName == "Research")
			{
				Parameter percentOffParameter = action.parameters.Find(p => p.Param == "percent");
				if (percentOffParameter != null)
				{
					string towerPage = ((int)towerType).ToString();

					Parameter pageParameter = action.parameters.Find(p => (p.Param == "page") && (p.Value == towerPage));

					if (pageParameter != null)
						result = 1f - float.Parse(percentOffParameter.Value) * 0.01f;
				}
			}
		return result;
	}

	public int GetActionedPercent()
	{
		float offCoef = GetActionedCoef();
		// Comes out negative for a discount: a coefficient of 0.75 gives -25.
		float percentOff = (offCoef - 1) * 100;
		return (int)Math.Round(percentOff);
	}
	
	public int GetShopPriceWithoutExtra()
	{
		return shopPrice;
	}

	public int ShopPrice
	{
		get
		{
			// Rounded with Math.Round's default to-even rule, so a price of 90 at 0.75 gives 67.5,
			// which becomes 68.
			float off = (float)shopPrice * GetActionedCoef();
			return (int)Math.Round((double)off);
		}
		set
		{
			shopPrice = value;
		}
	}

	public int GoldShopPrice
	{
		get
		{
			return goldShopPrice;
		}
		set
		{
			goldShopPrice = value;
		}
	}

    /// <summary>
    /// A level is unlocked once any of its unlock levels in the FirstBlood world has a result other
    /// than None or is the mission currently being played.
    /// </summary>
    public bool IsLocked()
    {
        bool result = true;
        for (int i = 0; i < unlockLevels.Length; i++)
        {
            string levelName = MissionMetods.GetLevelName((LevelTypes)unlockLevels[i], WorldTypes.FirstBlood);
            if ((ProfileService.instance.MissionsData[levelName].levelResult != LevelResult.None) || ((ProfileService.instance.currentLevelData != null) && (levelName == ProfileService.instance.currentLevelData.MissionName)))
            {
                result = false;
                break;
            }
        }
        return result;
    }

	/// <summary>
	/// Adds gamePrice along the previous chain, including parent branches. For example, Level_3
	/// with level prices 100, 150 and 200 and no parent gives 450.
	/// </summary>
	public float fullGamePrice
	{
		get
		{
			var current = this;
			var summ = 0f;
			do
			{
				summ += current.gamePrice;
				current = current.previous;
			}
			while (current != null);

			return summ;
		}
	}

	public string gameStrapName
	{
		get
		{
			// Generation 0 uses "towers_3_"; generation g uses g - 1, so generation 2 gives
			// "towers_1_". A "0" and the level's numeric value are then appended.
			string result = "towers_";
			switch (generation)
			{
				case 0: result += "3_"; break;
				default: result += generation - 1 + "_"; break;
			}
			return result + "0" + (int)upgradeLevel;
		}
	}

	public string heroStrapName 
	{
		get
		{
			string result = "panel_towers_";
			switch (generation)
			{
				case 0: result += "7_"; break;
				// Generation 0 uses 7; generation g uses 2g - 1, so generation 1 gives 1 and
				// generation 2 gives 3.
				default: result += generation * 2 - 1 + "_"; break;
			}
			return result + (int)upgradeLevel;
		}
	}

	public string heroIconName
	{
		get
		{
			string result = "icons_hero_";
			// Some types share an icon number; types not listed get the bare "icons_hero_" prefix.
			switch (type)
			{
				case UpgradeTypes.shotgun: 		result += "0"; break;
				case UpgradeTypes.machinegun:
				case UpgradeTypes.napalm:  		result += "1"; break;
				case UpgradeTypes.autoshotgun:	result += "2"; break;
				case UpgradeTypes.m2:			result += "3"; break;
				case UpgradeTypes.assaultrifle: result += "4"; break;
				case UpgradeTypes.minigun:		result += "5"; break;
				case UpgradeTypes.armyflame:	result += "6"; break;
				case UpgradeTypes.heavyflame:	result += "7"; break;
				case UpgradeTypes.termit:		result += "8"; break;
				case UpgradeTypes.fugasflame:   result += "9"; break;
				case UpgradeTypes.groundrocket: result += "10"; break;
				case UpgradeTypes.antitank:		
				case UpgradeTypes.heavygroundrocket:   result += "11"; break;
				case UpgradeTypes.airrocket:	result += "12"; break;
				case UpgradeTypes.antiaircraft: result += "13"; break;
				case UpgradeTypes.carabine:		
				case UpgradeTypes.handgun:  	result += "14"; break;
				case UpgradeTypes.rifle: 		result += "15"; break;
				case UpgradeTypes.bigcaliber:	result += "16"; break;
			}
			return result;
		}
	}

	public float GetHitCoefficient(EnemyType enemyType)
	{
		// The array comes from the CSV and needs an entry for every enemy type's numeric value.
		return hitCoefficients[(int)enemyType];
	}

	public float GetSlowFlag(EnemyType enemyType)
	{
		// A null array means the level slows no enemy type.
		if (slowflags == null) return 0f;
		return slowflags[(int)enemyType];
	}
}
