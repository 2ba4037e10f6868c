/*
 * Defines the vocabulary for the SeeMyApps service: fixed settings, request type codes, element
 * names for request and response bodies, and a numeric error code table. Every string and int here
 * is const, and C# copies const values into each compiled caller. A change here therefore reaches
 * code in another assembly only after that assembly is rebuilt.
 */
namespace ZenmeTec
{
    /// <summary>
    /// A static class of constants only, with no state or methods. Names beginning SMA_TAG_REQ_
    /// hold request element names, SMA_TAG_RESP_ holds response element names, and SMA_VALUE_ holds
    /// literal values.
    /// </summary>
    public static class SeeMyAppsConst
    {
        /// <summary>
        /// A plain int whose type carries no unit, so any change to 10000 must keep the scale that
        /// its users expect.
        /// </summary>
        public const int SMA_TIMEOUT = 10000;
        /// <summary>
        /// The integer receipt size; the request element that names it, receiptSize, is defined
        /// separately in SMA_TAG_REQ_RECEIPTSIZE.
        /// </summary>
        public const int SMA_RECEIPT_SIZE = 24;
        /// <summary>
        /// Two-letter language codes; only English and French are defined, and the namespace
        /// likewise holds one English and one French label class.
        /// </summary>
        public const string SMA_ENGLISH = "en";
        public const string SMA_FRENCH = "fr";
        /// <summary>
        /// The version is kept as text, so "1.00" and "1.0" count as different values in any string
        /// comparison.
        /// </summary>
        public const string SMA_VERSION = "1.00";
        public const string SMA_HARDWARE = "C";

        public const string SMA_SEEMYAPPS = "SEEMYAPPS";
        /// <summary>
        /// SMA_NEWLINE is one carriage return and line feed. SMA_NEWLINES is two such pairs, four
        /// characters in all, which leaves one blank line between blocks of text.
        /// </summary>
        public const string SMA_NEWLINE = "\r\n";
        public const string SMA_NEWLINES = "\r\n\r\n";

        /// <summary>
        /// Only 1 and 2 are named as withdraw modes. The element name giftWithdrawMode is in
        /// SMA_TAG_RESP_GIFTWITHDRAWMODE, and the error table has
        /// EEC_REQUEST_GIFT_WITHDRAW_MODE_INVALID at 256.
        /// </summary>
        public const int SMA_WITHDRAW_MODE_REQUESTED = 1;
        public const int SMA_WITHDRAW_MODE_REMAINING = 2;

        /// <summary>
        /// Request type codes share the TT_ prefix. The three here cover activation, options and
        /// balance inquiry; the next block covers gift, reward and void operations.
        /// </summary>
        public const string SMA_ACTIVATION = "TT_INIT";
        public const string SMA_OPTIONS = "TT_FETCHTO";
        public const string SMA_BALANCE = "TT_BALINQ";

        public const string SMA_LOAD = "TT_GCLOAD";
        public const string SMA_WITHDRAW = "TT_GCWITH";
        public const string SMA_REFUND = "TT_GCWREF";
        /// <summary>
        /// SMA_VOID and SMA_VOIDING hold the same text, TT_VOID. A switch on the string cannot use
        /// both as separate case labels, because duplicate constant labels do not compile, and
        /// either name matches the same value.
        /// </summary>
        public const string SMA_VOID = "TT_VOID";
        public const string SMA_REDEEM = "TT_REDEEM";
        public const string SMA_REWARD = "TT_REWARD";
        public const string SMA_VOIDING = "TT_VOID";
        public const string SMA_REDREF = "TT_REDREF";


        /// <summary>
        /// Element names that are neither request nor response fields: sma, version and terminalId.
        /// </summary>
        public const string SMA_TAG_SMA = "sma";
        public const string SMA_TAG_VERSION = "version";
        public const string SMA_TAG_TERMINALID = "terminalId";

        public const string SMA_TAG_REQUEST = "request";
        public const string SMA_TAG_REQ_LANG = "lang";
        public const string SMA_TAG_REQ_TYPE = "type";
        public const string SMA_TAG_REQ_RECEIPTSIZE = "receiptSize";
        public const string SMA_TAG_REQ_ISBEFORETAXES = "isBeforeTaxes";
        public const string SMA_TAG_REQ_AMOUNTBEFORETAXES = "amountBeforeTaxes";
        public const string SMA_TAG_REQ_AMOUNTAFTERTAXES = "amountAfterTaxes";
        public const string SMA_TAG_REQ_ORIGINALPAYMENTAMOUNT = "originalPaymentAmount";
        public const string SMA_TAG_REQ_HARDWARETYPE = "hardwareType";
        public const string SMA_TAG_REQ_HARDWAREINFO = "hardwareInfo";
        public const string SMA_TAG_REQ_TRANSNUMBER = "transNumber";
        public const string SMA_TAG_REQ_CAPREDEEMAMOUNT = "capRedeemAmount";

        /// <summary>
        /// items and item are the plural and singular element names; upc, qty, unitPrice and price
        /// are the field names for each item.
        /// </summary>
        public const string SMA_TAG_REQ_ITEMS = "items";
        public const string SMA_TAG_REQ_ITEM = "item";
        public const string SMA_TAG_REQ_ITEM_UPC = "upc";
        public const string SMA_TAG_REQ_ITEM_QTY = "qty";
        public const string SMA_TAG_REQ_ITEM_UNITPRICE = "unitPrice";
        public const string SMA_TAG_REQ_ITEM_PRICE = "price";

        /// <summary>
        /// Flags are written as the text "1" or "0", not as true or false.
        /// </summary>
        public const string SMA_VALUE_REQ_TRUE = "1";
        public const string SMA_VALUE_REQ_FALSE = "0";

        public const string SMA_TAG_RESPONSE = "response";
        public const string SMA_TAG_RESP_ERRORCODE = "errorCode";
        public const string SMA_TAG_RESP_ERROMESSAGE = "errorMessage";
        public const string SMA_TAG_RESP_TRANSACTIOID = "transactionId";
        public const string SMA_TAG_RESP_CONSTRANSNUMBER = "consTransNumber";

        /// <summary>
        /// The loyalty point fields: the balance and its value, the balances before and after,
        /// points earned and redeemed, and the refunded counterparts of earned points and redeem
        /// gains.
        /// </summary>
        public const string SMA_TAG_RESP_POINTSBALANCE = "pointsBalance";
        public const string SMA_TAG_RESP_POINTSBALANCEVALUE = "pointsBalanceValue";
        public const string SMA_TAG_RESP_EARNEDPOINTS = "earnedPoints";
        public const string SMA_TAG_RESP_POINTSREDEEMED = "pointsRedeemed";
        public const string SMA_TAG_RESP_POINTSBALANCEBEFORE = "pointsBalanceBefore";
        public const string SMA_TAG_RESP_POINTSBALANCEAFTER = "pointsBalanceAfter";
        public const string SMA_TAG_RESP_AMOUNTGAINEDFROMREDEEM  = "amountGainedFromRedeem";
        public const string SMA_TAG_RESP_REFUNDEDEARNEDPOINTS = "refundedEarnedPoints";
        public const string SMA_TAG_RESP_REFUNDEDAMOUNTGAINEDFROMREDEEM = "refundedAmountGainedFromRedeem";

        /// <summary>
        /// The constant name includes GIFT, but the value is just cashierId, so searching the text
        /// for a gift prefix will not find it.
        /// </summary>
        public const string SMA_TAG_RESP_GIFTCASHIERID  = "cashierId";
        public const string SMA_TAG_RESP_GIFTBALANCE = "giftBalance";
        public const string SMA_TAG_RESP_GIFTBALANCEAFTER = "giftBalanceAfter";
        public const string SMA_TAG_RESP_AMOUNT = "amount";
        public const string SMA_TAG_RESP_GIFTWITHDRAWMODE = "giftWithdrawMode";

        /// <summary>
        /// The single response element name for receipt text.
        /// </summary>
        public const string SMA_TAG_RESP_RECEIPT = "receipt";

        // make sure the terminal id is json compatible so don't have space
        public const string SMA_VEL_TAG_TERMINALID = "TerminalId";
    }

    /// <summary>
    /// Error codes are grouped in numeric blocks whose members share a name prefix, such as 2000 to
    /// 2006 for EEC_INIT_ and 3500 to 3510 for void checks. The declaration order does not follow
    /// the numbers.
    /// </summary>
    public enum SeeMyApps_ErrorCodes
    {
        /// <summary>
        /// EEC_NONE at 0 is the enum's default value, so an uninitialised field of this type reads
        /// as no error.
        /// </summary>
        EEC_NONE = 0,
        EEC_INGENICO_SERVER_CLOSING = 1,
        EEC_TRANSACTION_OBSOLETE = 2,
        EEC_UNKKNOWN_OR_OBSOLETE_VERSION_SUPPLIED = 3,
        EEC_DB_COULD_NOT_CONNECT = 1000,
        EEC_DB_FAILED_TO_SAVE_TRANSACTION = 1001,
        EEC_CRYPTO_HW_INFO_FAILED = 1200,
        EEC_CRYPTO_NIP_FAILED = 1201,
        /// <summary>
        /// 100 to 102 are declared after 1201, which shows that position in the list has no effect
        /// on the value.
        /// </summary>
        EEC_XML_INVALID = 100,
        EEC_XML_INVALID_ROOT_NODE = 101,
        EEC_XML_MISSING_REQUEST_TYPE = 102,
        EEC_REQUEST_UNKNOWN_TRANS_TYPE = 200,
        EEC_REQUEST_HARDWARE_MISSING = 201,
        EEC_REQUEST_HARDWARE_UNKNOWN_TYPE = 202,
        EEC_REQUEST_HARDWARE_INVALID = 203,
        EEC_REQUEST_HARDWARE_NOT_FOUND = 204,
        EEC_REQUEST_CARD_NOT_PART_OF_SYSTEM = 3000,
        EEC_REQUEST_CARD_EXPIRED = 3001,
        EEC_REQUEST_CARD_IS_NOT_ALLOWED_SUBPROGRAM = 3002,
        EEC_REQUEST_CARD_NOT_PART_OF_PROGRAM = 3003,
        EEC_COULD_NOT_FIND_TRANSACTION_IN_SESSION = 3500,
        EEC_CANNOT_VOID_THIS_TYPE_OF_TRANSACTION = 3501,
        EEC_REQUEST_VOID_TRANS_NUMBER_INVALID = 3502,
        EEC_VOID_MUST_BE_FROM_SAME_TERMINAL_ID = 3503,
        EEC_NOT_VOIDABLE_STATUS = 3504,
        EEC_TRANSACTION_ALREADY_VOIDED = 3505,
        EEC_FAILED_TO_VOID_TRANSACTION = 3506,
        EEC_VOID_NOT_THE_SAME_ACCOUNT = 3507,
        EEC_VOID_NOT_ENOUGH_BALANCE_TO_REVERSE_TRANSACTION = 3508,
        EEC_CANNOT_VOID_A_TRANS_WITH_GOOD_REDEEMED = 3509,
        EEC_REQUEST_VOID_TRANS_NUMBER_MISSING = 3510,
        /// <summary>
        /// 205 to 207 continue the block that starts at 200, even though they appear after the 3500
        /// group.
        /// </summary>
        EEC_REQUEST_TERMINAL_MISSING = 205,
        EEC_REQUEST_TERMINAL_NOT_FOUND = 206,
        EEC_REQUEST_TERMINAL_INVALID = 207,
        EEC_TERMINAL_INACTIVE = 2101,
        EEC_TERMINAL_TERMINATED = 2102,
        EEC_TERMINAL_INVALID_STATE = 2103,
        EEC_TERMINAL_FAILED_TO_GET_COMPLETE_LEVEL = 2104,
        EEC_REQUEST_INITKEY_MISSING = 208,
        EEC_REQUEST_INITKEY_INVALID = 209,
        EEC_REQUEST_COMES_FROM_MISSING = 210,
        EEC_REQUEST_COMES_FROM_UNKNOWN = 211,
        EEC_REQUEST_EMP_NIP_MISSING = 212,
        EEC_REQUEST_EMP_NIP_INVALID = 213,
        EEC_REQUEST_EMP_NIP_INCORRECT = 214,
        EEC_REQUEST_EMP_NUMBER_MISSING = 215,
        EEC_REQUEST_EMP_NUMBER_INVALID = 216,
        EEC_REQUEST_EMP_NUMBER_NOT_FOUND = 217,
        EEC_REQUEST_SALES_REP_NIP_INVALID = 218,
        EEC_REQUEST_SALES_REP_NIP_INCORRECT = 219,
        EEC_REQUEST_SALES_REP_NUMBER_INVALID = 220,
        EEC_REQUEST_SALES_REP_NUMBER_NOT_FOUND = 221,
        EEC_REQUEST_AMT_BEFORE_TAXES_MISSING = 222,
        EEC_REQUEST_AMT_BEFORE_TAXES_INVALID = 223,
        EEC_REQUEST_AMT_BEFORE_TAXES_MUST_BE_POSITIVE = 224,
        EEC_REQUEST_AMT_AFTER_TAXES_MISSING = 225,
        EEC_REQUEST_AMT_AFTER_TAXES_INVALID = 226,
        EEC_REQUEST_AMT_AFTER_TAXES_MUST_BE_POSITIVE = 227,
        EEC_REQUEST_GOOD_ID_MISSING = 228,
        EEC_REQUEST_GOOD_INVALID = 229,
        EEC_REQUEST_GOOD_NOT_FOUND = 230,
        EEC_ITEM_QUANTITY_MISSING = 231,
        EEC_ITEM_QUANTITY_INVALID = 232,
        EEC_ITEM_QUANTITY_MUST_BE_POSITIVE = 233,
        EEC_ITEM_UPC_MISSING = 234,
        EEC_DATE_CLIENT_MISSING = 235,
        EEC_DATE_CLIENT_INVALID_FORMAT = 236,
        EEC_DATE_IMPOSSIBLE = 237,
        EEC_REQUEST_LANG_MISSING = 238,
        EEC_REQUEST_LANG_NOT_SUPPORTED = 239,
        EEC_REQUEST_IS_AMOUNT_BEFORE_TAXES_MISSING = 240,
        EEC_REQUEST_IS_AMOUNT_BEFORE_TAXES_INVALID = 241,
        EEC_REQUEST_AMOUNT_MISSING = 242,
        EEC_REQUEST_AMOUNT_INVALID = 243,
        EEC_REQUEST_AMOUNT_MUST_BE_POSITIVE = 244,
        EEC_REQUEST_LOCAL_TRANS_ID_TOO_MANY_CHARS = 245,
        /// <summary>
        /// 256 directly follows 245 and 246 to 255 have no name, so casting one of those numbers
        /// gives an undefined value rather than an error.
        /// </summary>
        EEC_REQUEST_GIFT_WITHDRAW_MODE_INVALID = 256,
        EEC_REQUEST_TRINFO_MISSING_TRANSACTION_ID = 257,
        EEC_REQUEST_TRINFO_TRANSACTION_INVALID = 258,
        EEC_REQUEST_TRINFO_COULD_NOT_FIND_TRANSACTION = 259,
        EEC_REQUEST_TRINFO_NOT_SAME_TERMINAL = 260,
        EEC_REQUEST_TRINFO_NOT_SUPPORTED_TRANS_TYPE = 261,
        EEC_REQUEST_TRINFO_COULD_NOT_FETCH_PROMO = 262,
        EEC_INIT_UNKNOWN_KEY = 2000,
        EEC_INIT_KEY_ALREADY_ACTIVATED = 2001,
        EEC_INIT_FAILED_TO_CREATE_TERMIMAL = 2002,
        EEC_INIT_CANCELLED_FAILED_TO_RETREIVE_TERMINAL_ID = 2003,
        EEC_INIT_CANCELLED_FAILED_TO_UPDATE_TERMINAL_ID_FOR_REPORTS = 2004,
        EEC_INIT_COULD_NOT_FIND_LEVEL_ASSOCIATED = 2005,
        EEC_INIT_INVALID_PASSWORD = 2006,
        EEC_PROGRAM_FAILED_TO_LOAD = 2200,
        EEC_PROGRAM_NO_REWARDS_CONFIG_EXISTANT = 2201,
        EEC_PROGRAM_FAILED_TO_LOAD_ADVANCED_POINTS_CONFIG = 2202,
        EEC_PROGRAM_REDEEM_REQUIRES_POINTS_CONFIG = 2203,
        EEC_PROGRAM_REDEEM_RATIO_CANNOT_BE_ZERO = 2204,
        EEC_PROGRAM_NO_GIFT_PROGRAM_FOUND = 2205,
        EEC_REWARD_DOES_NOT_RESPECT_MIN_AND_MAX = 2300,
        EEC_REDEEM_DOES_NOT_RESPECT_MIN_AND_MAX = 2301,
        EEC_GIFT_DOES_NOT_RESPECT_ACTIVATION_MIN_AND_MAX = 2302,
        EEC_GIFT_DOES_NOT_RESPECT_TRANSACTION_MIN_AND_MAX = 2303,
        EEC_GIFT_DOES_NOT_RESPECT_WITHDRAW_MIN_AND_MAX = 2304,
        EEC_GIFT_DOES_NOT_RESPECT_MAX_BALANCE = 2305,
        EEC_GIFT_HAVE_INSUFFICIENT_FOUNDS = 2306,
        EEC_GIFT_HAVE_NO_FOUNDS = 2307,
        EEC_ACCOUNT_COULD_NOT_BE_CREATED = 2400,
        EEC_ACCOUNT_DOES_NOT_EXIST = 2401,
        EEC_ACCOUNT_NON_SUFFICIENT_FUNDS = 2402,
        EEC_ACCOUNT_MUST_BE_REGISTERED = 2403,
        EEC_ACCOUNT_WAS_MERGED = 2404,
        EEC_ACCOUNT_IS_DISACTIVATED = 2405,
        EEC_GOOD_DOES_NOT_EXIST = 2500,
        EEC_GOOD_IS_VOIDED = 2501,
        EEC_GOOD_IS_ALREADY_REDEEMED = 2502,
        EEC_GOOD_IS_EXPIRED = 2503,
        EEC_GOOD_WRONG_LOCATION = 2504,
        /// <summary>
        /// 2505 has no name, between EEC_GOOD_WRONG_LOCATION at 2504 and
        /// EEC_GOOD_INVALID_CUMULATED_MODE at 2506.
        /// </summary>
        EEC_GOOD_INVALID_CUMULATED_MODE = 2506,
        EEC_GOOD_NOT_PARTICIPANT_LEVEL = 2507,
        EEC_GOOD_VERIFY_PROMO_WITHOUT_SKU = 2508,
        EEC_GOOD_INVALID_SKU = 2509,
        EEC_SESSION_FAILED_TO_BUILD_RESUME = 2600,
        EEC_EMP_CODE_MISSING = 4000,
        EEC_EMP_CODE_INVALD = 4001,
        EEC_EMP_CODE_WRONG = 4002,
        EEC_EMP_NIP_MISSING = 4010,
        EEC_EMP_NIP_INVALID = 4011,
        EEC_EMP_NIP_WRONG = 4012,
        EEC_CUSTOMER_NIP_MISSING = 4020,
        EEC_CUSTOMER_NIP_INVALID = 4021,
        EEC_CUSTOMER_NIP_WRONG = 4022,
        EEC_REQUEST_UNKNOWN_SERVICE_TYPE = 5000,
        EEC_REQUEST_WORKSTATION_INVALID = 5001,
        EEC_REQUEST_MERCHANT_INVALID = 5002,
        EEC_REQUEST_VOIDED_AMOUNT_NOT_MATCH_LAST_TRANS = 5003,
        EEC_REQUEST_MOBILE_INVALID = 5004,
        EEC_MANUAL_CODE_REQUEST_INVALID_LEVEL = 6000,
        EEC_MANUAL_CODE_DOES_NOT_EXIST = 6001,
        EEC_MANUAL_CODE_EXPIRED = 6002,
        EEC_MANUAL_CODE_ALREADY_USED = 6003,
        EEC_MANUAL_CODE_COULD_NOT_DECODE_CARD = 6004,
        EEC_MANUAL_CODE_COULD_NOT_DECRYPT_CARD = 6005,
        EEC_ECOUPON_NOT_FOUND = 6100,
        EEC_ECOUPON_EXPIRED = 6101,
        EEC_ECOUPON_TERMINATED = 6102,
        EEC_ECOUPON_REACHED_LIMIT = 6103,
        EEC_ECOUPON_LEVEL_NOT_PART_OF_PROMOTION = 6104,
        EEC_ECOUPON_MEMBER_ALREADY_USED = 6105,
        /// <summary>
        /// The comma after the last member is legal C# and adds no member.
        /// </summary>
        EEC_VISIT_TRACKING_FAILED_TO_GET_PURCHASES = 7000,
    }
}
