/*
 * Supplies soldier-specific sounds and effects for the EnemyUnit death, hit and movement hooks.
 * Each effect is placed at the unit's position plus _effectOffset, but only when PlayEffect
 * returned an object.
 */
using UnityEngine;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;

internal class WalkerUnit : EnemyUnit
{
		private readonly Vector3 _effectOffset = new Vector3(0.0f, 0.0f, -0.5f);

		protected override void ExplodeSound()
		{
				SoundManager soundManager = GameService.instance.soundManager;
				soundManager.PlaySound("explode_unit_soldier");
				// Death plays two sounds together: the explosion and the bonus sound.
				soundManager.PlaySound("explode_unit_soldier_bonus0");
		}

		protected override void ExplodeEffect()
		{
				EffectManager effectManager = GameService.instance.effectManager;
				GameObject partsEffect = effectManager.PlayEffect("parts_soldier");
				if (partsEffect != null)
						partsEffect.transform.position = this.cachedTransform.position + this._effectOffset;
				// The explosion effect is positioned independently of the parts effect, so a null
				// from either call does not stop the other from being placed.
				GameObject explosionEffect = effectManager.PlayEffect("exploding_soldier");
				if (explosionEffect == null)
						return;
				explosionEffect.transform.position = this.cachedTransform.position + this._effectOffset;
		}

		protected override void PlayEngineSound()
		{
				GameService.instance.soundManager.PlaySound("unit_soldier_step");
		}

		protected override void HitEffect()
		{
				GameObject hitEffect = GameService.instance.effectManager.PlayEffect("hit_soldier");
				if (hitEffect == null)
						return;
				hitEffect.transform.position = this.cachedTransform.position + this._effectOffset;
		}
}
