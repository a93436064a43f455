/*
 * Flamethrower tower that runs the base tower logic with one cannon and otherwise steps each
 * cannon itself; its bullets are flagged as fire bullets.
 */
using System.Collections.Generic;
using UnityEngine;

internal class FlamethrowerTower : BaseTower
{
	public List<FlamethrowerCannon> cannons;
	
	private int cannonsCount = 1;
	
	public bool isFreeGoal(EnemyUnit unit)
	{
		foreach (FlamethrowerCannon c in cannons)
		{
			if (c.goal == unit)
			{
				return false;
			}
		}
		return true;
	}
	
	public override void Update()
	{
		if (cannonsCount == 1)
		{
			base.Update();
			return;
		}
		
		for (int i = 0; i < cannonsCount; i++)
		{
			cannons[i].PublicUpdate();
		}
		
		// Timers tick only after every cannon has chosen a target and possibly fired this frame.
		for (int i = 0; i < cannonsCount; i++)
		{
			cannons[i].UpdateTimer();
		}
	}

	
	protected override void Shoot(EnemyUnit eu)
	{
		base.Shoot(eu);
		TowerBullet b = currentBullet.GetComponent<TowerBullet>();
		b.fireBullet = true;
	}
}
