/// <summary>
/// Ten enemy groups, numbered 0 to 9 in declared order.
/// </summary>
public enum EnemyGroups2
{
    Zombie,
    Dogwalker,
    Dog,
    Demoman,
    Toxic,
    Hulk,
    Phoenix,
    Crows,
    Wings,
    Flyingfat
}
