/*
 * Animates a text label from its current number to a new one over TimerMax seconds, and can play a
 * particle effect when the number rises. Count sets the target and the rate. CountCoroutine
 * advances the float value each frame while Update writes it into the text, and the coroutine
 * snaps to the exact target at the end. A Count made during a running animation retargets it from
 * the current value without starting a second coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class CounterLabel : BaseBehaviour
{
    const float TimerMax = 0.3f;

    public tk2dTextMesh textMesh;
    /// <summary>
    /// -1 marks "no value yet"; the first Count, and any Count on an inactive object (which can
    /// run no coroutine), shows the value directly with no animation.
    /// </summary>
    private float _curValue = -1;
    public string before, after;

    bool _counting;
    float _timer;

    float _step;
    int _nextValue;

    public GameObject effectPrefab;
    GameObject effect;

    void Awake()
    {
        if (effectPrefab != null)
        {
            effect = Instantiate(effectPrefab) as GameObject;
            effect.transform.localScale = effectPrefab.transform.localScale;
            effect.transform.parent = transform;
            effect.SetActive(false);

            effect.GetComponent<ParticleSystem>().Stop(true);

            EffectsController eff = effect.GetComponent<EffectsController>();
            if (eff != null)
            {
                // A sorting order one above this renderer draws the effect over the label.
                eff.SetDeepAndLayer(renderer.sortingLayerName, renderer.sortingOrder + 1);
            }
        }
    }

    public void Count(int nextValue)
    {
        if (_curValue == -1 || !gameObject.activeInHierarchy)
        {
            _curValue = nextValue;
            textMesh.text = before + (int)_curValue + after;
        }
        else
        {
            _timer = TimerMax;
            // Rate per second: going from 100 to 250 gives (250 - 100) / 0.3 = 500 per second,
            // which reaches about 250 as the timer runs out.
            _step = (nextValue - _curValue) / TimerMax;
            _nextValue = nextValue;

            if (!_counting)
            {
                if (effect != null && _curValue < nextValue)
                {
                    effect.SetActive(true);
                    effect.transform.position = transform.position;
                    effect.GetComponent<ParticleSystem>().Stop(true);
                    effect.GetComponent<ParticleSystem>().Play(true);
                }

                StartCoroutine(CountCoroutine());
            }
        }
    }

    IEnumerator CountCoroutine()
    {
        _counting = true;
        while (_timer > 0)
        {
            _curValue += _step * Time.deltaTime;
            _timer -= Time.deltaTime;

            yield return null;
        }

        _curValue = _nextValue;
        textMesh.text = before + (int)_curValue + after;
        _counting = false;
    }

    void Update()
    {
        if (_counting)
        {
            textMesh.text = before + (int)_curValue + after;
        }
    }

    void OnEnable()
    {
        // Disabling the object stops its coroutines, so the flag is reset to let the next Count
        // start a new one.
        _counting = false;
    }
}
