/*
 * Exercises the bank window, in-app purchases, special offers and the Belnotia online services on
 * a game that each test resets and starts anew. Game time moves only when a test steps PlayerLoop
 * in frames of Program.FrameTime, so after every action a test runs the loop itself, either for a
 * fixed span or, through RunUntil, until a condition holds. OpenIAB.TestStore is static and one
 * test sets it, so Dispose clears it after every test. The network tests start a local
 * BelnotiaServer on a port found free just before, and point the services' settings at its URL.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Common;
using Common.Belnotia;
using Common.Purchases;
using OnePF;
using UnityEngine;
using Xunit;

public class BankTests : IDisposable
{
    public BankTests()
    {
        TestGame.Reset();
        TestGame.Start();
    }

    public void Dispose()
    {
        // If this were left set, a stub that approves every sku would let the next test's
        // purchases succeed, while the unpaid-pack test expects its purchase to fail with no stub.
        OpenIAB.TestStore = null;
    }

    /// <summary>
    /// The window's main script is cast to BankController, so the type must open a bank window;
    /// Init then selects the tab, and tab 1 holds the coin packs.
    /// </summary>
    static BankController OpenBank(WindowTypes type, int tab)
    {
        var bank = (BankController)WindowManager.instance.OpenWindow(type).mainWindowScript;
        bank.Init(tab);
        return bank;
    }

    static void RunUntil(Func<bool> done)
    {
        // The deadline is wall-clock time, not game time, so a slow machine gets fewer frames
        // before it; nothing is asserted here, and callers check the condition afterwards.
        var until = DateTime.Now.AddSeconds(10);
        while (!done() && DateTime.Now < until)
            PlayerLoop.Step(Program.FrameTime);
    }

    [Fact]
    public void GoldPurchasesSpendAndCreditAsTheTablesSayAndAreRefusedWithTooLittle()
    {
        var profile = ProfileService.instance;
        var bank = OpenBank(WindowTypes.Bank, 0);
        // Buttons with no coin package are the ones paid in gold; the test expects 13 of them
        // across all tabs.
        var buttons = bank.tabsController.tabs.SelectMany(t => t.elements).Where(b => b.CoinsPackage == PurchaseNames.Unknown).ToList();
        Assert.Equal(13, buttons.Count);
        foreach (var button in buttons)
        {
            Func<int> held;
            PurchasePackage package;
            Action buy;
            // Each branch picks the counter that the package adds to: lives for health, level
            // money for silver, otherwise the bonus item's count. held is a lambda, so it rereads
            // the live value after each buy.
            if (button.healthPackage != BuyHealthPackages.None)
            {
                held = () => profile.currentLevelData.lives;
                package = bank.healthPackages[button.healthPackage];
                buy = button.BuyHealthButtonClick;
            }
            else if (button.silverPackage != BuyMoneyPackages.None)
            {
                held = () => profile.currentLevelData.money;
                package = bank.moneyPackages[button.silverPackage];
                buy = button.BuySilverButtonClick;
            }
            else
            {
                held = () => profile.purchasesData.GetBonusItem(button.bonusType).count;
                package = bank.supplyPackages[button.supplyPackage];
                buy = button.BuySupplyButtonClick;
            }
            int before = held();
            // When gold is exactly the price it must fall to 0; with a price of 30 and a result of
            // 5, gold goes from 30 to 0 and the counter rises by 5.
            profile.commonData.gold = package.Price;
            buy();
            Assert.Equal(0, profile.commonData.gold);
            Assert.Equal(before + package.result, held());

            // One gold short, the buy must change neither gold nor the counter, which still shows
            // the first buy's gain; instead the bank must switch to tab 1, whose elements are all
            // active.
            profile.commonData.gold = package.Price - 1;
            buy();
            Assert.Equal(package.Price - 1, profile.commonData.gold);
            Assert.Equal(before + package.result, held());
            Assert.True(bank.tabsController.tabs[1].elements.All(e => e.gameObject.activeSelf), button.name + " moves to the gold tab");
            // Returns to the first tab, so the next button starts from the same view.
            bank.tabsController.Init(0);
        }
    }

    [Fact]
    public void AnUnpaidGoldPackCreditsNothing()
    {
        var profile = ProfileService.instance;
        // BankMap opens straight on tab 1; no store stub is set, so the purchase of CoinsPack1
        // must fail.
        var bank = OpenBank(WindowTypes.BankMap, 1);
        int gold = profile.commonData.gold;
        bool refused = false;
        OpenIABEventManager.purchaseFailedEvent += (code, message) => refused = true;
        bank.tabsController.tabs[1].elements.First(b => b.CoinsPackage == PurchaseNames.CoinsPack1).BuyGoldButtonClick();
        // One second of frames lets the failure event arrive before the checks; neither gold nor
        // the spent-money stat may change.
        PlayerLoop.Run(1f, Program.FrameTime);
        Assert.True(refused);
        Assert.Equal(gold, profile.commonData.gold);
        Assert.Equal(0, profile.StatData.MoneySpentWithoutSpecialOffer);
    }

    [Fact]
    public void PurchaseConsumerCreditsAPurchaseThatSucceeds()
    {
        var profile = ProfileService.instance;
        int gold = profile.commonData.gold;
        OpenIAB.TestStore = sku => true;
        InnAppSystem.Instance.Purchase(PurchaseNames.CoinsPack3);
        PlayerLoop.Run(0.5f, Program.FrameTime);
        // The credit must equal the amount that PurchaseConsumer lists for CoinsPack3, and
        // afterwards the spent-money stat must read 4.99.
        Assert.Equal(gold + PurchaseConsumer.Instance.GetCurrencyPurchaseInfo(PurchaseNames.CoinsPack3).Amount, profile.commonData.gold);
        Assert.Equal(4.99f, profile.StatData.MoneySpentWithoutSpecialOffer);
    }

    /// <summary>
    /// IsOnMap is set before CheckOffers, and one frame runs after it. An active offer's type is
    /// then read back from PlayerPrefs under TYPE_KEY; with no active offer the result is
    /// Undefined.
    /// </summary>
    static SpecialOfferType CheckedOffer()
    {
        var offers = SpecialOfferController.Instance;
        offers.IsOnMap = true;
        SpecialOfferLogic.Instance.CheckOffers();
        PlayerLoop.Step(Program.FrameTime);
        return offers.IsSpecialOfferActive() ? (SpecialOfferType)PlayerPrefs.GetInt(SpecialOfferController.TYPE_KEY) : SpecialOfferType.Undefined;
    }

    [Fact]
    public void OfferRulesPickThePackTheirConditionsName()
    {
        var profile = ProfileService.instance;
        var mission3 = profile.MissionsData["mission_03"];
        mission3.opened = true;
        // A gold result on mission_03 must start no offer; lowering it to silver must start
        // BeginnersPack and put the special offer window on top.
        mission3.levelResult = LevelResult.Gold;
        Assert.Equal(SpecialOfferType.Undefined, CheckedOffer());
        mission3.levelResult = LevelResult.Silver;
        Assert.Equal(SpecialOfferType.BeginnersPack, CheckedOffer());
        Assert.Same(WindowManager.instance.GetWindowController(WindowTypes.SpecialOffer), WindowManager.instance.TopWindow);

        // The beginners' offer is ended first. Then CheatCorrection gets 24 * 3600 = 86,400
        // seconds, one day, and two levels are logged with no result; together these must lead to
        // SurvivorsPack.
        SpecialOfferController.Instance.EndCurrentSpecialOffer();
        profile.everyDayManager.CheatCorrection = 24 * 3600;
        profile.StatData.LogLevelResult(LevelResult.None);
        profile.StatData.LogLevelResult(LevelResult.None);
        Assert.Equal(SpecialOfferType.SurvivorsPack, CheckedOffer());
    }

    [Fact]
    public void AnOfferRewoundToItsEndEndsAndGoesIntoTheHistory()
    {
        var offers = SpecialOfferController.Instance;
        offers.StartSpecialOffer(SpecialOfferType.SurvivorsPack);
        // RewindForward(12) carries the offer past its end; after one frame the offer must count
        // as passed and its stored completion time must be empty.
        offers.RewindForward(12);
        PlayerLoop.Step(Program.FrameTime);
        Assert.True(offers.IsOfferAlreadyPassed(SpecialOfferType.SurvivorsPack));
        Assert.Equal(string.Empty, PlayerPrefs.GetString(SpecialOfferController.COMPLETION_TIME_KEY));
    }

    [Fact]
    public void ARegisteredOfferIsReceivedOnceAndStaysTakenAfterDisable()
    {
        var registry = SpecialOfferRegistry.Instance;
        registry.RegisterSpecialOffer(SpecialOfferType.BeginnersPack);
        SpecialOfferType offer;
        Assert.True(registry.TryReceiveRegisteredSpecialOffer(out offer));
        Assert.Equal(SpecialOfferType.BeginnersPack, offer);
        // A second receive returns false, and switching the component off and on must not bring
        // the taken offer back.
        Assert.False(registry.TryReceiveRegisteredSpecialOffer(out offer));
        registry.enabled = false;
        registry.enabled = true;
        Assert.False(registry.TryReceiveRegisteredSpecialOffer(out offer));
    }

    static int FreePort()
    {
        // Binding port 0 lets the system choose a free port; the listener stops at once so that
        // the test's server can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public void AGiftMessageCreditsWhatItNames()
    {
        int port = FreePort();
        var messages = Path.Combine(TestGame.DataPath, "messages.json");
        // The local server serves this gift text; the assertions expect 120 more gold and 7 more
        // stars from it.
        File.WriteAllText(messages, "{\"gift\": \"120M 7S\"}");
        using (var server = new BelnotiaServer(port, messages))
        {
            var services = BelnotiaServices.Instance;
            services.Settings["giftsUrl"] = server.Url + "gifts";
            var common = ProfileService.instance.commonData;
            int gold = common.gold, stars = common.stars;
            services.GetGifts();
            // The loop waits for any change in gold; if none comes within ten seconds, the
            // assertions below fail.
            RunUntil(() => common.gold != gold);
            Assert.Equal(gold + 120, common.gold);
            Assert.Equal(stars + 7, common.stars);
        }
    }

    [Fact]
    public void TheLoginIsTriedAgainAfterANetworkError()
    {
        int port = FreePort();
        var services = BelnotiaServices.Instance;
        // The settings as services.xml gives them, with the login service not up yet.
        services.Settings["loginService"] = "http://localhost:" + port + "/";
        services.Settings["applicationSlug"] = "td";
        services.Settings["platform"] = "android";
        services.Settings["signingKey"] = services.Settings["debugSigningKey"] = "stand-in";
        // SettingsGotten is private, so it is set through reflection; the services then treat the
        // settings above as loaded.
        typeof(BelnotiaServices).GetProperty("SettingsGotten", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(services, true);
        // A run one second longer than RequestRepeatTimer lets the first login attempt hit the
        // closed port. The sleep gives the failed request real time to finish, and one frame then
        // handles the error.
        PlayerLoop.Run(BelnotiaServices.RequestRepeatTimer + 1, Program.FrameTime);
        System.Threading.Thread.Sleep(500);
        PlayerLoop.Step(Program.FrameTime);
        using (new BelnotiaServer(port, null))
        {
            // With the server up, another RequestRepeatTimer of frames is needed for the retry
            // before the wait for Ready.
            PlayerLoop.Run(BelnotiaServices.RequestRepeatTimer, Program.FrameTime);
            RunUntil(() => services.ReadyState == BelnotiaServices.State.Ready);
            Assert.Equal(BelnotiaServices.State.Ready, services.ReadyState);
        }
    }

    [Fact]
    public void TheServerTimeIsTheUtcInstantAtTheServersOffset()
    {
        using (var server = new BelnotiaServer(FreePort(), null) { TzOffset = 3 })
        {
            var services = BelnotiaServices.Instance;
            // Both config URLs point at the server's services.xml, so the lookup succeeds
            // whichever one the services read.
            services.Settings["servicesConfigUrl"] = services.Settings["servicesDebugConfigUrl"] = server.Url + "services.xml";
            PlayerLoop.Run(BelnotiaServices.RequestRepeatTimer, Program.FrameTime);
            RunUntil(() => services.ReadyState == BelnotiaServices.State.Ready);
            services.Settings["loginService"] = server.Url;
            DateTimeOffset? time = null;
            BelnotiaServices.OnTimeGotten += t => time = t;
            services.GetServerTime();
            RunUntil(() => time != null);
            // OnTimeGotten is static and assignable, so it is reset to an empty delegate to drop
            // this test's handler.
            BelnotiaServices.OnTimeGotten = delegate { };
            // The offset must be the server's 3 hours, while the instant stays within a minute of
            // the current UTC time.
            Assert.Equal(TimeSpan.FromHours(3), time.Value.Offset);
            Assert.InRange((time.Value - DateTimeOffset.UtcNow).TotalMinutes, -1, 1);
        }
    }
}
