/// <summary>
/// Something the shop sells: a tower upgrade, a castle upgrade or a bonus pack.
/// </summary>
public interface IShopDescriptor
{
}
