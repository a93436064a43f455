/*
 * An enemy unit type with soldier-themed sounds and effects; it overrides neither Init nor Move,
 * so both come wholly from EnemyUnit.
 */
using UnityEngine;

class DogwalkerUnit : EnemyUnit
{
    public DogwalkerUnit () : base () { }

    protected override void ExplodeSound() {
        // Each explosion plays two sounds back to back, with no random choice.
        GameService.instance.soundManager.PlaySound("explode_unit_soldier");
        GameService.instance.soundManager.PlaySound("explode_unit_soldier_bonus0");
    }

    protected override void ExplodeEffect() {
        // Both effects are fixed, and each is null-checked and shifted half a unit along negative
        // z from the unit's cached position.
        GameObject go = GameService.instance.effectManager.PlayEffect("parts_soldier");
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
        go = GameService.instance.effectManager.PlayEffect("exploding_soldier");
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }

    protected override void PlayEngineSound()
    {
        GameService.instance.soundManager.PlaySound ("unit_soldier_step");
    }

    protected override void HitEffect() {
        GameObject go = GameService.instance.effectManager.PlayEffect("hit_soldier");
        if (go != null) {
            go.transform.position = cachedTransform.position + new Vector3(0, 0, -0.5f);
        }
    }
}
