/*
 * A burning area left on the ground for a tower. Each frame it advances a timer by game time and,
 * until the timer passes the tower's burningTime, sets burning every enemy inside the tower's
 * splash ellipse that the tower can hit. When time runs out, it stops particle emission, schedules
 * its own destruction and clears tower so that Update does nothing more.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class BurningPuddle : MonoBehaviour {
		#region const
		#endregion

		#region public vars

		#endregion

		#region private vars
		private float burningTimer   = 0;
		public BaseTower tower;

		public int burningId;
		#endregion

		#region ctors
		#endregion

		#region MonoBehaviours
		ParticleSystem[] psystems;
		void Start () {
				psystems = this.GetComponentsInChildren<ParticleSystem>();
		}
		public float destroyDelay = 2.5f;

		void Update () {
					if(tower!=null) {
							// The timer is scaled by the game's time scale, so at timeScale 2 a
							// burningTime of 3 runs out after 1.5 real seconds.
							burningTimer+=Time.deltaTime * GameService.instance.timeManager.timeScale;
							if(burningTimer>tower.descriptor.burningTime) {
									burningTimer = 0;
									foreach(ParticleSystem ps in psystems) {
											ps.emissionRate = 0;
									}
									GameObject.Destroy(this.gameObject, destroyDelay);
									// No more enemies are set burning while the object waits.
									tower = null;
							} else {
									List<EnemyUnit> ens = GameService.instance.levelManager.GetEnemiesInElips(this.transform.position, tower.descriptor.bulletSplashRadius);
									foreach(EnemyUnit eu in ens) {
										var coeffitient = tower.descriptor.GetHitCoefficient(eu.descriptor.type);
										// Enemy types whose hit coefficient is zero or below are
										// skipped. Every other enemy gets the burn tagged with
										// this puddle's burningId.
										if(coeffitient>0) {
												eu.Burning(tower, tower.descriptor.burnDamagePerSecond, tower.descriptor.burningTime, burningId);
										}
									}
							}
					}

		}
		#endregion

		#region public methods

		#endregion

		#region private methods

		#endregion

	
}
