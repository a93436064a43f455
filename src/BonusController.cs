/*
 * Runs four battle bonuses. Repair and Freeze take effect as soon as BonusClick accepts them.
 * Resurrection and Meteor first enter a targeting mode: a handler is added to
 * MouseDispatcher.onMouseDown and waits for one click on the map. Each activation reads the bought
 * level from ProfileService, uses it as an index into the matching magic descriptor's arrays, and
 * calls UseSupply. Timed effects run as coroutines that count down GameService's
 * timeManager.LastDeltaTime. Update drives the airstrike and bomb-sound timers, the per-frame
 * CurrentBonus updates and the tower auto-repair flags. Icons must be registered through
 * AddBonusIcon before any code looks up their type in buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Object = UnityEngine.Object;

internal class BonusController : BaseBehaviour
{
    /// <summary>
    /// Active timed bonuses; Update walks this list every Play frame, and CompleteBonus removes
    /// entries and resets their icons.
    /// </summary>
    private readonly List<CurrentBonus> currentBonuses = new List<CurrentBonus>();

    /// <summary>
    /// Seconds of slow left, written and decremented by slowCountDown; public so other code can
    /// read the remaining time.
    /// </summary>
    public float slowTimer;
    /// <summary>
    /// Time since the last bombing click. -1 means idle, and any positive value makes Update add
    /// Time.deltaTime until it passes airstrikeDuration.
    /// </summary>
    private float airstrikeDurationTimer = -1f;
    private readonly float airstrikeDuration = 2.0f;
    /// <summary>
    /// Divisor that turns a CurrentBonus timer into the 0..1 fraction sent to its icon; with a
    /// timer of 30 the icon gets 0.5.
    /// </summary>
    private readonly float bonusTime = 60f;
    public ScreenBonusIcon repairBonus;
    /// <summary>
    /// One icon per bonus type, filled by AddBonusIcon. Indexing a type that was never added
    /// throws, so every lookup here expects its icon to be registered.
    /// </summary>
    private readonly Dictionary<BonusTypes, ScreenBonusIcon> buttons = new Dictionary<BonusTypes, ScreenBonusIcon>();
    /// <summary>
    /// The selection effect shown while a bonus waits for a click; at most one exists, since
    /// StartPlayingEffect destroys the previous one first.
    /// </summary>
    private GameObject effect = null;
    public string effectName;
    public float AirstrikeDuration
    {
        get
        {
            return airstrikeDuration;
        }
    }

    public string bombEffectName = "Bomb";
    public string fireworkEfName = "fierwork";
    public string gloveEfName = "fierwork-light";
    public string planeShadowName = "BomberShadow";
    public string airstrikeBombingSoundName;
    public string airstrikeTargetingSoundName;
    public float airstrikeBombingSoundDelay = 1f;
    /// <summary>
    /// Same idle/running scheme as airstrikeDurationTimer: -1 is off, and 0.01 starts the count
    /// toward airstrikeBombingSoundDelay.
    /// </summary>
    private float airstrikeBombingSoundtimer = -1f;
    private readonly float protectiveRadius = 280;
    private readonly float protectiveSpeed = 125;

    /// <summary>
    /// True between StartRessurectionBonus and the click or cancel that ends resurrection
    /// targeting.
    /// </summary>
    private bool _resurectionActive = false;
    private bool squashingTargeting = false;
    private float prevTimeScale;

    /// <summary>
    /// Freeze visuals kept so a later freeze can destroy them and StopFireWorksEffect can turn off
    /// their emission.
    /// </summary>
    private EffectsController fireworkEffect;
    private EffectsController gloveEffect;

    public bool autoRepair
    {
        get
        {
            // True when any active CurrentBonus is of type Repair, regardless of its timer.
            CurrentBonus rep = currentBonuses.AsEnumerable().FirstOrDefault(a => a.bonusType == BonusTypes.Repair);
            if(rep == null)
            {
                return false;
            }
            return true;
        }
    }

    public void Awake()
    {
        // Registers this instance as the game's single bonus controller for other code to reach
        // through GameService.
        GameService.instance.bonusController = this;
    }

    void OnEnable()
    {
        // Drops any targeting mode left over when the object is re-enabled; with nothing pending,
        // this does nothing and touches no icon.
        DisableBonusSelection();
    }

    public void Start()
    {
        // Puts all delayed airstrike state back to idle, so a click from before Start cannot
        // trigger a bomb or sound.
        airstrikeDurationTimer = -1f;
        plainShadowDelayRequested = false;
        airstrikeBombingSoundtimer = -1f;
    }

    /// <summary>
    /// Counts the freeze down in game time. When it ends, it clears the level's slow flag and tints
    /// every current attacker white again.
    /// </summary>
    IEnumerator slowCountDown(float timer)
    {
        slowTimer = timer;
        while (slowTimer > 0)
        {
            slowTimer -= GameService.instance.timeManager.LastDeltaTime;
            yield return null;
        }
        Debug.Log("Slow ended");
        ProfileService.instance.currentLevelData._isSlowOn = false;
        int attackerCount = GameService.instance.levelManager.waveManager.attackers.Count;
        // Walks the attacker list from the end, so indices stay valid if an entry is removed while
        // looping.
        for(int i = attackerCount - 1; i >= 0; i--)
        {
            EnemyUnit eu = GameService.instance.levelManager.waveManager.attackers[i];
            eu.SetColor(new Color(1.0f, 1.0f, 1.0f));
        }
    }

    public bool isInAirtstriking()
    {
        // Covers the whole window from the click (0.01) through 2 seconds; -1 makes it false.
        // BonusClick refuses a new Meteor while this holds.
        bool result = airstrikeDurationTimer >= 0 && airstrikeDurationTimer <= airstrikeDuration;
        return result;
    }

    void Update()
    {
        // Delays the bombing sound by real frame time. For example, starting at 0.01 with a delay
        // of 1, the sound plays on the first frame the timer passes 1, then the timer goes back to
        // -1.
        if (airstrikeBombingSoundtimer > 0)
        {
            airstrikeBombingSoundtimer += Time.deltaTime;
            if (airstrikeBombingSoundtimer > airstrikeBombingSoundDelay)
            {
                GameService.instance.soundManager.PlaySound(airstrikeBombingSoundName);
                airstrikeBombingSoundtimer = -1f;
            }
        }

        // The mouse handler only records the target. The shadow-and-bomb coroutine chain starts
        // here on the next Update, and the flag is cleared so it starts once per click.
        if (plainShadowDelayRequested)
        {
            StartCoroutine(PlainShadowDelay(0f, requestedBombingPos));
            plainShadowDelayRequested = false;
        }
        // Ends the airstrike window once more than airstrikeDuration seconds of Time.deltaTime
        // have passed since the click.
        if (airstrikeDurationTimer > 0)
        {
            airstrikeDurationTimer += Time.deltaTime;
            if (airstrikeDurationTimer > airstrikeDuration)
            {
                airstrikeDurationTimer = -1f;
            }
        }
        if (GameService.instance.mode == GameModes.Play)
        {
            // Steps each active bonus and shows its progress. The backward loop lets an entry drop
            // out of currentBonuses during its own BonusUpdate without skipping others.
            for (int i = currentBonuses.Count - 1; i >= 0; i--)
            {
                CurrentBonus cb = currentBonuses[i];
                cb.BonusUpdate();
                buttons[cb.bonusType].BonusUpdate(cb.timer / bonusTime);
            }
        }
        // A damaged, living tower auto-repairs exactly while the repair icon's cooldown runs.
        // Towers at full health or dead have the flag cleared.
        if(repairBonus != null)
        {
            if (repairBonus.bonusType == BonusTypes.Repair)
            {
                foreach (BaseTower tower in GameService.instance.levelManager.towers)
                {
                    if (tower.health < tower.MaxHealth && tower.state != TowerStates.Died)
                    {
                        tower.autoRepairing = repairBonus.IsCoolDownActive();
                    }
                    else if (tower.autoRepairing)
                    {
                        tower.autoRepairing = false;
                    }
                }
            }
        }
    }

    public void AddBonusIcon(ScreenBonusIcon sbi)
    {
        buttons.Add(sbi.bonusType, sbi);
    }

    /// <summary>
    /// Ends a timed bonus: removes it from the active list and puts its icon back to normal. The
    /// icon lookup expects the type to be registered.
    /// </summary>
    public void CompleteBonus(CurrentBonus bonus)
    {
        currentBonuses.Remove(bonus);
        buttons[bonus.bonusType].SwitchToNormal();
    }

    /// <summary>
    /// Cancels both click-targeting modes; Repair and Freeze have no pending state to cancel.
    /// </summary>
    private void DisableBonusSelection()
    {
        DisableBonusSelection(BonusTypes.Meteor);
        DisableBonusSelection(BonusTypes.Ressurection);
    }

    /// <summary>
    /// Only acts if the given mode is pending. It cancels that mode, stops and hides the icon's
    /// clicked particles, and removes the selection effect.
    /// </summary>
    private void DisableBonusSelection(BonusTypes type)
    {
        bool stateReset = false;
        if ((type == BonusTypes.Meteor) && (IsSquashingActive()))
        {
            stateReset = true;
            CancelSquashingBonus();
        }
        if ((type == BonusTypes.Ressurection) && (_resurectionActive))
        {
            stateReset = true;
            CancelResurection();
        }
        if (stateReset)
        {
            buttons[type].bonusClickedEffect.GetComponent<ParticleSystem>().Stop(true);
            buttons[type].bonusClickedEffect.SetActive(false);
            StopPlayingEffect();
        }
    }

    /// <summary>
    /// Returns true only when a bonus actually starts. With no items left, or when a click only
    /// cancels a pending mode, it returns false.
    /// </summary>
    public bool BonusClick(ScreenBonusIcon bonusIcon)
    {
         
        if (bonusIcon.bonusItem.count <= 0)
        {
            return false;
        }
        switch (bonusIcon.bonusItem.bonusType)
        {
            case BonusTypes.Repair:
            {
                    // Repair and Freeze share one gate: the icon must be unlocked, off cooldown
                    // and usable right now. The cooldown then starts before pending targeting
                    // modes are cancelled.
                    if (!bonusIcon.locked)
                    {

                        if (!bonusIcon.IsCoolDownActive() && bonusIcon.IsCanBeUsedInThisMoment())
                        {
                            bonusIcon.StartCooldown();
                            DisableBonusSelection();
                            StartRepairBonus();
                            return true;
                        }
                    }
                    break;
                }
            case BonusTypes.Ressurection:
                {
                    // Resurrection toggles: a second click while it waits cancels both modes.
                    // Starting it cancels only a pending Meteor.
                    if (_resurectionActive)
                    {
                        DisableBonusSelection();
                        return false;
                    }
                    DisableBonusSelection(BonusTypes.Meteor);
                    StartRessurectionBonus();
                    return true;
                }
            case BonusTypes.Freeze:
                {
                    if (!bonusIcon.locked)
                    {
                        if (!bonusIcon.IsCoolDownActive() && bonusIcon.IsCanBeUsedInThisMoment())
                        {
                            bonusIcon.StartCooldown();
                            DisableBonusSelection();
                            StartProtectiveBarrageBonus();
                            return true;
                        }
                    }
                    break;
                }
            case BonusTypes.Meteor:
                {
                    // Meteor toggles the same way. While an airstrike is in flight it is refused
                    // and falls through to false.
                    if (IsSquashingActive())
                    {
                        DisableBonusSelection();
                        return false;
                    }
                    else if (!isInAirtstriking())
                    {
                        DisableBonusSelection(BonusTypes.Ressurection);
                        StartSquashingBonus();
                        return true;
                    }
                    break;
                }
        }
        return false;
    }

    /// <summary>
    /// The same effectName resource serves every bonus type; only its layer and position follow the
    /// icon. Only direct children get the icon's layer, not deeper descendants.
    /// </summary>
    void StartPlayingEffect(BonusTypes type)
    {
        if (effect != null)
        {
            Destroy(effect);
        }
        GameObject effectresource = Resources.Load(effectName) as GameObject;
        if (effectresource != null)
        {
            effect = Instantiate(effectresource) as GameObject;
            for (int i = 0; i < effect.transform.childCount; i++)
            {
                effect.transform.GetChild(i).gameObject.layer = buttons[type].gameObject.layer;
            }
            effect.layer = buttons[type].gameObject.layer;
            effect.transform.parent = transform;
            // Parented to this controller and placed at the icon plus its selectionEffectOffset.
            effect.transform.position = buttons[type].transform.position + buttons[type].selectionEffectOffset;
        }
    }

    void StopPlayingEffect()
    {
        if (effect == null) return;
        
        Destroy(effect);
        effect = null;
    }



    /// <summary>
    /// The supply is used whether or not the descriptor is found. Healing starts only if the bought
    /// level gives a nonzero castle repair amount.
    /// </summary>
    private void StartRepairBonus()
    {
        ShopDescriptionCollection sdc = GameService.instance.shopDescriptorCollection;
        RepairingMagicDescriptor rmd = sdc.GetMagicDescriptor(BonusTypes.Repair) as RepairingMagicDescriptor;

        ProfileService profile = ProfileService.instance;
        int bonusLevel = profile.purchasesData.GetBonusItem(BonusTypes.Repair)._level;
        profile.purchasesData.UseSupply(BonusTypes.Repair);
        if (rmd != null)
        {
            if(rmd.castle_health_repair[bonusLevel] != 0)
            {
                StartCoroutine(HealingCastle(rmd.repair_time[bonusLevel], rmd.castle_health_repair[bonusLevel]));
            }
        }
        EventDispatcher.instance.FireEvent(EventTypes.MassHealButtonPressed);
    }

    /// <summary>
    /// Adds castle lives over the given time, in Play mode only, and only while lives are below
    /// 100. At most one life is added per frame.
    /// </summary>
    IEnumerator HealingCastle(float time, float healing)
    {
        float timer = 0;
        while (time > 0)
        {
            if (GameService.instance.mode == GameModes.Play)
            {
                time -= GameService.instance.timeManager.LastDeltaTime;
                if (ProfileService.instance.currentLevelData.lives < 100)
                {
                    // Accumulates fractional lives. With healing 0.05, each second adds 5 to
                    // timer, so one life is granted about every 0.2 s until time runs out.
                    timer += GameService.instance.timeManager.LastDeltaTime * 100 * healing;
                    if (timer >= 1f)
                    {
                        timer -= 1f;
                        ProfileService.instance.currentLevelData.lives += 1;
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Tower colliders stay disabled until RessurectionDownHandler or CancelResurection turns them
    /// back on. Dead towers show a grave highlight while targeting.
    /// </summary>
    private void StartRessurectionBonus()
    {
        foreach (BaseTower tower in GameService.instance.levelManager.towers)
        {
            tower.gameObject.collider.enabled = false;
            if (tower.state == TowerStates.Died)
            {
                tower.StartGraveHighlight();
            }
        }
        EventDispatcher.instance.FireEvent(EventTypes.ReanimationButtonPressed);

        StartPlayingEffect(BonusTypes.Ressurection);
        // The handler unsubscribes itself, so each activation takes a single click.
        MouseDispatcher.instance.onMouseDown += RessurectionDownHandler;
        _resurectionActive = true;
    }

    /// <summary>
    /// Sets emission to zero instead of destroying the effects, so particles already in flight
    /// finish on their own.
    /// </summary>
    public void StopFireWorksEffect()
    {
        if (fireworkEffect != null)
        {
            foreach (ParticleSystem s in fireworkEffect.particleSys)
            {
                s.emissionRate = 0;
            }
        }
        if (gloveEffect != null)
        {
            foreach (ParticleSystem s in gloveEffect.particleSys)
            {
                s.emissionRate = 0;
            }
        }
    }

    /// <summary>
    /// Replaces any earlier freeze effects with fresh ones that destroy themselves after delay,
    /// which is the freeze duration. The firework sits on the bastion at order 1000 on AirUnits,
    /// and the glove effect at the origin at order 0.
    /// </summary>
    private void PlayFireWorksEffect(float delay)
    {
        if (fireworkEffect != null)
        {
            Destroy(fireworkEffect.gameObject);
        }

        GameObject fireresource = Resources.Load(fireworkEfName) as GameObject;
        if (fireresource != null)
        {
            GameObject fireInstance = Instantiate(fireresource) as GameObject;
            fireworkEffect = fireInstance.GetComponent<EffectsController>();
            if (fireworkEffect != null)
            {
                fireworkEffect.transform.position = GameService.instance.bastion.transform.position;
                fireworkEffect.SetDeepAndLayer("AirUnits", 1000);
                // Stop and Clear before Play restart the instance from an empty state.
                fireworkEffect.Stop();
                fireworkEffect.Clear();
                fireworkEffect.Play();
                fireworkEffect.DestroyWithDelay(delay);
            }
        }

        if (gloveEffect != null)
        {
            Destroy(gloveEffect.gameObject);
        }

        GameObject glovesresource = Resources.Load(gloveEfName) as GameObject;
        if (glovesresource != null)
        {
            GameObject gloveInstance = Instantiate(glovesresource) as GameObject;
            gloveEffect = gloveInstance.GetComponent<EffectsController>();
            if (gloveEffect != null)
            {
                gloveEffect.transform.position = new Vector3(0, 0, 0);
                gloveEffect.SetDeepAndLayer("AirUnits", 0);
                gloveEffect.Stop();
                gloveEffect.Clear();
                gloveEffect.Play();
                gloveEffect.DestroyWithDelay(delay);
            }
        }
    }

    /// <summary>
    /// Freeze slows only the attackers present at this moment, each for the level's duration.
    /// slowCountDown later removes the slowed tint from whoever is present then.
    /// </summary>
    private void StartProtectiveBarrageBonus()
    {
        ProfileService.instance.purchasesData.UseSupply(BonusTypes.Freeze);
        Debug.Log("Slow started");
        ProfileService.instance.currentLevelData._isSlowOn = true;
        FreezeMagicDescriptor rmd = GameService.instance.shopDescriptorCollection.GetMagicDescriptor(BonusTypes.Freeze) as FreezeMagicDescriptor;
        int bonusLevel = ProfileService.instance.purchasesData.GetBonusItem(BonusTypes.Freeze)._level;

        PlayFireWorksEffect(rmd.time[bonusLevel]);
        StartCoroutine(slowCountDown(rmd.time[bonusLevel]));

        int attackerCount = GameService.instance.levelManager.waveManager.attackers.Count;
        for(int i = attackerCount - 1; i >= 0; i--)
        {
            EnemyUnit eu = GameService.instance.levelManager.waveManager.attackers[i];
            eu.Slow(null, rmd.slow_coefficient[bonusLevel], rmd.time[bonusLevel]);
            eu.SetColor(eu.slowedColor);
        }

        EventDispatcher.instance.FireEvent(EventTypes.FreezeButtonPressed);
        GameService.instance.soundManager.PlaySound("ras_god_loose");
    }

    public bool IsSquashingActive()
    {
        MouseDispatcher md = MouseDispatcher.instance;
        // Squashing counts as pending exactly while SquashingDownHandler is subscribed to
        // onMouseDown; no separate flag is kept.
        bool isActive = (md.onMouseDown != null) && Utils.IsDelegateSubscribed(md.onMouseDown, new Action<int, Vector3, MouseEventReceiver>(SquashingDownHandler));
        return isActive;
    }

    private void StartSquashingBonus()
    {
        StartPlayingEffect(BonusTypes.Meteor);
        MouseDispatcher md = MouseDispatcher.instance;
        // The subscription check keeps a repeated start from adding the handler twice or firing
        // the event again; the selection effect is restarted either way.
        if (!Utils.IsDelegateSubscribed(md.onMouseDown, new Action<int, Vector3, MouseEventReceiver>(SquashingDownHandler)))
        {
            md.onMouseDown += SquashingDownHandler;
            EventDispatcher.instance.FireEvent(EventTypes.BombingButtonPressed);
        }
    }

    private void CancelSquashingBonus()
    {
        Object.Destroy(effect);
        MouseDispatcher.instance.onMouseDown -= SquashingDownHandler;
        EventDispatcher.instance.FireEvent(EventTypes.BombingCanceled);
    }

    /// <summary>
    /// Handles the single targeting click of a Meteor. It ignores clicks outside Play mode and
    /// otherwise uses one supply, unsubscribes itself and schedules the strike through Update.
    /// </summary>
    void SquashingDownHandler(int Button, Vector3 position, MouseEventReceiver rec)
    {
        GameService services = GameService.instance;
        ScreenUIController screenUIController = services.screenUIController;
        if (services.mode != GameModes.Play)
            return;
        // The UI camera's world point is moved 2000 down in y, the same shift
        // RessurectionDownHandler applies.
        Vector3 worldPos = screenUIController.uiCamera.ScreenToWorldPoint(position) + new Vector3(0, -2000, 0);
        Debug.Log("Decrease number of meteors");
        requestedBombingPos = worldPos;
        plainShadowDelayRequested = true;
        if (!string.IsNullOrEmpty(airstrikeTargetingSoundName))
        {
            GameService.instance.soundManager.PlaySound(airstrikeTargetingSoundName);
        }
        ProfileService.instance.purchasesData.UseSupply(BonusTypes.Meteor);
        ScreenBonusIcon bonus = null;
        if(buttons.TryGetValue(BonusTypes.Meteor, out bonus) && bonus != null)
        {
            bonus.SwitchToNormal();
        }
        StopPlayingEffect();
        MouseDispatcher.instance.onMouseDown -= SquashingDownHandler;
        EventDispatcher.instance.FireEvent(EventTypes.BombingFire);
        // Because of the early return, only the time-scale test decides this. The play button
        // click is emulated only when the time scale is exactly 3.
        if((services.mode != GameModes.Play) || (services.mode == GameModes.Play) && services.timeManager.timeScale == 3.0f)
        {
            screenUIController.PlayButtonClick();
            screenUIController.EmulatePlayButtonClick();
        }

        if (!string.IsNullOrEmpty(airstrikeBombingSoundName))
        {
            airstrikeBombingSoundtimer = 0.01f;
        }

        // Opens the airstrike window; Update counts it up from 0.01 to past 2 seconds.
        airstrikeDurationTimer = 0.01f;
    }

    /// <summary>
    /// Handoff between SquashingDownHandler and Update: the target position and a flag asking for
    /// the coroutine chain.
    /// </summary>
    bool plainShadowDelayRequested = false;
    Vector3 requestedBombingPos = Vector3.zero;

    /// <summary>
    /// Plays the plane shadow from a fixed start point for 2 seconds. It then waits time in game
    /// time; Update passes 0, so the loop is skipped and the bomb stage starts in the same frame.
    /// </summary>
    IEnumerator PlainShadowDelay(float time, Vector3 worldPos)
    {
        GameObject shadowRes = Resources.Load(planeShadowName) as GameObject;
        if (shadowRes != null)
        {
            GameObject shadowInst = Instantiate(shadowRes) as GameObject;
            EffectsController shadowEffect = shadowInst.GetComponent<EffectsController>();
            if (shadowEffect != null)
            {
                shadowEffect.transform.position = new Vector3(-1366, 1147.44f, 0f);
                shadowEffect.SetDeepAndLayer("AirUnits", 1000);
                shadowEffect.Stop();
                shadowEffect.Clear();
                shadowEffect.Play();
                shadowEffect.DestroyWithDelay(2f);
            }
        }
        while (time > 0)
        {
            time -= GameService.instance.timeManager.LastDeltaTime;
            yield return null;
        }
        StartCoroutine(BombEffectDelay(1.5f, worldPos));
    }

    /// <summary>
    /// Shows the bomb effect offset by (-400, 800) from the target with z set to 0. Damage lands
    /// after 1.5 seconds of game time.
    /// </summary>
    IEnumerator BombEffectDelay(float time, Vector3 worldPos)
    {
        GameObject fireresource = Resources.Load(bombEffectName) as GameObject;
        if (fireresource != null)
        {
            GameObject fireInstance = Instantiate(fireresource) as GameObject;
            EffectsController bombEffect = fireInstance.GetComponent<EffectsController>();
            if (bombEffect != null)
            {
                bombEffect.transform.position = worldPos + new Vector3(-400, 800, -worldPos.z);
                bombEffect.SetDeepAndLayer("AirUnits", 1000);
                bombEffect.Stop();
                bombEffect.Clear();
                bombEffect.Play();
                bombEffect.DestroyWithDelay(3.0f);
            }
        }
        while (time > 0)
        {
            time -= GameService.instance.timeManager.LastDeltaTime;
            yield return null;
        }
        BombDealDamage(worldPos);
    }

    /// <summary>
    /// Hits every attacker inside Utils.IsInElips around the target. If the descriptor cast fails,
    /// nothing is damaged and no burning area starts.
    /// </summary>
    private void BombDealDamage(Vector3 worldPos)
    {
        GameService services = GameService.instance;

        MeteorMagicDescriptor rmd = services.shopDescriptorCollection.GetMagicDescriptor(BonusTypes.Meteor) as MeteorMagicDescriptor;
        if (rmd == null)
        {
            return;
        }

        ProfileService profileService = ProfileService.instance;
        int bonusLevel = profileService.purchasesData.GetBonusItem(BonusTypes.Meteor)._level;

        NewLevelManager levelManager = services.levelManager;
        NewWaveManager waveManager = levelManager.waveManager;
        int attackerCount = waveManager.attackers.Count;
        for(int i = attackerCount - 1; i >= 0; i--)
        {
            EnemyUnit enemy = waveManager.attackers[i];
            Vector2 vectorToEnemy = enemy.cachedTransform.position - worldPos;
            if (Utils.IsInElips(vectorToEnemy, rmd.radius[bonusLevel], 0.7f))
            {
                // A max above 0.01 picks a random fraction per enemy. For example, MaxHealth 200
                // with a range of 0.3 to 0.5 gives 60 to 100 damage; otherwise the fixed fraction
                // is used.
                if (rmd.explosion_damage_max[bonusLevel] > 0.01f)
                {
                    enemy.GetDamage(enemy.MaxHealth * UnityEngine.Random.Range(rmd.explosion_damage[bonusLevel], rmd.explosion_damage_max[bonusLevel]));
                }
                else
                {
                    enemy.GetDamage(enemy.MaxHealth * rmd.explosion_damage[bonusLevel]);
                }
            }
        }
        // A positive burning damage leaves a lingering area with the same radius at the target.
        if (rmd.burning_area_damage[bonusLevel] > 0)
        {
            StartCoroutine(BurningArea(worldPos, rmd.burning_area_damage[bonusLevel], rmd.burning_area_time[bonusLevel], rmd.radius[bonusLevel]));
        }
    }

    IEnumerator ProtectiveBarrageCoroutine(Vector3 startPos)
    {
        float time = 0;
        while (time * protectiveSpeed < protectiveRadius)
        {
            NewWaveManager waveManager = GameService.instance.levelManager.waveManager;
            int attackerCount = waveManager.attackers.Count;
            for(int i = attackerCount - 1; i >= 0; i--)
            {
                EnemyUnit eu = waveManager.attackers[i];
                if (Math.Abs(eu.cachedTransform.position.x - startPos.x) > (time * protectiveSpeed) + eu.GetSelfRadius ||
                    Math.Abs(eu.cachedTransform.position.y - startPos.y) > (time * protectiveSpeed) + eu.GetSelfRadius)
                {
                    continue;
                }
                if (Math.Sqrt(Math.Pow(eu.cachedTransform.position.x - startPos.x, 2) + Math.Pow(eu.cachedTransform.position.y - startPos.y, 2)) < (time * protectiveSpeed))
                {
                    eu.ProtectiveBarrageDamage();
                    GameService.instance.soundManager.PlaySound("destroy_unit_god_mode");
                }
            }
            time += Time.deltaTime;
            yield return null;
        }
        buttons[BonusTypes.Freeze].SwitchToNormal();
        if (GameService.instance.mode == GameModes.Play)
        {
            GameService.instance.timeManager.timeScale = prevTimeScale;
        }
    }

    /// <summary>
    /// Any click ends resurrection mode, whether or not it hits a grave. The supply is used only
    /// when a dead tower is chosen.
    /// </summary>
    private void RessurectionDownHandler(int button, Vector3 position, MouseEventReceiver rec)
    {
        GameService services = GameService.instance;
        Vector3 worldPos = services.screenUIController.uiCamera.ScreenToWorldPoint(position) + new Vector3(0, -2000, 0);
        worldPos.z = 0;
        BaseTower t = null;
        float nearestDistance = float.MaxValue;
        ZoomForCamera zfc = Camera.main.GetComponent<ZoomMechanicsSwitcher>().activeZoomMechanics;
        foreach (BaseTower tower in services.levelManager.towers)
        {
            tower.gameObject.collider.enabled = true;
            if (tower.state == TowerStates.Died)
            {
                tower.StopGraveHighlight();
                float distance = (worldPos - tower.cachedTransform.position).magnitude;
                // Picks the nearest dead tower within its box width times √2, scaled by the zoom
                // coefficient. For example, width 100 at coefficient 1 gives 141.4 units.
                float effectDiameter = tower.GetComponent<BoxCollider>().size.x * (float)Math.Sqrt(2f);
                float dpiCoefficient = zfc.GetZoomCoef();
                if (distance < effectDiameter * dpiCoefficient && distance < nearestDistance)
                {
                    nearestDistance = distance;
                    t = tower;
                }
            }
        }
        _resurectionActive = false;
        MouseDispatcher.instance.onMouseDown -= RessurectionDownHandler;
        buttons[BonusTypes.Ressurection].SwitchToNormal();
        StopPlayingEffect();
        EventDispatcher.instance.FireEvent(EventTypes.ReanimationUsed);
        if (t != null)
        {
            t.PlayResurectionEffect();
            RessurectMagicDescriptor rmd = services.shopDescriptorCollection.GetMagicDescriptor(BonusTypes.Ressurection) as RessurectMagicDescriptor;
            ProfileService profile = ProfileService.instance;
            int bonusLevel = profile.purchasesData.GetBonusItem(BonusTypes.Ressurection)._level;
            t.Ressurect(rmd.tower_health_percent[bonusLevel], rmd.immortal_time[bonusLevel]);
            if (rmd.castle_health_percent[bonusLevel] > 0)
            {
                // Adds the level's castle percent as whole lives, clamped to 100.
                profile.currentLevelData.lives += (int)rmd.castle_health_percent[bonusLevel];
                if (profile.currentLevelData.lives > 100)
                {
                    profile.currentLevelData.lives = 100;
                }
            }
            profile.purchasesData.UseSupply(BonusTypes.Ressurection);
        }
    }
    
    /// <summary>
    /// Undoes StartRessurectionBonus without using a supply or firing the reanimation event.
    /// </summary>
    private void CancelResurection()
    {
        GameService services = GameService.instance;
        foreach (BaseTower tower in services.levelManager.towers)
        {
            tower.gameObject.collider.enabled = true;
            if (tower.state == TowerStates.Died)
            {
                tower.StopGraveHighlight();
            }
        }
        MouseDispatcher.instance.onMouseDown -= RessurectionDownHandler;
        StopPlayingEffect();
        _resurectionActive = false;
    }

    /// <summary>
    /// Burns enemies inside the area each Play frame for time seconds of game time. Damage is a
    /// share of current health, not max health. With health 100, damage 0.5 and a 0.02 s frame, the
    /// enemy loses 1.
    /// </summary>
    IEnumerator BurningArea(Vector3 position, float damage, float time, float radius)
    {
        while (time > 0)
        {
            if (GameService.instance.mode == GameModes.Play)
            {
                time -= GameService.instance.timeManager.LastDeltaTime;
                int attackerCount = GameService.instance.levelManager.waveManager.attackers.Count;
                for(int i = attackerCount - 1; i >= 0; i--)
                {
                    EnemyUnit eu = GameService.instance.levelManager.waveManager.attackers[i];
                    Vector2 vectorToEnemy = eu.cachedTransform.position - position;
                    if (Utils.IsInElips(vectorToEnemy, radius, 0.7f))
                    {
                        eu.GetDamage((eu.health * damage) * GameService.instance.timeManager.LastDeltaTime);
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Removes each targeting handler only when that bonus's icon is registered and reports
    /// isGray().
    /// </summary>
    void OnDestroy()
    {
        if (buttons.ContainsKey(BonusTypes.Meteor) && buttons[BonusTypes.Meteor].isGray())
        {
            MouseDispatcher.instance.onMouseDown -= SquashingDownHandler;
        }
        if (buttons.ContainsKey(BonusTypes.Ressurection) && buttons[BonusTypes.Ressurection].isGray())
        {
            MouseDispatcher.instance.onMouseDown -= RessurectionDownHandler;
        }
    }
}
