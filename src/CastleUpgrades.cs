/// <summary>
/// The castle upgrade kinds; None comes first, so it is the enum's default value.
/// </summary>
public enum CastleUpgrades
{
    None,
    CastleDurability,
    TowersDurability,
    TowersDamage,
    TowersCost
}
