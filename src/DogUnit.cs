/*
 * An enemy unit type with ground-themed explosion and hit effects and soldier step sounds, reusing
 * EnemyUnit's setup unchanged.
 */
using UnityEngine;

class DogUnit : EnemyUnit
{
    public DogUnit () : base () { }

    /// <summary>
    /// Adds nothing to EnemyUnit's Init, and unlike CrowsUnit this class does not override Move at
    /// all.
    /// </summary>
    public override void Init (SubWave subwave, EnemyType _type, BSpline _spline)
    {
        base.Init (subwave, _type, _spline);
    }

    protected override void ExplodeSound() {
        GameService.instance.soundManager.PlaySound("explode_unit_ground");
    }

    protected override void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound ("unit_soldier_step");
    }

    protected override void ExplodeEffect() {
        // Plays a debris effect first, then one of two explosion variants; each result is
        // null-checked before use because PlayEffect can return null.
        GameObject go = GameService.instance.effectManager.PlayEffect("parts_tank_light");
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
        // Same even pick as the air unit: Random.Range(0,2) returns 0 or 1.
        string effectName = (Random.Range(0,2) == 0) ? "exploding_technics_1" : "exploding_technics_2";
        go = GameService.instance.effectManager.PlayEffect(effectName);
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

    protected override void HitEffect() {
        GameObject go = GameService.instance.effectManager.PlayEffect("hit_ground");
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }
}
