/*
 * Plays the upgrade shop, the magic shop and the in-level bonuses through taps on named buttons,
 * checking stars, gold, purchases and price labels after each step. Map and Level bring the game
 * to the map or into mission_01 with the tutorials finished. The small helpers read shop state,
 * wait for enemies, press the level at a world point or use a bonus. The money tests read each
 * price from the change in balance, and the last test points GAME_RESOURCES at hand-written data
 * files before clearing it.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class ShopTests
{
    const float Frame = Program.FrameTime;

    public ShopTests() { TestGame.Reset(); }

    static ProfileService Profile { get { return ProfileService.instance; } }

    /// <summary>
    /// Names are tapped in order, and each tap must return an empty string, so the first failing
    /// tap stops the test.
    /// </summary>
    static void Tap(params string[] names)
    {
        foreach (var name in names)
            Assert.Equal("", Program.Tap(name));
    }

    /// <summary>The map of a player who has won mission_01 and holds this money.</summary>
    static void Map(int stars, int gold)
    {
        foreach (var tutorial in Profile.tutorialData.tutorials)
            tutorial.finished = true;
        Profile.MissionsData["mission_01"].levelResult = LevelResult.Gold;
        Profile.commonData.stars = stars;
        Profile.commonData.gold = gold;
        SaveLoader.Save(false);
        TestGame.Start();
        Tap("DailyOkButton", "PlayButton");
    }

    static ShopElementInfo Info(WindowTypes shop)
    {
        // Reads the element info panel from the tabs controller of an open shop window; the cast
        // fails if the window's script is not a Shop.
        return ((Shop)WindowManager.instance.GetWindowController(shop).mainWindowScript).tabsController.shopElementInfo;
    }

    static bool Bought(UpgradeTypes type, UpgradeLevels level)
    {
        return Profile.purchasesData.GetPurchaseItem(type, level).bought;
    }

    [Fact]
    public void BuyingATowerUpgradeSpendsItsStarsAndUnlocksTheNext()
    {
        Map(100, 0);
        Tap("ShopButton", "shotgunUpgrade");
        var info = Info(WindowTypes.UpgradesShop);
        // With 100 stars and nothing bought, the shotgun upgrade offers no stars button yet.
        Assert.False(info.buyUpgradeForStarsButton.activeSelf);

        Tap("bolterUpgrade", "5.1.buyUpgradeStarsButton");
        // Bolter level 2 cost 100 - 70 = 30 stars; the next level's label then reads 60, and
        // buying it leaves 70 - 60 = 10.
        Assert.Equal(70, Profile.commonData.stars);
        Assert.True(Bought(UpgradeTypes.bolter, UpgradeLevels.Level_2));
        Assert.Equal("60", info.starsPrice.text);
        Tap("5.1.buyUpgradeStarsButton");
        Assert.Equal(10, Profile.commonData.stars);
        Assert.True(Bought(UpgradeTypes.bolter, UpgradeLevels.Level_3));

        Tap("shotgunUpgrade");
        // Once bolter is at level 3 the shotgun upgrade becomes buyable, for 80 stars.
        Assert.True(info.buyUpgradeForStarsButton.activeSelf);
        Assert.Equal("80", info.starsPrice.text);
    }

    [Fact]
    public void StarsShortOfThePriceArePaidUpInGoldAtTenToOne()
    {
        Map(25, 3);
        // Trace: 25 stars against the 30-star price leaves 5 short; one gold covers up to ten
        // stars, so after the dialog is confirmed the stars drop to 0 and the gold from 3 to 2.
        Tap("ShopButton", "5.1.buyUpgradeStarsButton", "DialogOk");
        Assert.Equal(0, Profile.commonData.stars);
        Assert.Equal(2, Profile.commonData.gold);
        Assert.True(Bought(UpgradeTypes.bolter, UpgradeLevels.Level_2));
    }

    [Fact]
    public void ACastleUpgradeIsBoughtForStarsAndABonusPackForGold()
    {
        Map(60, 20);
        Tap("MagicButton", "CastleTab", "TowersDurabilityUpgrade", "BuyCastleStarsButton");
        // The castle upgrade cost 60 - 10 = 50 stars, and the next level's label reads 80.
        Assert.Equal(10, Profile.commonData.stars);
        Assert.Equal(UpgradeLevels.Level_1, Profile.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.TowersDurability).level);
        Assert.Equal("80", Info(WindowTypes.MagicShop).starsPrice.text);

        Tap("BonusesTab", "FreezePack", "BuyBonusPackButton");
        var freeze = Profile.purchasesData.GetBonusItem(BonusTypes.Freeze);
        // The freeze pack cost 20 - 16 = 4 gold, and its next price label reads 15.
        Assert.Equal(16, Profile.commonData.gold);
        Assert.True(freeze.bought);
        Assert.Equal(2 + 2, freeze.count);
        Assert.Equal("15", Info(WindowTypes.MagicShop).buyBonusPriceGold.text);
    }

    [Fact]
    public void ALockedBonusBoughtForStarsCostsTheUnlockPriceShown()
    {
        Map(60, 0);
        Tap("MagicButton", "FreezePack");
        var info = Info(WindowTypes.MagicShop);
        // The locked bonus shows 4 as its price, and buying it with stars takes exactly that: 60 -
        // 56 = 4.
        Assert.Equal("4", info.buyBonusPriceGold.text);
        info.BuyBonusButtonStarsClick();
        Assert.Equal(56, Profile.commonData.stars);
        Assert.True(Profile.purchasesData.GetBonusItem(BonusTypes.Freeze).bought);
    }

    [Fact]
    public void ShowingAnUpgradeOfAnotherTabSwitchesToThatTab()
    {
        Map(0, 0);
        Tap("ShopButton");
        var tabs = ((Shop)WindowManager.instance.GetWindowController(WindowTypes.UpgradesShop).mainWindowScript).tabsController;
        // The test expects flamethrower's upgrade on tabs[1], which must become the only visible
        // content after a second of frames.
        tabs.ShowUpgrade(UpgradeTypes.flamethrower);
        PlayerLoop.Run(1f, Frame);
        Assert.True(tabs.tabs[1].content.activeSelf);
        Assert.False(tabs.tabs[0].content.activeSelf);
    }

    /// <summary>Taps the buttons and sees the bank offered instead, then closes it.</summary>
    static void SentToTheBank(params string[] names)
    {
        Tap(names);
        // TryClose must find the bank window open, which is the sign that the purchase was
        // refused.
        Assert.True(WindowManager.instance.TryClose(WindowTypes.BankMap));
    }

    [Fact]
    public void APurchaseWithTooLittleStarsOrGoldChangesNothing()
    {
        Map(25, 2);
        var repair = Profile.purchasesData.GetBonusItem(BonusTypes.Repair).count;
        // With 25 stars and 2 gold the gold purchase is refused; then, with no gold, neither the
        // 5-star shortfall, the repair pack nor the castle upgrade for gold can be paid.
        SentToTheBank("ShopButton", "BuyUpgradeGoldButton");
        Profile.commonData.gold = 0;
        SentToTheBank("5.1.buyUpgradeStarsButton", "DialogOk");
        SentToTheBank("UpgradesCloseButton", "MagicButton", "RepairPack", "BuyBonusPackButton");
        SentToTheBank("CastleTab", "BuyCastleGoldButton");

        // Nothing changed: the same stars, zero gold, the same repair count, no bolter level 2 and
        // no castle durability descriptor.
        Assert.Equal(25, Profile.commonData.stars);
        Assert.Equal(0, Profile.commonData.gold);
        Assert.Equal(repair, Profile.purchasesData.GetBonusItem(BonusTypes.Repair).count);
        Assert.False(Bought(UpgradeTypes.bolter, UpgradeLevels.Level_2));
        Assert.Null(Profile.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.CastleDurability));
    }

    /// <summary>mission_01 on a first run past the tutorials, every bonus bought, the play button pressed.</summary>
    static NewLevelManager Level()
    {
        foreach (var tutorial in Profile.tutorialData.tutorials)
            tutorial.finished = true;
        foreach (var bonus in Profile.purchasesData.bonuses)
            bonus.bought = true;
        TestGame.Start();
        GameService.instance.Play();
        return GameService.instance.levelManager;
    }

    static BaseTower Build(NewLevelManager level)
    {
        // Instantiates the Rifleman prefab on the first tower place and gives it half a second of
        // frames before it is used.
        var tower = ((GameObject)Object.Instantiate(Resources.Load("Rifleman"))).GetComponent<BaseTower>();
        tower.cachedTransform.position = level.towerPlaces[0].cachedTransform.position;
        tower.Set(level.towerPlaces[0], true);
        PlayerLoop.Run(0.5f, Frame);
        return tower;
    }

    static EnemyUnit FirstEnemy(NewLevelManager level)
    {
        // Steps one frame at a time, with no limit, until a wave spawns its first attacker.
        while (level.waveManager.attackers.Count == 0)
            PlayerLoop.Step(Frame);
        return level.waveManager.attackers[0];
    }

    /// <summary>Taps the bonus's icon and sees one of it used.</summary>
    static void Use(BonusTypes type, string icon)
    {
        int count = Profile.purchasesData.GetBonusItem(type).count;
        Tap(icon);
        Assert.Equal(count - 1, Profile.purchasesData.GetBonusItem(type).count);
    }

    static bool CoolingDown(BonusTypes type)
    {
        // Single throws unless exactly one icon of the type is in the scene.
        return Object.FindObjectsOfType<ScreenBonusIcon>().Single(i => i.bonusType == type).IsCoolDownActive();
    }

    /// <summary>A press on the level at a world point.</summary>
    static void Press(Vector3 world)
    {
        // The press and the release land in separate frames, so each is seen on its own step.
        Input.Press(Camera.main.WorldToScreenPoint(world));
        PlayerLoop.Step(Frame);
        Input.Release();
        PlayerLoop.Step(Frame);
    }

    [Fact]
    public void RepairHealsTheBaseAndTheDamagedTowers()
    {
        var level = Level();
        var tower = Build(level);
        var data = Profile.currentLevelData;
        // Lives start at 10 and the tower at half health, so both have room to be healed.
        data.lives = 10;
        tower.GetDamage(tower.MaxHealth / 2);

        Use(BonusTypes.Repair, "0.RepairButton");
        // The cooldown starts at once and is over by the end of the 5 s run.
        Assert.True(CoolingDown(BonusTypes.Repair));
        PlayerLoop.Run(5f, Frame);
        // 0.02 of a life per 1/100 s for 5 s, and a tenth of the tower's health a second.
        Assert.InRange(data.lives, 19, 20);
        Assert.InRange(tower.health, tower.MaxHealth * 0.95f, tower.MaxHealth);
        Assert.False(CoolingDown(BonusTypes.Repair));
    }

    [Fact]
    public void ResurrectionRaisesADeadTowerWithItsShareOfHealth()
    {
        var level = Level();
        var tower = Build(level);
        // Twice its maximum health kills the tower outright.
        tower.GetDamage(tower.MaxHealth * 2);
        Assert.Equal(TowerStates.Died, tower.state);

        // Choosing resurrection and then pressing on the tower must raise it with half its maximum
        // health and leave two resurrections.
        Tap("1.RessurectionButton");
        Press(tower.cachedTransform.position);
        Assert.Equal(TowerStates.Live, tower.state);
        Assert.Equal(tower.MaxHealth / 2, tower.health);
        Assert.Equal(2, Profile.purchasesData.GetBonusItem(BonusTypes.Ressurection).count);
    }

    [Fact]
    public void FreezeSlowsTheEnemiesByItsCoefficient()
    {
        var level = Level();
        var enemy = FirstEnemy(level);
        // Measures the drop in remaining path distance over one second of frames.
        Func<float> walked = () => { var from = enemy.RemainingDistance(); PlayerLoop.Run(1f, Frame); return from - enemy.RemainingDistance(); };
        var speed = walked();

        Use(BonusTypes.Freeze, "2.ProtectiveBarrageButton");
        Assert.True(CoolingDown(BonusTypes.Freeze));
        // Under freeze the enemy must walk half as far in the same second, to two decimal places.
        Assert.Equal(speed * 0.5f, walked(), 2);
    }

    [Fact]
    public void TheAirStrikeDamagesTheEnemiesInItsEllipseOnly()
    {
        var level = Level();
        var first = FirstEnemy(level);
        while (level.waveManager.attackers.Count < 2)
            PlayerLoop.Step(Frame);
        var second = level.waveManager.attackers[1];
        var from = first.cachedTransform.position;
        PlayerLoop.Run(1f, Frame);
        var velocity = first.cachedTransform.position - from;
        // Where the first will be when the bomb falls 1.5 s later, then half the strike's radius
        // (120) on; the second walks 2.5 s behind.
        var target = first.cachedTransform.position + velocity * 1.5f + velocity.normalized * 60;
        // The map's ground, which the press lands on.
        var ground = new GameObject("Ground", typeof(MouseEventReceiver));
        ground.AddComponent<BoxCollider>().size = new Vector3(4000, 4000, 1);
        ground.transform.position = new Vector3(0, 0, 100);

        Tap("3.SquashingButton");
        Press(target);
        // The strike leaves one meteor and starts its cooldown.
        Assert.Equal(1, Profile.purchasesData.GetBonusItem(BonusTypes.Meteor).count);
        Assert.True(CoolingDown(BonusTypes.Meteor));
        // Waits for the first hit, then expects the first enemy at 49 to 71 percent of its health
        // and the second, outside the ellipse, untouched.
        while (first.health == first.MaxHealth)
            PlayerLoop.Step(Frame);
        Assert.InRange(first.health, first.MaxHealth * 0.49f, first.MaxHealth * 0.71f);
        Assert.Equal(second.MaxHealth, second.health);
    }

    [Fact]
    public void CommentsInsideTheUpgradesDataAreSkipped()
    {
        var dir = Path.Combine(TestGame.DataPath, "Resources");
        Directory.CreateDirectory(Path.Combine(dir, "XML"));
        File.Copy(Path.Combine(Resources.Root, "towers_csv.txt"), Path.Combine(dir, "towers_csv.txt"));
        // Each data file hides an XML comment among its elements, and the reader must skip it and
        // still see the child element.
        File.WriteAllText(Path.Combine(dir, "XML", "towers_hierarchy.xml"),
            "<towers><tower type=\"bolter\"><!-- its branch --><tower type=\"shotgun\" /></tower></towers>");
        File.WriteAllText(Path.Combine(dir, "XML", "castle.xml"),
            "<castle><Upgrade type=\"CastleDurability\"><parameters><!-- levels --><level value=\"10\" /></parameters></Upgrade></castle>");
        // Points the readers at this folder; the finally block clears the variable so later tests
        // read the normal resources.
        Environment.SetEnvironmentVariable("GAME_RESOURCES", dir);
        try
        {
            var upgrades = PurchaseXMLReader.Read();
            Assert.Equal(6, upgrades.Count);
            Assert.Equal(UpgradeTypes.shotgun, upgrades[2].next.Single().type);
            Assert.Equal(10, PurchaseXMLReader.ReadCastleUpgrades()[0].value);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_RESOURCES", null);
        }
    }
}
