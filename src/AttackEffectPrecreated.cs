/*
 * Keeps one effect instance, made in Awake from a prefab loaded by name, and replays it on demand.
 * PlayEffectFree moves it to this object's position, restarts it and, when it has an
 * EffectsController, runs EndEffect. EndEffect switches emission off after the duration and
 * deactivates the effect after the particle lifetime. With only one instance, a new play restarts
 * the running one.
 */
using System.Collections;
using UnityEngine;

public class AttackEffectPrecreated : MonoBehaviour{
	public string effectName;
	private GameObject effectPrefab;
	private GameObject effect;	
	
	public void Awake(){
		effectPrefab = Resources.Load(effectName) as GameObject;
		effect = (Instantiate(effectPrefab)) as GameObject;
		effect.SetActive(false);
	}
	
	/// <summary>
	/// Same countdown as the pooled version. At the end it also clears and stops the particles so
	/// the next play starts with none left over.
	/// </summary>
	IEnumerator EndEffect(GameObject effect, float duration, float lifetime){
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
        };
		
        effect.SetActive(false);
        effect.GetComponent<ParticleSystem>().Clear(true);
        effect.GetComponent<ParticleSystem>().Stop(true);
    }

    public void PlayEffectFree() {
        effect.SetActive(true);
        // The instance is created without a parent, so its local position is its world position.
        effect.transform.localPosition = transform.position;

        ParticleSystem[] psystems = effect.GetComponentsInChildren<ParticleSystem>();
        float timeScale = GameService.instance.timeManager.timeScale;
        for (int i = 0; i < psystems.Length; i++) {
            ParticleSystem ps = psystems[i];
            ps.playbackSpeed = timeScale;
            ps.renderer.sortingLayerName = "Units";
        }
        var ef = effect.GetComponent<EffectsController>();
        if (ef != null)
            ef.Reset();
        effect.GetComponent<ParticleSystem>().Stop(true);
        effect.GetComponent<ParticleSystem>().Play(true);
        if (ef != null) {
            // The previous play's end is dropped, so it cannot stop the restarted effect.
            StopAllCoroutines();
            StartCoroutine(EndEffect(effect, psystems[0].duration, psystems[0].startLifetime));
        } else {
            // Without an EffectsController the effect is switched off again in the same call.
            effect.SetActive(false);
        }
    }
}
