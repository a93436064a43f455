using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    public TutorialTests() { TestGame.Reset(); }

    static string Tip()
    {
        var tip = Object.FindObjectsOfType<tk2dTextMesh>().FirstOrDefault(t => t.name == "Tip");
        return tip != null ? tip.text : null;
    }

    static bool Finished(TutorialType type)
    {
        return ProfileService.instance.tutorialData.CheckTutorial(type);
    }

    [Fact]
    public void TheFirstTowerLessonEndsOnceAndStaysEndedAfterARestart()
    {
        TestGame.Start();
        Assert.Equal("Tap the marked place to build a tower.", Tip());
        Program.Tap("TowerPlace2");
        Program.Tap("PlayButton");
        Assert.Equal("Tap the marked place to build a tower.", Tip());
        Assert.Equal(GameModes.Pause, GameService.instance.mode);

        foreach (var name in new[] { "TowerPlace1", "riflemanButton", "riflemanButton", "Tip" })
            Program.Tap(name);
        Assert.True(Finished(TutorialType.BuyTower));
        Assert.Equal("Press Play to start the battle.", Tip());
        Program.Tap("PlayButton");
        Assert.True(Finished(TutorialType.ClickPlay));
        Assert.Null(Tip());
        Program.Quit();

        TestGame.Restart();
        TestGame.Start();
        Assert.True(Finished(TutorialType.BuyTower) && Finished(TutorialType.ClickPlay));
        GameService.instance.mainWorkflow.ToLevel("mission_01");
        PlayerLoop.Run(1f, Program.FrameTime);
        Assert.NotNull(GameService.instance.levelManager);
        Assert.Null(Tip());
    }

    [Fact]
    public void TheHulkLessonMovesOnOnlyAtItsPlaceAndResumesThePlay()
    {
        ProfileService.instance.tutorialData.tutorials.Take(2).ToList().ForEach(t => t.finished = true);
        TestGame.Start();
        Program.Tap("PlayButton");
        EventDispatcher.instance.FireEvent(EventTypes.NewEnemyAppear, EnemyType.walker);
        Assert.Null(Tip());
        EventDispatcher.instance.FireEvent(EventTypes.NewEnemyAppear, EnemyType.hulk);
        Assert.Equal(GameModes.Pause, GameService.instance.mode);
        Assert.Equal("A hulk is coming!", Tip());

        Program.Tap("Tip");
        Assert.Equal("Build a cannon here.", Tip());
        Program.Tap("TowerPlace2");
        Assert.Null(Tip());
        Program.Tap("TowerPlace3");
        Assert.Equal("Choose the cannon.", Tip());
        Program.Tap("riflemanButton");
        Program.Tap("riflemanButton");
        Assert.True(Finished(TutorialType.AppearHulk));
        Assert.Equal(GameModes.Play, GameService.instance.mode);
    }

    [Fact]
    public void ATipWhoseLeftEndIsOffScreenTurnsToTheOtherSide()
    {
        TestGame.Start();
        var tip = ((GameObject)Object.Instantiate(Resources.Load("ui.new_tooltip"))).GetComponent<NewTooltip>();
        tip.Open(Tooltip.ArrowPos.Right, Tooltip.TextType.BossesTutor, new Vector3(-50, 0, 0));
        var halfWidth = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics.GetInitOrthoSize() * Camera.main.aspect;
        Assert.All(tip.points, p => Assert.InRange(p.transform.position.x, -halfWidth, halfWidth));
    }
}
