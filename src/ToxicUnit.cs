/*
 * Overrides EnemyUnit's feedback hooks for a ground enemy: a single ground explosion sound, a step
 * sound as its engine sound, troop-carrier debris with a random explosion, and a ground hit
 * effect. Init only calls the base setup.
 */
using UnityEngine;
using System;

class ToxicUnit : EnemyUnit
{
    override public void Init(SubWave subwave, EnemyType _type, BSpline _spline)
    {
        base.Init(subwave, _type, _spline);
    }

    override protected void ExplodeSound()
    {
        GameService.instance.soundManager.PlaySound("explode_unit_ground");
    }

    override protected void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound("unit_soldier_step");
    }

    override protected void ExplodeEffect()
    {
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("parts_troopcarrier");
        if (effectObject != null)
        {
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }

        // Range(0, 2) returns 0 or 1, so either explosion variant is equally likely on each death.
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
            // The -0.5 z offset matches the placement used for the explosion effects.
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		}
	}
}
