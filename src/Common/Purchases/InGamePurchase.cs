/*
 * Serializable record of one in-app purchase: its name, shown and fallback prices, store SKU
 * setting and consumable flag.
 */
namespace Common.Purchases
{
    [System.Serializable]
    public class InGamePurchase
    {
        public PurchaseNames Name;
        public string Price;
        public string DefaultPrice;
        public Setting StoreSku;
        public bool IsConsumable = true;
    }
}
