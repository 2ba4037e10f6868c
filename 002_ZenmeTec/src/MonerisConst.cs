/*
 * Shared protocol settings: timeouts, retry and length limits, request command names, language
 * codes and two-letter option codes. Each value is a public const, so it is copied into calling
 * assemblies at compile time, and changing one means rebuilding those callers too.
 */
namespace ZenmeTec
{
    public static class MonerisConst
    {
        /// <summary>
        /// No unit is declared on these timeouts, so check the code that reads them before mixing
        /// one with another.
        /// </summary>
        public const int MONERIS_SPSI_COM_CONTINUATION_TIMEOUT = 500;
        public const int MONERIS_SPSI_COM_TIMEOUT = 30;
        public const int MONERIS_SPSI_ACK_TIMEOUT = 5;
        public const int MONERIS_SPSI_PACKET_TMO = 5;
        public const int MONERIS_SPSI_MAX_RETRIES = 3;
        public const int MONERIS_SPSI_MAC_PACKET_LEN = 1024;
        public const int MONERIS_SPSI_POS_RESPONSE_TMO = 20;
        public const int MONERIS_STARTPOS_OF_MSG = 2;
        public const int MONERIS_BINRANGE_LENGTH = 11;
        public const char MONERIS_LOWPREFIX_CHAR = '0';
        public const char MONERIS_HIGHPREFIX_CHAR = '9';
        /// <summary>
        /// Evaluates to 180000, which is three minutes if read as milliseconds.
        /// </summary>
        public const int MONERIS_TIMEOUT = 3 * (60 * 1000);

        public const string MONERIS_GET_ALL_TABLES = "getTables";
        public const string MONERIS_GET_SPECIFIC_TABLE = "getTable";
        public const string MONERIS_APPLY_PAYMENT = "applyPayment";

        public const string MONERIS_ENGLISH = "EN";
        public const string MONERIS_FRANCAIS = "FR";

        public const string MONERIS_TRANSACTION_DECLINED = "9999";
        public const string MONERIS_CONFIG_CODE = "C000466EMV";

        public const string TIP_ENABLED = "TH";
        public const string TIP_DOLLARS_ONLY = "TB";
        public const string TIP_DISABLED = "TF";

        public const string CASHBACK_ENABLED = "HE";
        public const string CASHBACK_DISABLED = "CD";


        /// <summary>
        /// Begins with a slash, so it is a path meant to be appended to a base address.
        /// </summary>
        public const string MONERIS_FETCH_BIN_RANGE = "/partners/binRanges";

        public const int MONERIS_SSL_INDICATOR = 1;
    }
}
