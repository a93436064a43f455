using System.Collections.Generic;
using Common;
using Common.Statistic;
using UnityEngine;

/// <summary>
/// The rate prompt of the builds that are not Apple's or WP8's, after a won mission: asks whether
/// the player likes the game. Liking it opens the store page to rate it, not liking it opens a
/// letter to support; either answer is kept as the mark (5 or 1) and stops the prompts. Later
/// skips some levels. Every close goes on to the map, as RateMe does.
/// </summary>
internal class LikeDialogWindow : MainWindowScript
{
    public const int LikeMark = 5;
    public const int DislikeMark = 1;

    public string Level;
    public LevelResult result;
    public int SkipLevelsAfterLate = 2;
    public tk2dButton likeButton;

    public void Init()
    {
        likeButton.Blick();
    }

    public void LikeButtonClick()
    {
        Answer("like", LikeMark);
        Application.OpenURL(BuildVersions.Instance.GetSetting("RateMeUrl"));
    }

    public void DislikeButtonClick()
    {
        Answer("dislike", DislikeMark);
        OptionsController.WriteLetterToSupport();
    }

    public void LaterButtonClick()
    {
        Report("later");
        ProfileService.instance.rateMeData.SetSkip(SkipLevelsAfterLate);
        windowController.Close();
    }

    void Answer(string click, int mark)
    {
        Report(click);
        ProfileService.instance.rateMeData.mark = mark;
        ProfileService.instance.rateMeData.Stop();
        windowController.Close();
    }

    void Report(string click)
    {
        ReportSystem.Instance.ReportEvent("likeDialogResult", new Dictionary<string, object> { { "click", click }, { "level", Level }, { "result", result } });
    }

    protected override void OnChangeStateHandler(bool isOpened, bool isShown)
    {
        base.OnChangeStateHandler(isOpened, isShown);
        if (!isOpened)
            GameService.instance.mainWorkflow.FromLevelToMapWithLevels();
    }
}
