/// <summary>
/// Upgrade levels; each value is its number, as the shop counts them.
/// </summary>
public enum UpgradeLevels
{
    Level_1 = 1,
    Level_2 = 2,
    Level_3 = 3,
    Level_4 = 4,
    Level_5 = 5
}
