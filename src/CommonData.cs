using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Common.Statistic;

/// <summary>
/// The player's money: stars (earned in missions, spent in the shop) and gold (the premium money).
/// Every change is announced; spending more than is held is refused and changes nothing.
/// </summary>
[DataContract]
public class CommonData
{
    [DataMember] private int _gold;
    [DataMember] private int _stars;
    [DataMember] public string belnotiaUserId;
    [DataMember] public bool ressurectionBonusPackShowed;

    public int gold
    {
        get { return _gold; }
        set
        {
            _gold = value;
            CommonEvents.GoldMoneyChanged(value);
        }
    }

    public int stars
    {
        get { return _stars; }
        set
        {
            _stars = value;
            CommonEvents.StarsMoneyChanged(value);
        }
    }

    /// <summary>
    /// The missions won (with a medal).
    /// </summary>
    public int completedLevels
    {
        get { return ProfileService.instance.MissionsData.Values.Count(l => l.levelResult != LevelResult.None); }
    }

    public bool TrySpendGold(int price)
    {
        if (price > gold)
            return false;
        gold -= price;
        ReportSpent("gold", price);
        return true;
    }

    public bool TrySpendStars(int price)
    {
        if (price > stars)
            return false;
        stars -= price;
        ReportSpent("stars", price);
        return true;
    }

    private static void ReportSpent(string currency, int amount)
    {
        ReportSystem.Instance.ReportEvent("MoneySpent", new Dictionary<string, object> { { "currency", currency }, { "amount", amount } });
    }
}
