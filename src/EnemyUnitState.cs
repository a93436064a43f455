/// <summary>
/// An enemy unit's states, numbered 0 (Idle) to 5 (Lost).
/// </summary>
public enum EnemyUnitState
{
    Idle,
    Move,
    MoveAndAttack,
    Attack,
    AttackBastion,
    Lost
}
