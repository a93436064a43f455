/// <summary>
/// A mission's medal, from none (not won) up to gold.
/// </summary>
public enum LevelResult
{
    None,
    Bronze,
    Silver,
    Gold
}
