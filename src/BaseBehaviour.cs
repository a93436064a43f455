using UnityEngine;

/// <summary>
/// Base of most of the game's behaviours: caches the transform and the collider on first use, so
/// subclasses keep their own Awake and Update.
/// </summary>
public class BaseBehaviour : MonoBehaviour
{
    private Transform _cachedTransform;
    private Collider _cachedCollider;

    public Transform cachedTransform
    {
        get { return _cachedTransform ?? (_cachedTransform = transform); }
    }

    public Collider cachedCollider
    {
        get { return _cachedCollider ?? (_cachedCollider = collider); }
    }
}
