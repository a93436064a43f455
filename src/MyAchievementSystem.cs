using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The achievements and their window items.
/// </summary>
public class MyAchievementSystem : Common.SingletonMonoBehaviour<MyAchievementSystem>
{
    public List<MyAchievement> Achievements = new List<MyAchievement>();
    public string itemPrefabName = "ui.achievement.item";

    public MyAchievement GetAchievement(AchievementTypes type)
    {
        return Achievements.FirstOrDefault(a => a.Type == type);
    }

    public List<MyAchievement> GetUncollectedAchievements()
    {
        return Achievements.Where(a => a.CanGetReward).ToList();
    }

    public AchievementWindowItem CreateItem(AchievementTypes type)
    {
        var item = ((GameObject)Instantiate(Resources.Load(itemPrefabName))).GetComponent<AchievementWindowItem>();
        item.Init(GetAchievement(type));
        return item;
    }
}
