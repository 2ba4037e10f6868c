namespace ZenmeTec
{
    /// <summary>
    /// request.TransactionType numbers as EftHeartlandUSAProcess (LanvaliaEft* names) and
    /// EftNuveiCANProcess (CardConnect-style names) name them; the values are the
    /// LanvaliaEftTypeTransaction wire values the twin EftCardConnectUSAProcess tests as literals.
    /// </summary>
    public enum LanvaliaEftTransactionType
    {
        LanvaliaEftPurchase = 1,
        LanvaliaEftRefund = 2,
        LanvaliaEftPreAuth = 5,
        LanvaliaEftForceEntry = 6,
        LanvaliaEftSettlement = 13,
        LanvaliaEftResetAdmin = 18,
        LanvaliaEftVoid = 24,
        LanvaliaEftVerifyCard = 38,

        Sale = 1,
        Read = 2,
        PreAuthorization = 5,
        Capture = 6,
        Pos_Module_Close_Batch = 13,
        Pos_Module_Ping = 19,
        Void = 24
    }
}
