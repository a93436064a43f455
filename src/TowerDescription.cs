using UnityEngine;

/// <summary>
/// The panel that describes the tower a buy button previews, placed beside the button.
/// </summary>
public class TowerDescription : MonoBehaviour
{
    public tk2dTextMesh title;
    public tk2dTextMesh description;

    public void Align(Vector3 position, Vector3 size)
    {
        transform.position = new Vector3(position.x, position.y + size.y, transform.position.z);
    }

    public void SetIcons(GameObject tower)
    {
        var baseTower = tower.GetComponent<BaseTower>();
        if (baseTower == null || baseTower.descriptor == null)
            return;
        if (title != null)
            title.text = LanguageDispatcher.instance.GetString(baseTower.descriptor.name);
        if (description != null)
            description.text = LanguageDispatcher.instance.GetString(baseTower.descriptor.description);
    }
}
