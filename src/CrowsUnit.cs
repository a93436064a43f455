/*
 * An enemy unit type that keeps EnemyUnit's setup and movement and supplies air-themed sounds and
 * effects, placing each effect object at the unit's cached position.
 */
using UnityEngine;

class CrowsUnit : EnemyUnit
{
    public CrowsUnit() : base() { }

    /// <summary>
    /// Forwards unchanged to EnemyUnit, as Move below does.
    /// </summary>
    public override void Init (SubWave subwave, EnemyType _type, BSpline _spline)
    {
        base.Init (subwave, _type, _spline);
    }

    protected override void Move() {
        base.Move();
    }

    protected override void ExplodeSound() {
        GameService.instance.soundManager.PlaySound("explode_unit_air");
    }

    protected override void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound ("unit_aircraft_engine");
    }

    protected override void ExplodeEffect() {
        GameObject go = GameService.instance.effectManager.PlayEffect("parts_fighter");
        // PlayEffect can return null, so positioning is skipped in that case; every effect here
        // gets the same -0.5 z offset.
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
        // Integer Random.Range excludes its maximum, so this yields 0 or 1, giving each explosion
        // variant even odds.
        string effectName = (Random.Range(0,2) == 0) ? "exploding_technics_1" : "exploding_technics_2";
        go = GameService.instance.effectManager.PlayEffect(effectName);
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

    protected override void HitEffect() {
        GameObject go = GameService.instance.effectManager.PlayEffect("hit_air");
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }
}
