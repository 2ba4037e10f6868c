namespace ZenmeTec
{
    /// <summary>
    /// Card brand numbers EftMonerisCloudCANProcess writes to response.CardBrand (the
    /// LanvaliaEftCardBrand values; Interac is the debit brand).
    /// </summary>
    public enum CustomerCardType
    {
        Unknown = 0,
        Visa = 1,
        MasterCard = 2,
        Interac = 3,
        AmericanExpress = 4,
        Discover = 10
    }
}
