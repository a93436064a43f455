using UnityEngine;
using Assets.Scripts.GameModeSceneScripts.GameContentScripts;

internal class WalkerUnit : EnemyUnit
{
		/// <summary>
		/// One offset for every effect this unit spawns, so hit and death effects sit at the same
		/// depth relative to the body.
		/// </summary>
		private readonly Vector3 _effectOffset = new Vector3(0.0f, 0.0f, -0.5f);

		/// <summary>
		/// A soldier death plays both the explosion sound and the bonus sound.
		/// </summary>
		protected override void ExplodeSound()
		{
				SoundManager soundManager = GameService.instance.soundManager;
				soundManager.PlaySound("explode_unit_soldier");
				soundManager.PlaySound("explode_unit_soldier_bonus0");
		}

		/// <summary>
		/// Spawns two effects on death. Each is positioned only if the manager returned one, so a
		/// missing effect is skipped.
		/// </summary>
		protected override void ExplodeEffect()
		{
				EffectManager effectManager = GameService.instance.effectManager;
				GameObject gameObject1 = effectManager.PlayEffect("parts_soldier");
				if ((Object) gameObject1 != (Object) null)
						gameObject1.transform.position = this.cachedTransform.position + this._effectOffset;
				GameObject gameObject2 = effectManager.PlayEffect("exploding_soldier");
				if (!((Object) gameObject2 != (Object) null))
						return;
				gameObject2.transform.position = this.cachedTransform.position + this._effectOffset;
		}

		protected override void PlayEngineSound()
		{
				GameService.instance.soundManager.PlaySound("unit_soldier_step");
		}

		protected override void HitEffect()
		{
				GameObject gameObject = GameService.instance.effectManager.PlayEffect("hit_soldier");
				if (!((Object) gameObject != (Object) null))
						return;
				gameObject.transform.position = this.cachedTransform.position + this._effectOffset;
		}
}
