/*
 * Slides an achievement notice down, holds it, then slides it back up, one notice at a time. Each
 * Init starts a coroutine that waits while ShowNow is set, then claims ShowNow. It moves content
 * down at speed units per second until it reaches endPos, waits two seconds, moves back to
 * startPos and clears ShowNow.
 */
using UnityEngine;
using System.Collections;

class GetAchievementWindow : MainWindowScript {
    public AchievementWindowItem item;
    public Transform content;
    public bool ShowNow;

    float speed = 150;
    float startPos = 550;
    float endPos = 390;

    public void Init(MyAchievement ach)
    {
        StartCoroutine(ShowCoroutine(ach));
    }

    IEnumerator ShowCoroutine(MyAchievement ach)
    {
        while (ShowNow)
        {
            yield return null;
        }
        ShowNow = true;
        item.Init(ach);
        do {
            content.Translate(0, -speed * Time.deltaTime, 0);
            yield return null;
        }
        while (content.localPosition.y > endPos);
        // Removes the overshoot left by the last frame's step.
        content.Translate(0, endPos - content.localPosition.y, 0);
        yield return new WaitForSeconds(2);
        do
        {
            content.Translate(0, speed * Time.deltaTime, 0);
            yield return null;
        }
        while (content.localPosition.y < startPos);
        content.Translate(0, startPos - content.localPosition.y, 0);
        ShowNow = false;
        // The window closes unless a queued notice has taken its turn meanwhile.
        yield return null;
        if (!ShowNow)
            windowController.Close();
    } 
}
