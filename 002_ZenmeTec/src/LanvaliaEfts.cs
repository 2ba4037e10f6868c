namespace ZenmeTec
{
    /// <summary>
    /// The older names NativeMethods dispatches on. The acquirer numbers are LanvaliaEftAcquirer's.
    /// </summary>
    public enum LanvaliaEftsAcquirerIDType
    {
        GlobalPaymentsUK = 1,
        Givex = 1000,
        Ackroo = 1002,
        DataCandyGiftCard = 1003,
        AnyCardGiftCard = 1005,
        FreebeesLegacyGiftCard = 1006,
        WinWin = 1999,
        DataCandyLoyalty = 2001,
        Connectngo = 2002,
        SeeMyAppsLoyalty = 2003,
        SpendgoLoyalty = 2004,
        AntavoSoldezoLoyalty = 2005,
        FreebeesLegacyLoyalty = 2006,
        AckrooLoyalty = 2999,
        VelCloudCoupons = 3000
    }

    public enum LanvaliaWayloyBackendType
    {
        AntavoSoldezo = 2005
    }

    public enum VelCloudBackendType
    {
        Coupon = 3000
    }

    /// <summary>
    /// Terminal models as the dispatcher names them. 8, 9 and 16 are the numbers
    /// EftMonerisCANProcess tests (LanvaliaEftDeviceModel: iPP320 = 9, P400 Pospad = 16), 14 is
    /// the P400 Cloud; the others take numbers of their own after LanvaliaEftDeviceModel's.
    /// </summary>
    public enum LanvaliaEftsDeviceModelsType
    {
        DXprod_8000_series = 8,
        Ingenico_iPP320 = 9,
        MonerisCloud = 14,
        M400Pospad = 16,
        DXprod_9000_series = 17,
        VP5300 = 18,
        VerifoneE285 = 19,
        Verifone_P400 = 20,
        Verifone_P630 = 21
    }

    /// <summary>
    /// The terminals' own order (as Language_Moneris): English = 0. The POS sends French = 0
    /// (LanvaliaEftCardLanguage), which the dispatcher swaps before using this enum.
    /// </summary>
    public enum LanvaliaEftsDisplayLanguagesType
    {
        English = 0,
        French = 1
    }
}
