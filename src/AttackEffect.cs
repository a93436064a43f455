/*
 * Plays particle effects taken from a pool of instances of a prefab, which Awake loads by name
 * from Resources, so Awake must run before any play call. Each play method takes an instance,
 * records it in notReturnedEffects, places it at a per-direction offset or at this object's
 * position, sets its playback speed to the game time scale and starts it. Instances carrying an
 * EffectsController go back to the pool through ReturnEffectDelay once the first particle system's
 * duration plus start lifetime has passed. Instances without one go back in the same call. Looped
 * instances stay out until ReturnEffectsToPool.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.Common;
using System.Collections;

public class AttackEffect : MonoBehaviour {
    private bool effectLoaded;
    public string effectName;
    public List<Vector2> effectOffset;
    private GameObject effectPrefab;
    /// <summary>
    /// Every instance handed out and not yet given back; each return path removes its entry, and
    /// ReturnEffectsToPool takes back whatever is left.
    /// </summary>
    private List<GameObject> notReturnedEffects = new List<GameObject>();
    private Pool<GameObject> effectsPool;
    public int effectsPoolSize = 8;
    public bool onlyForOffsets;
    /// <summary>
    /// The instance PlayEffect started last; its emission is switched off when the next PlayEffect
    /// starts, so its particles fade while the new one emits.
    /// </summary>
    private GameObject prevEffect;

    public void Awake() {
        effectPrefab = Resources.Load(effectName) as GameObject;

        // The pool gets InstantiateEffect as its factory and a callback that deactivates the
        // object it receives, ignoring the first argument.
        effectsPool = new Pool<GameObject>(effectsPoolSize, InstantiateEffect, (proto, obj) => {
            obj.SetActive(false);
        });
    }

    void OnDisable() {
    }

    void OnDestroy() {
    }

    /// <summary>
    /// Takes back every effect still out, including looped ones, which are never returned on their
    /// own; the timed returns still pending are stopped, as their effects are back already.
    /// </summary>
    public void ReturnEffectsToPool() {
        // Stopping the coroutines first keeps a pending ReturnEffectDelay from returning an
        // instance a second time after the loop below has returned it.
        StopAllCoroutines();
        if (effectsPool != null) {
            foreach (var go in notReturnedEffects) {
                effectsPool.Return(go);
            }
        }
        notReturnedEffects.Clear();
    }

    /// <summary>
    /// The pool's factory: clones the prefab, turns playOnAwake off on every particle system so
    /// activation alone starts nothing, parents the clone to this object and leaves it inactive
    /// until GetEffect.
    /// </summary>
    private GameObject InstantiateEffect() {
        GameObject inst = (Instantiate(effectPrefab)) as GameObject;
        ParticleSystem[] psystems = inst.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in psystems) {
            ps.playOnAwake = false;
        }
        inst.transform.localScale = effectPrefab.transform.localScale;
        inst.transform.parent = transform;
        inst.SetActive(false);
        return inst;
    }

    /// <summary>
    /// Activates a pooled instance without recording it; the play methods add it to
    /// notReturnedEffects themselves.
    /// </summary>
    public GameObject GetEffect() {
        GameObject ret = effectsPool.Get();
        ret.SetActive(true);
        return ret;
    }

    public void PlayEffect(int direction, Transform targetTransform) {
        GameObject obj = GetEffect();
        notReturnedEffects.Add(obj);

        // Only the one previous instance is touched; older ones were already switched off when
        // their successor started.
        if (prevEffect != null) {
            ParticleSystem[] psystem = prevEffect.GetComponentsInChildren<ParticleSystem>();

            for (int s = psystem.Length - 1; s >= 0; s--) {
                psystem[s].enableEmission = false;
            }
        }

        prevEffect = obj;

        obj.transform.parent = this.transform;
        obj.transform.localPosition = Vector3.zero;

        ParticleSystem[] psystems = obj.GetComponentsInChildren<ParticleSystem>();
        ParticleSystem psystem1 = obj.GetComponent<ParticleSystem>();
        // Clear and Stop on the root, with children, reset particles left from an earlier use
        // before Play below.
        psystem1.Clear(true);
        psystem1.Stop(true);
        // The direction picks an offset in 45-degree steps; e.g. direction 100 gives index 2, and
        // an index past the list's end leaves the instance at zero local position.
        int offsetNum = direction / 45;
        if (offsetNum < effectOffset.Count) {
            obj.transform.localPosition = (Vector3)effectOffset[offsetNum];
        }
        float timeScale = GameService.instance.timeManager.timeScale;
        for (int i = 0; i < psystems.Length; i++) {
            ParticleSystem ps = psystems[i];
            ps.startRotation = 0;
            ps.playbackSpeed = timeScale;
            ps.enableEmission = true;
        }
        psystem1.Play(true);
        EffectsController ef = obj.GetComponent<EffectsController>();
        if (ef != null) {
            ef.SetDeepAndLayer("AirUnitsShadow", 0);
            ef.TargetTransform = targetTransform;
            ef.Reset();
            // The return delay uses only the first particle system's duration and startLifetime,
            // even if other children live longer.
            StartCoroutine(ReturnEffectDelay(obj, psystems[0].duration, psystems[0].startLifetime));
        }
        else {
            effectsPool.Return(obj);
            notReturnedEffects.Remove(obj);
        }
    }

    /// <summary>
    /// Counts down duration plus lifetime in game delta time. Once less than the lifetime remains,
    /// emission is switched off every frame, so only the particles already emitted play out. E.g.
    /// duration 1 and lifetime 0.5: emits for about 1 s, fades for 0.5 s, then returns.
    /// </summary>
    IEnumerator ReturnEffectDelay(GameObject effect, float duration, float lifetime) {
        float timeOfLife = duration + lifetime;
        while (timeOfLife > 0.0f) {
            timeOfLife -= GameService.instance.timeManager.LastDeltaTime;
            if (timeOfLife < lifetime) {
                ParticleSystem[] psystems = effect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < psystems.Length; i++) {
                    psystems[i].enableEmission = false;
                }
            }
            yield return null;
        }

        effectsPool.Return(effect);
        notReturnedEffects.Remove(effect);
    }

    /// <summary>
    /// Places the instance like PlayEffect but neither switches off the previous one nor schedules
    /// a return. It sits on the "Units" sorting layer.
    /// </summary>
    public void PlayEffectLooped(int direction, Transform targetTransform) {
        GameObject obj = GetEffect();
        notReturnedEffects.Add(obj);
        obj.transform.parent = this.transform;
        obj.transform.localPosition = Vector3.zero;

        ParticleSystem[] psystems = obj.GetComponentsInChildren<ParticleSystem>();
        ParticleSystem psystem1 = obj.GetComponent<ParticleSystem>();
        int offsetNum = direction / 45;
        if (offsetNum < effectOffset.Count) {
            obj.transform.localPosition = (Vector3)effectOffset[offsetNum];
        }
        EffectsController ef = obj.GetComponent<EffectsController>();
        if (ef != null) {
            ef.TargetTransform = targetTransform;
        }
        psystem1.Play(true);
        float timeScale = GameService.instance.timeManager.timeScale;
        for (int i = 0; i < psystems.Length; i++) {
            ParticleSystem ps = psystems[i];
            ps.startRotation = 0;
            ps.playbackSpeed = timeScale;
            ps.renderer.sortingLayerName = "Units";
            ps.enableEmission = true;
        }
    }

    /// <summary>
    /// Puts the instance at this object's world position instead of a directional offset. It
    /// restarts every particle system from the start, Stop first, then Play at game speed.
    /// </summary>
    public void PlayEffectFree() {
        GameObject obj = GetEffect();
        notReturnedEffects.Add(obj);
        obj.transform.position = transform.position;

        ParticleSystem[] psystems = obj.GetComponentsInChildren<ParticleSystem>();
        for (int s = 0; s < psystems.Length; s++) {
            psystems[s].Stop();
        }

        float timeScale = GameService.instance.timeManager.timeScale;
        for (int i = 0; i < psystems.Length; i++) {
            ParticleSystem ps = psystems[i];
            ps.playbackSpeed = timeScale;
            ps.renderer.sortingLayerName = "Units";
            ps.Play(true);
        }

        var ef = obj.GetComponent<EffectsController>();
        if (ef != null) {
            ef.Reset();
            StartCoroutine(ReturnEffectDelay(obj, psystems[0].duration, psystems[0].startLifetime));
        } else {
            effectsPool.Return(obj);
            notReturnedEffects.Remove(obj);
        }
    }
}
