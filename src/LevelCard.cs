using UnityEngine;

/// <summary>
/// A mission's card on a world page of the map: tappable once the mission is opened, showing a
/// star per medal level won (bronze 1 to gold 3). A tap starts the mission.
/// </summary>
public class LevelCard : MonoBehaviour
{
    public string MissionName;
    public GameObject lockedSprite;
    public tk2dTextMesh medal;

    void OnEnable()
    {
        LevelData data;
        bool opened = ProfileService.instance.MissionsData.TryGetValue(MissionName, out data) && data.opened;
        collider.enabled = opened;
        lockedSprite.SetActive(!opened);
        medal.text = opened ? new string('*', (int)data.levelResult) : string.Empty;
    }

    public void Click()
    {
        GameService.instance.mainWorkflow.ToLevel(MissionName);
    }
}
