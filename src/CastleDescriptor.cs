/// <summary>
/// One level of a castle upgrade (XML/castle): its prices in stars and gold, and its value, a
/// percentage. name and description are language keys; previous is the level before it.
/// </summary>
public class CastleDescriptor : IShopDescriptor
{
    public CastleUpgrades type;
    public UpgradeLevels level;
    public CastleDescriptor previous;
    public string name;
    public string description;
    public int starsPrice;
    public int goldPrice;
    public int value;
}
