namespace ZenmeTec
{
    /// <summary>
    /// Card brand numbers EftPayFactoUSAProcess writes to response.CardBrand (the
    /// LanvaliaEftCardBrand values). A gift card has no LanvaliaEftCardBrand entry; GC takes the
    /// SmartCardCharge number, the prepaid-card brand.
    /// </summary>
    public enum CardType
    {
        Unknown = 0,
        Visa = 1,
        MasterCard = 2,
        Debit = 3,
        Amex = 4,
        Discover = 10,
        GC = 97
    }
}
