/*
 * Drives one enemy along a spline path. Init pulls its stats from a descriptor table, scales them
 * by subwave factors, and sets the fields Update relies on, including descriptor, spline and the
 * attack-effect timer array. Each frame Update runs Move, Attack or the post-death fade, depending
 * on state. Damage goes through GetDamage into the health setter, which calls Death once health
 * reaches zero. Death pays out money, raises deathEvent and may start a coroutine that drops
 * carried troops before the body fades and is destroyed. Slow, defense and burning effects are
 * timed descriptor objects held in per-unit lists; each ticks from Update and removes itself from
 * its owner's list when its timer runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Units;

/// <summary>
/// Reads the descriptor list once at construction; later lookups search that in-memory list and
/// never read it again.
/// </summary>
internal class EnemyUnitDescriptorCollection
{
	private List<EnemyUnitDescriptor> descriptors;

	public EnemyUnitDescriptorCollection()
	{
		descriptors = EnemyUnitsParser.Read(WorldTypes.FirstBlood);
	}

	public EnemyUnitDescriptor GetDescriptor(EnemyType type)
	{
		// Linear search. When two descriptors share a type the first one wins, and an unknown type
		// returns null.
		return descriptors.AsEnumerable().FirstOrDefault(a => a.type == type);
	}
}
public class EnemyUnit : BaseBehaviour
{
	public string SortingLayerNameDeath = "UnitsShadow";

	public bool IsGirl;

	public tk2dSprite Shadow;

	private IsometricAnimation _animation;

	/// <summary>
	/// Arc length travelled along the spline. Writing the distance property also repositions the
	/// unit.
	/// </summary>
	public float _distance;

	private float _health;

	private IsometricAnimation _shadowAnimation;

	private tk2dSprite _sprite;

	private float _subwaveStartTime;

	/// <summary>
	/// Stays false while CreateAfterDeath is still releasing troops; the body fade in Update waits
	/// for it.
	/// </summary>
	bool _troopsLanded = true;

	/// <summary>
	/// Set by ProtectiveBarrageDamage so that troops landing later from this carrier take the same
	/// hit.
	/// </summary>
	private bool afterProtectiveBarrage;

	public float[] attackEffectsSequenceDelays;

	public GameObject[] attackEffectsSequencePrefabs;

	/// <summary>
	/// One timer per attack-effect prefab: -1 means idle, and a positive value means it is counting
	/// up toward that prefab's delay.
	/// </summary>
	private float[] attackEffectsSequenceTimers;

	public float attackEffectDestroyDelay = 2f;

	private float beforeShootTimer;

	private GameObject burningEffect;

	public string burningEffectName;

	public List<BurningDescriptor> burningCoefs = new List<BurningDescriptor>();

	/// <summary>
	/// -1 means the burning particle timer is inactive; a positive value is elapsed time since the
	/// effect started.
	/// </summary>
	private float burningTmr = -1f;

	private bool canShoot;

	/// <summary>
	/// Copied from the subwave; Death compares it with Random.value to decide whether troops are
	/// dropped.
	/// </summary>
	private float carry_probability;

	public List<EnemyCannon> cannons = new List<EnemyCannon>();

	public string damagedEffect;

	public float damagedEffectLifeTime = 1f;

	public string deathEffectName;

	public float deathEffectLifeTime = 1f;

	public EnemyUnitDescriptor descriptor;

	public DeathDelegate deathEvent = delegate
	{
	};

	public List<DefenseDescriptor> defenseCoefs = new List<DefenseDescriptor>();

	public GameObject fire;

	private bool godDamage;

	private bool haveShadow;

	public tk2dUIProgressBar healthBar;

	private Transform healthBarTransform;

	private float maxHealth;

	public float money;

	/// <summary>
	/// Indexed by facing direction divided by 45 in GetPivot.
	/// </summary>
	public List<Vector2> pivotOffsets;

    private float prevStepPos;

	private Vector3 randomCorrection;

	public GameObject shadowGround;

	public bool specificShootingLogic;

	private float speed;

	public List<SlowDescriptor> speedCoefs = new List<SlowDescriptor>();

	private BSpline spline;

	public EnemyUnitState state;

	public Color slowedColor = new Color(0.5f, 0.69f, 255f);

	protected SubWave subwave;

	public float TimeAlphaDisapear = 1f;

	public float TimeToDisapear = 3f;

	GameObject effRes;

	private float orderCorrectionDelay = 0.5f;
	/// <summary>
	/// -1 means idle; Death arms it with orderCorrectionDelay.
	/// </summary>
	private float orderCorrectionTimer = -1;

	public float MaxHealth => maxHealth;

	public float health
	{
		get
        {
            return _health;
        } 
		set
		{
            // Shows the bar only on the first hit that drops the unit below full health; Init
            // hides it.
            if (_health == maxHealth && value < _health)
            {
                healthBar.gameObject.SetActive(true);
            }

            _health = value;

            healthBar.Value = _health / maxHealth;
			
            // The Lost check keeps Death from running a second time when a dead unit takes more
            // damage.
            if (_health <= 0.000f 
                && state != EnemyUnitState.Lost)
			{
				Death();
			}
		}
	}

    public float GetSelfRadius => descriptor.selfRadius;

	private float speedCoef
    {
        get
        {
			float ret = 1.0f;
			
			// Multiplies every active slow together; for example 0.5 and 0.8 give 0.4, and an
			// empty list gives 1.
			for (int i = speedCoefs.Count - 1; i >= 0; i--)
			{
				SlowDescriptor slow = speedCoefs[i];
				ret *= slow.slowCoef;
			}
			return ret;
        }
    }

	private float defenseCoef
    {
        get
        {
            float curCoef = 1.0f;
			// Product of active defense factors; GetDamage divides by it, so a product of 2 halves
			// incoming damage.
			for (int i = defenseCoefs.Count - 1; i >= 0; i--)
			{
                DefenseDescriptor defense = defenseCoefs[i];
                curCoef *= defense.defenseCoef;
			}
			return curCoef;
        }
    }

	public float distance
	{
		get
		{
			return _distance;
		}
		set 
		{
			_distance = value;
			bool thatsTheEnd = false;

			// The random per-unit offset is added to every spline point, so the unit keeps its own
			// lane for its whole life.
			Vector3 position = spline.GetPointByDistance(_distance, out thatsTheEnd) + randomCorrection;
			// Types numbered 5 and above are placed at z -4, all others at -0.5.
			position.z = (int)descriptor.type >= 5 ? -4.0f : -0.5f;
			cachedTransform.position = position;
		}
	}

    public bool IsBurning()
    {
        return burningCoefs.Count > 0;
    }

	public void SetSubwaveStartTime(float subwaveStartTime)
	{
		_subwaveStartTime = subwaveStartTime;
	}

	public float GetSubwaveStartTime()
	{
		return _subwaveStartTime;
	}

	private void Awake()
	{
		_animation = GetComponent<IsometricAnimation>();
		_sprite = GetComponent<tk2dSprite>();

		haveShadow = false;
		if (Shadow != null)
		{
			_shadowAnimation = Shadow.GetComponent<IsometricAnimation>();
			if (_shadowAnimation)
			{
				haveShadow = true;
				Shadow.SetAlpha(0.5f);
			}
		}

		if (healthBar != null)
		{
			healthBarTransform = healthBar.gameObject.transform;
		}
	}

    private void OnEnable()
    {
        if (Shadow != null)
        {
            GameObject shadowGO = Shadow.gameObject;
            if (shadowGO != null)
            {
                shadowGO.SetActive(!GameService.instance.timeManager.IsLowFps);
            }
        }
    }

	public Vector3 GetPivot()
	{
		Vector3 offset = Vector3.zero;

		// A direction of 90 gives index 2; an index past the end of pivotOffsets leaves the offset
		// at zero.
		int index = _animation._dirrectiton / 45;
		if (index < pivotOffsets.Count)
		{
			offset = pivotOffsets[index];
		}

		Vector3 position = cachedTransform.position + offset;

		return position;
	}

	public virtual void Init(SubWave _subwave, EnemyType _type, BSpline _spline, bool _canShoot)
	{
		canShoot = _canShoot;
		Init(_subwave, _type, _spline);  
    }

    /// <summary>
    /// Resets per-spawn state, so a pooled or reused object starts clean from the start of the
    /// path.
    /// </summary>
    public virtual void Init(SubWave _subwave, EnemyType _type, BSpline _spline)
	{
		orderCorrectionTimer = -1;

		subwave = _subwave;
		carry_probability = subwave.carry_probability;
		GameService gameService = GameService.instance;

		descriptor = gameService.enemyUnitDescriptorCollection.GetDescriptor(_type);

		// A base health of 100 with factorHealth 1.5 gives 150, and maxHealth matches so the bar
		// starts full.
		_health = descriptor.health * subwave.factorHealth;
        maxHealth = _health;
        money = descriptor.money * subwave.factorMoney;

		speed = descriptor.speed * subwave.factorSpeedMove;
		spline = _spline;

		// Each axis is drawn from [-trackDelta, trackDelta] once, which spreads units that share a
		// spline.
		randomCorrection = new Vector3(UnityEngine.Random.Range(-descriptor.trackDelta, descriptor.trackDelta), 
									   UnityEngine.Random.Range(-descriptor.trackDelta, descriptor.trackDelta), 0.0f);

        TimeToDisapear = descriptor.bodyDisapearTime;
        TimeAlphaDisapear = descriptor.bodyDisapearAlphaTime;

        // With no stop time the unit starts in MoveAndAttack. Move only switches to Attack from
        // the Move state, so such units fire on the move through AttackInMoving.
        if (descriptor.timeStopBeforeShoot == 0)
		{
			state = EnemyUnitState.MoveAndAttack;
		}
		else
		{
			state = EnemyUnitState.Move;
			beforeShootTimer = descriptor.timeStopBeforeShoot;
		}

		if (!_animation.isInitialized())
		{
			_animation.InitAnimation();
		}

		_animation.State = IsometricAnimation.StateType.Move;

		if (haveShadow)
		{
			if (!_shadowAnimation.isInitialized())
			{
				_shadowAnimation.InitAnimation();
			}
			_shadowAnimation.gameObject.SetActive(true);
            _shadowAnimation.State = IsometricAnimation.StateType.Move;
		}

		for (int i = 0; i < cannons.Count; i++)
		{
			// Cannons are paired with descriptor.cannons by index, so the descriptor needs at
			// least as many entries as this list.
			cannons[i].Init(descriptor.cannons[i]);
		}

		// Goes through the setter, which places the unit at the start of the spline.
		distance = 0;
		
		ProfileService profileService = ProfileService.instance;
		// While the freeze bonus is active, new spawns join already slowed. The slow is keyed to a
		// null tower, and the purchased bonus level selects the coefficient.
		if (profileService.currentLevelData._isSlowOn)
		{
			Debug.Log("Enemy slowed");
			FreezeMagicDescriptor magicDescriptor = (gameService.shopDescriptorCollection.GetMagicDescriptor(BonusTypes.Freeze) as FreezeMagicDescriptor);

			int bonusItemIndex = profileService.purchasesData.GetBonusItem(BonusTypes.Freeze)._level;
			Slow(null, magicDescriptor.slow_coefficient[bonusItemIndex], gameService.bonusController.slowTimer);
			SetColor(slowedColor);
		}

		attackEffectsSequenceTimers = new float[attackEffectsSequencePrefabs.Length];
		for (int i = 0; i < attackEffectsSequenceTimers.Length; i++)
		{
			attackEffectsSequenceTimers[i] = -1;
		}
		// The damage effect prefab is loaded once per Init and reused by PlayDamagedEffect.
		effRes = Resources.Load(damagedEffect) as GameObject;

		healthBar.gameObject.SetActive(false);
	}

	public void SetColor(Color newColor)
	{
		_sprite.color = newColor;
	}

	public void Update()
	{
        if (orderCorrectionTimer > 0)
        {
			// Counts down scaled game time after death. It applies the -50 sort correction once,
			// then parks the timer at -1.
			orderCorrectionTimer -= Time.deltaTime * GameService.instance.timeManager.timeScale;
            if (orderCorrectionTimer < 0) 
			{
                DrawSorter sorter = GetComponent<DrawSorter>();
                if (sorter != null)
                {
					sorter.OrderCorrection = -50;
				}
				orderCorrectionTimer = -1;
			}
        }

        if (burningEffect != null && burningTmr > 0.0f)
        {
            burningTmr += Time.deltaTime;
            // Stops the particles once elapsed burn time passes the remaining timer of the newest
            // burning entry.
            if (burningTmr > burningCoefs.Last().burningTimer)
            {
                burningEffect.particleSystem.Stop(true);
                burningTmr = -1.0f;
            }
        }

        if (healthBar)
        {
            Vector3 localScale = healthBarTransform.localScale;
            // Mirrors the bar's x scale whenever the unit's world scale is negative, so the bar is
            // not drawn reversed.
            float scale = cachedTransform.lossyScale.x < 0 
                              ? -1
                              : 1;
            if (localScale.x != scale)
            {
                localScale.x = scale;
                healthBarTransform.localScale = localScale;
            }
        }

		if (GameService.instance.mode == GameModes.Play)
		{
			if (state == EnemyUnitState.Move || state == EnemyUnitState.MoveAndAttack)
			{
				Move();
			}

			if (state == EnemyUnitState.Attack)
			{
				Attack();
			}

			if (state == EnemyUnitState.Lost)
			{
				// Fade sequence: wait for the death animation to end and for all troops to land,
				// count down TimeToDisapear, then fade alpha over TimeAlphaDisapear and destroy.
				// With values 3 and 1 the body lies for 3 s and fades over 1 s.
				if (_animation.GetTimeToAnimationEnd() <= 0f)
				{
					if(_troopsLanded)
					{
						if(shadowGround != null)
						{					
							if(shadowGround.active)
							{
								shadowGround.SetActive(false);
							}
						}
	
						TimeToDisapear -= GameService.instance.timeManager.LastDeltaTime;
	
						if (TimeToDisapear < 0.0f)
						{
							TimeAlphaDisapear -= GameService.instance.timeManager.LastDeltaTime;
	
							if (TimeAlphaDisapear < 0)
							{
								Destroy(gameObject);
							}
							else
							{
								// Alpha is the remaining fade time over the configured fade time,
								// going from 1 to 0.
								_sprite.color = new Color(1, 1, 1, TimeAlphaDisapear / descriptor.bodyDisapearAlphaTime);
							}
						}					
					}
				}
			}
			else
			{
				// Iterates backwards because an expiring descriptor removes itself from the list
				// during its Update.
				for (int i = speedCoefs.Count - 1; i >= 0; i--)
				{
					speedCoefs[i].Update();
				}

                for (int i = defenseCoefs.Count - 1; i >= 0; i--)
                {
                    defenseCoefs[i].Update();
                }

                for (int i = burningCoefs.Count - 1; i >= 0; i--)
                {
                    burningCoefs[i].Update();
                }
			}
		}

		// Runs outside the mode check, so queued attack effects still fire when not in Play mode.
		attackEffectsSequenceUpdate();
	}
    
    /// <summary>
    /// Re-places the unit at its current distance without advancing it.
    /// </summary>
    public void OneStep() 
	{
		bool thatsTheEnd = false;
		Vector3 position = spline.GetPointByDistance(distance, out thatsTheEnd) + randomCorrection;
		position.z = (int)descriptor.type >= 5 ? -4.0f : -0.5f;
		cachedTransform.position = position;
	}

	protected virtual void Move()
	{
		Vector3 prev_pos = transform.position;
		// Effective speed is speed / 1.7 * speedCoef per game second. For example, speed 34, dt
		// 0.1 and coef 0.5 advance 1 unit.
		distance += speed * GameService.GameDeltaTime() / 1.7f * speedCoef;
		bool thatsTheEnd = false;
		// The distance setter has already moved the unit, so this call is made only for the end
		// flag.
		spline.GetPointByDistance(distance, out thatsTheEnd);
		Vector3 curr_pos = transform.position;

		if (thatsTheEnd)
		{
			// ReachTheEnd destroys the object, but the cannon logic below still runs for this
			// frame.
			ReachTheEnd();
		}
		else
		{
			Bastion bastion = GameService.instance.bastion;
			// Registers the unit with the bastion once, while it is within range.
			if (bastion != null && bastion.IsEnemyTooClose(this))
			{
				if(!bastion.IsEnemyTakedIntoAccount(this)){
					bastion.TakeEnemyIntoAccount(this);
				}
			}

			PlayEngineSound();

			// changing direction depends on movement, not on orientation
			if(curr_pos.x != prev_pos.x)
			{
				// The x check above rules out a zero divisor. Moving left adds 180 degrees, so dx
				// -1 and dy 1 give -45 + 180 = 135.
				float angle = (float)(System.Math.Atan((curr_pos.y - prev_pos.y) / (curr_pos.x - prev_pos.x)) * 180 / System.Math.PI);
				if (prev_pos.x > curr_pos.x)
				{
					angle += 180;
				}
				int angleInt = (int)angle;
				_animation.Angle = angleInt;

				if (haveShadow)
				{
					_shadowAnimation.Angle = angleInt;
				}
			}
		}

		// canShoot is set only by the four-argument Init, so units set up through the
		// three-argument overload keep whatever value the field already holds.
		if (canShoot)
		{
			for (int i = 0; i < cannons.Count; i++)
			{
				EnemyCannon cannon = cannons[i];
				// The search radius is the cannon's range plus the unit's own radius.
				BaseTower goal = GameService.instance.levelManager.GetNearestTower(cannon.cachedTransform.position, 
				                  										           cannon.descriptor.attackRadius + descriptor.selfRadius);
	
				cannon.RotateTo(goal);
				// Fires only when a tower is in range and the cannon's timer reports ready.
				if (goal != null && cannon.TimerTick())
				{
					// A Move-state unit stops and enters Attack; a MoveAndAttack unit fires
					// without stopping.
					if (state == EnemyUnitState.Move)
					{
						state = EnemyUnitState.Attack;
						OnStartAttack();
						
						_animation.State = IsometricAnimation.StateType.Attack;

						if (haveShadow)
						{
							_shadowAnimation.State = IsometricAnimation.StateType.Attack;
						}
						beforeShootTimer = descriptor.timeStopBeforeShoot;
					}
					else
					{
						AttackInMoving(cannon, goal);
					}
				}
			}
		}
	}

    protected virtual void OnStartAttack()
	{
		// Any positive value starts the effect timers counting up.
		for (int i = 0; i < attackEffectsSequenceTimers.Length; i++)
		{
			attackEffectsSequenceTimers[i] = 0.01f;
		}
	}

    // Is called when one of attack effects is activated
    protected virtual void OnAttackEffect(int index)
    {
    }

    public void attackEffectsSequenceUpdate()
	{
		for (int i = 0; i < attackEffectsSequenceTimers.Length; i++)
		{
			if (attackEffectsSequenceTimers[i] > 0)
			{
				attackEffectsSequenceTimers[i] += GameService.instance.timeManager.LastDeltaTime;
				
				// Defaults to one second when the delays array is shorter than the prefab array.
				float delay = 1f;
				if (i < attackEffectsSequenceDelays.Length)
				{
					delay = attackEffectsSequenceDelays[i];
				}

				if(attackEffectsSequenceTimers[i] > delay)
				{
					GameObject attackEffect = Instantiate(attackEffectsSequencePrefabs[i]) as GameObject;
					attackEffect.transform.localScale = attackEffectsSequencePrefabs[i].transform.localScale;
					attackEffect.transform.position = transform.position;
					// Each effect is spawned at the unit's position and destroyed after
					// attackEffectDestroyDelay; the timer is then parked at -1 until the next
					// attack.
					Destroy(attackEffect, attackEffectDestroyDelay);
					attackEffectsSequenceTimers[i] = -1;
					OnAttackEffect(i);
				}
			}
		}
	}

	public float TimeToFinishPath()
	{
		// Measures from distance 0, so this is the whole path length over the effective speed. A
		// 170-unit path at speed 34 with coef 1 gives 170 / 20 = 8.5 s.
		float time = spline.RemainingDistance(0) / ((speed / 1.7f) * speedCoef);
		return time;
	}

	/// <summary>
	/// Faces the nearest tower. Once the turret is aligned and the attack animation has finished,
	/// it fires once and returns to Move; with no tower in range it returns to Move at once.
	/// </summary>
	private void Attack()
	{
		for (int i = 0; i < cannons.Count; i++)
		{
			EnemyCannon cannon = cannons[i];
            BaseTower goal = GameService.instance.levelManager.GetNearestTower(cannon.cachedTransform.position, 
				                                                               cannon.descriptor.attackRadius + descriptor.selfRadius);
            
			if (goal != null)
			{
                Vector3 pos0 = transform.position;
                Vector3 pos1 = goal.transform.position;

				float angle = (float)(System.Math.Atan((pos1.y - pos0.y) / (pos1.x - pos0.x)) * 180 / System.Math.PI);
                if (pos0.x > pos1.x)
                {
                    angle += 180;
                }
                int angleInt = (int)angle;
                _animation.Angle = angleInt;

                if (haveShadow)
                {
                    _shadowAnimation.Angle = angleInt;
                }

				// Short-circuit evaluation means the animation is checked only after RotateTo
				// reports alignment.
				if (cannon.RotateTo(goal) && WaitBeforeShoot())
				{
					state = EnemyUnitState.Move;
		
					_animation.State = IsometricAnimation.StateType.Move;

					if (haveShadow)
					{
						_shadowAnimation.State = IsometricAnimation.StateType.Move;
					}

					// With specificShootingLogic set, this method only returns to Move, and firing
					// is left to a subclass.
					if (!specificShootingLogic)
					{
                        // The distance passed to Shoot is measured in 2D, ignoring z.
                        Vector2 displacement = (Vector2)(goal.transform.position - cannon.transform.position);
						cannon.Shoot(goal, displacement.magnitude, subwave.factorHitPower);
						cannon.ResetTimer();
					}
				}
			}
			else
			{
				state = EnemyUnitState.Move;

				_animation.State = IsometricAnimation.StateType.Move;

				if (haveShadow)
				{
					_shadowAnimation.State = IsometricAnimation.StateType.Move;
				}
			}
		}
	}

	private void AttackInMoving(EnemyCannon cannon, BaseTower goal)
	{
        if (cannon.RotateTo(goal))
		{
            Vector2 displacement = (Vector2)(goal.transform.position - cannon.transform.position);
            cannon.Shoot(goal, displacement.magnitude, subwave.factorHitPower);
			cannon.ResetTimer();
		}
	}

	public bool WaitBeforeShoot()
    	{
		// True once the current animation has played out.
		return _animation.GetTimeToAnimationEnd() <= 0.0f;
    }

	public float RemainingDistance()
	{
		return spline.RemainingDistance(_distance);
	}

	private void ReachTheEnd()
	{
		// Damages the bastion and notifies listeners. Unlike Death it awards no money and does not
		// count a kill.
		GameService.instance.bastion.Breakthrough(descriptor.damageToBase * subwave.factorHitPower);
		deathEvent(this);
		Destroy(gameObject);
	}

	private IEnumerator AttackBastion()
	{
		// Damages the bastion once per animation cycle and replays the animation, for as long as
		// the state stays AttackBastion.
		while (state == EnemyUnitState.AttackBastion)
		{
			if (_animation.GetTimeToAnimationEnd() <= 0.0f)
			{
				GameService.instance.bastion.Breakthrough(descriptor.damageToBase * subwave.factorHitPower);

				_animation.Replay();
				if (haveShadow)
				{
					_shadowAnimation.Replay();
				}
			}

			yield return null;
		}
	}

	public delegate void DeathDelegate(EnemyUnit unit);

	protected virtual void Death() 
    {
        healthBar.gameObject.SetActive(false);

		// travel backwards so that we can remove while we iterate
		for (int i = speedCoefs.Count - 1; i >= 0; i--)
		{
			// EndSlow restores the animation speed and removes the entry from speedCoefs.
			speedCoefs[i].EndSlow();
		}
		
		// Floating money text comes from a pool and is lifted 40 units above the unit.
		GameObject obj = EnemyDeathBonusPool.Instance.Get();
		EnemyDeathBonusText newScript = obj.GetComponent<EnemyDeathBonusText>();
		newScript.Init("@ " + money, 1.0f);
		obj.transform.position = cachedTransform.position + new Vector3(0.0f, 40.0f, -5.0f);
		obj.renderer.sortingLayerName = "Units";

        var profile = ProfileService.instance;
		profile.currentLevelData.money += (int)money;
		profile.currentLevelData.killed++;

		CommonEvents.EnemyDeath();

        state = EnemyUnitState.Lost;

        orderCorrectionTimer = orderCorrectionDelay;

		_animation.State = IsometricAnimation.StateType.Lost;

		if (haveShadow)
		{
			_shadowAnimation.State = IsometricAnimation.StateType.Lost;
			_shadowAnimation.gameObject.GetComponent<tk2dSprite>().renderer.sortingLayerName = SortingLayerNameDeath;

            // Offset from the shadow to the body; Fall closes it over the length of the shadow's
            // death animation.
            Vector3 tempDistance = transform.position - Shadow.transform.position;
            float fallTime = _shadowAnimation.GetTimeToAnimationEnd();
            StartCoroutine(Fall(tempDistance, fallTime));
		}

		GameService gameService = GameService.instance;
		if(descriptor.troopCarrier != null)
		{
			// A carry_probability of 0.3 drops troops about 30% of the time.
			var p = UnityEngine.Random.value;
			if(p < carry_probability)
			{
				gameService.levelManager.waveManager.waitingUnitsAfterDeath += descriptor.troopCarrier.count;
				StartCoroutine(CreateAfterDeath());
			}
		}

		// After the troops are counted, so the wave does not end before they land.
		deathEvent(this);

		if (!godDamage)
		{
			ExplodeSound();
		}
		else
		{
			// A god kill replaces the subclass explosion sound: WalkerUnit gets one clip and every
			// other type gets the other.
			if (this is WalkerUnit)
			{
				gameService.soundManager.PlaySound("ras_god_killsolders");
			}
			else
			{
				gameService.soundManager.PlaySound("ras_god_technika");
			}
		}

		ExplodeEffect();

		if (deathEffectName != string.Empty)
		{
			GameObject effect = Instantiate(Resources.Load(deathEffectName)) as GameObject;
			effect.transform.position = transform.position;		
			Destroy(effect, deathEffectLifeTime);
		}
	}

    private IEnumerator Fall(Vector3 tempDistance, float time)
    {
        float absDistance = tempDistance.magnitude;
        while (_animation.GetTimeToAnimationEnd() >= 0 &&
            absDistance >= 0)
        {
            // Fraction of the fall covered this frame. With time 0.5 and a 0.1 s step, each frame
            // covers 0.2 of the offset.
            float dt = GameService.GameDeltaTime() / time;

            // Run to completion, the body moves halfway toward the shadow's start while the shadow
            // moves onto the body's starting point.
            transform.position -= tempDistance * dt / 2;
            Shadow.transform.position += tempDistance * dt;
            absDistance -= tempDistance.magnitude * dt;
            yield return null;
        }
    }

    /// <summary>
    /// Empty hooks that subclasses override for sound and visual effects.
    /// </summary>
    protected virtual void ExplodeSound()
	{
	}

	protected virtual void ExplodeEffect()
	{
	}

	protected virtual void PlayEngineSound()
	{

	}

	protected virtual void HitEffect()
	{
		
	}

	/// <summary>
	/// Creates every troop first, parked in Idle at staggered distances, then releases one every
	/// deltaTime game seconds.
	/// </summary>
	private IEnumerator CreateAfterDeath()
	{
		_troopsLanded = false;

		List<EnemyUnit> units = new List<EnemyUnit>();
		GameService gameService = GameService.instance;
		NewLevelManager levelManager = gameService.levelManager;
		NewWaveManager waveManager = levelManager.waveManager;
		EnemyTroopCarrierDescriptor carrierDescriptor = descriptor.troopCarrier;
		for (int i = 0; i < carrierDescriptor.count; i++)
		{			
			EnemyUnit newUnit = waveManager.CreateUnit(carrierDescriptor.type, IsGirl);

            int shootPeriod = waveManager.shootPeriod[carrierDescriptor.type];
            EnemyUnitDescriptor typeDescriptor = gameService.enemyUnitDescriptorCollection.GetDescriptor(carrierDescriptor.type);
            // A child can shoot when its type's running counter is divisible by that type's
            // shootPeriod; with period 3, one child in three can shoot.
            bool canChildShoot = shootPeriod % (int)typeDescriptor.shootPeriod == 0;
            waveManager.shootPeriod[carrierDescriptor.type]++;

			newUnit.Init(subwave, carrierDescriptor.type, spline, canChildShoot);
			// Each troop is placed half a second of the carrier's travel further on. At speed 34
			// and coef 1 the offsets are 0, 10, 20.
			float startOffset = i * speed * 0.5f / 1.7f * speedCoef;
			newUnit.distance = distance + startOffset;
			// Idle keeps Update from moving the troop, and the Lost animation is held until
			// release.
			newUnit.state = EnemyUnitState.Idle;
			newUnit._animation.State = IsometricAnimation.StateType.Lost;
			units.Add(newUnit);
		}
		for(int i = 0; i < units.Count; i++)
		{
			EnemyUnit newUnit = units[i];
			// The wait comes before each release, so even the first troop lands after a delay.
			yield return StartCoroutine(TimeManager.WaitForGameSeconds(descriptor.troopCarrier.deltaTime));
			newUnit.state = EnemyUnitState.Move;
			newUnit._animation.State = IsometricAnimation.StateType.Move;

			waveManager.AddUnit(newUnit);
			// Decremented per release, so the wave counts as pending until the last troop is out.
			waveManager.waitingUnitsAfterDeath--;

			if (afterProtectiveBarrage)
			{
				// Places the troop on the path before it takes the barrage hit.
				newUnit.OneStep(); // impulse...
				newUnit.ProtectiveBarrageDamage();
			}
		}
		_troopsLanded = true;
	}

	/// <summary>
	/// Returns the damage actually applied, capped at remaining health. With health 30 and defense
	/// 2, a raw 50 deals 25 and leaves 5; a raw 80 deals 30 and kills.
	/// </summary>
	public float GetDamage(float _damage)
	{
		float damage = _damage / defenseCoef;

		// The hit effect plays only on living units and not in low-FPS mode.
		if (health > 0 && !GameService.instance.timeManager.IsLowFps)
		{
			HitEffect();
		}

        float retDamage;
		if (health > damage)
        {
            retDamage = damage;
			PlayDamagedEffect();

			health -= damage;
		}
        else
        {
            retDamage = health;
            health = 0;
        }
        return retDamage;
	}

	void PlayDamagedEffect()
	{
		// Skipped in low-FPS mode, or when no effect is named or the prefab failed to load.
		if (String.IsNullOrEmpty(damagedEffect)
            || GameService.instance.timeManager.IsLowFps)
		{
			return;
		}

		if(effRes == null)
		{
			return;
		}

		GameObject effect = Instantiate(effRes) as GameObject;
		if(effect == null)
		{
			return;
		}
		effect.transform.parent = transform;
        // Parented to the unit and raised 15 units, so the effect follows it.
        effect.transform.localPosition = new Vector3(0, 15, 0);
		EffectsController effectController = effect.GetComponent<EffectsController>();
		effectController.SetDeepAndLayer("AirUnitsShadow", 0);
		effectController.Clear();
		effectController.Play();
		effectController.DestroyWithDelay(damagedEffectLifeTime);
	}

	public void GetGodDamage(float damage)
	{
		godDamage = true;
		// Setting health to -1 goes through the setter and triggers Death, and godDamage picks the
		// god sound there.
		health = -1;
	}

    public float ProtectiveBarrageDamage()
    {
		afterProtectiveBarrage = true;
        // Ten times the base health, ignoring factorHealth. Base 100 scaled to 150 still dies
        // unless defenseCoef exceeds about 6.7.
        return GetDamage(descriptor.health * 10);
    }

	public void SlowColor(float time)
	{

	}

	/// <summary>
	/// Keeps one slow per tower. A repeat from the same tower, including the null bonus tower,
	/// refreshes the timer instead of stacking.
	/// </summary>
	public void Slow(BaseTower tower, float _slowCoefficient, float slowTime)
	{
		SlowDescriptor foundSlow = null;
		foreach (SlowDescriptor slow in speedCoefs)
		{
			if (slow != null && slow.tower == tower)
			{
				foundSlow = slow;
				break;
			}
		}

		if (foundSlow == null)
		{
			// Animation speed is scaled on add and undone in EndSlow, so visuals track the
			// movement slow.
			ChangeSpeedCoef(false, _slowCoefficient);
            speedCoefs.Add(new SlowDescriptor(tower, this, _slowCoefficient, slowTime));
		}
		else
		{
			foundSlow.slowTimer = slowTime;
		}
	}

    public void Defense(BaseTower tower, float _defenseCoefficient, float defenseTime)
    {
        // One defense entry per tower; a repeat refreshes its timer.
        DefenseDescriptor sameTowerStop = defenseCoefs.AsEnumerable().FirstOrDefault(a => a.tower == tower);

        if (sameTowerStop == null)
        {
            defenseCoefs.Add(new DefenseDescriptor(tower, this, _defenseCoefficient, defenseTime));
        }
        else
        {
            sameTowerStop.defenseTimer = defenseTime;
        }
    }

    public void Burning(BaseTower tower, float _burningDPS, float burningTime, int burningId)
    {
        // The burning particle effect is created only once per unit; later calls only add or
        // refresh entries.
        if (burningEffect == null && !string.IsNullOrEmpty(burningEffectName))
		{
			GameObject effectPrefab = Resources.Load(burningEffectName) as GameObject;
			
			burningEffect = Instantiate(effectPrefab) as GameObject;
			if (burningEffect != null)
			{
				burningEffect.transform.position = GetPivot();
				burningEffect.transform.parent = transform;
				burningEffect.transform.localScale = effectPrefab.transform.localScale;
                burningEffect.SetActive(true);
				burningEffect.particleSystem.Play(true);
				burningTmr = 0.01f;
				EffectsController effectController = burningEffect.GetComponent<EffectsController>();
                if (effectController != null)
				{
					effectController.SetDeepAndLayer("AirUnitsShadow", 0);
					effectController.DestroyWithDelay(burningTime);
				}
			}
		}

        // Burning entries are keyed by burningId rather than by tower.
        BurningDescriptor foundBurning = burningCoefs.AsEnumerable().FirstOrDefault(a => (a.Id == burningId));

        if (foundBurning == null)
        {
            burningCoefs.Add(new BurningDescriptor(tower, this, _burningDPS, burningTime, burningId));
        }
        else
        {
            foundBurning.burningTimer = burningTime;
        }
    }

	public void ChangeSpeedCoef(bool increase, float coef)
    {
		if (!increase)
        {
			// Multiply to slow and divide to undo; 0.5 applied and then removed returns the
			// coefficient to 1.
			_animation.animSpeedCoef *= coef;
		}
		else
		{
			_animation.animSpeedCoef /= coef;
		}
	}
}

public class SlowDescriptor
{
	public float slowCoef;
	public float slowTimer;

	public BaseTower tower;

	public EnemyUnit unit;

	public SlowDescriptor(BaseTower _tower, EnemyUnit _unit, float _slowCoef, float _slowTimer)
	{
		tower = _tower;
		unit = _unit;
		slowCoef = _slowCoef;
		slowTimer = _slowTimer;
	}

	public void Update()
	{
		// Counts down game time and ends the slow after it passes zero.
		slowTimer -= GameService.GameDeltaTime();
		if (slowTimer < 0.0f)
		{
			EndSlow();
		}
	}

	public void EndSlow()
	{
		unit.ChangeSpeedCoef(true, slowCoef);
		// Removes itself from its owner's list, which is why owners iterate that list backwards.
		unit.speedCoefs.Remove(this);
	}
}

public class DefenseDescriptor
{
    public float defenseCoef;
    public float defenseTimer;

    public BaseTower tower;

    public EnemyUnit unit;

    public DefenseDescriptor(BaseTower _tower, EnemyUnit _unit, float _defenseCoef, float _defenseTimer)
    {
        tower = _tower;
        unit = _unit;
        defenseCoef = _defenseCoef;
        defenseTimer = _defenseTimer;
    }

    public void Update()
    {
        defenseTimer -= GameService.GameDeltaTime();
        if (defenseTimer < 0.0f)
        {
            // On expiry the entry drops out, and the owner's defenseCoef product no longer
            // includes it.
            unit.defenseCoefs.Remove(this);
        }
    }
}

public class BurningDescriptor
{
	public float burningDPS;
	public float burningTimer;

    public BaseTower tower;

	public EnemyUnit unit;
    public int Id;

    public BurningDescriptor(BaseTower _tower, EnemyUnit _unit, float _burningDPS, float _burningTimer, int id)
	{
        tower = _tower;
        Id = id;
		unit = _unit;
		burningDPS = _burningDPS;
		burningTimer = _burningTimer;
	}

    public void Update()
    {
        float dt = GameService.GameDeltaTime();
        burningTimer -= dt;
        if (burningTimer < 0.0f)
        {
			unit.burningCoefs.Remove(this);
		}
        else
        {
            float percentCorrection = 1;
			
			RAction currentAction = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
			
			// An active "Experience" action with a percent of 50 scales the experience gained by
			// 1.5.
			if (currentAction != null && currentAction.TypeName == "Experience")
			{
				Parameter prop = currentAction.parameters.Find(p => p.Param == "percent");
				if (prop!=null)
				{
                	percentCorrection = 1f+Assets.Scripts.Common.NumbersParser.ParseFloat(prop.Value)*0.01f;				
				}
			}

            // Damage this tick is bulletPower × DPS × the hit coefficient for this enemy type ×
            // dt. For example, 10 × 2 × 1 × 0.1 = 2.
            float damageTarget = unit.GetDamage(tower.descriptor.bulletPower * burningDPS * tower.descriptor.GetHitCoefficient(unit.descriptor.type) * dt);
            // Experience comes from the damage actually applied, so overkill earns nothing. Two
            // damage with expCoefficient 4 gives 0.5.
            float experience = damageTarget / tower.descriptor.expCoefficient;
            tower.experience += experience * percentCorrection;
        }
    }
}
