/// <summary>
/// Four supply package kinds; None comes first, so it is the enum's default value.
/// </summary>
public enum BuySupplyPackages
{
    None,
    SupplyPackage1,
    SupplyPackage2,
    SupplyPackage3,
    SupplyPackage4
}
