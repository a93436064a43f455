/*
 * Enemy unit that keeps the base initialization but plays its own sounds and effects. It uses a
 * soldier step as its engine sound and a ground explosion sound. Hit and death effects spawn 0.5
 * toward negative z from the unit.
 */
using UnityEngine;

class DemomanUnit:EnemyUnit {

	public override void Init (SubWave subwave, EnemyType _type, BSpline _spline)
	{
		base.Init(subwave, _type, _spline);
	}
	
	protected override void ExplodeSound()
	{
		GameService.instance.soundManager.PlaySound( "explode_unit_ground" );
	}
	protected override void PlayEngineSound()
	{
		GameService.instance.soundManager.PlaySound( "unit_soldier_step" );
	}
	
	protected override void ExplodeEffect()
	{
		EffectManager effectManager = GameService.instance.effectManager;
		GameObject go = effectManager.PlayEffect("parts_tank_heavy");

		if( go != null )
		{
			go.transform.position = cachedTransform.position + new Vector3 (0, 0, -0.5f);
		}
		
		// Integer Random.Range excludes the upper bound, so 0 or 1 picks either explosion effect
		// with equal chance.
		string effectName = Random.Range(0,2)==0 ? "exploding_technics_1":"exploding_technics_2";
		
		GameObject goParts = effectManager.PlayEffect(effectName);
		
		if( goParts != null )
		{
			goParts.transform.position = cachedTransform.position + new Vector3 (0, 0, -0.5f);
		}
	}
	protected override void HitEffect()
	{
		GameObject go = GameService.instance.effectManager.PlayEffect( "hit_ground" );
		
		if( go != null )
		{
			go.transform.position = cachedTransform.position + new Vector3 (0, 0, -0.5f);
		}
	}
}
