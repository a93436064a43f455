/*
 * Records level starts, level results and real-money purchases as they happen and answers
 * questions about them. Only the fields marked DataMember go through the serializer, so the play
 * time, start count, last start time and both lists are kept with the profile. Each event is
 * stamped with DateTime.Now, local time, and later compared against the current time, so the
 * five-day and three-day tests follow the device clock. The common statistic adds figures read
 * from other parts of the profile through ProfileService.instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Common.Statistic;

/// <summary>
/// The player's history for the statistics and the special offers: play time, levels started and
/// their results, and real-money purchases.
/// </summary>
[DataContract]
public class StatData
{
    [DataContract]
    public class PurchaseRecord
    {
        [DataMember] public string name;
        [DataMember] public float price;
        [DataMember] public bool specialOffer;
        /// <summary>
        /// Local time at registration, as set by RegPurchase.
        /// </summary>
        [DataMember] public DateTime date;
    }

    [DataMember] public float AllPlayTime;
    [DataMember] private int levelsStarted;
    [DataMember] private DateTime lastLevelStart;
    /// <summary>
    /// Results in the order they were logged; the failure test reads only the last two.
    /// </summary>
    [DataMember] private List<LevelResult> levelResults = new List<LevelResult>();
    [DataMember] private List<PurchaseRecord> purchases = new List<PurchaseRecord>();

    public void RegStartingPlayingLevel()
    {
        levelsStarted++;
        // Overwrites the previous start time, so only the latest start is kept.
        lastLevelStart = DateTime.Now;
    }

    /// <summary>
    /// Keeps the result of the level just ended and reports it.
    /// </summary>
    public void LogLevelResult(LevelResult result)
    {
        levelResults.Add(result);
        // currentLevelData may be null here; the report then carries an empty mission name.
        var level = ProfileService.instance.currentLevelData;
        ReportSystem.Instance.ReportEvent("LevelResult", new Dictionary<string, object>
        {
            { "mission", level == null ? "" : level.MissionName }, { "result", result.ToString() }
        });
    }

    public void ResetLevelSuccesHistory()
    {
        levelResults.Clear();
    }

    public bool IsLastTwoLevesFailed()
    {
        // Example: [x, None, None] for any x gives true; [None, x] with x not None, or a single
        // None, gives false, since fewer than two entries always give false.
        return levelResults.Count >= 2 && levelResults.Skip(levelResults.Count - 2).All(r => r == LevelResult.None);
    }

    public bool IsLastPlayingLevelWasMoreThanFiveDaysAgo()
    {
        // False until a level has been started once, so a new profile does not count as five days
        // away.
        return levelsStarted > 0 && (DateTime.Now - lastLevelStart).TotalDays > 5;
    }

    /// <summary>
    /// True also when nothing was bought outside the special offers.
    /// </summary>
    public bool IsLastNonSpecialOfferPurchaseWasMoreThanThreeDaysAgo()
    {
        // LastOrDefault takes the latest in list order, which is the order RegPurchase added them.
        var last = purchases.LastOrDefault(p => !p.specialOffer);
        return last == null || (DateTime.Now - last.date).TotalDays > 3;
    }

    public void RegPurchase(string name, float price, bool specialOffer)
    {
        purchases.Add(new PurchaseRecord { name = name, price = price, specialOffer = specialOffer, date = DateTime.Now });
    }

    public float MoneySpentWithoutSpecialOffer
    {
        // With no such purchases the sum is 0.
        get { return purchases.Where(p => !p.specialOffer).Sum(p => p.price); }
    }

    /// <summary>
    /// The purchases as plain values, as the statistics store them.
    /// </summary>
    public List<object> Purchases
    {
        get
        {
            // New dictionaries are built on each read, so changing the returned list does not
            // touch the stored records.
            return purchases.Select(p => (object)new Dictionary<string, object>
            {
                { "name", p.name }, { "price", p.price }, { "specialOffer", p.specialOffer }, { "date", p.date }
            }).ToList();
        }
    }

    public Dictionary<string, object> GetCommonStatistic()
    {
        var profile = ProfileService.instance;
        return new Dictionary<string, object>
        {
            { "playTime", AllPlayTime },
            { "levelsStarted", levelsStarted },
            { "completedLevels", profile.commonData.completedLevels },
            { "gold", profile.commonData.gold },
            { "stars", profile.commonData.stars },
            { "purchasesCount", purchases.Count },
            { "playDaysInARow", profile.everyDayManager.PlayDaysInARow }
        };
    }
}
