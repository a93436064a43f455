/*
 * A tower component that is placed on a build spot, picks a target among the wave's attackers each
 * frame, fires pooled bullets and tracer lines, earns experience towards an upgrade, takes damage,
 * turns into a grave when health runs out and can be resurrected. Awake resolves the descriptor
 * from type and level, fills the trace and bullet pools and hides the visuals, which Update shows
 * on its second run. Set must then be called to register the tower and move it to Live, since
 * targeting and shooting run only in Live state during Play mode. The health setter is the shared
 * hub: it drives the health bar, the fire effect, health events and Death. Opening the menu
 * subscribes the misclick and experience handlers, and CloseMenu removes both.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Common;

public class BaseTower : BaseBehaviour {
	public delegate void SimpleDelegate();
	/// <summary>
	/// Raised by the experience setter on every assignment that is not skipped because experience
	/// already sits at the current cap.
	/// </summary>
	public event SimpleDelegate onExpChanged;
	/// <summary>
	/// Raised when experience reaches the descriptor's cap; Set hooks OnMaxExpHandler to it.
	/// </summary>
	public event SimpleDelegate onMaxExp;
	/// <summary>
	/// Suppressed by the health setter while autoRepairing is on, so per-frame healing does not
	/// raise it every frame.
	/// </summary>
	public event SimpleDelegate onHealthChanged;
	public event SimpleDelegate onDeath;
	[HideInInspector]
	public GameObject levelUp;
	/// <summary>
	/// Created when health crosses downward through the 20% ratio and destroyed when it crosses
	/// back above it.
	/// </summary>
	private GameObject fire; //Effect which will be played when tower health points will lower 20%
	public UpgradeDescriptor descriptor;
	public UpgradeLevels level;
	public UpgradeTypes type;
	public GameObject animation;	
	public tk2dSprite substrate;
	public Vector3 bulletPos;
	/// <summary>
	/// Backing value for health; writing it directly skips the setter's bar update, fire effect,
	/// events and death check.
	/// </summary>
	public float _health;
	/// <summary>
	/// Captured in Set; it is the origin for reach tests, and a click snaps the transform back to
	/// it.
	/// </summary>
	public Vector3 thisPos;   
	public tk2dSprite strap;
	public bool EffectiveFlyTargets;
	public bool EffectiveLandTargets;
	public List<EnemyGroups2> EnemyEfficiency = new List<EnemyGroups2>();
	/// <summary>
	/// Tolerance in GetTarget within which two hit coefficients count as equal, so the unit with
	/// the shorter remaining distance wins.
	/// </summary>
	public float hitCoefficientDispersion = 0.2f;
	public GameObject grave;//Grave which will be set on tower place when tower died
	/// <summary>
	/// Buy after Awake, Live after Set or Ressurect, Died after Death.
	/// </summary>
	public TowerStates state { get; set; }
	public tk2dSprite radius;
		// Health bar
	public tk2dUIProgressBar healthBar;
	// Experience bar
	public tk2dUIProgressBar expBar;
	public MouseEventReceiver mouseEventReceiver;
	public TowerTargetPlace thisPlace;
	public GameObject place; 
	protected IsometricAnimation _animation; 
	/// <summary>
	/// Divisor in RescaleRadius that turns an attack radius into a scale for the radius sprite.
	/// </summary>
	private float customParam = 2.6f;
	private GameObject tracePrefab;
	private tk2dSprite traceSprite;
	/// <summary>
	/// Number of traces created up front; GetTrace creates more when the pool is empty.
	/// </summary>
	public int tracesPoolSize = 8;
	private readonly List<GameObject> traces = new List<GameObject>();
	public int shotgunMaxTracesCount = 6;
	public int shotgunMinTracesCount = 4;
	public int machinegunTracesCount = 5;
	public float machinegunTracesInterval = 0.16f;
	/// <summary>
	/// Machine-gun burst state: traces still owed, time since the last one, and the unit the burst
	/// was aimed at when it began.
	/// </summary>
	private int tracesToCreateInTime = 0;
	private float machinegunTracesTimer = 0f;
	private EnemyUnit enemyForMachinegun;
	private GameObject bulletPrefab;
	public string bulletPrefabName = "TowerBullet";
	public int bulletsPoolSize = 8;
	private readonly List<GameObject> bullets = new List<GameObject>();
	/// <summary>
	/// The bullet handed out by the most recent Shoot.
	/// </summary>
	protected GameObject currentBullet;
	/// <summary>
	/// Added to the enemy pivot to get the centre of the tracer spread; dispersionCorrector scales
	/// the random offset per axis, and with its defaults the Z part is zeroed.
	/// </summary>
	public Vector3 dispersionOffset = new Vector3(0, 10, 0);
	public Vector3 dispersionCorrector = new Vector3(0.5f, 1, 0);
	public float dispersionRadius = 30f;
	public GameObject content;
	public AttackEffect effect;
	private tk2dSprite animationSprite;
	private tk2dSprite placeSprite;
	private tk2dSprite placeTopSprite;
	private Transform enemyTransform;
	/// <summary>
	/// Counts Update calls; showTower runs when it equals 1, so the visuals stay hidden through the
	/// first Update after Awake.
	/// </summary>
	private int framesCount = 0;
	private float _experience;
	/// <summary>
	/// Experience earned regardless of the current cap; Upgrade re-applies it so any surplus
	/// carries over to the next level.
	/// </summary>
	private float _reachedExperience;
 	private bool immortal;
	/// <summary>
	/// Seconds until the next shot; Update lowers it only while it is positive, and Attack adds one
	/// shot interval to it, so any overshoot below zero shortens the next wait.
	/// </summary>
	private float shotTimer;
	private EffectsController healingEffect;
	private GameObject autoRepairingEffect;
	/// <summary>
	/// True only when experience has reached the current cap and at least one of the next upgrade
	/// descriptors has been bought in the profile's purchase data.
	/// </summary>
	public bool CanBeUpgraded {
		get {
			if (experience < descriptor.experience) {
				return false;
			} else {
				List<UpgradeDescriptor> nexts = descriptor.next;
				if (nexts == null || nexts.Count == 0) { // последний левел, улучшить больше нельзя
					return false;
				}
				PurchasesData purchaseData = ProfileService.instance.purchasesData;
				for (int j = 0, count = nexts.Count; j < count; j++) {
					UpgradeDescriptor next = nexts [j];
					if (purchaseData.GetPurchaseItem(next.type, next.upgradeLevel).bought) {
						return true;
					}
				}
				return false;
			}
		}
	}
	/// <summary>
	/// For example, a descriptor health of 200 with a 25% durability bonus (hpCoef 1.25) gives 250.
	/// </summary>
	public float MaxHealth { get { return descriptor.health * hpCoef; } }
	public float experience { 
		get { return _experience; }
		set {                
			// Once experience equals the current cap, every assignment is ignored; Upgrade lifts
			// this by swapping in a descriptor with a different cap.
			if (_experience == descriptor.experience) {
                  return;
			}
			_experience = value;
			// Values at or above the cap are clamped. With cap 100 and experience 90, assigning
			// 120 stores 100 and fires onMaxExp, the MaxLevelExper event and the sound; a later
			// assignment of 130 returns early.
			if (_experience >= descriptor.experience) {
				_experience = descriptor.experience;
				if (onMaxExp != null) {
					onMaxExp();
				}
				EventDispatcher.instance.FireEvent(EventTypes.MaxLevelExper, this);
				GameService.instance.soundManager.PlaySound("ready_to_upgrade");
			}
			if (onExpChanged != null) {
				onExpChanged();
			}
		}
	}

	public float reachedExperience {
		get {
			return _reachedExperience;
		}
		set {
			_reachedExperience = value;
			if (BuildVersions.Instance.IsDebug) {
				Debug.Log("reachedExperience = " + _reachedExperience);
			}
			// Only raises experience, never lowers it, and goes through the experience setter, so
			// the cap and its events still apply.
			if (_reachedExperience > experience) {
				experience = _reachedExperience;
			}
		}
	}

	public float health {
		get {
			return _health;
		}
		// The 20% checks compare the old _health against the new value, which is why _health is
		// assigned only after them. With MaxHealth 100, going from 25 to 15 starts the fire
		// effect, and going from 15 to 30 destroys it. FewHealth is fired on every assignment that
		// leaves health below half, and Death on every one at or below zero.
		protected set {
			//if we are below max health -> enable healthBar
			healthBar.gameObject.SetActive(value < MaxHealth);
			//if we got below 20% health -> make it bad
			if (_health / MaxHealth > 0.2f && value / MaxHealth <= 0.2f)
			{
				// The effect sits 0.5 closer to the camera on Z than the tower, as do the other
				// effects placed this way in this class.
				fire = GameService.instance.effectManager.PlayEffect("tower_in_fire_1");
				if (fire != null)
					fire.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
			}
			//if we got above 20% health -> make it good
			if (_health / MaxHealth <= 0.2f && value / MaxHealth > 0.2f)
			{
				Destroy(fire);
			}
			//If health points became lower than 0 then Destroy tower
			_health = value;
			healthBar.Value = _health / MaxHealth;
			// AutoRepairingUpdate raises this event itself once repair completes.
			if (!autoRepairing && onHealthChanged != null)
				onHealthChanged();
			if (_health < MaxHealth/2)
				EventDispatcher.instance.FireEvent(EventTypes.FewHealth, this);
		if (_health <= 0)
				Death();
		}
	}
	public float GetSelfRadius {
		get {
			return descriptor.self_radius;
		}
	}
	public bool IsImmortal()
	{
		return immortal;
	}

	public float hpCoef = 1;
	public string shootEffectName = "tower_1_shot";
	public string shootEffectName2 = string.Empty;
	public string maxExpSpriteName = "ExpMax";
	public string graveEffectName = "BaseGlow";
	public string healingEffectName = "Healing";
	public float ressurectionEffectDelay = 2.0f;
	public string ressurectionEffectName = "BaseSparcles";
	public string attackSoundName;
	public string fastAttackSoundName;

	private float periodsCount = 1.5f; // разнообразие мигания
	private float periodsPerSec = 1.5f; // количество миганий в секунду

	/// <summary>
	/// hpCoef must be set before health = MaxHealth below, and the descriptor must be resolved from
	/// type and level before MaxHealth is read. A durability value of 25 adds 0.25 to the
	/// coefficient.
	/// </summary>
	public virtual void Awake() {
		// Making description
		towerHPDescriptor = ProfileService.instance.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.TowersDurability);
		if (towerHPDescriptor != null)
			hpCoef += towerHPDescriptor.value/100f;
		descriptor = GameService.instance.shopDescriptorCollection.GetUpgradeDescriptor(type, level);
		// Goes through the setter, which reads healthBar and hides it because the tower is at full
		// health.
		health = MaxHealth;
		
		RescaleRadius(descriptor.attackRadius);
		state = TowerStates.Buy;

		// Removed again in OnDestroy.
		CommonEvents.BuyTowerUpgrade += BuyUpgradeHandler;

		_animation = animation.GetComponent<IsometricAnimation>();
		if (!_animation.isInitialized())
			_animation.InitAnimation();
		_animation.gameObject.SetActive(true);
		
		placeSprite = place.GetComponent<tk2dSprite>();
		if ( place.transform.childCount > 0 )
			placeTopSprite = place.transform.GetChild(0).GetComponent<tk2dSprite>();
		animationSprite = animation.GetComponent<tk2dSprite>();

		tracePrefab = Resources.Load("Trace") as GameObject;
		for (int i = 0; i < tracesPoolSize; i++)
		{
			GameObject trace = InstantiateTrace();
			traces.Add(trace);
		}

		bulletPrefab = Resources.Load(bulletPrefabName) as GameObject;
		// InstantiateBullet adds each bullet to the pool itself, so the returned object is not
		// needed here.
		for (int i = 0; i < bulletsPoolSize; i++)
		{
			GameObject bullet = InstantiateBullet();
		}
		
		// The tower, its place and its content stay hidden until showTower runs from Update.
		framesCount = 0;
		animation.SetActive(false);
		place.SetActive(false);
		if (content != null)
			content.SetActive(false);

		// A single healing effect is made per tower: it is parented to the tower, inactive and
		// stopped, and sorted one step above the animation's renderer so it draws on top. The
		// autoRepairing setter starts it.
		GameObject autoRepairingPrefab = Resources.Load(healingEffectName) as GameObject;
		autoRepairingEffect = Instantiate(autoRepairingPrefab) as GameObject;
		autoRepairingEffect.transform.localScale = autoRepairingPrefab.transform.localScale;
		autoRepairingEffect.transform.parent = transform;
		autoRepairingEffect.SetActive(false);
		autoRepairingEffect.GetComponent<ParticleSystem>().Stop(true);
		autoRepairingEffect.transform.position = this.transform.position;
		EffectsController effController = autoRepairingEffect.GetComponent<EffectsController>();
		effController.SetDeepAndLayer(_animation.GetComponent<Renderer>().sortingLayerName, _animation.GetComponent<Renderer>().sortingOrder + 1);
	}

	void Start()
	{
		// One shot interval plus 0.01 s; an attackSpeed of 2 gives 0.51 s before idle effects are
		// returned to the pool.
		effectPoolReturningDelay = 1f / descriptor.attackSpeed + 0.01f;
	}

	void OnEnable() {
		if (effect != null)
			effect.ReturnEffectsToPool();

		// Clears any leftover just-opened window; the subscription is paired with the unsubscribe
		// in OnDisable.
		justOpenedTickCounter = -1;
		EventDispatcher.instance.Subscribe(EventTypes.BlockingGameExcepting, OnBlockingGame);	
	}
	
	
	void OnDisable() {
		EventDispatcher.instance.Unsubscribe(EventTypes.BlockingGameExcepting, OnBlockingGame);
	}

	private void OnBlockingGame(object tutorial)
	{
		// The payload is unboxed as an int before the cast, so it has to arrive as a boxed int.
		TutorialType tutorType = (TutorialType)(int)tutorial;
		switch (tutorType)
		{
			case TutorialType.UpgradeTower:
				break;
		}
	}

	#region Trace (pool)
	private GameObject InstantiateTrace()
	{
		GameObject trace = Instantiate(tracePrefab) as GameObject;
		trace.transform.localScale = tracePrefab.transform.localScale;
		trace.transform.parent = transform;
		// Gives the trace's Trace component a back-reference to this tower.
		trace.GetComponent<Trace>().BaseTower = this;

		return trace;
	}

	/// <summary>
	/// The pool works as a stack: the last returned trace is reused first, and an empty pool
	/// creates one, adds it and then pops it straight away. Init runs on every hand-out.
	/// </summary>
	public GameObject GetTrace()
	{
		GameObject trace = null;
		if (traces.Count == 0)
		{
			trace = InstantiateTrace();
			traces.Add(trace);
		}
		int index = traces.Count - 1;
		trace = traces[index];
		traces.RemoveAt(index);

		trace.SetActive(true);
		trace.GetComponent<Trace>().Init();

		return trace;
	}

	/// <summary>
	/// Nothing stops the same trace from being added twice, which would let it be handed out twice.
	/// </summary>
	public void ReturnTrace(GameObject trace)
	{
		trace.SetActive(false);
		traces.Add(trace);
	}
	#endregion


	#region Bullet
	/// <summary>
	/// The new bullet is parented to the tower, deactivated and pushed onto the pool before it is
	/// returned.
	/// </summary>
	private GameObject InstantiateBullet()
	{
		GameObject bullet = Instantiate(bulletPrefab) as GameObject;
		bullet.transform.localScale = bulletPrefab.transform.localScale;
		bullet.transform.parent = cachedTransform;
		bullet.GetComponent<TowerBullet>().tower = this;
		bullet.SetActive(false);
		bullets.Add(bullet);
		return bullet;
	}

	/// <summary>
	/// Same stack behaviour as GetTrace. Shoot unparents the bullet it gets, and ReturnBullet does
	/// not parent it back.
	/// </summary>
	public GameObject GetBullet()
	{
		GameObject bullet = null;
		if (bullets.Count == 0)
		{
			InstantiateBullet();
		}
		int index = bullets.Count - 1;
		bullet = bullets[index];

		bullets.RemoveAt(index);
		bullet.SetActive(true);

		return bullet;
	}

	public void ReturnBullet(GameObject bullet)
	{
		bullet.SetActive(false);
		bullets.Add(bullet);
	}
	#endregion

	private void RescaleRadius(float newRadius) {
		// The Y scale is 0.7 of the X scale, the same ratio IsCanReachEnemy passes for its
		// ellipse. An attack radius of 130 gives 0.5 by 0.35.
		radius.transform.localScale = new Vector3(0.01f * newRadius / customParam, 0.01f * newRadius * 0.7f/ customParam, 1);
	}
	
	public void Set(TowerTargetPlace ttp, bool withoutMoney = false) {
		// Starts the auto-open countdown. Update counts it up, and once it passes
		// autoOpenMenuDelay it opens the menu only if the level-up marker is showing, then
		// switches itself off.
		autoOpenMenuTimer = 0.01f;
		thisPlace = ttp;
		thisPos = cachedTransform.position;
		radius.gameObject.SetActive(false);
		
		mouseEventReceiver.onDown += ClickHandler;
		
		// Подключаем для построенной башни обработку ее событий
		GameService.instance.levelManager.AddTower(this);
		// withoutMoney only silences the build sound in this method.
		if (!withoutMoney)
			GameService.instance.soundManager.PlaySound("build_tower");
		thisPlace.Tower = this;
		onMaxExp += OnMaxExpHandler;
		state = TowerStates.Live;

		EventDispatcher.instance.FireEvent(EventTypes.BuildTower, this);
	}
		
	/// <summary>
	/// The new descriptor restores full health at its own MaxHealth, resets the experience bar and
	/// hides the level-up marker. Because the cap changes, the experience setter stops ignoring
	/// assignments, so the carried-over reachedExperience can be applied: with an old cap of 100, a
	/// new cap of 250 and reachedExperience 140, experience becomes 140.
	/// </summary>
	public virtual void Upgrade(UpgradeDescriptor descr, bool withoutSound = false) {
		descriptor = descr;
		type = descriptor.type;
		level = descriptor.upgradeLevel;

		health = MaxHealth;
		
		RescaleRadius(descriptor.attackRadius);
		
		strap.SetSprite(descriptor.gameStrapName);
		expBar.Value = 0;
		levelUp.SetActive(false);
		if (BuildVersions.Instance.IsDebug) {
			Debug.Log("reached exp = " + reachedExperience);
			Debug.Log("exp = " + experience);
		}
		if (reachedExperience > experience)
		{	
			experience = reachedExperience;
		}
		EventDispatcher.instance.FireEvent(EventTypes.BuildTower, this);
		if (!withoutSound)
			GameService.instance.soundManager.PlaySound("upgrade_tower");
		CommonEvents.TowerUpgrade(this);
	}

	public virtual void showTower() {
		animation.SetActive(true);
		place.SetActive(true);
		if (content != null)
			content.SetActive(true);
	}

	private float autoOpenMenuDelay = 0.1f;
	/// <summary>
	/// Negative means off; Set starts it at 0.01.
	/// </summary>
	private float autoOpenMenuTimer = -1;
	/// <summary>
	/// Heals a fraction of MaxHealth per second taken from the repair table at the bought bonus
	/// level, scaled by the time manager's last delta. A fraction of 0.1 with MaxHealth 200 gives
	/// 20 HP/s, or 1 HP in a 0.05 s frame. If repair is switched on at full health, the first call
	/// pushes health over the cap and turns repair straight off again.
	/// </summary>
	private void AutoRepairingUpdate()
	{
		if (autoRepairing)
		{
			if (health <= MaxHealth)
			{
				RepairingMagicDescriptor repairDescr = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(BonusTypes.Repair) as RepairingMagicDescriptor;
				int repairLavel = ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Repair)._level;
				float deltaTime = GameService.instance.timeManager.LastDeltaTime;
				// Кол-во исцеляемого здоровья в секунду
				float repairValue = repairDescr.tower_health_repair[repairLavel] * MaxHealth;

				health += deltaTime * repairValue;

				if (health >= MaxHealth)
				{
					autoRepairingEffect.GetComponent<ParticleSystem>().Stop(true);
					autoRepairingEffect.SetActive(false);
					// Health is clamped back to MaxHealth after the overshoot caused by the last
					// frame's step, while still repairing, so the setter does not raise the event
					// raised below.
					health = MaxHealth;
					autoRepairing = false;
					if (onHealthChanged != null)
						onHealthChanged();
				}				
			}
		}
		else if (autoRepairingEffect.GetComponent<ParticleSystem>().isPlaying)
		{
			autoRepairingEffect.GetComponent<ParticleSystem>().Stop(true);
		}
	}
	
	/// <summary>
	/// After OpenMenu sets the counter to 0, Update moves it up each frame. The menu counts as just
	/// opened while it is 0 to 2, and the counter returns to -1 at 3, so MissclickHandler does not
	/// close the menu during those frames.
	/// </summary>
	private int justOpenenTicksInterval = 3;
	private int justOpenedTickCounter = -1;
	
	public bool IsJustOpened()
	{
		bool justOpened = (justOpenedTickCounter >= 0 && justOpenedTickCounter < justOpenenTicksInterval);

		return justOpened;
	}
	
	public virtual void Update() {

		// Once a resurrected tower is alive and visible again, the grave highlight is faded out.
		if (health > 0 && graveHighlightEffect != null && animation.activeSelf)
			StopGraveHighlight();

		// The countdown fires the effect return only once, when it first drops below zero; after
		// that it stays negative until idling or Attack sets it again.
		if (effectPoolReturningTimer > 0f)
		{
			effectPoolReturningTimer -= Time.deltaTime;
			if (effectPoolReturningTimer < 0f && effect != null)
			{
				effect.ReturnEffectsToPool();	
			}
		}

		
		if (justOpenedTickCounter >= 0)
		{
			justOpenedTickCounter++;
			if (justOpenedTickCounter >= justOpenenTicksInterval)
			{	
				justOpenedTickCounter = -1;
			}
		}

		AutoRepairingUpdate();
		
		// The level-up marker is only switched on here; Upgrade, ShowAfterFinish and Death hide
		// it.
		if (descriptor != null)
			if (!levelUp.activeSelf && CanBeUpgraded && _health > 0) {
				levelUp.SetActive(true);	
			}
		if (framesCount == 1)
			showTower();
		framesCount++;
		
		WoundingUpdate();
		if (autoOpenMenuTimer > 0f)
		{
			autoOpenMenuTimer += Time.deltaTime;
			if (autoOpenMenuTimer > autoOpenMenuDelay)
			{
				if (levelUp.activeSelf)
				{
					OpenMenu();
				}
				autoOpenMenuTimer = -1f;
			}
		}
		// Wave sorting is refreshed by every live tower on every frame before it picks a target.
		if (GameService.instance.mode == GameModes.Play && state == TowerStates.Live)
		{
			GameService.instance.levelManager.waveManager.UpdateSorting ();
			EnemyUnit target = GetTarget();
			IsometricAnimation.StateType animState = (target == null) ? IsometricAnimation.StateType.Idle : IsometricAnimation.StateType.Attack;
			if (_animation.gameObject.activeSelf)
				_animation.State = animState;
			if (_animation.State == IsometricAnimation.StateType.Idle && effectPoolReturningTimer < 0f)
			{
				// Going idle starts the effect pool return countdown, which is not restarted while
				// it runs, and Attack cancels it with -1.
				effectPoolReturningTimer = effectPoolReturningDelay;
			}
			if (target != null)
			{
				enemyTransform = target.cachedTransform;
				RotateToAttackObj(target);
				// Shoot leaves the burst timer equal to the interval, and the next line adds this
				// frame's delta, so the first trace appears on the following frame and then one
				// about every 0.16 s. Each trace goes to the unit the burst started on, even if
				// the target has changed since.
				if (tracesToCreateInTime > 0 && machinegunTracesTimer > machinegunTracesInterval)
				{
					tracesToCreateInTime--;
					machinegunTracesTimer = 0f;
					makeTraces(enemyForMachinegun, 1);
				}

				if (tracesToCreateInTime > 0)
				{
					machinegunTracesTimer += Time.deltaTime;
				}
				else
				{
					machinegunTracesTimer = 0f;
				}
			}
			else
			{
				// With no target the burst timer is reset but the owed trace count is kept, so the
				// burst resumes when a target appears.
				enemyTransform = null;
				machinegunTracesTimer = 0f;
			}
			if (shotTimer > 0)
				shotTimer -= GameService.GameDeltaTime();
		}
	}
	
	/// <summary>
	/// Measures from thisPos, not the current transform, and adds the enemy's own radius to the
	/// attack radius. The 0.7 ellipse ratio matches the drawn radius sprite.
	/// </summary>
	public bool IsCanReachEnemy(EnemyUnit eu)
	{
		Vector3 vecFromThisToEnemy		= eu.cachedTransform.position - thisPos;
		// чтобы не доводить бошек до самой полоски ХП и считать атаку наткнувшейся на врага - прибавляем себе чуть большей радиус
		float sumOfRadii = descriptor.attackRadius + eu.GetSelfRadius;
		bool canReach = Utils.IsInElips(vecFromThisToEnemy, sumOfRadii, 0.7f);
		
		return canReach;
	}
	
	/// <summary>
	/// A critical target from the bastion always wins. Otherwise the scan skips lost units, units
	/// the tower can barely hit (coefficient under 0.01) or hits noticeably worse than the current
	/// best, and units out of reach. Near-equal coefficients are settled by shorter remaining
	/// distance; a clearly higher coefficient replaces the choice.
	/// </summary>
	public EnemyUnit GetTarget() {
		EnemyUnit criticalTarget = GameService.instance.bastion.GetCriticalTarget(this);
		if (criticalTarget != null)
			return criticalTarget;
		
		EnemyUnit resultUnit = null;
		float maxHitCoef = 0;
		float maxRemainingDist = float.MaxValue;
		List<EnemyUnit> units = GameService.instance.levelManager.waveManager.attackers;
		for (int i = 0, count = units.Count; i < count; i++) {
			EnemyUnit curUnit = units[i];

			if (curUnit.state == EnemyUnitState.Lost)
			{
				continue;
			}
			
			float hitCoef = descriptor.GetHitCoefficient(curUnit.descriptor.type);
			if (hitCoef < maxHitCoef - hitCoefficientDispersion || hitCoef < 0.01f)
			{
				continue;
			}
			
			if (!IsCanReachEnemy (curUnit))
			{
				continue;
			}
			
			// A near-equal winner also replaces the best coefficient, so the bar can drift down.
			// With dispersion 0.2: A (1.0, distance 50) is chosen, then B (0.9, distance 20)
			// replaces it, then C (1.15, distance 100) replaces B because it is 0.25 above 0.9.
			// The result depends on list order.
			if (resultUnit != null && Math.Abs(hitCoef - maxHitCoef) < hitCoefficientDispersion)
			{

				if (curUnit.RemainingDistance () < maxRemainingDist ) 
				{
					resultUnit = curUnit;
					maxHitCoef = hitCoef;
					maxRemainingDist = curUnit.RemainingDistance ();
				}
			}
			else if (hitCoef > maxHitCoef)
			{
				resultUnit			= curUnit;
				maxHitCoef 			= hitCoef;
				maxRemainingDist	= curUnit.RemainingDistance ();
			}
		}
		
		return resultUnit;
	}

	// повернуть башенку на цель и выстрелить, если пора
	public virtual void RotateToAttackObj(EnemyUnit eu) {
		Vector3 targetPos = eu.cachedTransform.position;
		Vector3 towerPos = cachedTransform.position;
		// Arctangent of the slope covers only -90 to 90 degrees, so 180 is added for targets to
		// the left; a target straight left gives 180. A target directly above or below divides by
		// zero, and the infinite result gives ±90.
		float ang = (float)((Math.Atan((targetPos.y - towerPos.y) / (targetPos.x - towerPos.x)) * 180 / Math.PI));
		if (towerPos.x > targetPos.x) {
			ang += 180;
		}
		_animation.Angle = (int)ang;
		Attack(eu);
	}

	//Damage an unit
	protected void Attack(EnemyUnit eu) {
		// Fires only when the shot timer has run out. Clearing the pool-return countdown keeps
		// muzzle effects from being returned while the tower keeps firing.
		if (shotTimer <= 0) {
			shotTimer += 1f / descriptor.attackSpeed;
			if (effect != null && !effect.onlyForOffsets)
			{
				effect.PlayEffect(_animation._dirrectiton, enemyTransform);
			}

			effectPoolReturningTimer = -1;
			Shoot(eu);
		}
	}
	
	/// <summary>
	/// The traces depend on the weapon type. A bolter draws one line. Shotguns draw
	/// Random.Range(min, max) lines, which is 4 or 5 with the defaults because the integer upper
	/// bound is exclusive. Machine-gun types start a burst that Update plays out. Every type then
	/// fires one pooled bullet and plays its shot effects and sound.
	/// </summary>
	protected virtual void Shoot(EnemyUnit eu)
	{
		if (descriptor.type == UpgradeTypes.bolter ||
		    descriptor.type == UpgradeTypes.shotgun ||
			descriptor.type == UpgradeTypes.autoshotgun)
		{
			int tracesCount = 1;
			if (descriptor.type != UpgradeTypes.bolter)
			{
				tracesCount = UnityEngine.Random.Range(shotgunMinTracesCount, shotgunMaxTracesCount);
			}
			makeTraces(eu, tracesCount);
		}
		else if (descriptor.type == UpgradeTypes.assaultrifle ||
		         descriptor.type == UpgradeTypes.machinegun ||
				 descriptor.type == UpgradeTypes.m2 ||
		         descriptor.type == UpgradeTypes.minigun)
		{
			tracesToCreateInTime = machinegunTracesCount;
			machinegunTracesTimer = machinegunTracesInterval;
			enemyForMachinegun = eu;
		}
		

		_animation.Replay();

		GameObject bulletGo = GetBullet();
		currentBullet = bulletGo;
		TowerBullet towerBullet = bulletGo.GetComponent<TowerBullet>();
		towerBullet.cachedTransform.LookAt(eu.gameObject.transform);
		// Converts the animation's direction in degrees into an index for the per-direction muzzle
		// offsets; 135 degrees gives index 3.
		int direction = _animation._dirrectiton / 45;
		if (effect != null && direction < effect.effectOffset.Count)
			towerBullet.cachedTransform.position = effect.transform.position + new Vector3(effect.effectOffset[direction].x, effect.effectOffset[direction].y, 0f);
		// Detached so the bullet moves independently of the tower.
		towerBullet.cachedTransform.parent = null;
		towerBullet.Init(this, eu, descriptor);
		GameObject shootEffect = GameService.instance.effectManager.PlayEffect(shootEffectName);
		if (shootEffect != null)
			shootEffect.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		if (shootEffectName2 != string.Empty)
		{
			shootEffect = GameService.instance.effectManager.PlayEffect(shootEffectName2);
			if (shootEffect != null)
				shootEffect.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		}

		if (!String.IsNullOrEmpty(attackSoundName))
		{
			
			// When the game is sped up, the fast variant of the attack sound is requested, with
			// the normal sound passed as the alternative.
			if (GameService.instance.timeManager.timeScale > 1f)
				GameService.instance.soundManager.PlaySoundOr(fastAttackSoundName, attackSoundName);
			else
				GameService.instance.soundManager.PlaySound(attackSoundName);
		}
	}

	private void makeTraces(EnemyUnit eu, int traceCount)
	{
		if (eu == null)
		{
			return;
		}
		Vector3 traceSpriteScale;
		// Without an effect or a matching offset, traces start at the world origin.
		Vector3 traceSpawnPos = Vector3.zero;
		int direction = _animation._dirrectiton / 45;
		if (effect != null && direction < effect.effectOffset.Count)
		{
			traceSpawnPos = effect.transform.position + new Vector3(effect.effectOffset[direction].x, effect.effectOffset[direction].y, 0f);
		}
		for (int i = 0; i < traceCount; i++)
		{
			GameObject trace = GetTrace();
			traceSprite = trace.GetComponent<tk2dSprite>();
			float traceInitialXScale = traceSprite.scale.x;
			trace.transform.position = traceSpawnPos;

			// A random point in a sphere of dispersionRadius, scaled per axis; with the defaults X
			// is halved and Z dropped, so the endpoints spread in a flattened ellipse around the
			// enemy pivot plus dispersionOffset.
			Vector3 randInsideSphere = UnityEngine.Random.insideUnitSphere * dispersionRadius;
			randInsideSphere.x *= dispersionCorrector.x;
			randInsideSphere.y *= dispersionCorrector.y;
			randInsideSphere.z *= dispersionCorrector.z;

			Vector3 target = eu.GetPivot();
			Vector3 traceEndPos = target + dispersionOffset + randInsideSphere;
			float distToEnemy = Vector3.Distance(traceSpawnPos, traceEndPos);
			// The sprite is stretched along X by a quarter of the line length; a 200-unit line
			// multiplies the sprite's current X scale by 50.
			float xScale = distToEnemy / 4f;
			trace.transform.LookAt(traceEndPos);
			// After LookAt, the extra 90-degree turn about Y lays the sprite's X axis along the
			// firing line, which is the axis the stretch is applied to.
			trace.transform.localRotation = trace.transform.localRotation * Quaternion.Euler(0, 90, 0);
			trace.GetComponent<Trace>().SprayBlood(eu, traceEndPos);
			traceSpriteScale = traceSprite.scale;
			traceSpriteScale.x = traceInitialXScale * xScale;
			trace.GetComponent<tk2dSprite>().scale = traceSpriteScale;
		}
	}

	public void ShowAfterFinish() {
		expBar.gameObject.SetActive(true);
		if (descriptor.previous != null) {
			// Shows progress within the current level only: with a previous cap of 100, a cap of
			// 250 and experience 175, the bar reads 0.5.
			expBar.Value = (experience - descriptor.previous.experience) / (descriptor.experience - descriptor.previous.experience);
		} else {
			expBar.Value = experience / descriptor.experience;				
		}
		// Здоровье башни
		healthBar.gameObject.SetActive(false);
		// Стрелочка прокачки
		levelUp.SetActive(false);
	}

	// По клику на башню определяется, что же с ней делать - прокачивать, ремонтировать и т.д.
	public void ClickHandler(Vector3 pos)
	{
		// Clicks are ignored once the level is finished. A Live tower shows its radius and
		// experience bar and opens the menu, a Died tower opens the buy menu on its place, and a
		// tower in Buy state does nothing.
		if ( ProfileService.instance.currentLevelData.finished )
			return;
		
		if (BuildVersions.Instance.IsDebug)
			Debug.Log("Remember that tower.transform.pos = " + this.transform.position + "but shouldn't be");
		
		// башня не может сдвинуться, дальнобойности атаки должны зависеть от позишна
		if ( this.transform.position != thisPos )
			this.transform.position = thisPos;
		
		switch ( this.state )
		{
		case TowerStates.Live :
			radius.gameObject.SetActive(true);
			expBar.gameObject.SetActive(true);
			if ( descriptor.previous != null )
				expBar.Value = (experience - descriptor.previous.experience) / ( descriptor.experience - descriptor.previous.experience );
			else
				expBar.Value = experience / descriptor.experience;
			
			// This subscription lasts only while the menu is open; CloseMenu removes it. A click on
			// the open menu's tower does not subscribe it twice.
			onExpChanged -= ExpChangedHandler;
			onExpChanged += ExpChangedHandler;
			
			this.OpenMenu();
			
			break;
		case TowerStates.Died :
			thisPlace.OpenBuyTowerMenu();
			break;
		}
	}
	
	/// <summary>
	/// Any mouse-down on a different receiver closes the menu, except during the just-opened
	/// frames.
	/// </summary>
	public void MissclickHandler(int but, Vector3 pos, MouseEventReceiver rec)
	{
		if (BuildVersions.Instance.IsDebug)
			Debug.Log("Click to rec "+ rec);
				
		if (rec != mouseEventReceiver && !IsJustOpened() ) {
			CloseMenu();
		}
	}

	public bool isOpenedMenu = false;

	/// <summary>
	/// Returns early if the menu is already open. The panel gets this tower before it is
	/// initialised for the Live or Died state.
	/// </summary>
	private void OpenMenu()
	{
		if (isOpenedMenu)
		{
			return;
		}
		
		justOpenedTickCounter = 0;

		MouseDispatcher.instance.onMouseDown += MissclickHandler;
		
		towerPanelController = WindowManager.instance.GetWindowController(WindowTypes.TowerMenu) as TowerMenuPanelController;
		towerPanelController.Open ();
		towerPanelController.SetTower (this);
		switch ( state )
		{
		case TowerStates.Live :
			(towerPanelController.mainWindowScript as TowerMenu).Init(this);
			break;
		case TowerStates.Died :
			(towerPanelController.mainWindowScript as TowerMenu).InitForDied(this);
			break;
		}
		
		if (BuildVersions.Instance.IsDebug)
			Debug.Log("towerPanel initiated ");

		isOpenedMenu = true;
	}

	/// <summary>
	/// Runs the same steps as ClickHandler, for callers that have no click position.
	/// </summary>
	public void OpenMenu2 ()
	{
		if ( ProfileService.instance.currentLevelData.finished )
			return;
		
		if (BuildVersions.Instance.IsDebug)
			Debug.Log("Remember that tower.transform.pos = " + this.transform.position + "but shouldn't be");
		
		// башня не может сдвинуться, дальнобойности атаки должны зависеть от позишна
		if ( this.transform.position != thisPos )
			this.transform.position = thisPos;
		
		switch ( this.state )
		{
		case TowerStates.Live :
			radius.gameObject.SetActive(true);
			expBar.gameObject.SetActive(true);
			if ( descriptor.previous != null )
				expBar.Value = (experience - descriptor.previous.experience) / ( descriptor.experience - descriptor.previous.experience );
			else
				expBar.Value = experience / descriptor.experience;
			
			onExpChanged -= ExpChangedHandler;
			onExpChanged += ExpChangedHandler;
			
			OpenMenu();
			
			break;
		case TowerStates.Died :
			thisPlace.OpenBuyTowerMenu();
			break;
		}
	}
	
	/// <summary>
	/// Does not check isOpenedMenu, so it runs in full on every call and fires TowerMenuClosed each
	/// time, including from Death and OnDestroy.
	/// </summary>
	public void CloseMenu ()
	{
		isOpenedMenu = false;
		radius.gameObject.SetActive(false);
		expBar.gameObject.SetActive(false);
		MouseDispatcher.instance.onMouseDown -= MissclickHandler;
		onExpChanged -= ExpChangedHandler;
		if (towerPanelController != null)
		{
			towerPanelController.Close(this);
		}
		else if (BuildVersions.Instance != null && BuildVersions.Instance.IsDebug)
		{
			Debug.Log("Trying to access towerPanelController but it's null");
		}
		EventDispatcher.instance.FireEvent(EventTypes.TowerMenuClosed);
	}
	
	/// <summary>
	/// Uses the same within-level fraction as ShowAfterFinish, capped at 1.
	/// </summary>
	private void ExpChangedHandler() {
		if (descriptor.previous != null) {
			expBar.Value = (experience - descriptor.previous.experience) / (descriptor.experience - descriptor.previous.experience);
		} else {
			expBar.Value = experience / descriptor.experience;
		}
		if ( expBar.Value > 1 )
			expBar.Value = 1;
		
	}

	/// <summary>
	/// At the last level the bar switches to the max sprite; otherwise the level-up marker appears
	/// only when a next upgrade has been bought.
	/// </summary>
	private void OnMaxExpHandler() {
		if (descriptor.next == null || descriptor.next.Count == 0) {
			expBar.clippedSpriteBar.SetSprite(maxExpSpriteName);
		}
		else if (CanBeUpgraded) {
			levelUp.SetActive (true);
		}
	}
	
	/// <summary>
	/// The bought descriptor is not used; any purchase triggers a fresh CanBeUpgraded check.
	/// </summary>
	private void BuyUpgradeHandler(UpgradeDescriptor descr) {
		if (CanBeUpgraded) {
			levelUp.SetActive (true);
		}
	}

	//Damage to tower and display it as wound
	public void GetDamage( float damage ) {
		// The blink starts before health changes. If the damage is fatal, Death has already run
		// inside the setter, and the hit effect is skipped.
		ShowWound();
		health -= damage;
		if ( health > 0 )
		{
			GameObject hitEffect = GameService.instance.effectManager.PlayEffect("hit_tower");
			if (hitEffect != null)
				hitEffect.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
		}
	}

	private float woundAmplitude = 0.7f; // says how strongly sprite changes it color
	/// <summary>
	/// -1 means not blinking; ShowWound sets it to a small positive value to start.
	/// </summary>
	private float woundTimer = -1f;
	//Update tower to make it blinking if it's woundTimer != -1
	private void WoundingUpdate()
	{
		if ( woundTimer > 0f )
		{
			woundTimer += Time.deltaTime;
			float tint = Mathf.Abs(Mathf.Sin ( woundTimer * periodsPerSec * Mathf.PI * 2 )) * this.woundAmplitude;
			placeSprite.color = new Color(1f, 1f - tint, 1f - tint);
			if ( placeTopSprite )
				placeTopSprite.color = placeSprite.color;
			animationSprite.color = placeSprite.color;
			if ( woundTimer > periodsCount / periodsPerSec  ) {
				woundTimer = -1;
			}
		}
		else
		{
			placeSprite.color = Color.white;
			if ( placeTopSprite )
				placeTopSprite.color = placeSprite.color;
			animationSprite.color = placeSprite.color;
		}
	}
	private float effectPoolReturningTimer = -1;
	/// <summary>
	/// Start replaces this default with one shot interval plus 0.01 s.
	/// </summary>
	private float effectPoolReturningDelay = .2f;
	//Turn on tower wounding effect
	public void ShowWound() {
		placeSprite.color = Color.white;
		animationSprite.color = Color.white;
		if ( placeTopSprite )
			placeTopSprite.color = placeSprite.color;
		woundTimer = 0.01f;
	}
	
	/// <summary>
	/// Any earlier highlight is destroyed at once, and the prefab is loaded on every call. The new
	/// effect sits at the tower's origin and is sorted above the animation; Update fades it out
	/// after resurrection.
	/// </summary>
	public void StartGraveHighlight() {
		if (graveHighlightEffect != null)
			Destroy ( graveHighlightEffect.gameObject );
		GameObject graveHighlightEffectPref = Resources.Load(graveEffectName) as GameObject;
		if (graveHighlightEffectPref != null) {
			GameObject graveHighlightEffectGO = Instantiate(graveHighlightEffectPref) as GameObject;
			graveHighlightEffectGO.transform.parent = transform;
			graveHighlightEffectGO.transform.localPosition = new Vector3(0,0,0);
			graveHighlightEffect = graveHighlightEffectGO.GetComponent<EffectsController>();
			graveHighlightEffect.SetDeepAndLayer(_animation.GetComponent<Renderer>().sortingLayerName, _animation.GetComponent<Renderer>().sortingOrder + 1);
			graveHighlightEffect.Play();
		}
	}
	
	private EffectsController graveHighlightEffect;
	
	public void StopGraveHighlight() {
		if (graveHighlightEffect != null) {
			graveHighlightEffect.DestroySoftly();
		}
	}
	
	private EffectsController ressurectEffect;
	
	/// <summary>
	/// Works like StartGraveHighlight, but the effect destroys itself after ressurectionEffectDelay
	/// seconds.
	/// </summary>
	public void PlayResurectionEffect() {
		if (ressurectEffect != null) {
			Destroy ( ressurectEffect.gameObject );
		}
		GameObject ressurectEffectPref = Resources.Load(ressurectionEffectName) as GameObject;
		if (ressurectEffectPref != null) {
			GameObject ressurectEffectGO = Instantiate(ressurectEffectPref) as GameObject;
			ressurectEffectGO.transform.parent = transform;
			ressurectEffectGO.transform.localPosition = new Vector3(0,0,0);
			ressurectEffect = ressurectEffectGO.GetComponent<EffectsController>();
			ressurectEffect.SetDeepAndLayer(_animation.GetComponent<Renderer>().sortingLayerName, _animation.GetComponent<Renderer>().sortingOrder + 1);
			ressurectEffect.Play();
			ressurectEffect.DestroyWithDelay(ressurectionEffectDelay);
		}
	}
	
	bool isAutoRepairing = false;
	/// <summary>
	/// Acts only when the value changes. Turning repair on shows the particles only if the tower is
	/// damaged, but the flag is set either way.
	/// </summary>
	public bool autoRepairing
	{
		get
		{
			return isAutoRepairing;
		}
		set
		{
			if (isAutoRepairing != value)
			{
				autoRepairingEffect.transform.position = this.transform.position;
				if (value)
				{
					if (_health < MaxHealth)
					{
						autoRepairingEffect.SetActive(true);
						autoRepairingEffect.GetComponent<ParticleSystem>().Play(true);
					}
				}
				else
				{
					autoRepairingEffect.GetComponent<ParticleSystem>().Stop(true);
				}
				isAutoRepairing = value;
			}
		}
	}
	
	/// <summary>
	/// A repair that reaches or passes the maximum is clamped to it and resets the sprite tints to
	/// white. TowerRepaired fires on every call, even when the amount is zero.
	/// </summary>
	public void Repair(float repairHealth) {
		float newHealth = health + repairHealth;
		if (newHealth >= MaxHealth)
		{
			placeSprite.color = Color.white;
			if ( placeTopSprite )
				placeTopSprite.color = placeSprite.color;
			animationSprite.color = Color.white;
			health = MaxHealth;
		}
		else
		{
			health = newHealth;
		}
		
		CommonEvents.TowerRepaired(this);
	}

	//Destroy a tower
	public virtual void Death() {
		// Разрушено все здание
		woundTimer = -1f;
		placeSprite.color = Color.white;
		animationSprite.color = Color.white;
		if ( placeTopSprite )
			placeTopSprite.color = placeSprite.color;
		
		CloseMenu ();
		if (onDeath != null)
			onDeath ();
		_animation.State = IsometricAnimation.StateType.Lost;
		state = TowerStates.Died;
		
		// Прогресс операции запоминаем
		ProfileService.instance.currentLevelData.destroyedTowers += 1; 
		
		// Прячем один и зажигаем другой
		healthBar.gameObject.SetActive(false);
		levelUp.gameObject.SetActive(false);
		strap.gameObject.SetActive(false);
		animation.SetActive(false);
		place.SetActive(false);
		grave.SetActive(true);
		GameService.instance.soundManager.PlaySound("explode_tower");
		GameObject explodeEffect = GameService.instance.effectManager.PlayEffect("explode_tower");
		EventDispatcher.instance.FireEvent(EventTypes.TowerDeath, this);
		if (explodeEffect != null)
			explodeEffect.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
	}
	
	/// <summary>
	/// percentage is a share of MaxHealth out of 100, so 50 restores half. Health is set after
	/// state returns to Live, so a percentage of 0 sends the tower straight back through Death.
	/// Immortality runs only when a non-zero time is given.
	/// </summary>
	public virtual void Ressurect(float percentage, float immortality_time) {
		animation.SetActive(true);
		place.SetActive(true);
		grave.SetActive(false);
		_animation.State = IsometricAnimation.StateType.Idle;
		state = TowerStates.Live;
		healthBar.gameObject.SetActive(true);
		strap.gameObject.SetActive(true);
		health = percentage * MaxHealth / 100;
		levelUp.gameObject.SetActive(CanBeUpgraded);
		strap.gameObject.SetActive(true);
		if (immortality_time != 0)
			StartCoroutine(Immortality(immortality_time));		
		// Reverses the increment made in Death.
		ProfileService.instance.currentLevelData.destroyedTowers -= 1; // Прогресс операции запоминаем
		GameService.instance.soundManager.PlaySound("ressurect_tower");
		GameService.instance.soundManager.PlaySound("ras_voskrecshenie");
	}

	IEnumerator Immortality(float time)
	{
		immortal = true;
		while (time > 0)
		{
			// Immortality time runs down only while the game mode is Play, so pauses and menus do
			// not use it up.
			if (GameService.instance.mode == GameModes.Play)
				time -= GameService.instance.timeManager.LastDeltaTime;
			yield return null;
		}
		immortal = false;
	}

	//Make red glow under tower
	public void Light( ) {
		substrate.Light(IWBlickController.DefaultIntensity, IWBlickController.DefaultPeriod);
	}

	public void StopLight( ) {
		substrate.StopLight();
	}

	private CastleDescriptor towerHPDescriptor;
	/// <summary>
	/// Fetched again on every OpenMenu; CloseMenu checks it for null because the menu may never
	/// have been opened.
	/// </summary>
	private TowerMenuPanelController towerPanelController;

	/// <summary>
	/// The place's reference is cleared only if it still points to this tower, so a tower that has
	/// already replaced it keeps its place.
	/// </summary>
	private void OnDestroy() {
		CloseMenu ();
		//Чтобы не пытался спрашивать у уже уничтоженной башни, уже развернутое меню сейчас закроется
		if ( thisPlace != null && thisPlace.Tower == this )
			thisPlace.Tower = null;
		GameService.instance.levelManager.RemoveTower(this);
		
		MouseDispatcher.instance.onMouseDown -= MissclickHandler;
		
		CommonEvents.BuyTowerUpgrade -= BuyUpgradeHandler;
	}
}
