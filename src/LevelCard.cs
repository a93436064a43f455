using UnityEngine;

/// <summary>
/// A mission's card on a world page of the map.
/// </summary>
public class LevelCard : MonoBehaviour
{
    public string MissionName;

    public void Click()
    {
        GameService.instance.mainWorkflow.ToLevel(MissionName);
    }
}
