/// <summary>
/// Counts of four consumables, stored per slot of a mission's consumablesFinishAwards list.
/// </summary>
internal class ConsumablesAwards
{
    public int medkit;
    public int resurrection;
    public int fireworks;
    public int airstrike;
}
