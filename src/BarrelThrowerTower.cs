/*
 * A tower whose shot lags its attack animation. Shoot records the target, starts a timer and
 * replays a separate thrower animation. Update fires the base shot at the recorded target once the
 * timer, advanced at game speed, passes shootDelay. The thrower object stays hidden until
 * showTower, copies the tower's Attack state, turns toward the target and moves to an offset
 * chosen by direction. Death hides it and cancels a pending shot. Ressurect shows it again, idle.
 */
using System;
using UnityEngine;

public class BarrelThrowerTower : BaseTower {
    private EnemyUnit _cashedEu;
    public IsometricAnimation throwerAnimation;
    /// <summary>
    /// Negative means no shot is pending; a positive value is the game time elapsed since Shoot.
    /// </summary>
    private float _shootDelayTimer = -1.0f;
    public float shootDelay = 0.5f;

    public Vector3[] throwerAnimOffset = new Vector3[8];

    public override void Awake() {
        base.Awake();
        if (throwerAnimation != null) {
            throwerAnimation.gameObject.SetActive(false);
        }
    }

    public override void showTower() {
        base.showTower();
        if (throwerAnimation != null) {
            throwerAnimation.gameObject.SetActive(true);
        }
    }

    public override void Update() {
        base.Update();
        if (GameService.instance.mode == GameModes.Play
            && state == TowerStates.Live
            && _animation.State == IsometricAnimation.StateType.Attack
            && throwerAnimation != null) {

            throwerAnimation.State = _animation.State;
        }

        // The timer grows by real delta times timeScale; e.g. shootDelay 0.5 at timeScale 2 fires
        // after about 0.25 s of real time.
        if (_shootDelayTimer > 0.0f) {
            _shootDelayTimer += UnityEngine.Time.deltaTime * GameService.instance.timeManager.timeScale;
            if (_shootDelayTimer > shootDelay) {
                _shootDelayTimer = -1.0f;
                base.Shoot(_cashedEu);
            }
        }

    }

    public override void RotateToAttackObj(EnemyUnit eu) {
        base.RotateToAttackObj(eu);
        if (throwerAnimation == null) {
            return;
        }

        Vector3 targetPos = eu.cachedTransform.position;
        Vector3 curpos = cachedTransform.position;
        // Atan covers only -90..90 degrees, so 180 is added when the target lies to the left; e.g.
        // a target up and to the left at (-1, 1) gives -45 + 180 = 135.
        float angle = (float)(System.Math.Atan((targetPos.y - curpos.y) / (targetPos.x - curpos.x)) * 180 / System.Math.PI);
        if (curpos.x > targetPos.x) {
            angle += 180;
        }
        throwerAnimation.Angle = (int) angle;
        // Offsets follow the base animation's direction in 45-degree steps; only indexes 0 to 7
        // have entries.
        int offsetNum = _animation._dirrectiton / 45;
        if (offsetNum < 8) {
            throwerAnimation.transform.localPosition = throwerAnimOffset[offsetNum];
        }
    }
    protected override void Shoot(EnemyUnit eu) {
        _cashedEu = eu;
        // 0.01 rather than 0 so Update's greater-than-zero test already counts the shot as
        // pending.
        _shootDelayTimer = 0.01f;
        if (throwerAnimation == null) {
            // If no thrower animation is assigned, a child named "BarelThrower" is looked up on
            // the first shot.
            Transform t = transform.FindChild("BarelThrower");
            if (t != null) {
                throwerAnimation = t.gameObject.GetComponent<IsometricAnimation>();
            }
        }
        if (throwerAnimation != null) {
            throwerAnimation.Replay();
        }
    }

    public override void Death() {
        base.Death();
        _shootDelayTimer = -1.0f;
        if (throwerAnimation != null) {
            throwerAnimation.State = IsometricAnimation.StateType.Lost;
            throwerAnimation.gameObject.SetActive(false);
        }
    }

    public override void Ressurect(float percentage, float immortalityTime) {
        base.Ressurect(percentage, immortalityTime);
        if (throwerAnimation != null) {
            throwerAnimation.gameObject.SetActive(true);
            throwerAnimation.State = IsometricAnimation.StateType.Idle;
        }
    }
}
