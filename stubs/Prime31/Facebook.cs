// Stand-in for Prime31's Facebook plugin (Facebook, FacebookCombo, FacebookManager, FacebookEventListener and the result types): a plain stand-in written for this project from its callers.
// It never signs in: there is no session, the access token is empty, login asks go unanswered (the
// session-opened event never fires), graph calls answer their callbacks with an error, as a service
// that cannot be reached, and app events are only logged.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum FacebookSessionDefaultAudience { None, OnlyMe, Friends, Everyone }

public class FacebookMeResult
{
    public string id;
    public string name;
}

public class FacebookFriend
{
    public string id;
    public string name;
}

public class FacebookFriendsResult
{
    public List<FacebookFriend> data = new List<FacebookFriend>();
}

public static class FacebookCombo
{
    public static void init() { Debug.Log("Facebook: initialized (no service on this machine)"); }

    public static void loginWithReadPermissions(string[] permissions)
    {
        Debug.Log("Facebook: login not possible, no service on this machine");
    }

    public static void reauthorizeWithPublishPermissions(string[] permissions, FacebookSessionDefaultAudience audience)
    {
        Debug.Log("Facebook: no session to reauthorize");
    }

    public static void logEvent(string eventName, Dictionary<string, object> parameters)
    {
        Debug.Log("Facebook: app event " + eventName);
    }

    public static void logEvent(string eventName, double valueToSum, Dictionary<string, object> parameters)
    {
        Debug.Log("Facebook: app event " + eventName + " (" + valueToSum + ")");
    }
}

/// <summary>The session events; neither ever fires.</summary>
public static class FacebookManager
{
    public static event Action sessionOpenedEvent;
    public static event Action reauthorizationSucceededEvent;
}

/// <summary>The plugin's listener component, added to the game's object; it has nothing to listen to.</summary>
public class FacebookEventListener : MonoBehaviour
{
}

public class Facebook
{
    const string Unreachable = "Facebook unreachable: no network service on this machine";
    static readonly Facebook only = new Facebook();

    public static Facebook instance { get { return only; } }

    /// <summary>Empty: never signed in.</summary>
    public string accessToken { get { return ""; } }

    public void getMe(Action<string, FacebookMeResult> completionHandler)
    {
        if (completionHandler != null) completionHandler(Unreachable, null);
    }

    public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
    {
        if (completionHandler != null) completionHandler(Unreachable, null);
    }

    /// <summary>Answers null: no image.</summary>
    public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
    {
        if (completionHandler != null) completionHandler(null);
    }

    public void postMessageWithLinkAndLinkToImage(string message, string link, string linkName, string linkToImage, string caption, Action<string, object> completionHandler)
    {
        Debug.Log("Facebook: not posted: " + message);
        if (completionHandler != null) completionHandler(Unreachable, null);
    }

    public void postScore(int score, Action<bool> completionHandler)
    {
        Debug.Log("Facebook: score " + score + " not posted");
        if (completionHandler != null) completionHandler(false);
    }
}
