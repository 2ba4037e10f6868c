namespace ZenmeTec
{
    /// <summary>
    /// Receipt language numbers as the terminals count them (0 English, 1 French).
    /// </summary>
    public enum MerchantReceiptLanguage
    {
        MerchReceiptENG = 0,
        MerchReceiptFR = 1
    }
}
