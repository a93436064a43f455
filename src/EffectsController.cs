/*
 * Drives a set of particle systems as one effect: playing, pausing and stopping them together, and
 * keeping their playback speed in step with the game's time scale through dispatcher events. Awake
 * records each system's start rotation relative to the object's own ParticleSystem.
 * CorrectDirection uses these offsets to turn the whole group toward a target while keeping their
 * relative angles. Destruction is soft: the systems stop emitting, and the object is destroyed
 * only once none has live particles, optionally after a delay counted in Play-mode time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class EffectsController : MonoBehaviour {


		[HideInInspector]
		public Transform TargetTransform;

		//info for descructing of effect
		public List<ParticleSystem> particleSys;
		public bool isStopped;
		private ParticleSystem ownParticleSystem;
		public bool IsNotSensitiveToModeChanging;

		/// <summary>
		/// Filled once in Awake for every listed system except the own one. CorrectDirection looks
		/// systems up here.
		/// </summary>
		private Dictionary<ParticleSystem, float> startRotationsOffsets = new Dictionary<ParticleSystem, float>();

		/// <summary>
		/// While true, the next Update aims the effect at TargetTransform. Reset lets a reused
		/// effect aim once more.
		/// </summary>
		private bool firstTime = true;

		public void Reset() {
				firstTime = true;
		}

		private void Awake() {
				// Awake needs a ParticleSystem on this object, because its startRotation is read
				// for each other listed system.
				ownParticleSystem = GetComponent<ParticleSystem>();
				foreach (var ps in particleSys) {
						if (ps != ownParticleSystem) {
								startRotationsOffsets.Add(ps, ps.startRotation - ownParticleSystem.startRotation);
						}
				}
		
				firstTime = true;
		}

		private void Start() {
				EventDispatcher.instance.Subscribe(EventTypes.SpeedChanged, SpeedChangedHandler);
				EventDispatcher.instance.Subscribe(EventTypes.GameModeChanged, GameModeChangedHandler);
				firstTime = true;
		}

		public void SetDeepAndLayer(string sortingLayer, int order) {
				foreach(var ps in particleSys) {
						if(ps!=null) {
								ps.renderer.sortingLayerName = sortingLayer;
								ps.renderer.sortingOrder = order;
						}
				}
		}

		public void Play() {
				foreach (var ps in particleSys) {
						if (ps != null) {
								ps.Play();
								// Speed is set right after Play so the effect starts at the
								// current game speed. PlayOneSpeed pins it to 1 instead.
								ps.playbackSpeed = GameService.instance.timeManager.timeScale;
						}
				}
				isStopped = false;
		
		}
	public void PlayOneSpeed() {
		foreach (var ps in particleSys)
		{
			if (ps != null)
			{
				ps.Play();
				ps.playbackSpeed = 1;
			}
		}
		isStopped = false;
	}


	public void Stop() {
				foreach (var ps in particleSys) {
						if (ps != null) {
								ps.Stop();
						}
				}
				isStopped = true;
		}
	
        public void Clear() {
            foreach (var ps in particleSys) {
                if (ps != null) {
                    ps.Clear();
                }
            }
        }
	
		public void CorrectDirection() {
				
				if (TargetTransform != null) {
					transform.LookAt(TargetTransform);
					// Vector3.Angle is unsigned, so the sign comes from whether the target is
					// above. A target up and to the right at 45 degrees gives -45, and one below
					// gives 45. The result is converted to radians for startRotation.
					var angle = Vector3.Angle(transform.forward, Vector3.right);
					var rotAngle = TargetTransform.position.y > transform.position.y ? -angle : angle;
					var rot = rotAngle * Mathf.Deg2Rad;

					foreach (var ps in particleSys) {

						if (ps == ownParticleSystem) {
							ps.startRotation = rot;
						}
						else {
							// Other systems keep their offset from the own system, so the group
							// turns as a unit.
							ps.startRotation = startRotationsOffsets[ps] + rot;
						}
					}
				}
		}
		
		private void Update() {
			if (firstTime) {
				CorrectDirection();	
			}
			firstTime = false;

			// DestroyWithDelay only records the request. The delay coroutine is started here, on
			// the next Update.
			if (destroyWithDelayRequested) {
					destroyWithDelayRequested = false;
					StartCoroutine(DestroyDelay(memDelay));
			}
		}

		private void GameModeChangedHandler() {
				if (GameService.instance.mode == GameModes.Play) {
						foreach (var ps in particleSys) {
								// Effects flagged IsNotSensitiveToModeChanging keep playing
								// outside InGame; stopped or dying effects are not restarted.
								if (ps != null && !IsNotSensitiveToModeChanging && !isStopped && !_destroying) {
										ps.Play();
								}
						}
				}
				else {
						foreach (var ps in particleSys) {
								if (ps != null && !IsNotSensitiveToModeChanging) {
										// Outside Play the systems are paused, not stopped, so
										// their particles resume where they were.
										ps.Pause();
								}
						}
				}
		}

		private void SpeedChangedHandler() {
				foreach (var ps in particleSys) {
						if (ps != null) {
								ps.playbackSpeed = GameService.instance.timeManager.timeScale;
						}
				}
		}
		
		private bool destroyWithDelayRequested;
		private float memDelay;

		public void DestroyWithDelay(float delay) {
				destroyWithDelayRequested = true;
				memDelay = delay;
		}

		public void DestroySoftly() {
				StartCoroutine (DestroySoft());
		}

        private void OnDestroy() {
				// Removes the two subscriptions made in Start.
				EventDispatcher.instance.Unsubscribe(EventTypes.SpeedChanged, SpeedChangedHandler);
				EventDispatcher.instance.Unsubscribe(EventTypes.GameModeChanged, GameModeChangedHandler);

		}
		/// <summary>
		/// Counts down only while in Play mode, so pausing holds the timer.
		/// </summary>
		public IEnumerator DestroyDelay(float time) {
				while(time>0) {
						if (GameService.instance.mode == GameModes.Play) {
								time -= GameService.instance.timeManager.LastDeltaTime;
						}
						yield return null;
				}
				StartCoroutine(DestroySoft()); 
		}
		
		
		bool _destroying = false;
		IEnumerator DestroySoft()
		{
				// Later calls from DestroySoftly or DestroyDelay share one teardown. Setting
				// _destroying also keeps GameModeChangedHandler from restarting the systems.
				if (_destroying) yield break;
				_destroying = true;
				foreach (var sys in particleSys) {
						if(sys != null) {
								sys.Stop();
						}
						
				}
				
				bool hasAlive = true;
				
				// Checks once per frame until no system reports live particles, so particles
				// already emitted play out before the object is destroyed.
				while (hasAlive) {
						hasAlive = false;
						foreach (var sys in particleSys) {
								if(sys != null && sys.IsAlive()) hasAlive = true;
						}
						yield return null;
				}
				GameObject.Destroy(gameObject);
		}
}
