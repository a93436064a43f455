/*
 * Plays the tutorial lessons through taps and game events, reading the current hint from the text
 * mesh named Tip. Each test starts from a reset game, and later lessons are reached by marking
 * earlier tutorials finished before TestGame.Start. Progress is checked with CheckTutorial.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests
{
    public TutorialTests() { TestGame.Reset(); }

    static string Tip()
    {
        // Returns null when no Tip mesh is in the scene, which the tests treat as no hint shown.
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
        // A wrong place and an early Play must leave the first hint up and the game paused.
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

        // After quitting and restarting, both lessons must still be finished, and a level must
        // open without a hint.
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
        // With the first two tutorials finished, a walker appearing must not start a lesson, while
        // a hulk must pause the game and show its hint.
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
        // TowerPlace2 clears the hint without advancing; only TowerPlace3, the lesson's place,
        // brings the choice hint, and the two taps after it finish the lesson and resume play.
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
        // Orthographic size is half the view's height, so multiplying it by the aspect gives half
        // the width.
        var halfWidth = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics.GetInitOrthoSize() * Camera.main.aspect;
        // Every point of a tip opened near the left edge, at x = -50, must lie within the screen.
        Assert.All(tip.points, p => Assert.InRange(p.transform.position.x, -halfWidth, halfWidth));
    }

    [Fact]
    public void AnObjectIsAccentuatedAgainAfterItsRevert()
    {
        var obj = new GameObject("accentuated");
        obj.AddComponent<MeshRenderer>().sortingOrder = 5;
        var tutorial = new BaseTutorial();
        tutorial.AccentuateObject(obj);
        tutorial.RevertObjectAccentuation(obj);
        // Reverting restores order 5, and accentuating again raises it to 205, 200 above the
        // original.
        Assert.Equal(5, obj.renderer.sortingOrder);
        tutorial.AccentuateObject(obj);
        Assert.Equal(205, obj.renderer.sortingOrder);
    }

    [Fact]
    public void TheRepairLessonEndsOnlyByARepairAfterItIsShown()
    {
        foreach (var tutorial in ProfileService.instance.tutorialData.tutorials)
            tutorial.finished = !(tutorial is RepairTowerTutorial);
        TestGame.Start();
        foreach (var name in new[] { "TowerPlace1", "riflemanButton", "riflemanButton" })
            Program.Tap(name);
        var tower = GameService.instance.levelManager.towerPlaces[0].Tower;

        // A repair before the low-health lesson began does not end it.
        tower.GetDamage(10);
        Program.Tap(tower.name);
        Program.Tap("RepairButton");
        Assert.False(Finished(TutorialType.RepairTower));

        // 85 more damage on top of 10 brings up the hint, and the repair after it ends the lesson.
        tower.GetDamage(85);
        Assert.Equal("This tower is damaged. Tap it.", Tip());
        Program.Tap(tower.name);
        Program.Tap("RepairButton");
        Assert.True(Finished(TutorialType.RepairTower));
    }
}
