/*
 * Awake builds the achievement list from the prefab, and OnEnable hooks the handlers onto
 * CommonEvents. Counting events add to progress through Add, while mission and play-day events
 * raise it to a recount through Reach. Both write CurrentValue, whose setter raises
 * AchievementDone the first time a goal is reached, and this class answers that by showing the
 * notice window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The achievements (loaded from the "achievements" view as its children), their window items, and
/// their progress fed by the game's events.
/// </summary>
public class MyAchievementSystem : Common.SingletonMonoBehaviour<MyAchievementSystem>
{
    public List<MyAchievement> Achievements = new List<MyAchievement>();
    public string achievementsPrefabName = "achievements";
    public string itemPrefabName = "ui.achievement.item";

    protected override void Awake()
    {
        base.Awake();
        // Only the object that is Instance loads the prefab, so a second copy adds no duplicate
        // achievements.
        if (Instance != this)
            return;
        var go = (GameObject)Instantiate(Resources.Load(achievementsPrefabName));
        go.transform.parent = transform;
        // GetComponentsInChildren without an argument skips inactive children, so only active
        // achievement objects are listed.
        Achievements.AddRange(go.GetComponentsInChildren<MyAchievement>());
    }

    void OnEnable()
    {
        // The events are static, so OnDisable must remove exactly these handlers, or a disabled or
        // destroyed object would keep receiving them.
        CommonEvents.EnemyDeath += OnEnemyDeath;
        CommonEvents.EnemyKilledByFire += OnEnemyKilledByFire;
        CommonEvents.TowerBuy += OnTowerBuy;
        CommonEvents.TowerUpgrade += OnTowerUpgrade;
        CommonEvents.TowerRepaired += OnTowerRepaired;
        CommonEvents.SupplyUsed += OnSupplyUsed;
        CommonEvents.BuyTowerUpgrade += OnBuyTowerUpgrade;
        CommonEvents.BuyCastleUpgrade += OnBuyCastleUpgrade;
        CommonEvents.MissionCompleted += OnMissionCompleted;
        CommonEvents.PlayerPlayAgain += OnPlayerPlayAgain;
        CommonEvents.AchievementDone += OnAchievementDone;
    }

    void OnDisable()
    {
        CommonEvents.EnemyDeath -= OnEnemyDeath;
        CommonEvents.EnemyKilledByFire -= OnEnemyKilledByFire;
        CommonEvents.TowerBuy -= OnTowerBuy;
        CommonEvents.TowerUpgrade -= OnTowerUpgrade;
        CommonEvents.TowerRepaired -= OnTowerRepaired;
        CommonEvents.SupplyUsed -= OnSupplyUsed;
        CommonEvents.BuyTowerUpgrade -= OnBuyTowerUpgrade;
        CommonEvents.BuyCastleUpgrade -= OnBuyCastleUpgrade;
        CommonEvents.MissionCompleted -= OnMissionCompleted;
        CommonEvents.PlayerPlayAgain -= OnPlayerPlayAgain;
        CommonEvents.AchievementDone -= OnAchievementDone;
    }

    public MyAchievement GetAchievement(AchievementTypes type)
    {
        // Returns null when no achievement has that type, which Add and Reach check for.
        return Achievements.FirstOrDefault(a => a.Type == type);
    }

    public List<MyAchievement> GetUncollectedAchievements()
    {
        return Achievements.Where(a => a.CanGetReward).ToList();
    }

    /// <summary>
    /// An item for the achievements window, named after the achievement, as its claim button is.
    /// </summary>
    public AchievementWindowItem CreateItem(AchievementTypes type)
    {
        var item = ((GameObject)Instantiate(Resources.Load(itemPrefabName))).GetComponent<AchievementWindowItem>();
        item.name = type.ToString();
        item.getButton.name = "Get" + type;
        item.Init(GetAchievement(type));
        return item;
    }

    void Add(int amount, params AchievementTypes[] types)
    {
        // Each listed type advances separately: one enemy death adds 1 to both KillEnemies and
        // KillManyEnemies.
        foreach (var type in types)
        {
            var ach = GetAchievement(type);
            if (ach != null)
                ach.CurrentValue += amount;
        }
    }

    void Reach(int value, AchievementTypes type)
    {
        var ach = GetAchievement(type);
        // Progress only rises: with current progress 5, a value of 3 leaves 5 and a value of 7
        // sets 7.
        if (ach != null && value > ach.CurrentValue)
            ach.CurrentValue = value;
    }

    void OnEnemyDeath()
    {
        Add(1, AchievementTypes.KillEnemies, AchievementTypes.KillManyEnemies);
    }

    void OnEnemyKilledByFire(EnemyUnit unit)
    {
        Add(1, AchievementTypes.BurnEnemies);
    }

    void OnTowerBuy(BaseTower tower, bool isRebuild)
    {
        // Rebuilding a tower does not count as building one.
        if (!isRebuild)
            Add(1, AchievementTypes.BuildTowers);
    }

    void OnTowerUpgrade(BaseTower tower)
    {
        Add(1, AchievementTypes.UpgradeTowers);
    }

    void OnTowerRepaired(BaseTower tower)
    {
        Add(1, AchievementTypes.RepairTowers);
    }

    void OnSupplyUsed(BonusTypes type)
    {
        Add(1, AchievementTypes.UseSupplies);
    }

    void OnBuyTowerUpgrade(UpgradeDescriptor descriptor)
    {
        // Tower and castle upgrades bought in the shop feed the same counter.
        Add(1, AchievementTypes.BuyShopUpgrades);
    }

    void OnBuyCastleUpgrade(CastleDescriptor descriptor)
    {
        Add(1, AchievementTypes.BuyShopUpgrades);
    }

    void OnMissionCompleted(CurrentLevelData data)
    {
        // Counts over the whole profile instead of adding one, so replaying a won mission adds
        // nothing: three missions with medals, one of them gold, give 3 and 1. This mission counts
        // only if the profile was updated before this handler ran.
        var missions = ProfileService.instance.MissionsData.Values;
        Reach(missions.Count(m => m.levelResult != LevelResult.None), AchievementTypes.WinMissions);
        Reach(missions.Count(m => m.levelResult == LevelResult.Gold), AchievementTypes.WinGoldMedals);
    }

    void OnPlayerPlayAgain(int daysInARow)
    {
        // Days in a row are reached as a level, not added up as a sum.
        Reach(daysInARow, AchievementTypes.PlayDaysInARow);
    }

    /// <summary>
    /// A reached goal opens its notice, or is queued in the notice window already open.
    /// </summary>
    void OnAchievementDone(AchievementTypes type)
    {
        // When the notice window is not open, it is opened first; either way it is given this
        // achievement.
        var window = WindowManager.instance.GetWindowController(WindowTypes.GetAchievementWindow);
        if (window == null || !window.IsOpened)
            window = WindowManager.instance.OpenWindow(WindowTypes.GetAchievementWindow);
        (window.mainWindowScript as GetAchievementWindow).Init(GetAchievement(type));
    }
}
