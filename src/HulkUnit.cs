/*
 * Gives a soldier-type enemy its death, engine and hit feedback, and lets it fire every mounted
 * cannon at a nearby tower when the attack effect is raised with index 1. OnAttackEffect extends
 * the base handler, using the inherited cannons list, descriptor radii and subwave hit factor.
 */
using UnityEngine;

class HulkUnit : EnemyUnit
{
    override protected void ExplodeSound()
    {
        GameService.instance.soundManager.PlaySound("explode_unit_soldier");
        GameService.instance.soundManager.PlaySound("explode_unit_soldier_bonus0");
    }

    override protected void ExplodeEffect()
    {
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

	protected override void OnAttackEffect(int index)
	{
		base.OnAttackEffect(index);

		// Only index 1 triggers cannon fire; other indices get just the base behaviour.
		if (index == 1)
		{
			// search nearest tower

			foreach (EnemyCannon cannon in cannons)
			{
				// The search is centred on the cannon, with a radius of the cannon's attack radius
				// plus the unit's own radius: attackRadius 3 and selfRadius 0.5 search 3.5 units.
				BaseTower tower = GameService.instance.levelManager.GetNearestTower(cannon.cachedTransform.position, cannon.descriptor.attackRadius + descriptor.selfRadius);
				if (tower != null)
				{

					Vector3 fromPosition = cachedTransform.position;
					Vector3 toPosition = tower.cachedTransform.position;
					// The Vector2 cast drops z, so range is planar: cannon (1,4,0) to tower
					// (4,0,2) gives (3,-4), distance 5.
					Vector2 displacement = (Vector2)(tower.cachedTransform.position - cannon.cachedTransform.position);

					// Each cannon with a target shoots and restarts its own timer; cannons with no
					// tower found are skipped.
					cannon.Shoot(tower, displacement.magnitude, subwave.factorHitPower);
					cannon.ResetTimer();
				}
			}
		}
	}
}
