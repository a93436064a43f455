/*
 * Checks core services on a game that each test resets but does not start: the stack of pause
 * modes, opening and closing windows, the event dispatcher, text lookup by language, and the pinch
 * gesture of the mouse dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CoreTests
{
    public CoreTests() { TestGame.Reset(); }

    [Fact]
    public void PausesNestAndPlayRestoresThemInReverse()
    {
        var game = GameService.instance;
        var changes = 0;
        EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, () => changes++);
        // Pause and WindowPause stack up; each Play undoes only the latest one, and all four mode
        // changes fire GameModeChanged.
        game.Pause();
        game.WindowPause();
        Assert.Equal(GameModes.WindowPause, game.mode);
        game.Play();
        Assert.Equal(GameModes.Pause, game.mode);
        game.Play();
        Assert.Equal(GameModes.Play, game.mode);
        Assert.Equal(4, changes);

        game.Pause();
        game.Pause();
        // ForcePlay clears both stacked pauses at once; the single Pause and Play after it show
        // that no pause was left pending.
        game.ForcePlay();
        Assert.Equal(GameModes.Play, game.mode);
        game.Pause();
        game.Play();
        Assert.Equal(GameModes.Play, game.mode);
    }

    [Fact]
    public void AWindowPausesTheGameWhileOpenAndIsTheTopOne()
    {
        var view = new GameObject("window");
        var panel = view.AddComponent<WindowPanelController>();
        var opened = new List<WindowTypes>();
        CommonEvents.WindowOpened += opened.Add;
        // Credits is bound to a bare panel. Opening it must return that panel, activate it, pause
        // the game, put it on top and fire WindowOpened once; closing must undo each of these.
        WindowManager.instance.InitWindow(WindowTypes.Credits, panel);

        Assert.Same(panel, WindowManager.instance.OpenWindow(WindowTypes.Credits));
        Assert.True(view.activeSelf);
        Assert.Equal(GameModes.WindowPause, GameService.instance.mode);
        Assert.Same(panel, WindowManager.instance.TopWindow);
        Assert.Equal(new[] { WindowTypes.Credits }, opened);

        Assert.True(WindowManager.instance.TryClose(WindowTypes.Credits));
        Assert.False(view.activeSelf);
        Assert.Equal(GameModes.Play, GameService.instance.mode);
        Assert.Null(WindowManager.instance.TopWindow);
        // A second close finds nothing open and returns false.
        Assert.False(WindowManager.instance.TryClose(WindowTypes.Credits));
    }

    [Fact]
    public void EventsReachTheirSubscribersUntilUnsubscribedOrCleared()
    {
        var bus = EventDispatcher.instance;
        var got = new List<object>();
        EventDispatcher.EventDelegate plain = () => got.Add("plain");
        Action<object> withArg = arg => got.Add(arg);
        bus.Subscribe(EventTypes.BuildTower, plain);
        bus.Subscribe(EventTypes.BuildTower, withArg);
        bus.Subscribe(EventTypes.OpenShopBeetweenLevels, plain);

        // Subscribers run in subscription order, and the plain delegate ignores the argument;
        // firing without an argument hands null to the one-argument handler.
        bus.FireEvent(EventTypes.BuildTower, 7);
        Assert.Equal(new object[] { "plain", 7 }, got);

        bus.Unsubscribe(EventTypes.BuildTower, plain);
        got.Clear();
        bus.FireEvent(EventTypes.BuildTower);
        Assert.Equal(new object[] { null }, got);

        // Only the subscribers of the listed events survive ClearAllExcept; ClearAll then drops
        // those too.
        bus.ClearAllExcept(new List<EventTypes> { EventTypes.OpenShopBeetweenLevels });
        got.Clear();
        bus.FireEvent(EventTypes.BuildTower, 1);
        bus.FireEvent(EventTypes.OpenShopBeetweenLevels);
        Assert.Equal(new object[] { "plain" }, got);

        bus.ClearAll();
        got.Clear();
        bus.FireEvent(EventTypes.OpenShopBeetweenLevels);
        Assert.Empty(got);
    }

    [Fact]
    public void TextsComeInTheDeviceLanguageElseEnglishElseTheKey()
    {
        // GAME_LANGUAGE chooses the language. Ukrainian must give tower_bolter in its own text,
        // and an unknown key comes back as itself.
        Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Ukrainian");
        try
        {
            var texts = LanguageDispatcher.instance;
            Assert.Equal("Стрелок", texts.GetString("tower_bolter"));
            Assert.Equal("no_such_key", texts.GetString("no_such_key"));
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", "German");
            // Restart makes the new language take effect; German is expected to fall back to the
            // English text.
            TestGame.Restart();
            Assert.Equal("Rifleman", LanguageDispatcher.instance.GetString("tower_bolter"));
        }
        finally
        {
            // Cleared in finally, so later tests read the default language even when an assertion
            // fails.
            Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
        }
    }

    [Fact]
    public void APinchWhoseTouchesStartAtOnePointKeepsTheScale()
    {
        var input = new GameObject("input").AddComponent<MouseDispatcher>();
        var scales = new List<float>();
        input.onScaling += (oldScale, curScale) => scales.Add(curScale);
        const BindingFlags own = BindingFlags.Instance | BindingFlags.NonPublic;
        // Both touch slots are marked down through the private field, and ProcessMultiTouch then
        // runs with both touches at one point; exactly one scaling, of 1, is expected.
        var down = (bool[])typeof(MouseDispatcher).GetField("_oneClicking", own).GetValue(input);
        down[0] = down[1] = true;
        typeof(MouseDispatcher).GetMethod("ProcessMultiTouch", own).Invoke(input, null);
        Assert.Equal(new[] { 1f }, scales);
    }
}
