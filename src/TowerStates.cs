/// <summary>
/// The three states a tower can be in: Buy, Live, Died.
/// </summary>
public enum TowerStates
{
    Buy,
    Live,
    Died
}
