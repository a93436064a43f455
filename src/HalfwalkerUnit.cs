/*
 * Supplies a ground enemy's death, step and hit feedback by overriding EnemyUnit hooks. Each
 * override only plays named sounds or effects through the managers on GameService.instance, and
 * Init simply runs the base setup.
 */
using UnityEngine;
using System;

class HalfwalkerUnit : EnemyUnit
{
    override public void Init(SubWave subwave, EnemyType _type, BSpline _spline)
    {
        base.Init(subwave, _type, _spline);
    }

    override protected void ExplodeSound()
    {
        // Two sounds are started on each death, one call after the other.
        GameService.instance.soundManager.PlaySound("explode_unit_ground");
        GameService.instance.soundManager.PlaySound("explode_unit_truck_bonus");
    }

    override protected void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound("unit_soldier_step");
    }

    override protected void ExplodeEffect()
    {
        // The debris effect and a randomly chosen explosion (Range gives 0 or 1) are both placed
        // at the unit's position, shifted -0.5 on z.
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("parts_truck");
        if (effectObject != null)
        {
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }

        string effectName = UnityEngine.Random.Range(0, 2) == 0 ? "exploding_technics_1" : "exploding_technics_2";
        GameObject effectObjectMine = GameService.instance.effectManager.PlayEffect(effectName);
        if (effectObjectMine != null)
        {
            effectObjectMine.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

	protected override void HitEffect()
	{
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("hit_ground");
		if (effectObject != null)
		{
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		}
	}
}
