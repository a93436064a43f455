/*
 * Shows floating text that rises 30 units per game second while its alpha drops by the fade
 * coefficient per game second. Once alpha reaches zero, the text returns itself to
 * EnemyDeathBonusPool. Clean restores color, fade speed and scale from a prototype, so a reused
 * object does not start faded.
 */
using Assets.Scripts.Units;
using System;
using System.Collections;
using UnityEngine;

internal class EnemyDeathBonusText : BaseBehaviour
{
    public tk2dTextMesh text;
    private float _fadeSpeedCoeff = 1.0f;

    public void Init(String str, float fadeSpeedCoeff=1.0f)
    {
        text.text = str;
        _fadeSpeedCoeff = fadeSpeedCoeff;
        gameObject.SetActive(true);
        StartCoroutine("Moving");
    }

    private IEnumerator Moving()
    {
        // The loop runs once per frame until alpha is zero or below, so the object is returned to
        // the pool after it is fully transparent.
        while (text.color.a > 0) {
            cachedTransform.Translate(0, 30 * GameService.GameDeltaTime(), 0);
            text.color -= new Color(0, 0, 0, GameService.GameDeltaTime() * _fadeSpeedCoeff);
            yield return null;
        }
        EnemyDeathBonusPool.Instance.Return(gameObject);
    }

    public void Clean(EnemyDeathBonusText proto)
    {
        text.color = proto.text.color;
        _fadeSpeedCoeff = proto._fadeSpeedCoeff;
        cachedTransform.localScale = proto.cachedTransform.localScale;
    }
}
