/// <summary>
/// Three health package kinds; None comes first, so it is the enum's default value.
/// </summary>
public enum BuyHealthPackages
{
    None,
    HealthPackage1,
    HealthPackage2,
    HealthPackage3
}
