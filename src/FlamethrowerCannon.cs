/*
 * Drives one flamethrower cannon: each frame it keeps or reacquires a target within the tower's
 * attack radius, turns toward it by a limited step, and fires once aimed and off cooldown. The
 * owning tower calls PublicUpdate and UpdateTimer and supplies the descriptor, bullet prefab and
 * bullet position. Cannons coordinate targets through tower.isFreeGoal.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class FlamethrowerCannon : BaseBehaviour
{
	public FlamethrowerTower tower;
	
	private float shootTimer;
	
	public EnemyUnit goal;
	
	private Vector3 thisPos;
	
	public void Init(UpgradeDescriptor descr)
	{
		base.gameObject.SetActive(true);
		thisPos = tower.cachedTransform.position;
	}
	
	public void PublicUpdate()
	{
		if (goal != null)
		{
			// Casting to Vector2 drops z, so distance is measured in the xy plane, less the
			// target's radius.
			Vector2 v = (goal.cachedTransform.position - thisPos);
			float dist = v.magnitude - goal.GetSelfRadius;
			
			if (dist <= tower.descriptor.attackRadius)
			{
				RotateToAttackObj(goal);
				return;
			}
		}
		
		goal = null;
		GameService.instance.levelManager.waveManager.UpdateSorting();
		List<EnemyUnit> units = GameService.instance.levelManager.GetEnemiesInElips(thisPos, tower.descriptor.attackRadius);
		
		foreach (EnemyUnit enemy in units)
		{
			// Takes the first enemy in the returned order that this tower can damage and that no
			// cannon is already targeting.
			if (tower.descriptor.GetHitCoefficient(enemy.descriptor.type) != 0 && tower.isFreeGoal(enemy))
			{
				goal = enemy;
				RotateToAttackObj(enemy);
				break;
			}
		}
	}
	
	public void UpdateTimer()
	{
		shootTimer -= GameService.GameDeltaTime();
	}
	
	public void RotateToAttackObj(EnemyUnit eu)
	{
		float speed = tower.descriptor.rotationSpeed * GameService.GameDeltaTime() * 15f;
		Vector3 euPos = eu.cachedTransform.position;
		
		// Atan covers only -90 to 90 degrees, so targets to the left get 180 added to cover the
		// full circle.
		float angle = (float)(Math.Atan((euPos.y - thisPos.y)/(euPos.x - thisPos.x)) * 180 / Math.PI);
		if (euPos.x < thisPos.x)
		{
			angle += 180;
		}
		
		float diff = angle - cachedTransform.rotation.eulerAngles.z;
		// Only the lower bound is wrapped; diff can still exceed 180.
		while (diff < -360)
		{
			diff += 360;
		}
		
		Quaternion q = cachedTransform.rotation;
		
		// Within one step of the target angle the cannon snaps to it and may fire; otherwise it
		// turns by speed degrees in the direction chosen below.
		if (Math.Abs(diff) < speed)
		{
			q.eulerAngles = new Vector3(0f, 0f, angle);
			Attack(eu);
		}
		else
		{
			if (diff > 180 || (diff < 0 && diff > -180))
			{
				q.eulerAngles -= new Vector3(0f, 0f, speed);
			}
			else
			{
				q.eulerAngles += new Vector3(0f, 0f, speed);
			}
		}
		cachedTransform.rotation = q;
	}
	
	protected void Attack(EnemyUnit eu)
	{
		if (shootTimer <= 0f)
		{
			// The cooldown is the reciprocal of attack speed: attackSpeed 2 gives 0.5 seconds
			// between shots.
			shootTimer = 1 / tower.descriptor.attackSpeed;
			Shoot(eu);
		}
	}
	
	protected void Shoot(EnemyUnit eu)
	{
		GameObject gameObj = Instantiate(Resources.Load(tower.bulletPrefabName)) as GameObject;
		TowerBullet b = gameObj.GetComponent<TowerBullet>();
		b.fireBullet = true;
		
		b.cachedTransform.rotation = cachedTransform.rotation;
		b.cachedTransform.parent = cachedTransform;
		b.cachedTransform.localPosition = tower.bulletPos;
		
		b.cachedTransform.parent = null;
		// Adding -3 minus the current z puts the bullet at z = -3 whatever its z was.
		b.cachedTransform.position = b.cachedTransform.position + new Vector3(0f, 0f, -3f - b.cachedTransform.position.z);
		
		b.Init(tower, eu, tower.descriptor);
		if (GameService.instance.timeManager.timeScale > 1)
		{
			GameService.instance.soundManager.PlaySoundOr("fire_tower_b_fast", "fire_tower_b");
		}
		else
		{
			GameService.instance.soundManager.PlaySound("fire_tower_b");
		}
	}
}
