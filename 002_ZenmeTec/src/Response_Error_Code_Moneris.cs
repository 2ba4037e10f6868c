/*
 * Named numeric error codes, with 9999 marking a declined transaction. The same number appears as
 * the string MONERIS_TRANSACTION_DECLINED in MonerisConst, so a text code has to be parsed, or
 * this value converted, before the two can be compared.
 */
namespace ZenmeTec
{
    /// <summary>
    /// Every member has an explicit value, so the listing order does not matter;
    /// CARD_TYPE_NOT_SUPPORTED_EMV sits out of sequence at 613. Casting an integer that is not
    /// listed here still yields an enum value, but an unnamed one, so check with Enum.IsDefined
    /// before relying on a name.
    /// </summary>
    public enum Response_Error_Code_Moneris
    {
        INVALID_TRANSACTION_CODE = 100,
        INVALID_AMOUNT = 101,
        MISSING_AMOUNT_FIELD = 102,
        INVALID_ENTRY_METHOD = 103,
        MISSING_TRACK2_DATA = 104,
        INVALID_APPROVAL_NUMBER = 105,
        MISSING_APPROVAL_NUMBER = 106,
        INVALID_MISSING_FS = 107,
        MISSING_CORRUPTED_EOT = 108,
        INVALID_CLOSE_BATCH_TOTALS = 109,
        MISSING_INVALID_CLEAR_TOTALS = 110,
        INVALID_MERCHANT_ID = 111,
        MISSING_MERCHANT_ID = 112,
        INVALID_ECR_ID = 113,
        MISSING_ECR_ID = 114,
        INVALID_CLERK_ID = 115,
        INVALID_ECHO_DATA = 116,
        MISSING_CLERK_ID = 117,
        BIN_RANGE_INVALID_MISSING = 129,
        BIN_RANGE_LOWPREFIX_INVALID = 130,
        BIN_RANGE_HIGHPREFIX_INVALID = 131,
        BIN_TABLE_FULL = 132,
        BIN_RANGE_NOT_FOUND = 139,
        TRANSACTION_NOT_ALLOWED = 150,
        CARD_TYPE_NOT_SUPPORTED_MSD = 151,
        CARD_TYPE_NOT_SUPPORTED_EMV = 613,
        REFUND_LIMIT_EXCEEDED = 152,
        NO_RECEIPT_FILE = 158,
        REINITIALIZATION_REQUIRED = 160,
        COMPLETION_CMD_WHEN_IDLE = 166,
        INVALID_MISSING_LOCALITY = 184,
        BIN_RANGE_ALREADY_ADDED = 188,
        ECR_REQUEST_WITH_SERVICE_CODE = 190,
        MISMATCHED_MERCHANT_ID = 200,
        MISMATCHED_PED_SERIAL_NUMBER = 201,
        NO_RESPONSE_FROM_HOST = 250,
        INVALID_HEADER_HOST_RESPONSE = 307,
        PINPAD_TIMED_OUT = 400,
        CANCEL_KEY_PRESSED = 401,
        MASTER_KEYS_CORRUPTED = 450,
        INVALID_MISSING_IPADDRESS = 527,
        INVALID_MISSING_IPPORT = 528,
        INVALID_MISSING_SSL = 529,
        CUSTOMER_DECLINE_PARTIAL_AMOUNT = 540,
        EMV_CARD_REMOVED = 607,
        GLOBAL_ERROR = 900,
        INVALID_MESSAGE_STRUCTURE = 901,
        INVALID_REQUEST_VALUE = 902,
        UNABLE_TO_LOCATE_PINPAD = 903,
        PINPAD_CURRENTLY_PERFORMING_TRANSACTION = 904,
        INVALID_POSTBACK_URL = 905,
        PINPAD_CONNECTION_TIMED_OUT = 906,
        PINPAD_DISCONNECTED_DURING_TRANSACTION = 907,
        PINPAD_UNABLE_TO_CONNECT_TO_CLOUD = 908,

        /// <summary>
        /// ToString on this member returns its name, not "9999", so cast it to int first, as in
        /// ((int)code).ToString(), when matching the string constant.
        /// </summary>
        TRANSACTION_DECLINED = 9999
    }
}
