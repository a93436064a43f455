/// <summary>
/// Six money package kinds; None comes first, so it is the enum's default value.
/// </summary>
public enum BuyMoneyPackages
{
    None,
    MoneyPackage1,
    MoneyPackage2,
    MoneyPackage3,
    MoneyPackage4,
    MoneyPackage5,
    MoneyPackage6
}
