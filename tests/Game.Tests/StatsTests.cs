/*
 * Captures console output to check that ReportSystem sends an event to every reporter along with
 * the common statistics, writes a purchase price in the current culture and stays silent in a
 * debug build. A second test checks that spend events around a purchase are stored as Parse
 * objects. Logged restores the original writer in its finally block even when the action throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Common;
using Common.Statistic;
using Parse;
using UnityEngine;
using Xunit;

public class StatsTests
{
    public StatsTests() { TestGame.Reset(); }

    static string Logged(Action action)
    {
        var saved = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(saved); }
        return log.ToString();
    }

    [Fact]
    public void AReportReachesEveryReporterWithTheCommonStatisticsButNotInADebugBuild()
    {
        TestGame.Start();
        var report = Logged(() => ReportSystem.Instance.ReportEvent("BankButtonTapped", new Dictionary<string, object> { { "button", "tab_gold" } }));
        Assert.Contains("Flurry: event BankButtonTapped", report);
        // levelsStarted appearing in the output shows that the common statistics travel with the
        // event.
        Assert.Contains("levelsStarted", report);
        Assert.Contains("Parse analytics: BankButtonTapped", report);
        Assert.Contains("Facebook: app event BankButtonTapped", report);

        // A purchase carries its price on a device whose decimal point is a comma.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { report = Logged(() => ReportSystem.Instance.ReportEvent("Purchases", new Dictionary<string, object> { { "purchaseName", "CoinsPack1" } })); }
        finally { CultureInfo.CurrentCulture = culture; }
        Assert.Contains("Facebook: app event Purchases (0,99)", report);

        // Once IsDebug is set, even the same event must reach no reporter.
        BuildVersions.Instance.IsDebug = true;
        report = Logged(() => ReportSystem.Instance.ReportEvent("BankButtonTapped", new Dictionary<string, object>()));
        Assert.DoesNotContain("BankButtonTapped", report);
    }

    [Fact]
    public void MoneySpentOneFiveAndTenEventsAfterAPurchaseIsKeptAsAfterPayActivity()
    {
        TestGame.Start();
        ReportSystem.Instance.ReportEvent("Purchases", new Dictionary<string, object> { { "purchaseName", "CoinsPack1" } });
        // Eleven spends after one purchase must leave exactly three AfterPayActivity records,
        // matching the first, fifth and tenth spend of the test's name, and one BeforePayActivity
        // record.
        for (int i = 0; i < 11; i++)
            ProfileService.instance.commonData.TrySpendStars(0);
        var after = ParseObject.GetQuery("AfterPayActivity").FindAsync().Result.ToList();
        Assert.Equal(3, after.Count);
        Assert.Single(ParseObject.GetQuery("BeforePayActivity").FindAsync().Result);
    }
}
