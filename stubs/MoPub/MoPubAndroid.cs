// Stand-in for the MoPub ads plugin for Android (MoPubAndroid, MoPubAndroidManager): a plain stand-in written for this project from its callers.
// No ad ever loads: a request is answered with onInterstitialFailedEvent on the next frame, as the
// plugin's answers come (a caller that retries from the failure handler is not re-entered).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MoPubAndroid
{
    public static void reportApplicationOpen()
    {
        Debug.Log("MoPub: application open reported");
    }

    public static void requestInterstitalAd(string adUnitId)
    {
        Debug.Log("MoPub: no ad for " + adUnitId + " (no ad service on this machine)");
        MoPubAndroidManager.Post(() => MoPubAndroidManager.RaiseFailed(adUnitId));
    }

    /// <summary>Nothing is ever loaded, so nothing is shown.</summary>
    public static void showInterstitalAd(string adUnitId)
    {
        Debug.Log("MoPub: no interstitial to show for " + adUnitId);
    }
}

/// <summary>The ad events (ad unit id). A hidden object of this class delivers them at the next frame's Update.</summary>
public class MoPubAndroidManager : MonoBehaviour
{
    public static event Action<string> onInterstitialLoadedEvent;
    public static event Action<string> onInterstitialFailedEvent;
    public static event Action<string> onInterstitialShownEvent;
    public static event Action<string> onInterstitialClickedEvent;
    public static event Action<string> onInterstitialDismissedEvent;
    /// <summary>Never raised: nothing ever loads, so nothing expires.</summary>
    public static event Action<string> onInterstitialExpiredEvent;

    static readonly Queue<Action> pending = new Queue<Action>();
    static MoPubAndroidManager live;

    internal static void RaiseFailed(string adUnitId) { var h = onInterstitialFailedEvent; if (h != null) h(adUnitId); }

    internal static void Post(Action raise)
    {
        pending.Enqueue(raise);
        if (live) return;
        var go = new GameObject("MoPubAndroidManager");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        go.AddComponent<MoPubAndroidManager>();
    }

    void Awake() { live = this; }

    void Update()
    {
        // Only what was posted before this frame; a request made by a handler is answered next frame.
        for (int n = pending.Count; n > 0 && pending.Count > 0; n--) pending.Dequeue()();
    }

    void OnDestroy()
    {
        if (live != this) return;
        live = null;
        pending.Clear();
    }
}
