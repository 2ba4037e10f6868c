/*
 * Holds three code tables: Moneris terminal outcomes, Moneris iCT250 request types and PayFacto
 * request types. Their numbers do not line up with the other processors' enums, so a raw code only
 * means something when it is cast to the enum of the terminal that produced it.
 */
using System.Windows.Forms;

namespace ZenmeTec
{
    public enum Transaction_Status_Moneris
    {
        APPROVED = 0,
        APPROVED_CHIP_MALFUNCTION = 1,
        DECLINED = 10,
        DECLINED_BY_CARD_ONLINE = 11,
        /// <summary>
        /// Here 12 means COMMUNICATION_ERROR, whereas the same 12 cast to Transaction_Status_TDBank
        /// reads as CANCELLED_BY_USER.
        /// </summary>
        COMMUNICATION_ERROR = 12,
        CANCELLED_BY_USER = 13,
        TIMED_OUT_ON_USER_INPUT = 14,
        TRANSACTION_NOT_COMPLETED = 15,
        CARD_REMOVED = 16,
        CHIP_MALFUNCTION = 17,
        DECLINED_BY_CARD_OFFLINE = 18,
        NOT_COMPLETED_CARD_REMOVED = 19,
        SYSTEM_PROBLEM = 20,
        MAC_REVERSAL = 21,
        CONTROLLER_REVERSAL = 22,
        PARTIAL_APPROVAL_CANCELLED = 23,
        TRANSACTION_NOT_SUPPORTED = 30,
        TRANSACTION_NOT_ALLOWED = 31,
        INVALID_ECR_PARAMETER = 32,
        CARD_BLOCKED = 33,
        APPLICATION_BLOCKED = 34,
        REFUND_LIMIT_EXCEEDED = 35,
        INVALID_TENDER_TYPE = 36,
        DEFAULT_CLERK_ID = 37,
        RATE_LOOKUP_FAILED = 38,
        PASSWORD_LOCKED = 39,
        RETRY_REQUESTED = 51,
        TERMINAL_NOT_IDLE = 95
    }
    public enum Transaction_Type_Moneris_iCT250
    {
        PURCHASE = 0,
        PRE_AUTH = 1,
        PRE_AUTH_COMPLETION = 2,
        REFUND = 3,
        PURCHASE_CORRECTION = 5,
        REFUND_CORRECTION = 6,
        BATCH_CLOSE = 20,
        BALANCE_INQUIRY = 60,
        RECALL_MESSAGE = 91,
        /// <summary>
        /// The members are not in numeric order: VOID at 30 and REDEMPTION at 40 come after 91.
        /// This changes nothing, because every value is explicit.
        /// </summary>
        VOID = 30,
        REDEMPTION = 40
    }

    public enum Transaction_Type_PayFacto
    {
        PURCHASE = 0,
        PRE_AUTH = 1,
        PRE_AUTH_COMPLETION = 2,
        REFUND = 3,
        VOID_PURCHASE = 4,
        VOID_REFUND = 5,
        VOID_COMPLETION = 6,
        FORCED_PURCHASE = 7,
        CARD_VALIDATION = 8,
        /// <summary>
        /// PayFacto codes jump from 8 to 50 and from 54 to 98, so any value in those gaps casts
        /// without error but has no name.
        /// </summary>
        REFUND_WITHOUT_CARD = 50,
        COMPLETION_AUTO = 51,
        PURCHASE_WITH_TOKEN = 52,
        REFUND_WITH_TOKEN = 53,
        PRE_AUTH_WITH_TOKEN = 54,
        RECOVERY = 98,
        CASH = 99
    }
}
