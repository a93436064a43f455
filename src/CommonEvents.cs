/*
 * Public static delegate fields, not events, so any code can raise them directly, and assigning
 * with = instead of += replaces every handler, including the starting no-op. In the code shown,
 * MyAchievementSystem adds its handlers in OnEnable and removes them in OnDisable.
 */
using System;

/// <summary>
/// Game-wide notifications as static delegates that start as no-ops: any code may add a handler or
/// raise one.
/// </summary>
internal static class CommonEvents
{
    /// <summary>
    /// Named delegate types that each take one int; only the four fields below use them.
    /// </summary>
    public delegate void BaseHealthChangedDelegate(int lives);
    public delegate void GameMoneyChangedDelegate(int money);
    public delegate void StarsMoneyChangedDelegate(int stars);
    public delegate void GoldMoneyChangedDelegate(int gold);

    /// <summary>
    /// Starting with an empty anonymous method keeps the field non-null, so raising it needs no
    /// null check even after every added handler has been removed with -=.
    /// </summary>
    public static BaseHealthChangedDelegate BaseHealthChanged = delegate { };
    public static GameMoneyChangedDelegate GameMoneyChanged = delegate { };
    public static StarsMoneyChangedDelegate StarsMoneyChanged = delegate { };
    public static GoldMoneyChangedDelegate GoldMoneyChanged = delegate { };

    public static Action<float> MusicVolumeChanged = delegate { };
    public static Action<float> SoundVolumeChanged = delegate { };
    public static Action<WindowTypes> WindowOpened = delegate { };
    public static Action<WindowTypes> WindowClosed = delegate { };
    public static Action GamePaused = delegate { };
    public static Action GameUnpaused = delegate { };
    public static Action OnProfileLoaded = delegate { };
    /// <summary>
    /// MyAchievementSystem reads the int as the number of days played in a row.
    /// </summary>
    public static Action<int> PlayerPlayAgain = delegate { };
    public static Action<CurrentLevelData> MissionStarted = delegate { };
    public static Action<CurrentLevelData> MissionLost = delegate { };
    public static Action<CurrentLevelData> MissionCompleted = delegate { };
    public static Action<int> WaveStarted = delegate { };
    public static Action EnemyDeath = delegate { };
    public static Action<EnemyUnit> EnemyKilledByFire = delegate { };
    /// <summary>
    /// MyAchievementSystem reads the bool as a rebuild and does not count such purchases.
    /// </summary>
    public static Action<BaseTower, bool> TowerBuy = delegate { };
    public static Action<BaseTower> TowerUpgrade = delegate { };
    public static Action<BaseTower> TowerRepaired = delegate { };
    public static Action<int> TowerDestroyed = delegate { };
    public static Action<UpgradeDescriptor> BuyTowerUpgrade = delegate { };
    public static Action<CastleDescriptor> BuyCastleUpgrade = delegate { };
    public static Action<BonusTypes> SupplyUsed = delegate { };
    public static Action<AchievementTypes> AchievementDone = delegate { };
}
