/*
 * Lists English host response texts for a card protocol as string constants, plus CREDIT and
 * DEBIT. FirstDataFrancais declares the same names in the same order, so a class can be chosen by
 * language while member names stay fixed.
 */
namespace ZenmeTec
{
    public static class FirstDataEnglish
    {
        // TEXT Common Messages
        public const string TXT_CREDIT = "CREDIT";
        public const string TXT_DEBIT = "DEBIT";

        #region Section for Common Host Response Messages
        // TEXT Common Host Response Messages
        public const string TXT_TRANSACTION_APPROVED = "TRANSACTION APPROVED";
        public const string TXT_REFERRED_TO_CARD_ISSUER = "REFERRED TO CARD ISSUER";
        public const string TXT_INVALID_MESSAGE_TYPE = "INVALID MESSAGE TYPE";
        public const string TXT_INVALID_AMOUNT = "INVALID AMOUNT";
        public const string TXT_INVALID_CARD_NUMBER = "INVALID CARD NUMBER";
        public const string TXT_MISC_DATA_ERROR = "MISCELLANEOUS DATA ERROR";
        public const string TXT_INVALID_TERMINAL_ID = "INVALID TERMINAL ID";
        public const string TXT_MISC_FORMAT_ERROR = "MISCELLANEOUS FORMAT ERROR";
        public const string TXT_DECLINED = "DECLINED";
        public const string TXT_EXPIRED_CARD = "EXPIRED CARD";
        public const string TXT_INCORRECT_PIN = "INCORRECT PIN";
        public const string TXT_INVALID_TRANSACTION = "INVALID TRANSACTION";
        public const string TXT_INVALID_PRODUCT_CODE = "INVALID PRODUCT CODE";
        public const string TXT_RECONCILE_ERROR = "RECONCILE ERROR";
        /// <summary>
        /// Hyphenated as TIME-OUT, so it is not equal to MSG_TIMEOUT in GeneralEnglish.
        /// </summary>
        public const string TXT_TIMEOUT = "TIME-OUT";
        public const string TXT_INIT_REQUIRED = "INITIALIZATION REQUIRED";
        public const string TXT_DUPLICATE_TRANSMISSION = "DUPLICATE TRANSMISSION";
        public const string TXT_MISC_PROCESSING_ERROR = "MISCELLANEOUS PROCESSING ERROR";
        public const string TXT_NO_TRANSACTION_TO_RELOAD = "NO TRANSACTION TO RELOAD";
        public const string TXT_TRANSACTION_CANCELLED = "TRANSACTION CANCELLED";
        public const string TXT_MAC_FAILURE = "MAC FAILURE";
        public const string TXT_TRANSACTION_NOT_APPROVED = "TRANSACTION NOT APPROVED";
        #endregion
    }
}
