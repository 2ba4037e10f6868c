/*
 * Declares shared constants and enumerations for several card processors: transaction types,
 * response status codes, card-not-present modes, customer verification methods, tender types and a
 * language. None of it has behavior; each member only ties a name to a fixed integer. Where
 * members carry explicit numbers, casting an integer to the enum gives the matching name. An
 * integer with no matching member still casts, but the result has no name.
 */
namespace ZenmeTec
{
    public static class CardConnectConst
    {
        /// <summary>
        /// Being a const, its value 9 is copied into every caller at build time, so changing it
        /// means rebuilding those callers.
        /// </summary>
        public const int CC_SPSI_DURATION_SESSION_KEY = 9;

    }
    /// <summary>
    /// Members take implicit values 0 through 5 in declaration order (SALE = 0, SUMMARY = 5), so
    /// inserting or reordering members shifts every later number.
    /// </summary>
    public enum Transaction_Type_Heartland {
        SALE,
        REFUND, 
        VOID, 
        PING, 
        SETTLEMENT,
        SUMMARY
    
    }

    /// <summary>
    /// The explicit numbers leave gaps; for example, nothing maps to 3 through 9, so casting 3
    /// gives an unnamed value. Enum.IsDefined tells named values from unnamed ones.
    /// </summary>
    public enum Transaction_Status_Heartland
    {
        APPROVED = 0, 
        REFERRED_TO_CARD_ISSUER = 1, 
        REFERRED_TO_CARD_ISSUER_SPECIAL_CONDITIONS = 2, 
        PARTIAL_AUTHORIZATION_AMOUNT_APPROVAL = 10,
        INVALID_MESSAGE_TYPE = 12, 
        INVALID_AMOUNT = 13, INVALID_CARD_NUMBER = 14, 
        MISCELLANEOUS_DATA_ERROR = 19, INVALID_TERMINAL_ID = 25,
        MISCELLANEOUS_FORMAT_ERROR = 30, DECLINED = 51,
        EXPIRED_CARD = 54, INCORRECT_PIN = 55, DECLINED_CANADIAN_DEBIT = 57,
        INVALID_TRANSACTION = 58, INVALID_PRODUCT_CODE = 76, RECONCILE_ERROR = 77,
        TERMINAL_RECORD_LOCKED = 89, TIMEOUT_CALL_VOICE_CENTER = 91,
        INITIALIZATION_REQUIRED = 93, DUPLICATE_TRANSMISSION = 94,
        RECONCILE_ERROR_UPLOAD_BATCH = 95,
        MISCELLANEOUS_PROCESSING_ERROR = 96,
        NO_TRANSACTIONS_TO_RELOAD = 97
    }

    public enum Transaction_Type_FirstData
    {
        SALE,
        REFUND,
        VOID,
        PING,
        SETTLEMENT,
        SUMMARY
    }

    /// <summary>
    /// It has the same names and numbers as the Heartland status enum, so converting a member of
    /// one to the other through its integer keeps its meaning.
    /// </summary>
    public enum Transaction_Status_FirstData
    {
        APPROVED = 0,
        REFERRED_TO_CARD_ISSUER = 1,
        REFERRED_TO_CARD_ISSUER_SPECIAL_CONDITIONS = 2,
        PARTIAL_AUTHORIZATION_AMOUNT_APPROVAL = 10,
        INVALID_MESSAGE_TYPE = 12,
        INVALID_AMOUNT = 13,
        INVALID_CARD_NUMBER = 14,
        MISCELLANEOUS_DATA_ERROR = 19,
        INVALID_TERMINAL_ID = 25,
        MISCELLANEOUS_FORMAT_ERROR = 30,
        DECLINED = 51,
        EXPIRED_CARD = 54,
        INCORRECT_PIN = 55,
        DECLINED_CANADIAN_DEBIT = 57,
        INVALID_TRANSACTION = 58,
        INVALID_PRODUCT_CODE = 76,
        RECONCILE_ERROR = 77,
        TERMINAL_RECORD_LOCKED = 89,
        TIMEOUT_CALL_VOICE_CENTER = 91,
        INITIALIZATION_REQUIRED = 93,
        DUPLICATE_TRANSMISSION = 94,
        RECONCILE_ERROR_UPLOAD_BATCH = 95,
        MISCELLANEOUS_PROCESSING_ERROR = 96,
        NO_TRANSACTIONS_TO_RELOAD = 97
    }

    public enum Transaction_Status_CardConnect
    {
        /// <summary>
        /// APPROVAL and VOICEAUTH_APPROVED are implicitly 0 and 1; numbering then jumps explicitly
        /// to 8, and the later gaps likewise have no names.
        /// </summary>
        APPROVAL,
        VOICEAUTH_APPROVED,
        PROFILE_DELETED = 8,
        PROFILE_SAVED = 9,
        INVALID_CARD = 11,
        BAD_CARD_CHECK_DIGIT = 13,
        NONNUMERIC_CVV = 14,
        NONNUMERIC_EXPIRY = 15,
        CARD_EXPIRED = 16,
        INVALID_ZIP = 17,
        CARDDEFENSE_REVIEW = 18,
        CARDDEFENSE_DECLINE = 19,
        INVALID_MERCHANT = 21,
        NO_AUTH_ROUTE = 22,
        NO_AUTH_QUEUE = 23,
        REVERSAL_NOT_SUPPORTED = 24,
        NO_MATCHING_AUTH_FOR_REVERSAL = 25,
        TXN_SETTLED = 26,
        TXN_BATCHED = 27,
        TXN_NOT_SETTLED = 28,
        TXN_NOT_FOUND = 29,
        INVALID_CURRENCY = 31,
        WRONG_CURRENCY_FOR_MERCH = 32,
        UNKNOWN_CARD_TYPE = 33,
        INVALID_FIELD = 34,
        NO_POSTAL_CODE = 35,
        DUPLICATE_SEQUENCE = 36,
        CVV_MISMATCH = 37,
        CVV_IS_REQUIRED = 38,
        BELOW_MIN_AMOUNT = 41,
        ABOVE_MAX_AMOUNT = 42,
        INVALID_AMOUNT = 43,
        PREPAID_NOT_SUPPORTED = 44,
        REFUNDS_WITHOUT_REFERENCE_NOT_SUPPORTED = 45,
        LINE_DOWN = 61,
        TIMED_OUT = 62,
        BAD_RESP_FORMAT = 63,
        BAD_HTTP_HEADER = 64,
        SOCKET_CLOSE_ERROR = 65,
        RESPONSE_MISMATCH = 66,
        VOICE_AUTHORIZATION_CANNOT_BE_VOIDED = 67,
        NO_TOKENSECURE = 91,
        NO_MERCHANT_TABLE = 92,
        NO_DATABASE = 93,
        NO_ACTION = 94,
        MISSING_CONFIG = 95,
        PROFILE_NOT_FOUND = 96,
        MERCHANT_DISABLED = 97,
        INVALID_TOKEN = 98
    };

    public enum Card_Not_Present_ChasePaymentech {

        CARD_NOT_PRESENT,
        PHONE_ORDER,
        MAIL_ORDER,
        E_COMMERCE
    };

    public enum Customer_Verification_Method_ChasePaymentech{

        NO_VERIFICATION,
        VERIFIED_BY_PIN,
        SIGNATURE_REQUIRED,
        PIN_AND_SIGNATURE
    };

    public enum Language_CardConnect
    {

        /// <summary>
        /// As the only member, it is 0, which is also the default value of any field of this type.
        /// </summary>
        ENGLISH
    };

    /// <summary>
    /// The first five members are 0 through 4 and CASH is pinned to 7, so 5 and 6 have no name.
    /// </summary>
    public enum Tender_Type_ChasePaymentech{

        ALL_CARD_TYPES,
        DEBIT,
        CREDIT,
        GIFT,
        EBT,
        CASH = 7
    };

    /// <summary>
    /// Its member order and values, 0 to 3, match the Chase Paymentech card-not-present enum.
    /// </summary>
    public enum Card_Not_Present_Elavon
    {

        CARD_NOT_PRESENT,
        PHONE_ORDER,
        MAIL_ORDER,
        E_COMMERCE
    };

    public enum Customer_Verification_Method_Elavon
    {

        NO_VERIFICATION,
        VERIFIED_BY_PIN,
        SIGNATURE_REQUIRED,
        PIN_AND_SIGNATURE
    };


    /// <summary>
    /// It has the same layout as the Chase Paymentech tender enum, including the jump to CASH = 7.
    /// </summary>
    public enum Tender_Type_Elavon
    {

        ALL_CARD_TYPES,
        DEBIT,
        CREDIT,
        GIFT,
        EBT,
        CASH = 7
    };
}
