/*
 * A tower's projectile. Init copies bullet stats from an UpgradeDescriptor, measures the distance
 * to the target's pivot, turns the bullet toward it and starts the looped flying effect. Update
 * moves it forward by speed times game delta until that distance is used up, turning toward the
 * target as it goes. On arrival it deals damage in one of three ways: a cone from the tower, an
 * area around the target, or the target alone through DamageTarget with optional splash. Then it
 * hands itself back through ReturnBullet. Damage dealt adds experience to the tower. A bullet
 * disabled after flying may leave a burning puddle.
 */
using UnityEngine;
using P31RestKit;
using System.Collections.Generic;

internal class TowerBullet : BaseBehaviour {
    public float coneSize;
    private float damageCoef = 1f;
    private Vector3 correctPos;
    public float damage;
    public float distance;
    public float enemyDistanceThresholt = 1f;
    public bool fireBullet;
    public AttackEffect flyingEffect;
    private float fullDistance;
    public EnemyUnit goal;
    public GameObject hitEffectPrefab;
    public bool isFireThrower;
    public AttackEffect landingEffect;
    public AttackEffectPrecreated landingEffectPre;
    public float range;
    /// <summary>
    /// Direction to the target on the previous frame and on this one; their dot product shows the
    /// bullet has passed the target.
    /// </summary>
    private Vector3 prevDirection = Vector3.zero;
    private Vector3 currentDirection = Vector3.zero;
    public float speed;
    public float splashRadius;
    public tk2dSprite sprite;
    public BaseTower tower;
    private BaseTower towerScript;

    public GameObject landedEffectPrefab;

    /// <summary>
    /// if target is not null, then play sound
    /// </summary>
    public string destroySoundName;

    private bool targetWasDamaged;
    /// <summary>
    /// Set on any step that does not finish the flight; gates the puddle in OnDisable.
    /// </summary>
    private bool wasFlying;

    /// <summary>
    /// Shared by every bullet; each direct burning and each puddle takes the next number.
    /// </summary>
    public static int burningId = 0;

    public void Init(BaseTower _tower, EnemyUnit _goal, UpgradeDescriptor descr) {
        goal = _goal;
        tower = _tower;

        damage = descr.bulletPower;
        speed = descr.bulletSpeed;
        range = descr.bulletRange;
        splashRadius = descr.bulletSplashRadius;
        coneSize = descr.coneSize;

        correctPos = new Vector3(
                               Random.Range(-_goal.GetSelfRadius / 2.0f, _goal.GetSelfRadius / 2.0f),
                               Random.Range(-_goal.GetSelfRadius / 2.0f, _goal.GetSelfRadius / 2.0f),
                               0);
        Vector3 endPos = goal.GetPivot();
        Vector3 curpos = cachedTransform.position;
        // Planar distance less the renderer's half width, so the flight ends when the bullet's
        // front reaches the pivot; e.g. 5 units and extents 0.25 give 4.75.
        distance = (float)System.Math.Sqrt(System.Math.Pow((endPos.x - curpos.x), 2) +
            System.Math.Pow(endPos.y - curpos.y, 2)) - renderer.bounds.extents.x;
        fullDistance = distance;
        float angle = (float)(System.Math.Atan((endPos.y - curpos.y) / (endPos.x - curpos.x)) * 180 / System.Math.PI);
        if (endPos.x < curpos.x) {
            angle += 180;
        }

        Quaternion quat = cachedTransform.rotation;
        quat.eulerAngles = new Vector3(0, 0, angle);
        cachedTransform.rotation = quat;

            CastleDescriptor cd = ProfileService.instance.purchasesData.GetBoughtCastleDescriptor(CastleUpgrades.TowersDamage);
            // The castle upgrade value is a percent; e.g. 20 gives 1.2, and without the upgrade
            // the coefficient stays 1.
            damageCoef = cd != null ? 1.0f + cd.value / 100.0f : 1.0f;

        if (flyingEffect != null) {
            // Looped effects never come back on their own, so effects from an earlier flight are
            // taken back before the new loop starts.
            flyingEffect.ReturnEffectsToPool();
            // The flying effect's offset index is (angle + 180) / 45; e.g. angle 45 gives index 5.
            flyingEffect.PlayEffectLooped((int)angle + 180, _goal.cachedTransform);
        }
        towerScript = tower.GetComponent<BaseTower>();

        // Per-flight state is reset here because Init starts every flight.
        wasFlying = false;
        currentDirection = Vector3.zero;

        targetWasDamaged = false;
    }

    /// <summary>
    /// First rolls the instant kill. A kill deals damage equal to the target's health, grants
    /// experience and returns before splash, effects and sound. Otherwise the target and splashed
    /// enemies each take damage and may be slowed, weakened or set burning, and then the landing
    /// effects, sound and hit effect play.
    /// </summary>
    private void DamageTarget() {
        if (goal == null) {
            if(Common.SingletonMonoBehaviour<Common.BuildVersions>.Instance.IsDebug)
                Debug.LogError("bullet target is null");
            return;
        }

        targetWasDamaged = true;

        UpgradeDescriptor descr = tower.descriptor;

        if (descr.killingProbability > 0) {
            System.Random rnd = new System.Random();
            if (rnd.NextDouble() < descr.killingProbability) {
                // Experience
                float percentCorrection = 1f;

                var activeAction = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
                // An active "Experience" action raises the experience multiplier by its percent
                // parameter; e.g. "25" gives 1.25.
                if (activeAction != null && activeAction.TypeName == "Experience") {
                    var parameter = activeAction.parameters.Find(p => p.Param == "percent");
                    if (parameter != null)
                        percentCorrection += Assets.Scripts.Common.NumbersParser.ParseFloat(parameter.Value) * 0.01f;
                }

                float expirence = goal.GetDamage(goal.health) / descr.expCoefficient;
                tower.experience += expirence * percentCorrection;

                return;
            }
        }

        List<EnemyUnit> enemies = new List<EnemyUnit>();
        enemies.Add(goal);
        // Splash reach is splashRadius plus each enemy's own radius. Lost enemies are skipped, and
        // the goal is excluded because it is already first in the list.
        if (splashRadius > 0.01f)
            foreach (EnemyUnit e in GameService.instance.levelManager.waveManager.attackers) {
                if (e.state == EnemyUnitState.Lost)
                    continue;
                Vector3 pos = e.cachedTransform.position - goal.cachedTransform.position;
                float calcRad = splashRadius + e.GetSelfRadius;
                if (e != goal && Utils.IsInElips(pos, calcRad, 0.7f)) {
                    enemies.Add(e);
                }
            }
        foreach (EnemyUnit e in enemies) {
            // The type coefficient times the castle coefficient; each enemy rolls its own critical
            // hit below.
            float hitCoef = descr.GetHitCoefficient(e.descriptor.type) * damageCoef;
            float hitDamage = damage;
            if (descr.criticalStrikeProbability > 0) {
                if (Random.value < descr.criticalStrikeProbability) {
                    // Only this enemy's hit is multiplied; the other enemies of the splash roll
                    // their own critical hit.
                    hitDamage *= descr.criticalStrikeMultiplier;
                }
            }

            // Experience
            float percentCorrection = 1f;

            var activeAction = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
            if (activeAction != null && activeAction.TypeName == "Experience") {
                var parameter = activeAction.parameters.Find(p => p.Param == "percent");
                if (parameter != null)
                    percentCorrection += Assets.Scripts.Common.NumbersParser.ParseFloat(parameter.Value) * 0.01f;
            }

            float damageTarget = e.GetDamage(hitDamage * hitCoef);
            // Experience is the damage actually dealt divided by expCoefficient, times the
            // multiplier; e.g. 40 dealt, coefficient 10 and 1.25 give 5.
            float expirence = damageTarget / descr.expCoefficient;
            tower.experience += expirence * percentCorrection;

            
            if (descr.GetSlowFlag(e.descriptor.type) > 0.0) {
                // A probability of exactly 1 skips the roll.
                if (descr.slow_probability == 1.0f) {
                    e.Slow(tower, descr.slow, descr.slowTime);
                } else {
                    if (Random.value < descr.slow_probability) {
                        e.Slow(tower, descr.slow, descr.slowTime);
                    }
                }
            }
            if (descr.defense != 0) {
                e.Defense(tower, descr.defense, descr.defenseTime);
            }
            // Bullets with a puddle prefab set no burning here; OnDisable leaves a puddle for them
            // instead.
            if (descr.burnDamagePerSecond != 0 && landedEffectPrefab == null) {
                e.Burning(tower, descr.burnDamagePerSecond, descr.burningTime, burningId++);
            }
        }

        if (landingEffect != null) {
            landingEffect.PlayEffectFree();
        }
        if (landingEffectPre != null) {
            landingEffectPre.PlayEffectFree();
        }
        if (!string.IsNullOrEmpty(destroySoundName)) {
            GameService.instance.soundManager.PlaySound(destroySoundName);
        }
        if (hitEffectPrefab != null) {
            TimeManager tm = GameService.instance.timeManager;
            // At good fps the hit effect always spawns; otherwise it spawns for 3 of the 10 values
            // of Random.Range(0, 10), unless fps is low, when it never spawns.
            if (tm.IsGoodFps || (!tm.IsLowFps && Random.Range(0, 10) < 3)) {
                GameObject go = GameObject.Instantiate(hitEffectPrefab) as GameObject;
                if (go != null) {
                    Transform effectTransform = go.transform;
                    effectTransform.localScale = hitEffectPrefab.transform.localScale;
                    effectTransform.position = goal.cachedTransform.position;
                    go.SetActive(true);
                    go.particleSystem.Play(true);
                    // Each hit effect is a fresh instance, destroyed after 3 s.
                    Destroy(go, 3.0f);
                    var effCon = go.GetComponent<EffectsController>();
                    if (effCon != null) {
                        effCon.SetDeepAndLayer("AirUnits", 400);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The puddle keeps the prefab's z and takes the bullet's x and y. It receives the firing tower
    /// and a new burning id.
    /// </summary>
    private void TryPourBurningPuddle() {
        if (landedEffectPrefab != null) {
            GameObject go = GameObject.Instantiate(landedEffectPrefab) as GameObject;
            if (go != null) {
                Vector3 position = go.transform.position;
                position.x = transform.position.x;
                position.y = transform.position.y;
                go.transform.position = position;

                go.transform.localScale = landedEffectPrefab.transform.localScale;

                go.SetActive(true);
                go.GetComponent<EffectsController>().SetDeepAndLayer("AirUnitsShadow", 10);
                go.GetComponent<BurningPuddle>().tower = tower;
                go.GetComponent<BurningPuddle>().burningId = burningId++;
            }
        }
    }

    private void Update() {
        if (GameService.instance.mode != GameModes.Play)
            return;

        // With its tower gone the bullet cannot be returned, so it destroys itself.
        if (tower == null) {
            Destroy(gameObject);
            return;
        }
        if (distance > 0) {
            float step = speed * GameService.GameDeltaTime();

            // The last step is clamped to land exactly; e.g. 0.3 left and a step of 0.5 moves 0.3
            // and ends the flight.
            if (distance < step) {
                step = distance;
                distance = 0;
            } else {
                distance -= step;

                wasFlying = true;
            }

            // Both checks treat a destroyed target as missing, and the bullet then keeps its
            // heading. Distance is never re-measured, so the bullet covers only the distance found
            // in Init while it turns to follow.
            if (goal != null && !goal.Equals(null)) {
                prevDirection = currentDirection;
                float angle = (float)(System.Math.Atan((goal.GetPivot().y - cachedTransform.position.y) / (goal.GetPivot().x - cachedTransform.position.x)) * 180 / System.Math.PI);
                if (goal.GetPivot().x < cachedTransform.position.x) {
                    angle += 180;
                }
                Quaternion quat = cachedTransform.rotation;
                quat.eulerAngles = new Vector3(0, 0, angle);
                cachedTransform.rotation = quat;

                currentDirection = goal.GetPivot() - cachedTransform.position;
                // A negative dot product means the target's direction reversed between the two
                // samples (taken on the previous frame and on this one). The bullet is treated as
                // arrived so it does not chase the target back and forth.
                float scalarMult = Vector3.Dot(prevDirection.normalized, currentDirection.normalized);
                // A negative dot product means the target's direction reversed between the two
                // samples (taken on the previous frame and on this one). The bullet is treated as arrived so
                // it does not chase the target back and forth.
                if (scalarMult < 0) {
                    distance = 0;
                }

            }

            // Moves along local x, which the rotation above points at the target.
            cachedTransform.Translate(step, 0, 0);
        } else {
            UpgradeDescriptor descr = tower.descriptor;
            if (coneSize > 0.0f) { // cone type (flamethrower)
                Vector3 pos = tower.cachedTransform.position;
                float maxDist = descr.attackRadius;
                Vector3 dir = (goal != null) ? goal.cachedTransform.position - pos : cachedTransform.position - pos;
                // The cone starts at the tower, reaches attackRadius and points at the target, or
                // at the bullet when there is none; coneSize is in degrees, e.g. 60 becomes about
                // 1.047 radians.
                List<EnemyUnit> enemiesIn = GameService.instance.levelManager.GetEnemiesInCone(pos, maxDist, dir, coneSize * Mathf.PI / 180.0f);
                foreach (EnemyUnit enemy in enemiesIn) {
                    if (enemy == goal) {
                        DamageTarget();
                        // The kill-by-fire event fires only for fire bullets, and only when the
                        // hit left the enemy Lost.
                        if (fireBullet && enemy.state == EnemyUnitState.Lost) {
                            CommonEvents.EnemyKilledByFire.Invoke(enemy);
                        }
                    } else {
                        // Other enemies in the cone take the plain damage times their coefficient,
                        // with no critical roll, slow or burning.
                        float hitCoef = descr.GetHitCoefficient(enemy.descriptor.type) * damageCoef;

                        // Experience
                        float percentCorrection = 1f;

                        var activeAction = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
                        if (activeAction != null && activeAction.TypeName == "Experience") {
                            var parameter = activeAction.parameters.Find(p => p.Param == "percent");
                            if (parameter != null)
                                percentCorrection += Assets.Scripts.Common.NumbersParser.ParseFloat(parameter.Value) * 0.01f;
                        }

                        float damageTarget = enemy.GetDamage(damage * hitCoef);
                        float expirence = damageTarget / descr.expCoefficient;
                        tower.experience += expirence * percentCorrection;

                        if (fireBullet && enemy.state == EnemyUnitState.Lost) {
                            CommonEvents.EnemyKilledByFire.Invoke(enemy);
                        }
                    }
                }
            } else if (range > 0.0f) {
                Vector3 pos = goal != null ? goal.cachedTransform.position : cachedTransform.position;
                bool damagedGoal = false;
                // The area is centred on the target, or on the bullet without one, and reaches
                // range plus enemyDistanceThresholt.
                List<EnemyUnit> enemies = GameService.instance.levelManager.GetEnemiesInElips(pos, range + enemyDistanceThresholt);
                foreach (EnemyUnit e in enemies) {
                    if (e == goal) {
                        DamageTarget();
                        damagedGoal = true;
                    } else {
                        Vector2 posDelta = pos - e.cachedTransform.position;
                        float calcRad = range + e.GetSelfRadius;

                        // Damage falls off with distance; e.g. range 2, enemy radius 0.5 and
                        // distance 1 give 1 - 1 / 2.5 = 0.6.
                        float relPos = 1.0f - posDelta.magnitude / calcRad;

                        float hitCoef = descr.GetHitCoefficient(e.descriptor.type) * damageCoef;

                        // Experience
                        float percentCorrection = 1f;

                        var activeAction = Common.SingletonMonoBehaviour<RemoteActionsReceiver>.Instance.ActiveAction;
                        if (activeAction != null && activeAction.TypeName == "Experience") {
                            var parameter = activeAction.parameters.Find(p => p.Param == "percent");
                            if (parameter != null)
                                percentCorrection += Assets.Scripts.Common.NumbersParser.ParseFloat(parameter.Value) * 0.01f;
                        }

                        float damageTarget = e.GetDamage(damage * relPos * hitCoef);
                        float expirence = damageTarget / descr.expCoefficient;
                        tower.experience += expirence * percentCorrection;

                        // A fire bullet gives an enemy a fire effect only when it has none, placed
                        // slightly in front of it on z.
                        if (fireBullet && e.fire == null) {
                            e.fire = GameService.instance.effectManager.PlayEffect("enemy_in_fire");
                            e.fire.transform.position = e.cachedTransform.position + new Vector3(0, 0, -0.5f);
                        }
                    }
                }
                // When the target was outside the area, DamageTarget did not run, so the
                // precreated landing effect plays here.
                if (!damagedGoal && landingEffectPre != null) {
                    landingEffectPre.PlayEffectFree();
                }
            } else if (goal != null) {
                DamageTarget();
            }
            // Only a bullet that has a tower script is handed back; ReturnBullet gets the whole
            // game object.
            if (towerScript != null) {
                if (landingEffectPre != null) {
                    landingEffectPre.PlayEffectFree();
                }

                towerScript.ReturnBullet(gameObject);
            }
        }
    }

    /// <summary>
    /// A bullet disabled after at least one step mid-flight pours a puddle where it is. One that
    /// never moved leaves none, and Init clears the flag for the next flight.
    /// </summary>
    private void OnDisable() {
        if (wasFlying) {
            TryPourBurningPuddle();
        }
    }
}
