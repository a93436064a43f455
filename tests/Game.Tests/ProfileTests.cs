using System.IO;
using Xunit;

public class ProfileTests
{
    public ProfileTests() { TestGame.Reset(); }

    [Fact]
    public void ASavedProfileComesBackAfterARestart()
    {
        var profile = ProfileService.instance;
        profile.commonData.gold = 17;
        profile.commonData.stars = 230;
        profile.options.musicVolume = 0.1f;
        profile.tutorialData.tutorials[0].finished = true;
        profile.everyDayManager.CheatCorrection = 3600;
        SaveLoader.Save(false);
        Assert.True(File.Exists(Path.Combine(TestGame.DataPath, "save.dat")));

        TestGame.Restart();
        Assert.Equal(0, ProfileService.instance.commonData.gold);
        SaveLoader.Load();
        profile = ProfileService.instance;
        Assert.Equal(17, profile.commonData.gold);
        Assert.Equal(230, profile.commonData.stars);
        Assert.Equal(0.1f, profile.options.musicVolume);
        Assert.True(profile.tutorialData.tutorials[0].finished);
        Assert.Equal(3600, profile.everyDayManager.CheatCorrection);
    }

    [Fact]
    public void SpendingMoreThanHeldIsRefusedAndChangesNothing()
    {
        var money = ProfileService.instance.commonData;
        money.gold = 10;
        money.stars = 5;
        int goldEvents = 0;
        CommonEvents.GoldMoneyChanged += g => goldEvents++;

        Assert.False(money.TrySpendGold(11));
        Assert.False(money.TrySpendStars(6));
        Assert.Equal(10, money.gold);
        Assert.Equal(5, money.stars);
        Assert.Equal(0, goldEvents);

        Assert.True(money.TrySpendGold(10));
        Assert.Equal(0, money.gold);
        Assert.Equal(1, goldEvents);
    }

    [Fact]
    public void ANulledLevelBetweenWavesComesBackEmpty()
    {
        var profile = ProfileService.instance;
        profile.beetweenWavesData.nextWaveIndex = 3;
        profile.beetweenWavesData = null;
        Assert.NotNull(profile.beetweenWavesData);
        Assert.Null(profile.beetweenWavesData.currentLevelData);
        Assert.Equal(0, profile.beetweenWavesData.nextWaveIndex);
    }
}
