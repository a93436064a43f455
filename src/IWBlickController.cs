using UnityEngine;

/// <summary>
/// Makes the sprite on its object pulse between its own colour and intensity times brighter, once
/// per period (real time, so it goes on in pauses); the colour comes back when it is disabled.
/// </summary>
public class IWBlickController : MonoBehaviour
{
    public const float DefaultIntensity = 1.5f;
    public const float DefaultPeriod = 1f;

    public float intensity = DefaultIntensity;
    public float period = DefaultPeriod;

    private tk2dBaseSprite sprite;
    private Color baseColor;

    void OnEnable()
    {
        sprite = GetComponent<tk2dBaseSprite>();
        if (sprite != null)
            baseColor = sprite.color;
    }

    void Update()
    {
        if (sprite == null)
            return;
        float k = 1f + (intensity - 1f) * (0.5f + 0.5f * Mathf.Sin(2f * Mathf.PI * Time.realtimeSinceStartup / period));
        sprite.color = new Color(baseColor.r * k, baseColor.g * k, baseColor.b * k, baseColor.a);
    }

    void OnDisable()
    {
        if (sprite != null)
            sprite.color = baseColor;
    }
}
