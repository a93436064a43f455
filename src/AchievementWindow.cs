/*
 * Rebuilds a scrolling list of achievement rows from the achievement system each time Init runs.
 * Init destroys any rows already under Content, creates one row per achievement, binds each row's
 * button to the window camera, sorts the rows, stacks them distanceY apart and remeasures the
 * scroll area. ShowShopAfterClose sets a flag that Close reads to open the upgrades shop once this
 * window closes.
 */
using UnityEngine;
using System.Collections.Generic;
using Common;

class AchievementWindow : MainWindowScript
{
    public GameObject Content;
    /// <summary>
    /// Vertical spacing between rows in local units; row i sits at y = -distanceY * i, so with 100
    /// the third row (i = 2) sits at -200.
    /// </summary>
    public int distanceY = 100;

    public void ShowShopAfterClose() {
        afterLevel = true;
    }

    /// <summary>
    /// Set only by ShowShopAfterClose; nothing in this class clears it.
    /// </summary>
    bool afterLevel = false; 

    public void Init(bool reset = false)
    {
        var realItems = Content.GetComponentsInChildren<AchievementWindowItem>();

        foreach (var realItem in realItems)
        {
            Destroy(realItem.gameObject);
        }

        var cam = transform.Find("WindowCamera").GetComponent<Camera>();

        List<MyAchievement> allAchievements = Common.SingletonMonoBehaviour<MyAchievementSystem>.Instance.Achievements;
        if (allAchievements.Count == 0)
        {
            Debug.LogError("no achievements");
            return;
        }

        AchievementWindowItem[] items = new AchievementWindowItem[allAchievements.Count];
        for (int i = 0; i < allAchievements.Count; ++i)
        {
            var ach = allAchievements[i];
            var item = Common.SingletonMonoBehaviour<MyAchievementSystem>.Instance.CreateItem(ach.Type);
            // With reset, each achievement's State is set to null before ActivateButton reads
            // Completed and RewardGotten.
            if (reset)
            {
                item.Achievement.State = null;
            }
            item.ActivateButton(cam);
            item.transform.parent = Content.transform;
            items[i] = item;
        }

        // sort starts at 0, drops by 1 if the first row's reward can be claimed and rises by 1 if
        // the second's can. Claimable rows therefore come first, and ties fall back to the
        // difference of type values: claimable A against unclaimable B gives -1, so A goes first.
        System.Array.Sort(items, (item, item2) => 
        {
            int sort = 0;
            if (item.Achievement.CanGetReward)
                sort--;
            if (item2.Achievement.CanGetReward)
                sort++;
            if (sort == 0)
                return (int)item.Achievement.Type - (int)item2.Achievement.Type;
            return sort;
        });

        for (int i = 0; i < items.Length; ++i) {
            var item = items[i];
            item.transform.localPosition = new Vector2(0, -distanceY * i);       
        }

        // Remeasured after positioning so the scroll range matches the new rows.
        var scroller = GetComponent<tk2dUIScrollableArea>();
        scroller.ContentLength = scroller.MeasureContentLength();
    }

    public void Close()
    {
        if (afterLevel) {
            WindowPanelController wpc = WindowManager.instance.OpenWindow(WindowTypes.UpgradesShop);
            (wpc.mainWindowScript as Shop).InitAfterFinish();
        }

        windowController.Close();
    }

    public void FromAcivementsToGooglePlay() {
        Debug.Log("FromAcivementsToGooglePlay");
        Social.ShowAchievementsUI();
    }
}
