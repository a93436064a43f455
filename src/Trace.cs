/*
 * A trace sprite handed out by a tower. It fades its alpha over fadeTime seconds and then hands
 * itself back through BaseTower.ReturnTrace. It also keeps one inactive blood effect per enemy
 * type, shared between types that use the same prefab. SprayBlood moves and plays the effect
 * matching a hit enemy's type.
 */
using UnityEngine;
using Common;
using System.Collections.Generic;

public class Trace : MonoBehaviour {
		public float fadeTime;
		tk2dSprite traceSprite;
		[HideInInspector]
		public BaseTower      BaseTower;


		Color initColor;
		Vector3 initScale;

		void Awake()
		{
				traceSprite = GetComponent<tk2dSprite>();
				initColor = traceSprite.color;
				initScale = traceSprite.scale;

				// Covers enemy types 0 through 10, so bloodEffectPrefabs must hold at least 11
				// entries. A null entry maps that type to no effect.
				for (var i = 0; i <= 10; i++) {
						EnemyType enemyType = (EnemyType) i;
						GameObject effectPrefab = bloodEffectPrefabs[i];
						if (effectPrefab == null) {
								enemyBloodEffects.Add(enemyType, null);
								continue;
						}

						GameObject effect;
						// Instances are cached per prefab, so types that share a prefab share one
						// effect object.
						if (bloodEffects.ContainsKey(effectPrefab)) {
								effect = bloodEffects[effectPrefab];
						}
						else {
								effect = CreateBloodEffect(effectPrefab);

								bloodEffects.Add(effectPrefab, effect);
						}
						enemyBloodEffects.Add(enemyType, effect);
				}
		}

		private Dictionary<GameObject, GameObject> bloodEffects = new Dictionary<GameObject, GameObject>();
		private Dictionary<EnemyType, GameObject> enemyBloodEffects = new Dictionary<EnemyType, GameObject>();

		private GameObject CreateBloodEffect(GameObject bloodEffectPrefab) {
				if (bloodEffectPrefab == null) {
						return null;
				}
				var effect = Instantiate(bloodEffectPrefab) as GameObject;
				if (effect != null) {
						effect.transform.localScale = bloodEffectPrefab.transform.localScale;
						effect.SetActive(false);
						// The effect is created inactive and stopped, so it shows nothing until
						// SprayBlood plays it.
						effect.particleSystem.Stop(true);
						var effectController = effect.GetComponent<EffectsController>();
						if (effectController != null) {
								effectController.SetDeepAndLayer("AirUnitsShadow", 100);
						}
				}
				return effect;
		}
	
		public void Init()
		{
				traceSprite.color = initColor;
				traceSprite.scale = initScale;
		}

		void Start () {

		}
		void OnEnable() {
		
		}

		void OnDisable() {
		
		}
		
		public List<GameObject> bloodEffectPrefabs;

		private void OnDestroy() {
				foreach (var effect in bloodEffects.Values) {
						// The cached effects are separate objects, so they are destroyed along
						// with the trace.
						Destroy(effect);
				}
				enemyBloodEffects.Clear();
				bloodEffects.Clear();
		}

		void Update () {
				
				if(traceSprite.color.a>0) {
				Color tempColor = traceSprite.color;
				// Alpha falls by 1/fadeTime per second of unscaled frame time. With fadeTime 0.5,
				// full alpha reaches zero after about 0.5 s at any game speed.
				tempColor.a -= 1f/fadeTime * Time.deltaTime;
				traceSprite.color = tempColor;
				if(tempColor.a<0) {
						tempColor.a = 0;
				}
				} else {
						// Init restores the colour and scale captured in Awake when the trace is
						// reused.
						BaseTower.ReturnTrace(this.gameObject);
				}
		}

		public void SprayBlood(EnemyUnit enemyUnit, Vector3 point) {
				var effect = enemyBloodEffects[enemyUnit.descriptor.type];
				// Nothing plays for types without a prefab, or while the time manager reports low
				// frame rate.
				if (effect == null || GameService.instance.timeManager.IsLowFps) {
						return;
				}
				effect.transform.position = point;
				if (!effect.activeSelf) {
						effect.SetActive(true);
				}
				effect.particleSystem.Play(true);
		}
}
