/*
 * Plays click and unclick sounds for a tk2dButton on the same object through the game's sound
 * manager. Start disables any local AudioSource and subscribes to the button's down and up events,
 * and a press plays the click sound at once. On release over the button's collider, ButtonUp arms
 * a countdown of the button's pressedWaitTime and Update plays the unclick when it runs out. A
 * release elsewhere plays the unclick immediately. An empty sound name falls back to the manager's
 * default sound.
 */
using System;
using UnityEngine;

public class ButtonSound : MonoBehaviour
{
    bool _playUnclick;
    float _waitTime;
    public String ClickSoundName = String.Empty;
    public String UnClickSoundName = String.Empty;

    void Start()
    {
        AudioSource auSource = gameObject.GetComponent<AudioSource>();
        // Any AudioSource on this object is disabled, and playback goes through the sound manager
        // instead.
        if (auSource != null)
            auSource.enabled = false;

        tk2dButton button = gameObject.GetComponent<tk2dButton>();
        if (button)
        {
            button.ButtonDownEvent += ButtonDown;
            button.ButtonUpEvent += ButtonUp;
        }
    }


    void ButtonDown(tk2dButton source)
    {
        if (source.gameObject == gameObject)
        {
            if (ClickSoundName != String.Empty)
                GameService.instance.soundManager.PlayClickSound(ClickSoundName);
            else
                GameService.instance.soundManager.PlayClickSound();
            
        }

    }

    void ButtonUp(tk2dButton source)
    {
        if (source.gameObject == gameObject)
        {
            Vector3 updetectedPosition = Vector3.zero;
                updetectedPosition = Input.mousePosition;
            Ray mouseRay = source.viewCamera.ScreenPointToRay(updetectedPosition);
            RaycastHit hitInfo;
            if (source.collider.Raycast(mouseRay, out hitInfo, float.PositiveInfinity))
            {
                _waitTime = gameObject.GetComponent<tk2dButton>().pressedWaitTime;
                _playUnclick = true;
            }
            else
            {
                if (UnClickSoundName != String.Empty)
                    GameService.instance.soundManager.PlayUnClickSound(UnClickSoundName);
                else
                    GameService.instance.soundManager.PlayUnClickSound();
            }
            
        }

    }

    void Update()
    {
        // Example: with pressedWaitTime 0.2, the unclick plays on the first frame after about 0.2
        // seconds of summed deltaTime, once the countdown is no longer positive.
        if (_playUnclick)
        {
            if (_waitTime > 0)
            {
                _waitTime -= Time.deltaTime;
            }
            else
            {
                _playUnclick = false;

                if (UnClickSoundName != String.Empty)
                    GameService.instance.soundManager.PlayUnClickSound(UnClickSoundName);
                else
                    GameService.instance.soundManager.PlayUnClickSound();
            }
        }
    }
}
