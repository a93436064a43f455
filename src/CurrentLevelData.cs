/*
 * Tracks the running state of one mission: lives, money, kill and build counts, money spent,
 * awards, destroyed towers and per-bonus supply usage. All of it is serialized through
 * DataContract. Setters for lives, money, killed, built and destroyedTowers raise a notification
 * each time they are assigned, so listeners stay in step with the numbers. Lowering money also
 * adds the drop to spent. The copy constructor writes to the fields directly, so copying raises
 * none of these notifications.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Common.XorMembers;

[Serializable]
[DataContract]
public class CurrentLevelData
{
	[DataMember]
	[Obsolete]
	WorldTypes worldType;
	
	[DataMember]
	[Obsolete]
	LevelTypes levelType;

	[DataMember]
	string _missionlName;

	[DataMember]
	public XorInt _lives = new XorInt(100, 20203);
	
	[DataMember]
	public XorInt _money = new XorInt(0, 20203);
	
	[DataMember]
	public int _killed;
	
	[DataMember]
	public int _built;
	
	[DataMember]
	public int _spent;
	
	[DataMember]
	public bool _finished;
	
	[DataMember]
	public int _award;
	
	[DataMember]
	public int _mcoinsAward;
	
	[DataMember]
	public int _medkitsAward;
	
	[DataMember]
	public int _resurrectionAward;

	[DataMember]
	public int _fireworksAward;

	[DataMember]
	public int _airstrikeAward;

	[DataMember]
	public int _destroyedTowers;
	
	[DataMember]
	public Dictionary<BonusTypes, int> _supplyUsage;
	
	public bool _isSlowOn;

	/// <summary>
	/// Sets only the name; _supplyUsage stays null until SupplyUsage is first read, and lives and
	/// money keep their field initializers.
	/// </summary>
	public CurrentLevelData(string missionName)
	{
		MissionName = missionName;
		_isSlowOn = false;
    }


    /// <summary>
    /// Copies through the XorInt values and backing fields rather than the property setters, so no
    /// events fire and spent is not changed by a money difference. worldType and levelType are not
    /// copied, but MissionName already resolves through them before being stored.
    /// </summary>
    public CurrentLevelData(CurrentLevelData crd)
    {
        MissionName = crd.MissionName;
        _lives.Value = crd.lives;
        _money.Value = crd.money;
        _killed = crd.killed;
        _built = crd.built;
        _spent = crd.spent;
        _finished = crd.finished;
        _mcoinsAward = crd.mcoinsAward;
        _medkitsAward = crd.medkitsAward; 
        _resurrectionAward = crd.resurrectionAward;
        _fireworksAward = crd._fireworksAward;
        _airstrikeAward = crd.airstrikeAward;

        _award = crd.award;
        _destroyedTowers = crd._destroyedTowers;
        // Reads through SupplyUsage so a source with a null dictionary yields the four zeroed
        // defaults; the new dictionary keeps the copy's counts apart from the source's.
        _supplyUsage = new Dictionary<BonusTypes, int>(crd.SupplyUsage);

        result = crd.result;
        _isSlowOn = false;
    }


    public WorldTypes World
    {
        get { return worldType; }
    }
    public int RoughOrder
    {
        // Casts the obsolete levelType enum to its underlying integer.
        get { return (int)levelType; }
    }

    public string MissionName
    {
        get
        {
            // When no name is stored, derives one from the obsolete level and world types and
            // caches it, so later reads skip the lookup.
            if (String.IsNullOrEmpty(_missionlName))
            {
                _missionlName = MissionMetods.GetLevelName(levelType, worldType);
            }
            return _missionlName;
        }
        set { _missionlName = value; }
    }

    internal MissionDescriptor GetMissionDescriptor()
    {
        return MissionMetods.GetMissionDescriptor(MissionName);
    }

    [DataMember]
    public LevelResult result { get; set; }

    public Dictionary<BonusTypes, int> SupplyUsage
	{
		get
		{
			// Created lazily with a zero count for each of the four bonus types, so callers can
			// increment an entry without checking for it first.
			if (_supplyUsage == null)
			{
				_supplyUsage = new Dictionary<BonusTypes, int>()
							{
								{BonusTypes.Repair, 0},
								{BonusTypes.Ressurection, 0},
								{BonusTypes.Freeze, 0},
								{BonusTypes.Meteor, 0}
						};
            }			
			return _supplyUsage;
		}
		set
		{
			_supplyUsage = value;
		}
	}

	/// <summary>
	/// The mission's base livesCount plus the value of the highest contiguously bought
	/// CastleDurability level; for example, 20 lives with a bought level worth 5 gives 25.
	/// </summary>
	public int GetMaxHpWithBonus()
	{
		MissionDescriptor missionDescriptor = MissionMetods.GetMissionDescriptor(MissionName);
		
		int maxHpWithBonus = missionDescriptor.livesCount;
		CastleDescriptor item = ProfileService.instance.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.CastleDurability);
		
		if (item != null)
		{
			maxHpWithBonus += item.value;
		}
		return maxHpWithBonus;
	}

	public int lives
	{		
		get{return _lives.Value;}
		set
		{
			_lives.Value = value;
			// Negative results are clamped, so setting -3 stores 0, and the event reports the
			// clamped value.
			if(_lives.Value < 0)
			{
				_lives.Value = 0;
			}

            CommonEvents.BaseHealthChanged(_lives.Value);
		}
	}

    public int destroyedTowers
    {
        get { return _destroyedTowers; }
        set
        {
            Debug.Log(value.ToString());
            _destroyedTowers = value;
            CommonEvents.TowerDestroyed(_destroyedTowers);
        }
    }

	public int money
	{
		get{return _money.Value;}
		set
		{				
			// A positive delta means money went down and is added to spent. Going from 100 to 70
			// adds 30, while increases leave spent alone.
			int delta = _money.Value - value;
			_money.Value = value;
			if(delta > 0)
			{
				spent += delta;
			}
			
			CommonEvents.GameMoneyChanged(value);
		}
	}

	public int killed
	{
		get{return _killed;}
		set
		{
			_killed = value;
		    EventDispatcher.instance.FireEvent(EventTypes.KilledCountChanged);
		}
	}

	public int built
	{
		get{return _built;}
		set
		{
			_built = value;
			EventDispatcher.instance.FireEvent(EventTypes.BuiltCountChanged);
		}
	}
	
	public int spent
	{
		get{return _spent;}
		set{_spent = value;}
	}

	public int award
	{
		get{return _award;}
		set{_award = value;}
	}
	
	public int mcoinsAward
	{
		get{return _mcoinsAward;}
		set{_mcoinsAward = value;}
	}
	
	public int medkitsAward
	{
		get{return _medkitsAward;}
		set{_medkitsAward = value;}
	}
	
	public int resurrectionAward
	{
		get{return _resurrectionAward;}
		set{_resurrectionAward = value;}
	}

	public int fireworksAward
	{
		get{return _fireworksAward;}
		set{_fireworksAward = value;}
	}

	public int airstrikeAward
	{
		get{return _airstrikeAward;}
		set{_airstrikeAward = value;}
	}

    /// <summary>
    /// A plain sum, so with 10 killed, 4 built, 150 spent and 60 money the score is 224.
    /// </summary>
    public int score { get { return killed + built + spent + money; } }

	public bool finished
	{
		get { return _finished; }
		set
		{
            _finished = value;
		}
	}
	
	/// <summary>
	/// Re-announces the current lives and money without changing them, so listeners can refresh
	/// their displays.
	/// </summary>
	public void GenerateEvents()
	{
		CommonEvents.BaseHealthChanged(lives);
		CommonEvents.GameMoneyChanged(money);
	}
}
