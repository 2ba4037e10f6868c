/*
 * Names the request and status codes of the Moneris POS pad. Both enums use int, which holds
 * status values as high as 640, and both declare their members in ascending numeric order.
 */
using System.Windows.Forms;

namespace ZenmeTec
{
    public enum Transaction_Type_Moneris_Pospad
    {
        PURCHASE = 0,
        PRE_AUTH = 1,
        PRE_AUTH_COMPLETION = 2,
        FORCE_POST = 3,
        /// <summary>
        /// REFUND is 4 here but 3 in the iCT250 and PayFacto enums, so a request code only means
        /// something with the matching enum type.
        /// </summary>
        REFUND = 4,
        BALANCE_INQUIRY = 7,
        PURCHASE_VOID = 11,
        REFUND_VOID = 12,
        PAYMENT = 30,
        PAYMENT_VOID = 31,
        RETRIEVE_CARD_TRACK_DATA = 41,
        DISPLAY_MESSAGE = 42,
        RETRIEVE_PED_INFORMATION = 44,
        GENERATE_TOKEN = 45,
        LOGON = 50,
        LOGOFF = 51,
        TIP_ENABLEMENT = 57,
        GET_RECEIPT = 58,
        BATCH_CLOSE = 65,
        ADD_DELETE_BIN = 77,
        ACTIVE_BIN_INQUIRY = 78,
        LAST_PED_RESPONSE = 79,
        CODE_DOWNLOAD = 85,
        EXTENDED_CONFIGURATION = 87,
        INITIALIZATION = 90,
        RESET = 97,
        RETRY = 98,
        COMPLETION = 99
    }

    public enum Transaction_Status_Moneris_Pospad
    {
        /// <summary>
        /// A status of 0 is the default value of this enum, so an uninitialised field of this type
        /// reads as MONERIS_HOST_REQUEST.
        /// </summary>
        MONERIS_HOST_REQUEST = 0,
        WAITING_FOR_COMPLETION = 1,
        MONERIS_HOST_CONTINUATION_REQ = 2,
        INITIALIZATION_COMPLETE = 3,
        BATCH_CLOSE_PART1_COMPLETE = 5,
        BATCH_CLOSE_SUCCESS_INBALANCE = 6,
        BATCH_CLOSE_SUCCESS_OUTOFBALANCE = 7,
        TRANSACTION_PARTIALLY_APPROVED = 10,
        EMV_PREAUTH_RESP_ACCEPTED = 11,
        PREAUTH_PARTIALLY_APPROVED = 12,
        CARDHOLDER_CONFIRMATION_NEEDED = 13,
        AUTO_RETRY_REQUESTED = 50,
        RETRY_REQUESTED = 51,
        INITIALIZATION_REQUESTED = 52,
        CASHBACK_NOT_RETURNED_BY_HOST = 89,
        RESET_REQUEST_ACCEPTED = 98,
        TRANSACTION_COMPLETED = 99,
        /// <summary>
        /// Status values from 304 upward are three-digit codes with gaps; 305 and 308, for example,
        /// are unnamed, yet either still casts to this enum without error.
        /// </summary>
        HOST_REVERSAL_MAC = 304,
        HOST_REVERSAL_UNSOLICITED = 306,
        HOST_REVERSAL_INVALID_DATETIME = 307,
        HOST_REVERSAL_CORRUPT_DATA = 309,
        HOST_REVERSAL_EMV = 310,
        HOST_REVERSAL_TIMEOUT = 402,
        BATCH_STILL_OPEN = 461,
        BATCH_GC_LOY_STILL_OPEN = 517,
        HOST_UNRESPONSIVE_EMV = 616,
        HOST_UNRESPONSIVE_MSD = 640
    }
}
