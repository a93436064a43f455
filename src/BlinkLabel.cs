/*
 * Shows and blinks a label only in chosen game modes, reacting to mode-change events. An enable
 * mode starts the "BlinkLabel" animation from its saved time, a disable mode stops and hides it,
 * and any other mode freezes it on its current frame. Update copies the public alpha onto the
 * label colour whenever it changes.
 */
using UnityEngine;
using System.Collections.Generic;

class BlinkLabel : BaseBehaviour
{
    public new List<GameModes> enableModes;
    public List<GameModes> disableModes;
    public Animation thisAnimation;
    public GameObject thisGO;
    public tk2dTextMesh label;
    public float alpha;
    private float prevAlpha;
    private float pausedTime;

    void Start()
    {
        EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
        thisGO.SetActive(false);
        prevAlpha = 0.0f;
        alpha = 0.0f;
        pausedTime = 0;
    }

    void GameModeChangedHandler()
    {
        if (enableModes.Contains(GameService.instance.mode))
        {
            if (!thisAnimation.isPlaying)
            {
                thisGO.SetActive(true);
                thisAnimation.Play();
                // The time is set after Play so the blink resumes where it was frozen, not from
                // the start.
                thisAnimation["BlinkLabel"].time = pausedTime;
            }
        }
        else if (disableModes.Contains(GameService.instance.mode))
        {
            thisAnimation.Stop();
            thisGO.SetActive(false);
        }
        else
        {
            // Stop rewinds the clip, so the saved time is written back to hold the current frame
            // and let a later enable resume from it.
            pausedTime = thisAnimation["BlinkLabel"].time;
            thisAnimation.Stop();
            thisAnimation["BlinkLabel"].time = pausedTime;
        }
    }

    void Update()
    {
        // The colour is rewritten only when alpha differs from the last applied value.
        if (prevAlpha != alpha)
        {
            prevAlpha = alpha;
            Color c = label.color;
            c.a = alpha;
            label.color = c;
        }
    }
}
