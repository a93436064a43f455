/*
 * Moves an enemy projectile along its local x axis for a set distance, then damages every tower
 * that GetTowersInElips returns around its landing point, plays a landing effect and sound, and
 * destroys itself. Init must run first. It takes the goal, distance and the cannon's speed and
 * range, sets damage to bulletPower times hitFactor, attaches an optional flying effect and nudges
 * the bullet randomly around the goal. Bullets fired by walkers also change scale along an arc
 * while flying.
 */
using System.Collections.Generic;
using UnityEngine;

internal class EnemyBullet : BaseBehaviour
{
		public tk2dSprite sprite;
		public float damage;
		public float speed;
		public float distance;
		/// <summary>
		/// Keeps the starting distance so the walker arc can be computed from the distance already
		/// travelled.
		/// </summary>
		private float fullDistance;
		public float range;
		public float landEffectDelay = 1f;
		public BaseTower goal;
		public string soundName;
		public bool isWalker;
		public string flyingEffect;
		public string landingEffect;
		/// <summary>
		/// Random offset of up to half the goal's self radius on each of x and y; for radius 2 each
		/// component lies in [-1, 1].
		/// </summary>
		private Vector3 correctPos;

		public void Init(BaseTower _goal, EnemyUnit _unit, float dist, EnemyCannonDescriptor descr, float hitFactor)
		{
				goal = _goal;
				isWalker = _unit is WalkerUnit;
				soundName = GetSoundName(_unit);
				distance = dist;
				fullDistance = dist;
				damage = descr.bulletPower * hitFactor;
				speed = descr.bulletSpeed;
				range = descr.bulletRange;
				// The flying effect follows the goal through TargetTransform and is drawn on the
				// "AirUnitsShadow" sorting layer.
				if (flyingEffect != string.Empty) {
						GameObject original = Resources.Load(flyingEffect) as GameObject;
						if (original != null) {
								GameObject effectObject = Instantiate(original) as GameObject;
								effectObject.transform.parent = transform;
								effectObject.transform.localPosition = new Vector3(0, 0, 0);
								effectObject.renderer.sortingLayerName = "AirUnitsShadow";
								EffectsController effect = effectObject.GetComponent<EffectsController>();
								effect.TargetTransform = goal.transform;
								effect.Play();
						}
				}
				if (sprite != null)
						sprite.SetSprite(descr.bulletName);
				// Translate works in local space, so the offset is applied relative to the
				// bullet's own rotation.
				correctPos = new Vector3(Random.Range(-_goal.GetSelfRadius / 2f, _goal.GetSelfRadius / 2f), Random.Range(-_goal.GetSelfRadius / 2f, _goal.GetSelfRadius / 2f), 0.0f);
				cachedTransform.Translate(correctPos);
		}

		private void Update()
		{
				// Bullets stand still while the game is not in Play mode.
				if (GameService.instance.mode != GameModes.Play)
						return;
				// Each frame moves speed times game delta, clamped so it never passes the
				// remaining distance; for distance 0.5, speed 10 and delta 0.1 the step of 1 is
				// cut to 0.5. Landing runs on the next frame after distance reaches zero.
				if (distance > 0f) {
						float step = speed * GameService.GameDeltaTime();
						if (distance < step) {
								step = distance;
						}
						cachedTransform.Translate(step, 0.0f, 0.0f);
						distance -= step;
						if (isWalker) {
								// Scale is a*t*t + b*t + 0.3 with a = -2/D² and b = 2/D. For D =
								// 10 this gives 0.3 at t = 0, 0.8 at t = 5 and 0.3 again at t =
								// 10.
								float a = (float) (-2.0 / ((double) fullDistance * (double) fullDistance));
								float b = -a * fullDistance;
								float travelled = fullDistance - distance;
								float result = a * travelled * travelled + b * travelled + 0.3f;
								cachedTransform.localScale = new Vector3(result, result, 1f);
						}
						return;
				}
				// The landing effect is parented to the goal so it stays with that tower, and it
				// is destroyed after landEffectDelay. It is skipped when the goal no longer
				// exists.
				if (landingEffect != string.Empty) {
						GameObject original = Resources.Load(landingEffect) as GameObject;
						if (original != null && goal != null) {
								GameObject effectObject = Instantiate(original) as GameObject;
								effectObject.transform.parent = goal.transform;
								effectObject.transform.localPosition = new Vector3(0, 0, 0);
								effectObject.renderer.sortingLayerName = "AirUnitsShadow";
								EffectsController effect = effectObject.GetComponent<EffectsController>();
								effect.Play();
								effect.DestroyWithDelay(landEffectDelay);
						}
				}
				// Damage reaches every tower returned for the landing position and range, which
				// can include towers other than the goal.
				List<BaseTower> towersInElips = GameService.instance.levelManager.GetTowersInElips(cachedTransform.position, range);
				foreach (BaseTower baseTower in towersInElips)
						baseTower.GetDamage(damage);
				if (!string.IsNullOrEmpty(soundName))
						GameService.instance.soundManager.PlaySound(soundName);
				// Destroying the object ends its updates, so the landing damage is dealt once.
				Destroy(gameObject);
		}

		/// <summary>
		/// Chooses the firing sound from the shooter's type; any type not listed gets an empty
		/// string, which skips the sound at landing.
		/// </summary>
		private string GetSoundName(EnemyUnit unit)
		{
				switch (unit.descriptor.type) {
				case EnemyType.walker:
						return "fire_unit_grenade";
				case EnemyType.dogwalker:
				case EnemyType.dog:
				case EnemyType.demoman:
						return "fire_unit_tank_shoot";
				case EnemyType.hulk:
						return "fire_unit_grenade";
				case EnemyType.phoenix:
						return "fire_unit_grenade";
				case EnemyType.wings:
				case EnemyType.flyingfat:
						return "fire_unit_missile";
				}
				return string.Empty;
		}
}
