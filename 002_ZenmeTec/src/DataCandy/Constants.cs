namespace ZenmeTec.DataCandy
{
    /// <summary>
    /// POS language codes, compared with the int request.Language.
    /// </summary>
    public static class ConstLanguage
    {
        public const int FRENCH = 0;
        public const int ENGLISH = 1;
    }

    /// <summary>
    /// Gift-card POS transaction types, the same numbers as LanvaliaEftTypeTransaction.
    /// </summary>
    public static class ConstFunctions
    {
        public const int FG_EFT_TERMINAL_CONFIG = 32;
        public const int FG_EFT_REDEMPTION = 33;
        public const int FG_EFT_BALANCE = 34;
        public const int FG_EFT_CACel_REDEMPTION = 35;
        public const int FG_EFT_INCREMENT = 39;
        public const int FG_EFT_EMPTY_A_CARD = 43;
        public const int FG_EFT_ACTIVATION = 47;
        public const int FG_EFT_REFUND = 48;
        public const int FG_EFT_CAncel_ACTIVATION = 67;
        public const int FG_EFT_CAncel_INCREMENT = 68;
        public const int FG_EFT_CAncel_REFUND = 69;
        public const int FG_EFT_PCAncel_REDEMPTION = 70;
        public const int FG_EFT_PCAncel_INCREMENT = 71;
    }

    public enum eLanguage
    {
        FRENCH = 0,
        ENGLISH = 1
    }

    /// <summary>
    /// Profile search keys, as LanvaliaSearchType: card id, phone, e-mail.
    /// </summary>
    public enum eSearchType
    {
        CID = 1,
        PHN = 2,
        EML = 3
    }

    /// <summary>
    /// As LanvaliaEftDiscountType.
    /// </summary>
    public enum eDiscountType
    {
        PERCENT = 1,
        AMOUNT = 2,
        CODE = 3
    }

    /// <summary>
    /// Loyalty POS transaction types (LanvaliaEftTypeTransaction numbers). The last three are
    /// never sent by the POS and only need values of their own.
    /// </summary>
    public enum eTransaction
    {
        EFT_SEARCH_PROFILE = 41,
        EFT_VALIDATE_MERCHANT = 50,
        EFT_LOY_CONFIG = 51,
        EFT_CARD_INFO = 52,
        EFT_CREATE_PROFILE = 53,
        EFT_LOY_ACCUMULATION = 55,
        EFT_BALANCE = 56,
        EFT_COMPLETE_CANCEL = 57,
        EFT_ACCUMULATION_CANCEL = 58,
        EFT_DISCOUNT_PROMOTIONS = 59,
        EFT_LOY_REDEMPTION = 60,
        EFT_REWARD_REDEMPTION = 62,
        EFT_CREATE_VIRTUAL_CARD = 65,
        EFT_REDEMPTION_CANCEL = 66,
        EFT_CREATE_ELOYALTY_HEADER = 1001,
        EFT_COMPLETE_CANCEL_SALE = 1002,
        EFT_QUERY_REWARD_DETAIL = 1003
    }
}
