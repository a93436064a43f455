using UnityEngine;

/// <summary>
/// The project's own helpers for tk2d sprites and buttons: alpha, and the pulsing glow (an
/// IWBlickController on the object) that draws the player's eye.
/// </summary>
public static class tk2dSpriteExtends
{
    public static void SetAlpha(this tk2dBaseSprite sprite, float alpha)
    {
        var color = sprite.color;
        color.a = alpha;
        sprite.color = color;
    }

    public static void Light(this tk2dBaseSprite sprite, float intensity, float period)
    {
        var blick = sprite.GetComponent<IWBlickController>() ?? sprite.gameObject.AddComponent<IWBlickController>();
        blick.intensity = intensity;
        blick.period = period;
        blick.enabled = true;
    }

    public static void StopLight(this tk2dBaseSprite sprite)
    {
        var blick = sprite.GetComponent<IWBlickController>();
        if (blick != null)
            blick.enabled = false;
    }

    public static void Blick(this tk2dButton button)
    {
        var sprite = button.GetComponent<tk2dBaseSprite>();
        if (sprite != null)
            sprite.Light(IWBlickController.DefaultIntensity, IWBlickController.DefaultPeriod);
    }

    public static void Blick(this tk2dBaseSprite sprite)
    {
        sprite.Light(IWBlickController.DefaultIntensity, IWBlickController.DefaultPeriod);
    }
}
