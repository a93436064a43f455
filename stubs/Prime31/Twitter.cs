// Stand-in for Prime31's Twitter plugin (TwitterCombo, TwitterManager, TwitterEventListener): a plain stand-in written for this project from its callers.
// It never signs in: the login dialog is not shown, no one is logged in (loginSucceededEvent never
// fires), and status updates are only logged.
using System;
using UnityEngine;

public static class TwitterCombo
{
    public static void init(string consumerKey, string consumerSecret) { Debug.Log("Twitter: initialized (no service on this machine)"); }

    public static void showLoginDialog() { Debug.Log("Twitter: login not possible, no service on this machine"); }

    public static bool isLoggedIn() { return false; }

    /// <summary>Empty: no one is logged in.</summary>
    public static string loggedInUsername() { return ""; }

    public static void postStatusUpdate(string status) { Debug.Log("Twitter: not posted: " + status); }

    public static void postStatusUpdate(string status, string pathToImage) { Debug.Log("Twitter: not posted: " + status + " (image " + pathToImage + ")"); }
}

/// <summary>The login event (user name); it never fires.</summary>
public static class TwitterManager
{
    public static event Action<string> loginSucceededEvent;
}

/// <summary>The plugin's listener component, added to the game's object; it has nothing to listen to.</summary>
public class TwitterEventListener : MonoBehaviour
{
}
