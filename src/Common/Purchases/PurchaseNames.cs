namespace Common.Purchases
{
    /// <summary>
    /// The store's products: the gold packs of the bank and the special offers' packs.
    /// </summary>
    public enum PurchaseNames
    {
        Unknown,
        CoinsPack1,
        CoinsPack2,
        CoinsPack3,
        CoinsPack4,
        CoinsPack5,
        BeginnersPack,
        SurvivorsPack,
        DefendersPack,
        LeadersPack,
        CommandersPack,
        SaviorsPack,
        ReturnersPack
    }
}
