/*
 * Plain data for one special offer, read by SpecialOffer to fill its texts, grant rewards and
 * match purchases.
 */
using Common.Purchases;

class SpecialOfferDescriptor
{
	public SpecialOfferType type;

	// Data description
	public int durationsInHours;

	public int gold;
	public int mcoins;
	
	public int medkits;
	public int resurrections;
	public int fireworks;
	public int airstrikes;
	
	public int economyPercent;
	
	public PurchaseNames packageName;
	public string title;
}
