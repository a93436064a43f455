using UnityEngine;

/// <summary>
/// A world's page of the map: its mission cards.
/// </summary>
public class WorldMapScript : MonoBehaviour
{
    public WorldTypes world;

    public void Init(WorldTypes worldType, Camera cam)
    {
        world = worldType;
        foreach (var button in GetComponentsInChildren<tk2dButton>(true))
            button.viewCamera = cam;
    }
}
