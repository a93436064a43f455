/*
 * Turret of an enemy unit that turns toward a tower and fires bullets. Init loads the bullet
 * prefab and descriptor and zeroes the timer, so the first TimerTick reports ready. TimerTick
 * counts the cooldown down by game time, and ResetTimer sets it to one attack period. RotateTo
 * steps the z rotation toward a tower and reports when aligned. Shoot spawns an EnemyBullet at
 * bulletStartPos in the cannon's local frame.
 */
using System.Xml.Serialization;
using UnityEngine;
using System;

public class EnemyCannon : BaseBehaviour
{
	public EnemyUnit parent;
	public Vector3 bulletStartPos;
	public float attackTimer;
	
	public string bulletPrefabName = "EnemyBullet";
	public EnemyCannonDescriptor descriptor;
	
	private UnityEngine.Object bulletPrefab;

	public void Init (EnemyCannonDescriptor _descr)
	{
		bulletPrefab = Resources.Load (bulletPrefabName);
		descriptor = _descr;
		attackTimer = 0;
	}

	public bool TimerTick ()
	{
		attackTimer -= GameService.GameDeltaTime ();
		if (attackTimer <= 0)
			return true;
		return false;
	}

	public bool RotateTo (BaseTower _goal)
	{
		if (_goal == null)
			return true;
		Vector3 a = cachedTransform.position;
		// With rotationSpeed 9 and a 0.02 s delta, the turret turns 1.8 degrees per call.
		float speed = descriptor.rotationSpeed * GameService.GameDeltaTime () * 10.0f;

		Vector3 b = _goal.cachedTransform.position;
		// Atan only spans -90 to 90 degrees. Adding 180 when the target lies to the left recovers
		// the full direction: a target at (-1, 1) gives -45 + 180 = 135.
		float angle = (float)(System.Math.Atan ((b.y - a.y) / (b.x - a.x)) * 180.0 / System.Math.PI);
		if (b.x < a.x)
			angle += 180;
		float diff = angle - cachedTransform.rotation.eulerAngles.z;
		while (diff <= -360)
			diff += 360;
		Quaternion q = cachedTransform.rotation;
		bool result = false;
		if (Math.Abs (diff) <= speed) {
			q.eulerAngles = new Vector3 (0, 0, angle);
			result = true;
		} else {
			// Picks the shorter way round. With angle 10 and current 350, diff is -340, so
			// rotation goes positive through 360.
			if (diff > 180 || (diff < 0 && diff > -180))
				q.eulerAngles -= new Vector3 (0, 0, speed);
			else
				q.eulerAngles += new Vector3 (0, 0, speed);
			
			result = false;
		}
		cachedTransform.rotation = q;
		return result;
	}
	
	public void ResetTimer()
	{
		// attackSpeed is shots per second, so 2 gives a 0.5 s cooldown.
		attackTimer = 1f / descriptor.attackSpeed;
	}
	
	public void Shoot (BaseTower goal, float dist, float hitFactor)
	{
		GameObject bulletObject = Instantiate (bulletPrefab) as GameObject;
		if (bulletObject == null)
			return;

		var bulletTransform = bulletObject.transform;

		bulletTransform.rotation = cachedTransform.rotation;
		// Parenting briefly turns the local start offset into a world position. Unparenting then
		// stops the bullet from following the cannon.
		bulletTransform.parent = cachedTransform;
		bulletTransform.localPosition = bulletStartPos;
		bulletTransform.parent = null;
		// Forces world z to -3 whatever the cannon's depth.
		bulletTransform.position = bulletTransform.position + new Vector3(0, 0, -3 - bulletTransform.position.z);
		EnemyBullet bullet = bulletObject.GetComponent<EnemyBullet>();
		bullet.Init (goal, parent, dist - bulletStartPos.x * 2, descriptor, hitFactor);
		if (parent.descriptor.type == EnemyType.dog || parent.descriptor.type == EnemyType.demoman)
		{
			GameService.instance.soundManager.PlaySound( "fire_unit_tank_hit" );
		}
	}
}
