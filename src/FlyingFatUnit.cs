/*
 * Gives an air enemy its own sounds and effects by overriding EnemyUnit hooks with fixed keys sent
 * to the sound and effect managers on GameService.instance; Init and Move only defer to the base
 * class.
 */
using UnityEngine;
using System;

class FlyingFatUnit : EnemyUnit
{
    override public void Init(SubWave subwave, EnemyType _type, BSpline _spline)
    {
        base.Init(subwave, _type, _spline);
    }

    override protected void Move()
    {
        base.Move();
    }

    override protected void ExplodeSound()
    {
        GameService.instance.soundManager.PlaySound("explode_unit_air");
    }

    override protected void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound("unit_tank_light_engine");
    }

    override protected void ExplodeEffect()
    {
        // Each effect is moved to the unit's position offset by -0.5 on z, and the null check
        // skips the move when no object comes back.
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("parts_airship");
        if (effectObject != null)
        {
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }

        // Integer Range excludes its upper bound, so this yields 0 or 1 and picks each explosion
        // variant about half the time.
        string effectName = UnityEngine.Random.Range(0, 2) == 0 ? "exploding_technics_1" : "exploding_technics_2";
        GameObject effectObjectMine = GameService.instance.effectManager.PlayEffect(effectName);
        if (effectObjectMine != null)
        {
            effectObjectMine.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

	protected override void HitEffect()
	{
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("hit_air");
		if (effectObject != null)
		{
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		}
	}
}
