/*
 * Defines a soldier-type enemy's feedback only: two death sounds, soldier debris plus a soldier
 * explosion, a heavy engine sound and a soldier hit effect, all played through the managers on
 * GameService.instance. Movement, initialization and attacks are inherited unchanged from
 * EnemyUnit.
 */
using UnityEngine;

class PhoenixUnit : EnemyUnit
{
    override protected void ExplodeSound()
    {
        GameService.instance.soundManager.PlaySound("explode_unit_soldier");
        GameService.instance.soundManager.PlaySound("explode_unit_soldier_bonus0");
    }

    override protected void ExplodeEffect()
    {
        // Both effects land at the unit's position shifted -0.5 on z; a null return from
        // PlayEffect just skips the move.
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("parts_soldier");
        if (effectObject != null)
        {
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }

        GameObject effectObjectMine = GameService.instance.effectManager.PlayEffect("exploding_soldier");
        if (effectObjectMine != null)
        {
            effectObjectMine.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

    override protected void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound("unit_tank_heavy_engine");
    }

	protected override void HitEffect()
	{
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("hit_soldier");
		if (effectObject != null)
		{
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		}
	}
}
