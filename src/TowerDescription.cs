using UnityEngine;

/// <summary>
/// The panel that describes the tower a buy button previews, placed above the buttons' block: its
/// name, its description and the icons of the enemies it is good against (one per EnemyGroups2,
/// in that order, and one each for flying and walking enemies).
/// </summary>
public class TowerDescription : MonoBehaviour
{
    public tk2dTextMesh title;
    public tk2dTextMesh description;
    public GameObject[] enemyIcons;
    public GameObject flyIcon;
    public GameObject landIcon;

    public void Align(Vector3 position, Vector3 size)
    {
        transform.position = new Vector3(position.x, position.y + size.y, transform.position.z);
    }

    public void SetIcons(GameObject tower)
    {
        var baseTower = tower.GetComponent<BaseTower>();
        title.text = LanguageDispatcher.instance.GetString(baseTower.descriptor.name);
        description.text = LanguageDispatcher.instance.GetString(baseTower.descriptor.description);
        for (int i = 0; i < enemyIcons.Length; i++)
            enemyIcons[i].SetActive(baseTower.EnemyEfficiency.Contains((EnemyGroups2)i));
        flyIcon.SetActive(baseTower.EffectiveFlyTargets);
        landIcon.SetActive(baseTower.EffectiveLandTargets);
    }
}
