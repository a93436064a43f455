// Stand-in for the Flurry analytics plugin for Android (FlurryAndroid): a plain stand-in written for this project from its callers.
// Nothing is sent: the session and each event and error are logged (as plain log lines, never as
// errors, since the game forwards logged errors back to Flurry).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class FlurryAndroid
{
    /// <summary>The two flags are the plugin's session options; the stand-in ignores them.</summary>
    public static void onStartSession(string apiKey, bool option1, bool option2)
    {
        Debug.Log("Flurry: session started");
    }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        var text = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
        Debug.Log("Flurry: event " + eventName + " {" + text + "}");
    }

    public static void onError(string errorId, string message, string errorClass)
    {
        Debug.Log("Flurry: error reported (" + errorClass + ")");
    }
}
