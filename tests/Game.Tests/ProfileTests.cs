/*
 * Sets several profile fields, saves them to save.dat under TestGame.DataPath, restarts and loads,
 * and checks that every field survives the round trip.
 */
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
        // The restarted game starts from defaults, so a gold of 17 after the load can only come
        // from the file.
        Assert.Equal(0, ProfileService.instance.commonData.gold);
        SaveLoader.Load();
        profile = ProfileService.instance;
        Assert.Equal(17, profile.commonData.gold);
        Assert.Equal(230, profile.commonData.stars);
        Assert.Equal(0.1f, profile.options.musicVolume);
        Assert.True(profile.tutorialData.tutorials[0].finished);
        Assert.Equal(3600, profile.everyDayManager.CheatCorrection);
    }
}
