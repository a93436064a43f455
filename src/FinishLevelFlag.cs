/*
 * Shows the end-of-level flag, then hands off to the next window. Init plays the configured sound
 * and effect, picks the English or Russian text, fades in the sprite's children and listens for
 * mouse presses. On a win, the flag stays up for six seconds, cut short by a press. Skip then
 * closes it and opens the rate prompt if the profile accepts one, or the victory window otherwise.
 * On a loss, Init skips straight to the game-over window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Language;
using UnityEngine;

class FinishLevelFlag : MainWindowScript
{
    public tk2dSprite sprite;
    public tk2dTextMesh textMesh;
    public GameObject fire;
    public GameObject EngText;
    public GameObject RuText;
    bool _isWin = false;
    public String SoundName = "mission_completed";
    public String EffectName = "mission_completed";
    bool skip;
    public String saveHeroesText;

    public void Init(bool isWin)
    {
        _isWin = isWin;
        if (!String.IsNullOrEmpty(SoundName))
        {
            GameService.instance.soundManager.PlaySound(SoundName);
        }
        if (!String.IsNullOrEmpty(EffectName))
        {
            GameService.instance.effectManager.PlayEffect(EffectName);
        }

        EngText.SetActive(LanguageParser.CurrentTranslition() != SystemLanguage.Russian);
        RuText.SetActive(LanguageParser.CurrentTranslition() == SystemLanguage.Russian);

        if (isWin)
            StartCoroutine(Show());

        // Unsubscribed in OnDestroy; a press only sets skip, which WaitCoroutine checks after each
        // frame.
        MouseDispatcher.instance.onMouseDown += MouseDownHandler;

        if (fire != null)
        {
            EffectsController eff = fire.GetComponent<EffectsController>();
            if (eff != null)
            {
                eff.SetDeepAndLayer(renderer.sortingLayerName, renderer.sortingOrder + 1);
            }
        }

        var fadings = sprite.GetComponentsInChildren<Fading>();
        foreach (var fading in fadings)
        {
            fading.Fade(Fading.Type.In);
        }

        // On a loss this runs after the fades have started, so the window closes within the same
        // Init call.
        if (!isWin)
        {
            Skip();
        }
    }

    void OnDestroy()
    {
        MouseDispatcher.instance.onMouseDown -= MouseDownHandler;
    }

    IEnumerator Show()
    {
        yield return StartCoroutine(WaitCoroutine(6));
        Skip();
    }

    System.Collections.IEnumerator WaitCoroutine(float time)
    {
        float timer = time;
        while (timer > 0)
        {
            yield return null;
            // The time check comes after the yield, so even a zero wait lasts one frame, and a
            // press ends the wait on the next frame.
            timer -= Time.deltaTime;
            if (skip)
                break;
        }
    }

    void Skip()
    {
        StopAllCoroutines();

        windowController.Close();

        if (_isWin) {
            if ( !ProfileService.instance.rateMeData.TryShowRateme(ProfileService.instance.currentLevelData) )
            {
                var wpc = WindowManager.instance.OpenWindow(WindowTypes.VictoryWindow);
                Debug.Log("( wpc.mainWindowScript as VictoryWindow).Init();");
                ( wpc.mainWindowScript as VictoryWindow).Init();
            }
        }
        else
        {
            var wpc = WindowManager.instance.OpenWindow(WindowTypes.GameOverWindow);
            Debug.Log("( wpc.mainWindowScript as GameOverWindow).Init();");
            ( wpc.mainWindowScript as GameOverWindow).Init();
        }
    }

    void MouseDownHandler(int i, Vector3 mPos, MouseEventReceiver mouseEventReceiver)
    {
        skip = true;
    }
}
