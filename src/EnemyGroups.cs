/// <summary>
/// Three enemy groups, numbered 0 to 2 in declared order.
/// </summary>
public enum EnemyGroups
{
    Infantry,
    Machine,
    Aero
}
