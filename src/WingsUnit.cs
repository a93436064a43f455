/*
 * Gives an air enemy bomber debris, an air explosion sound and an air hit effect through the
 * managers on GameService.instance by overriding EnemyUnit hooks. Init and Move pass straight
 * through to the base class, so spline movement is inherited unchanged.
 */
using UnityEngine;
using System;

class WingsUnit : EnemyUnit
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
        // The debris and explosion effects are both moved to the unit's position offset by -0.5 on
        // z; the move is skipped if PlayEffect returns null.
        GameObject effectObject = GameService.instance.effectManager.PlayEffect("parts_bomber");
        if (effectObject != null)
        {
            effectObject.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }

        // One of two explosion variants is chosen per death, since integer Range gives 0 or 1.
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
