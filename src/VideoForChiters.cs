/*
 * Tries to show a Mopub ad unit to players holding an unusually large balance, checked whenever a
 * mission completes, a window opens or a wave starts. The three event handlers only adapt those
 * event signatures to one parameterless check.
 */
using System;
using UnityEngine;
using Common.Marketing;

public class VideoForChiters : MonoBehaviour
{
    public float CurrentCoins
    {
        get
        {
            CommonData commonData = ProfileService.instance.commonData;
            return commonData.gold + commonData.stars/10;
        }
    }

    private DateTime _lastShowTime = new DateTime(2010, 1, 1);
    private float _suspisiousCoinsAmount = 50000;
    public float PunishmentDelta = 60f;

    private void OnEnable()
    {
        CommonEvents.MissionCompleted += TryShowVideo;
        CommonEvents.WindowOpened += TryShowVideo;
        CommonEvents.WaveStarted += TryShowVideo;
    }

    private void OnDisable()
    {
        CommonEvents.MissionCompleted -= TryShowVideo;
        CommonEvents.WindowOpened -= TryShowVideo;
        CommonEvents.WaveStarted -= TryShowVideo;
    }

    private void TryShowVideo(int wave)
    {
        TryShowVideo();
    }

    private void TryShowVideo(WindowTypes windowtype)
    {
        TryShowVideo();
    }

    private void TryShowVideo(CurrentLevelData data)
    {
        TryShowVideo();
    }

    private void TryShowVideo()
    {
        // Example: 45000 gold and 60000 stars count as 51000, at or above 50000, so the video is
        // tried unless one was shown less than PunishmentDelta seconds ago. The time is only
        // updated when showing succeeds.
        if (CurrentCoins < _suspisiousCoinsAmount || (DateTime.Now - _lastShowTime).TotalSeconds < PunishmentDelta)
        {
            return;
        }
        if (Mopub.Instance.MopubUnits[Mopub.CheatId].TryToShow())
        {
            _lastShowTime = DateTime.Now;
        }
    } 
}
