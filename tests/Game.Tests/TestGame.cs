using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Puts the game back as a new run of the program: its own data folder, no objects, no singletons,
/// CommonEvents as they start, script exceptions thrown; Start loads StartScene through the start.
/// </summary>
static class TestGame
{
    const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
    static readonly Assembly game = typeof(GameService).Assembly;
    static Dictionary<FieldInfo, object> commonEvents;

    public static string DataPath { get; private set; }

    /// <summary>A new run with a new, empty data folder.</summary>
    public static void Reset()
    {
        DataPath = Path.Combine(Path.GetTempPath(), "td-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataPath);
        Restart();
    }

    /// <summary>A new run of the program on the same data folder.</summary>
    public static void Restart()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        PlayerLoop.Reset();
        PlayerLoop.RethrowExceptions = true;
        if (commonEvents == null)
            commonEvents = typeof(CommonEvents).GetFields(Statics).ToDictionary(f => f, f => f.GetValue(null));
        foreach (var pair in commonEvents) pair.Key.SetValue(null, pair.Value);
        foreach (var type in game.GetTypes().Where(t => !t.ContainsGenericParameters))
        {
            var singleton = type.BaseType;
            if (singleton != null && singleton.IsGenericType && singleton.GetGenericTypeDefinition() == typeof(Common.SingletonMonoBehaviour<>))
                singleton.GetField("_instance", Statics).SetValue(null, null);
            foreach (var f in type.GetFields(Statics))
                if (!f.IsLiteral && !f.IsInitOnly && (f.FieldType == type || typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType)))
                    f.SetValue(null, null);
        }
        foreach (var name in new[] { "_worldDescriptors", "_oldLevelNamesToNew" })
            typeof(MissionMetods).GetField(name, Statics).SetValue(null, null);
    }

    /// <summary>Starts the program from StartScene and lets a second pass.</summary>
    public static void Start()
    {
        Program.Start();
        PlayerLoop.Run(1f, Program.FrameTime);
    }
}
