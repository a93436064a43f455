/*
 * When the object wakes, shows the sprite variant for the language
 * LanguageParser.CurrentTranslition picks and hides the others. It falls back to DefaultImage when
 * no entry matches; for example, a Ukrainian device shows the Russian entry.
 */
using System;
using Assets.Scripts.Language;
using UnityEngine;

public class TranslatableImage : MonoBehaviour
{
    [Serializable]
    public class ImageForLanguage
    {
        public tk2dSprite Image;
        public SystemLanguage Language;
    }

    public tk2dSprite DefaultImage;
    public ImageForLanguage[] Images;

    void Awake()
    {
        var useDefaultTexture = true;
        var curLanguage = LanguageParser.CurrentTranslition();
        foreach (var item in Images)
        {
            if(curLanguage == item.Language)
            {
                item.Image.gameObject.SetActive(true);
                useDefaultTexture = false;
            }
            else
                item.Image.gameObject.SetActive(false);
        }
        DefaultImage.gameObject.SetActive(useDefaultTexture);
    }    
}
