/// <summary>
/// The achievements; their goals and rewards are in the "achievements" view, their progress in the
/// profile. The window lists them in this order.
/// </summary>
public enum AchievementTypes
{
    WatchCredits,
    KillEnemies,
    KillManyEnemies,
    BurnEnemies,
    BuildTowers,
    UpgradeTowers,
    RepairTowers,
    UseSupplies,
    BuyShopUpgrades,
    WinMissions,
    WinGoldMedals,
    PlayDaysInARow
}
