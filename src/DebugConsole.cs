using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The on-screen log of debug and cheat builds: keeps the last lines with their colours; Cheats
/// shows or hides it.
/// </summary>
internal class DebugConsole
{
    private const int MaxLines = 100;

    private static DebugConsole _instance;
    public readonly List<KeyValuePair<string, Color>> lines = new List<KeyValuePair<string, Color>>();

    public bool Visible { get; set; }

    public static DebugConsole instance
    {
        get { return _instance ?? (_instance = new DebugConsole()); }
    }

    public static void Log(string message, Color color)
    {
        var lines = instance.lines;
        lines.Add(new KeyValuePair<string, Color>(message, color));
        if (lines.Count > MaxLines)
            lines.RemoveAt(0);
    }
}
