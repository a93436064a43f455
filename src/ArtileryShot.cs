/*
 * Moves a shell in a straight line at a constant speed toward a destination, scaled by the game's
 * own delta time. On arrival it damages every enemy in an elliptical radius and plays an
 * explosion. Once the particles stop, it destroys itself.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ArtileryShot : MonoBehaviour
{
    public float Power = 300;
    public float Speed = 300;
    public float Radius = 100;

    public Vector2 Destination
    {
        get
        {
            return _destination;
        }
        // Direction and distance are measured from the object's position at the moment of
        // assignment, so it must be placed before Destination is set. The setter uses transform
        // rather than the cached _transform, which is null until Start runs.
        set
        {
            _destination = value;

            Vector2 _currentPosition = transform.position;
            var vectorToTarget = _destination - _currentPosition;
            _distanceToTarget = vectorToTarget.magnitude;
            _normalizedVectorToTarget = (_destination - _currentPosition).normalized;
            TargerObject.transform.position = _destination;
        }
    }
    
    private Transform _transform;

    public GameObject TargerObject;
    public GameObject FlyObject;
    public ParticleSystem Explosion;

    private Vector2 _destination;
    private Vector3 _normalizedVectorToTarget;
    private float _distanceToTarget;


    // Use this for initialization
    void Start()
	{
        _transform = transform;

        Explosion.Stop();
	}

    // Update is called once per frame
    void Update()
    {
        // Remaining distance drives the flight; it is zero until Destination is set and is never
        // reset, so the shot explodes only once. For example, Speed 300 with a game delta of 0.02
        // gives 6 units per frame, so a distance of 100 takes 17 frames.
        if (_distanceToTarget > 0)
        {
            var offset = GameService.GameDeltaTime() * Speed;
            _transform.position += _normalizedVectorToTarget * offset;
            _distanceToTarget -= offset;
            FlyObject.transform.position = _transform.position;

            if (_distanceToTarget <= 0)
            {
                Explode();
            }
        }
    }

    public void Explode()
    {
        // Every enemy returned inside Radius takes the full Power, with no falloff by distance.
        var enemies = GameService.instance.levelManager.GetEnemiesInElips(transform.position, Radius);

        foreach (var enemy in enemies)
        {
            enemy.GetDamage(Power);
        }

        Explosion.transform.position = _transform.position;
        Explosion.Play();

        Destroy(FlyObject);
        Destroy(TargerObject);

        // The root object has to outlive the explosion, so its destruction is deferred to the
        // coroutine.
        StartCoroutine(WaitForEndOfExplosion());
    }

    private IEnumerator WaitForEndOfExplosion()
    {
        // Waits at least one frame before polling isPlaying.
        yield return null;

        while (Explosion.isPlaying)
        {
            yield return null;
        }

        Destroy(gameObject);
    }
}
