/*
 * Drives achievements, the daily gift, the victory window, dialogs and a counter label through the
 * running game, each test starting from TestGame.Reset in the constructor. Event tests count how
 * often CommonEvents fire, reward tests compare two BonusCounts snapshots, and PlayerLoop.Run at
 * Program.FrameTime supplies the frames that timed windows and counters need.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests
{
    public MenuTests() { TestGame.Reset(); }

    /// <summary>
    /// Casts 0 to 3 to BonusTypes and reads each count, so two snapshots can be subtracted element
    /// by element with Zip.
    /// </summary>
    static int[] BonusCounts()
    {
        return Enumerable.Range(0, 4).Select(i => ProfileService.instance.purchasesData.GetBonusItem((BonusTypes)i).count).ToArray();
    }

    [Fact]
    public void AnAchievementsRewardIsCreditedOnceWhenClaimed()
    {
        var credits = MyAchievementSystem.Instance.GetAchievement(AchievementTypes.WatchCredits);
        // A claim made before the credits have been watched must leave the stars at zero.
        credits.GetReward();
        Assert.Equal(0, ProfileService.instance.commonData.stars);

        var options = (OptionsController)WindowManager.instance.OpenWindow(WindowTypes.Options).mainWindowScript;
        // Tapping credits completes the achievement, and it becomes the only uncollected one.
        options.CreditsButtonClick();
        Assert.Equal(new[] { credits }, MyAchievementSystem.Instance.GetUncollectedAchievements());
        // The second claim adds nothing: the stars end equal to one reward, not two.
        credits.GetReward();
        credits.GetReward();
        Assert.Equal(credits.RewardAmount, ProfileService.instance.commonData.stars);

        // After a restart and load the achievement is still completed and already claimed, so
        // another claim keeps the stars at one reward and nothing is left uncollected.
        TestGame.Restart();
        SaveLoader.Load();
        credits = MyAchievementSystem.Instance.GetAchievement(AchievementTypes.WatchCredits);
        Assert.True(credits.Completed);
        credits.GetReward();
        Assert.Equal(credits.RewardAmount, ProfileService.instance.commonData.stars);
        Assert.Empty(MyAchievementSystem.Instance.GetUncollectedAchievements());
    }

    [Fact]
    public void TheGamesEventsCompleteAnAchievementOnce()
    {
        var kills = MyAchievementSystem.Instance.GetAchievement(AchievementTypes.KillEnemies);
        var done = 0;
        CommonEvents.AchievementDone += type => done += type == AchievementTypes.KillEnemies ? 1 : 0;
        // KeyValue minus one deaths (nine, if KeyValue were 10) stop one short of completion; the
        // two further deaths must complete it and raise AchievementDone only once.
        for (int i = 1; i < kills.KeyValue; i++) CommonEvents.EnemyDeath();
        Assert.False(kills.Completed);
        CommonEvents.EnemyDeath();
        CommonEvents.EnemyDeath();
        Assert.True(kills.CanGetReward);
        Assert.Equal(1, done);
    }

    [Fact]
    public void AnAchievementDoneOpensItsNoticeOnce()
    {
        var opened = 0;
        CommonEvents.WindowOpened += type => opened += type == WindowTypes.GetAchievementWindow ? 1 : 0;
        var credits = MyAchievementSystem.Instance.GetAchievement(AchievementTypes.WatchCredits);
        var kills = MyAchievementSystem.Instance.GetAchievement(AchievementTypes.KillEnemies);
        // Both achievements are marked done directly; one notice window must show credits first,
        // then kills.
        credits.Completed = true;
        kills.Completed = true;
        kills.CurrentValue++;
        var notice = WindowManager.instance.GetWindowController(WindowTypes.GetAchievementWindow);
        var item = ((GetAchievementWindow)notice.mainWindowScript).item;
        // At 2 s the notice shows credits; 4 s later it shows kills and is still open; 4 s after
        // that it has closed, all within a single opening.
        PlayerLoop.Run(2f, Program.FrameTime);
        Assert.Equal(credits.Title, item.title.text);
        PlayerLoop.Run(4f, Program.FrameTime);
        Assert.Equal(kills.Title, item.title.text);
        Assert.True(notice.IsOpened);
        PlayerLoop.Run(4f, Program.FrameTime);
        Assert.False(notice.IsOpened);
        Assert.Equal(1, opened);
    }

    [Fact]
    public void TheDailyGiftIsDueOnlyAfterADayAndGivesTheCountsDailyGiftsNames()
    {
        var profile = ProfileService.instance;
        for (int i = 0; i < 3; i++)
            profile.MissionsData["won" + i] = new LevelData { levelResult = LevelResult.Gold };
        var before = BonusCounts();
        // Right after the reset the gift is due; opening and initialising the window is what
        // grants it.
        Assert.True(profile.dailyGifts.GivePresent());

        var gifts = (DailyPresents)WindowManager.instance.OpenWindow(WindowTypes.DailyPresents).mainWindowScript;
        gifts.Init();
        // The gift adds 3, 2, 1 and 1 to bonus types 0 to 3, and the resurrection label shows 2.
        Assert.Equal(new[] { 3, 2, 1, 1 }, BonusCounts().Zip(before, (a, b) => a - b));
        Assert.Equal("2", gifts.resurectText.text);
        Assert.False(profile.dailyGifts.GivePresent());

        // Moving CheatCorrection on by 24 * 3600 = 86400 seconds, one day, makes the gift due
        // again.
        profile.everyDayManager.CheatCorrection += 24 * 3600;
        Assert.True(profile.dailyGifts.GivePresent());
    }

    [Fact]
    public void TheVictoryWindowPaysOnlyThePartOfAnAwardNotPaidBefore()
    {
        var profile = ProfileService.instance;
        var mission = new MissionDescriptor { MissionID = "m" };
        // Both victory tests pair a result of n with award index n - 1: here 3 and index 2.
        mission.consumablesFinishAwards[2] = new ConsumablesAwards { medkit = 3, resurrection = 1 };
        var paid = profile.MissionsData["m"] = new LevelData { MissionName = "m", medkitAward = 1 };
        var view = new GameObject("victory");
        view.SetActive(false);
        var window = view.AddComponent<VictoryWindow>();
        // All four layout fields point at the one inactive object, so the window has something to
        // toggle without a scene.
        window.titleLine = window.titleLineWithConsumables = window.titleLineWithoutConsumables = window.consumablesCenter = view;
        var before = BonusCounts();

        profile.currentLevelData = new CurrentLevelData("m");
        window.ShowConsumables(mission, 3);
        // The difference 2, 1, 0, 0 is 3 medkits less the 1 already paid, plus the 1 resurrection.
        Assert.Equal(new[] { 2, 1, 0, 0 }, BonusCounts().Zip(before, (a, b) => a - b));

        // Recording this run into the level data and then showing the same award again must pay
        // nothing more: the difference from the first snapshot stays the same.
        paid.Init(profile.currentLevelData);
        profile.currentLevelData = new CurrentLevelData("m");
        window.ShowConsumables(mission, 3);
        Assert.Equal(new[] { 2, 1, 0, 0 }, BonusCounts().Zip(before, (a, b) => a - b));
    }

    [Fact]
    public void TheVictoryTitleShowsWhenOnlySomeConsumablesAreGranted()
    {
        var profile = ProfileService.instance;
        var mission = new MissionDescriptor { MissionID = "m" };
        mission.consumablesFinishAwards[0] = new ConsumablesAwards { medkit = 1 };
        profile.MissionsData["m"] = new LevelData { MissionName = "m" };
        profile.currentLevelData = new CurrentLevelData("m");
        var view = new GameObject("victory");
        view.SetActive(false);
        var window = view.AddComponent<VictoryWindow>();
        window.titleLine = window.titleLineWithConsumables = window.titleLineWithoutConsumables = window.consumablesCenter = view;
        // ShowConsumables must return true when a single medkit is the only consumable granted.
        Assert.True(window.ShowConsumables(mission, 1));
    }

    [Fact]
    public void ADialogsOkHandlerCanAskAFollowUpOnTheSameDialog()
    {
        foreach (var tutorial in ProfileService.instance.tutorialData.tutorials)
            tutorial.finished = true;
        TestGame.Start();
        var dialog = (Dialog)WindowManager.instance.OpenWindow(WindowTypes.Dialog).mainWindowScript;
        int followUps = 0;
        // The OK handler reopens the dialog and initialises the same instance again; the second OK
        // tap must run the follow-up exactly once.
        dialog.Init(() =>
        {
            WindowManager.instance.OpenWindow(WindowTypes.Dialog);
            dialog.Init(() => followUps++, null, DialogTextTypes.Quit);
        }, null, DialogTextTypes.Restart);
        Assert.Equal("", Program.Tap("DialogOk"));
        Assert.Equal("", Program.Tap("DialogOk"));
        Assert.Equal(1, followUps);
    }

    [Fact]
    public void ACounterLabelCountedWhileInactiveShowsTheValue()
    {
        var view = new GameObject("counter");
        var label = view.AddComponent<CounterLabel>();
        label.textMesh = view.AddComponent<tk2dTextMesh>();
        view.SetActive(false);
        // Counting while the object is inactive must still end on the value once it is active and
        // has had a second of frames.
        label.Count(40);
        view.SetActive(true);
        PlayerLoop.Run(1f, Program.FrameTime);
        Assert.Equal("40", label.textMesh.text);

        // A count started while active, interrupted by deactivation and replaced by 70, must end
        // on 70, not 10.
        label.Count(10);
        view.SetActive(false);
        label.Count(70);
        view.SetActive(true);
        PlayerLoop.Run(1f, Program.FrameTime);
        Assert.Equal("70", label.textMesh.text);
    }
}
