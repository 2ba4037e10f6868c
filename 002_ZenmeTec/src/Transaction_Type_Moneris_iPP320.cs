/*
 * Gives each transaction kind a fixed integer code; the codes skip numbers, so each member needs
 * its explicit value.
 */
using Newtonsoft.Json;

namespace ZenmeTec
{
    public enum Transaction_Type_Moneris_iPP320
    {
        PURCHASE = 0,
        PRE_AUTH = 1,
        PRE_AUTH_COMPLETION = 2,
        FORCE_POST = 3,
        REFUND = 4,
        /// <summary>
        /// Codes jump from 4 to 7, so casting an unlisted integer such as 5 gives an unnamed enum
        /// value, not an error.
        /// </summary>
        BALANCE_INQUIRY = 7,
        VOID = 11,
        REFUND_VOID = 12,
        PAYMENT = 30,
        PAYMENT_VOID = 31,
        RETRIEVE_CARD_TRACK_DATA = 41,
        DISPLAY_MESSAGE = 42,
        RETRIEVE_PED_INFORMATION = 44,
        GENERATE_TOKEN = 45,
        LOGON = 50,
        LOGOFF = 51,
        BATCH_CLOSE = 65,
        LAST_PED_RESPONSE = 79,
        EXTENDED_CONFIGURATION = 87,
        INITIALIZATION = 90,
        RESET = 97
    }
}
