/// <summary>
/// A bonus as the shop sells it (XML/bonuses): unlocked after minLevels won missions, sold in packs
/// of count for price stars or additCount for additPrice, or unlocked early for unlockPrice gold with
/// unlockBonus of it. name and description are language keys.
/// </summary>
public class BonusDescriptor : IShopDescriptor
{
    public BonusTypes type;
    public int minLevels;
    public string name;
    public string description;
    public int price;
    public int count;
    public int additPrice;
    public int additCount;
    public int unlockPrice;
    public int unlockBonus;
}
