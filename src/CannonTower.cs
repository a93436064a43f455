/*
 * A cannon tower's shot. It replays the attack animation and takes a bullet from GetBullet. It
 * aims the bullet at the enemy and moves it to a muzzle offset chosen by the animation's facing.
 * Finally it hands the bullet the target and descriptor and plays the attack sound.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

class CannonTower : BaseTower {
	public List<Vector2> bulletOffset;
	
	#region ctors


	#endregion
	#region MonoBehaviours

	#endregion
	#region public methods


	#endregion

	#region private methods
	protected override void Shoot(EnemyUnit eu)
	{
		_animation.Replay();
		
		GameObject bulletObject = GetBullet();
		TowerBullet bull = bulletObject.GetComponent<TowerBullet>();
		
		
		bull.cachedTransform.LookAt(eu.gameObject.transform);
		
		
		bull.cachedTransform.parent = transform;
		
		// Integer division sorts the direction into 45-degree buckets: 135 gives index 3 and 100
		// gives 2. An index past the end of bulletOffset leaves the bullet's position unchanged.
		int directIndex = _animation._dirrectiton /45;
		if(directIndex<bulletOffset.Count) {
		bull.cachedTransform.position = cachedTransform.position + new Vector3(bulletOffset[directIndex].x, bulletOffset[directIndex].y , 0);
		
		}
		
		bull.cachedTransform.parent = null;
		
		bull.Init(this, eu, descriptor);
		
		if (attackSoundName!=string.Empty)
			{
				
				// Above normal speed, the fast sound is requested and attackSoundName is passed as
				// the alternative.
				if (GameService.instance.timeManager.timeScale > 1)
					{
						GameService.instance.soundManager.PlaySoundOr(fastAttackSoundName,attackSoundName);
					}
				else
					{
						GameService.instance.soundManager.PlaySound(attackSoundName);
					}
			}


		
		
	}
	#endregion
}
