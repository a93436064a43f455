using UnityEngine;

/// <summary>
/// A page dot under the map's scroll panel: lit for the page shown.
/// </summary>
public class MapPoint : MonoBehaviour
{
    public GameObject activeSprite;
    public GameObject passiveSprite;

    public void Switch(bool active)
    {
        if (activeSprite != null) activeSprite.SetActive(active);
        if (passiveSprite != null) passiveSprite.SetActive(!active);
    }
}
