/*
 * Plays mission_01 through its heads-up display, tapping named colliders with Program.Tap and
 * reading the level's money, towers and waves. Level skips the tutorials and starts the game. Taps
 * and Shown act on whatever the scene holds at that moment, so each check depends on the taps
 * before it, in order. RunUntil steps up to 3000 frames and fails the test if the condition never
 * holds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class HudTests
{
    public HudTests() { TestGame.Reset(); }

    /// <summary>
    /// A first run past the tutorials, straight into mission_01 (paused until the play button);
    /// mission_02 played, so the flamethrower is unlocked.
    /// </summary>
    static NewLevelManager Level()
    {
        var profile = ProfileService.instance;
        foreach (var tutorial in profile.tutorialData.tutorials)
            tutorial.finished = true;
        profile.MissionsData["mission_02"].levelResult = LevelResult.Bronze;
        TestGame.Start();
        return GameService.instance.levelManager;
    }

    static void Tap(string name)
    {
        // The test expects Program.Tap to return an empty string; any other string fails the
        // assertion and shows in its message.
        Assert.Equal("", Program.Tap(name));
    }

    static bool Shown(string name)
    {
        // FindObjectsOfType finds only active objects, so a button counts as shown when its object
        // is active and its collider is enabled.
        return Object.FindObjectsOfType<Collider>().Any(c => c.enabled && c.name == name);
    }

    static void RunUntil(System.Func<bool> done)
    {
        for (int i = 0; i < 3000 && !done(); i++)
            PlayerLoop.Step(Program.FrameTime);
        Assert.True(done());
    }

    static int Money
    {
        get { return ProfileService.instance.currentLevelData.money; }
        set { ProfileService.instance.currentLevelData.money = value; }
    }

    static BaseTower BuildRifleman(NewLevelManager level)
    {
        // The first rifleman tap picks the tower and the second builds it; the tower is then read
        // from place 0, the place behind TowerPlace1.
        Tap("TowerPlace1");
        Tap("riflemanButton");
        Tap("riflemanButton");
        return level.towerPlaces[0].Tower;
    }

    [Fact]
    public void BuildingOnAPlaceSpendsThePriceAndFillsThePlace()
    {
        var level = Level();
        int opened = 0;
        EventDispatcher.instance.Subscribe(EventTypes.BuyTowerMenuOpened, () => opened++);
        int money = Money;

        Tap("TowerPlace1");
        Assert.Equal(1, opened);
        // A single tap only selects: no money is spent and the place stays empty.
        Tap("riflemanButton");
        Assert.Equal(money, Money);
        Assert.Null(level.towerPlaces[0].Tower);
        Tap("riflemanButton");

        var tower = level.towerPlaces[0].Tower;
        Assert.Equal(UpgradeTypes.bolter, tower.type);
        Assert.Equal(TowerStates.Live, tower.state);
        // The price comes off the money only at the second tap, and the build menu closes.
        Assert.Equal(money - tower.descriptor.gamePrice, Money);
        Assert.Contains(tower, level.towers);
        Assert.False(Shown("riflemanButton"));
    }

    [Fact]
    public void ReplacingATowerCostsTheNewPriceLessHalfOfEveryLevelPaidFor()
    {
        var level = Level();
        var old = BuildRifleman(level);
        old.Upgrade(GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(UpgradeTypes.bolter, UpgradeLevels.Level_3), true);
        // Money is fixed at 200 after the upgrade, so the refund arithmetic below starts from a
        // known sum.
        int money = Money = 200;

        Tap(old.name);
        Tap("SellButton");
        Assert.False(Shown("riflemanButton"));
        // The first flamethrower tap already hides the old tower; the second builds the new one.
        Tap("flamethrowerButton");
        Assert.False(old.gameObject.activeSelf);
        Tap("flamethrowerButton");

        // 80 for the flamethrower, less half of 60, 40 and 50 for the rifleman's three levels.
        Assert.Equal(money - (80 - (30 + 20 + 25)), Money);
        Assert.Equal(UpgradeTypes.flamethrower, level.towerPlaces[0].Tower.type);
        // Unity's overloaded equality makes a destroyed object equal null, so this checks that the
        // old tower was destroyed.
        Assert.True(old == null);
    }

    [Fact]
    public void AnUpgradeIsOfferedAndBoughtOnlyOnceTheExperienceIsFull()
    {
        var level = Level();
        var tower = BuildRifleman(level);
        // Level_2 is marked as bought, so it may be offered once the experience is full.
        ProfileService.instance.purchasesData.GetPurchaseItem(UpgradeTypes.bolter, UpgradeLevels.Level_2).bought = true;
        int money = Money;

        Tap(tower.name);
        Assert.False(Shown("UpgradeButton0"));
        tower.experience = tower.descriptor.experience;
        Assert.True(Shown("UpgradeButton0"));
        Tap("UpgradeButton0");

        Assert.Equal(UpgradeLevels.Level_2, tower.level);
        // The upgrade costs 40, the second level's price in the replacement test's arithmetic.
        Assert.Equal(money - 40, Money);
        Assert.False(Shown("UpgradeButton0"));
    }

    [Fact]
    public void ARepairWithMoneyForOnlyPartOfItRepairsThatPart()
    {
        var level = Level();
        var tower = BuildRifleman(level);
        tower.GetDamage(50);
        Money = 3;

        // Half the health costs ceil(0.5 * 60 * 0.2) = 6; 3 buys half of that half.
        Tap(tower.name);
        // The repair spends all 3 and restores 25 of the 50 health lost, so 75 is expected and the
        // menu stays open for the rest.
        Tap("RepairButton");
        Assert.Equal(75, tower.health, 3);
        Assert.Equal(0, Money);
        Assert.True(tower.isOpenedMenu);

        Money = 10;
        // The price of the remaining repair is read from the menu's label; paying it must fill the
        // health and close the menu.
        int price = int.Parse(Object.FindObjectOfType<TowerMenu>().repairPrice.text);
        Tap("RepairButton");
        Assert.Equal(tower.MaxHealth, tower.health);
        Assert.Equal(10 - price, Money);
        Assert.False(tower.isOpenedMenu);
    }

    [Fact]
    public void PlayEndsThePauseThenSwitchesSpeedAndTheNextWaveComesOnSkipOrAFullBar()
    {
        var level = Level();
        var waves = level.waveManager;
        var time = GameService.instance.timeManager;
        int skips = 0;
        EventDispatcher.instance.Subscribe(EventTypes.SkipWaveButtonPressed, () => skips++);

        Assert.Equal(GameModes.Pause, GameService.instance.mode);
        // The first tap only ends the pause, at speed 1; later taps switch between speeds 1 and 3.
        Tap("PlayButton");
        Assert.Equal(GameModes.Play, GameService.instance.mode);
        Assert.Equal(1f, time.timeScale);
        Tap("PlayButton");
        Assert.Equal(3f, time.timeScale);
        Tap("PlayButton");
        Assert.Equal(1f, time.timeScale);

        RunUntil(() => Shown("SkipWaveButton"));
        Assert.Equal(0, waves.currentWave);
        // Skipping the first wave must start wave 1 at once and pay the skip reward, which must be
        // positive.
        int money = Money, reward = level.GetRewardForSkip();
        Assert.True(reward > 0);
        Tap("SkipWaveButton");
        Assert.Equal(1, skips);
        Assert.Equal(1, waves.currentWave);
        Assert.Equal(money + reward, Money);
        Assert.False(Shown("SkipWaveButton"));

        RunUntil(() => Shown("SkipWaveButton"));
        // Left alone, the next wave must not start within 9.5 s of the button showing, but must
        // start by 10.5 s. currentWave counts from 0, so wave 2 shows as 3/3.
        PlayerLoop.Run(9.5f, Program.FrameTime);
        Assert.Equal(1, waves.currentWave);
        PlayerLoop.Run(1f, Program.FrameTime);
        Assert.Equal(2, waves.currentWave);
        Assert.Equal("3/3", GameObject.Find("WaveLabel").GetComponent<tk2dTextMesh>().text);
    }

    [Fact]
    public void AWavesIconsStandPerSubwaveWhereItsPathEntersAndEachHidesWhenItsOwnEnemyWalksIn()
    {
        var waves = Level().waveManager;
        Tap("PlayButton");
        RunUntil(() => Shown("SkipWaveButton"));
        Tap("SkipWaveButton");

        // The second wave: walkers at once, dog walkers from 2 s; the first wave's last walker is
        // still to pass the icons.
        var icons = Object.FindObjectsOfType<CurrentWaveIconScript>();
        // There is one icon per subwave, in subwave order, each at its attackers' entry position.
        Assert.Equal(new[] { EnemyType.walker, EnemyType.dogwalker }, icons.Select(i => i.Type));
        Assert.Equal(waves.GetCurrentAttackersPositions().Select(p => p.pos), icons.Select(i => i.transform.position));
        RunUntil(() => !icons[0].gameObject.activeSelf);
        // The dog walkers' icon stays up, and the hidden icon must overlap a walker of the new
        // wave, not one of the first wave.
        Assert.True(icons[1].gameObject.activeSelf);
        Assert.Contains(waves.attackers, e => e.descriptor.type == EnemyType.walker && e.GetSubwaveStartTime() == 0 && icons[0].collider.bounds.Intersects(e.collider.bounds));
    }

    [Fact]
    public void TheTowerMenuHearsOnlyTheHealthOfTheTowerItShows()
    {
        var level = Level();
        var first = BuildRifleman(level);
        Tap("TowerPlace2");
        Tap("riflemanButton");
        Tap("riflemanButton");
        var second = level.towerPlaces[1].Tower;
        second.name = "SecondRifleman";
        var field = typeof(BaseTower).GetField("onHealthChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        // onHealthChanged is private, so reflection reads it and counts the handlers whose target
        // is a TowerMenu; a null delegate counts as 0.
        System.Func<BaseTower, int> menuHandlers = t => ((System.Delegate)field.GetValue(t))?.GetInvocationList().Count(d => d.Target is TowerMenu) ?? 0;

        Tap(first.name);
        Assert.Equal(1, menuHandlers(first));
        // Tapping the ground closes the menu before the second tower is shown; the menu must
        // unhook from the first tower and hook to the second.
        Tap("Ground");
        Tap(second.name);
        Assert.Equal(0, menuHandlers(first));
        Assert.Equal(1, menuHandlers(second));
    }
}
