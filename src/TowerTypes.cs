/// <summary>
/// The tower families: riflemen, flamethrowers, snipers (the cannon) and rocketmen (anti-air).
/// </summary>
public enum TowerTypes
{
    Shooter,
    Flamethrower,
    Sniper,
    Rocketman
}
