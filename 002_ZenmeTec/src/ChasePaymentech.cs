/*
 * Two enums give names to the integer codes for transaction requests and their outcomes. Each
 * member has an explicit value, so a cast to or from int yields that number whatever the member's
 * position in the list.
 */
using System.Windows.Forms;

namespace ZenmeTec
{
    public enum Transaction_Type_ChasePaymentech
    {
        PURCHASE = 0,
        PRE_AUTH = 1,
        PRE_AUTH_COMPLETION = 2,
        REFUND = 3,
        FORCE = 4,
        VOID = 5,
        CARD_BALANCE_INQUIRY = 6,
        AUTH_ONLY = 7,
        INCREMENTAL_AUTH = 8,
        /// <summary>
        /// The codes jump from 8 to 20 and from 22 to 30; an int such as 9 still casts to this enum
        /// but has no member name.
        /// </summary>
        SETTLEMENT = 20,
        AUTO_SETTLEMENT = 21,
        REPRINT_RECEIPT = 22,
        DETAIL_REPORT = 30,
        SUMMARY_REPORT = 31,
        EMV_LAST_TRANSACTION_REPORT = 32,
        CLERK_SUMMARY_REPORT = 33,
        PARAMETERS_REPORT = 34,
        OPEN_PRE_AUTH = 35,
        RECENT_ERROR = 36,
        ACTIVITY_REPORT = 37,
        CLERK_ID_LIST = 38,
        EMV_PARAMETERS = 39,
        EMV_STATISTIC = 40,
        EMV_PUBLIC_KEY = 41,
        TERMINAL_INFO = 42,
        EMV_KEY_DATE_BATCH_REPO = 43
    }

    public enum Transaction_Status_ChasePaymentech
    {
        APPROVED = 0,
        PARTIAL_APPROVED = 1,
        DECLINED_BY_HOST = 10,
        COMMUNICATION_ERROR = 11,
        CANCELLED_BY_USER = 12,
        TIMED_OUT_ON_USER_INPUT = 13,
        TRANSACTION_NOT_COMPLETED = 14,
        BATCH_EMPTY = 15,
        DECLINED_BY_MERCHANT = 16,
        RECORD_NOT_FOUND = 17,
        TRANSACTION_ALREADY_VOIDED = 18,
        INVALID_ECR_PARAMETER = 30,
        BATTERY_LOW = 31
    }
}
