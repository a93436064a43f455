/*
 * Acts as the defended point. Awake registers it on GameService. It keeps a list of enemies near
 * the end of their path and plays a damage flash. IsEnemyTooClose compares an enemy's remaining
 * path distance with CriticalDistance. TakeEnemyIntoAccount adds an enemy to the list and hooks
 * its deathEvent, so OnEnemyDeath removes it again. GetCriticalTarget lets a tower pick a listed
 * enemy inside its attack ellipse. Breakthrough takes lives and restarts the Blink flash on the
 * overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

class Bastion: BaseBehaviour {
	public tk2dSprite overlay;
	/// <summary>
	/// An enemy with 300 units of path left counts as too close; one with exactly 350 does not.
	/// </summary>
	private float criticalDistance = 350;

	public float CriticalDistance { get	{ 
			return criticalDistance;
		} 
	}

	private List<EnemyUnit> mostClosestEnemies = new List<EnemyUnit> ();
	
	public bool IsEnemyTooClose(EnemyUnit eu)
	{
		bool res = eu != null  && 
				   eu.RemainingDistance() < CriticalDistance;
		return res;
	}

	public bool IsEnemyTakedIntoAccount(EnemyUnit eu)
	{
		bool res = eu != null && 
				   mostClosestEnemies.Contains(eu);
		return res;
	}

	public void TakeEnemyIntoAccount(EnemyUnit eu)
	{
		// Skips lost enemies and duplicates, so each enemy subscribes OnEnemyDeath at most once.
		if (eu != null && 
		    eu.state != EnemyUnitState.Lost &&
		    !mostClosestEnemies.Contains(eu)) {
			eu.deathEvent += OnEnemyDeath;
			mostClosestEnemies.Add(eu);

		}
	}

	public EnemyUnit GetCriticalTarget(BaseTower baseTower)
	{
		EnemyUnit target = null;
		// Returns the first qualifying enemy in registration order, not the nearest, or null if
		// none qualifies.
		for (int i = 0; i < mostClosestEnemies.Count; i ++) {
			var eu = mostClosestEnemies[i];
			if (eu == null)
				continue;

			float hitFactor = baseTower.descriptor.GetHitCoefficient (eu.descriptor.type);
			Vector3 dist = ( eu.cachedTransform.position - baseTower.thisPos );
			// The reach is widened by the enemy's own radius. A hit factor of 0.01 or less rules
			// out enemy types this tower can barely harm.
			float radius = baseTower.descriptor.attackRadius + eu.GetSelfRadius;
			if (hitFactor > 0.01f && Utils.IsInElips ((Vector2)dist, radius, 0.7f)) {
				target = mostClosestEnemies [i];
				break;
			}
		}
		return target;
	}

	void OnEnemyDeath(EnemyUnit eu)
	{
		if (eu != null) {
			// Unsubscribing keeps a dead enemy from holding this handler.
			eu.deathEvent -= OnEnemyDeath;

			if (mostClosestEnemies.Contains (eu)) {
				mostClosestEnemies.Remove (eu);
			}
		}
	}

	void Awake()
	{
		GameService.instance.bastion = this;
		mostClosestEnemies.Clear ();

	}

	void OnEnable () {
	}
	
	void OnDisable () {
	}

	public void Breakthrough( float damage )
	{
		GameService.instance.soundManager.PlaySound( "lost_life" );
		ProfileService.instance.currentLevelData.lives -= (int)damage;
		// Cancels a running Blink so a new flash always starts from alpha 0; this stops every
		// coroutine on this behaviour.
		StopAllCoroutines ();
		overlay.color = new Color (1, 1, 1, 0);
		StartCoroutine (Blink ());
	}

	/// <summary>
	/// Ramps overlay alpha to 1, down to 0.4, back to 1, then to 0, at 2 alpha per second of game
	/// time, so each full 0-to-1 ramp takes about half a second.
	/// </summary>
	IEnumerator Blink()
	{
		while (overlay.color.a < 1f) {
			overlay.color += new Color(0,0,0, GameService.GameDeltaTime()*2.0f);
			yield return null;
		}
		while (overlay.color.a > 0.4f) {
			overlay.color -= new Color(0,0,0, GameService.GameDeltaTime()*2.0f);
			yield return null;
		}
		
		while (overlay.color.a < 1f) {
			overlay.color += new Color(0,0,0, GameService.GameDeltaTime()*2.0f);
			yield return null;
		}
		while (overlay.color.a > 0f) {
			overlay.color -= new Color(0,0,0, GameService.GameDeltaTime()*2.0f);
			yield return null;
		}
	}
}
