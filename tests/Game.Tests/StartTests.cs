using UnityEngine;
using Xunit;

public class StartTests
{
    public StartTests() { TestGame.Reset(); }

    [Fact]
    public void WithoutASaveTheFirstMissionLoadsAndWithOneTheMainMenu()
    {
        TestGame.Start();
        Assert.Equal("Level", Application.loadedLevelName);
        Assert.Equal("mission_01", ProfileService.instance.currentLevelData.MissionName);

        Program.Quit();
        TestGame.Restart();
        TestGame.Start();
        Assert.Equal("StartScene", Application.loadedLevelName);
        Assert.True(GameObject.Find("ui.main.menu(Clone)").activeInHierarchy);

        // StartScene loaded again holds a new controller, as Unity's scene makes it; only the kept one stays.
        new GameObject("MainWorkflow").AddComponent<MainWorkflow>();
        PlayerLoop.Step(Program.FrameTime);
        Assert.Single(Object.FindObjectsOfType<MainWorkflow>());
    }
}
