/*
 * Holds English text for the gift and loyalty card flows: one group of uppercase error messages
 * and one group of receipt captions and labels. Every member is a public const string, so callers
 * read them with no instance, and the compiler copies each value into any assembly that uses it,
 * which must be rebuilt to see a change. Both groups have the same member names as the French
 * class one for one, so a name used with one class has a counterpart in the other.
 */
namespace ZenmeTec
{
    public static class AckrooEnglish
    {
        /// <summary>
        /// Error messages, uppercase with no closing punctuation, each named for the check that
        /// failed. Several, such as MSG_CARD_INVALID_FOR_BUSINESS, are longer than Const.LINE_WIDTH
        /// (40).
        /// </summary>
        public const string
            MSG_MISSING_PARAMETER = "A PARAMETER IS MISSING",
            MSG_DEVICE_INVALID = "THE DEVICE IS INVALID / DOES NOT EXIST",
            MSG_DEVICE_INVALID_FOR_BUSINESS = "THE DEVICE IS NOT AUTHORIZED FOR THIS PARTICIPATING BUSINESS",
            MSG_DEVICE_SUSPENDED = "THE DEVICE IS SUSPENDED",
            MSG_CARD_INVALID = "THE CARD IS INVALID / DOES NOT EXIST",
            MSG_CARD_INVALID_FOR_BUSINESS = "THE CARD CANNOT BE USED AT THIS PARTICIPATING BUSINESS",
            MSG_CARD_RESTRICTED = "THE CARD IS RESTRICTED / CANNOT BE USED FOR THIS TRANSACTION TYPE",
            MSG_CARD_NOT_ACTIVE = "THE CARD IS NOT ACTIVE",
            MSG_CARD_ALREADY_ACTIVE = "CARD HAS ALREADY BEEN ACTIVATED",
            MSG_ACKROO_ID_INVALID = "THE ACKROO ID DOEST NOT MATCH THAT ON CARD",
            MSG_AMOUNT_NEGATIVE = "THE TRANSACTION AMOUNT IS NEGATIVE",
            MSG_FUND_FIXED_VALUE = "THE GIFT FUND AMOUNT DOES NOT MATCH FIXED VALUE OF CARD",
            MSG_AMOUNT_NEGLIGIBLE = "THE TRANSACTION AMOUNT IS NEGLIGIBLE",
            MSG_AMOUNT_TOO_BIG = "THE TRANSACTION AMOUNT IS TOO BIG",
            MSG_INSUFFICIENT_FUNDS = "THE BALANCE ON CARD IS INSUFFICIENT FOR THIS REDEMPTION AMOUNT",
            MSG_CARD_INVALID_FOR_TRANSACTION = "THE TRANSACTION IS NOT OWNED BY THIS CARD",
            MSG_TRANSACTION_NOT_FOUND = "THE TRANSACTION COULD NOT BE FOUND",
            MSG_TRANSACTION_ALREADY_REVERSED = "THE TRANSACTION HAS ALREADY BEEN REVERSED",
            MSG_PROMO_REVERSAL_NOT_POSSIBLE = "PROMOTION CAN NOT BE REVERSED",
            MSG_UNAUTHORIZED = "UNAUTHORIZED";


        /// <summary>
        /// Receipt captions and labels. Labels ending in ': ' are meant to have a value written
        /// right after them. TXT_GIFT starts with one space, and TXT_EARNED and TXT_PROMOTION start
        /// with two, so lines built from them begin indented.
        /// </summary>
        public const string
            TXT_REDEEM_CARD = "REDEEM CARD",
            TXT_FUND_CARD = "FUND CARD",
            TXT_ACTIVATE_CARD = "ACTIVATE CARD",
            TXT_REFUND_CARD = "REFUND CARD",
            TXT_BALANCE = "BALANCE",
            TXT_CASH_OUT = "CASH OUT",
            TXT_CANCEL_REDEEM_CARD = "REDEEM CARD CANCEL",
            TXT_CANCEL_FUND_CARD = "FUND CARD CANCEL",
            TXT_CANCEL_REFUND_CARD = "REFUND CARD CANCEL",
            TXT_CANCEL_ACTIVATION = "ACTIVATE CARD CANCEL",
            TXT_ACCUMULATION = "ACCUMULATION",
            TXT_CANCEL_ACCUMULATION = "ACUMULATION CANCEL",
            TXT_BALANCES = "BALANCES",
            TXT_DATE_TIME = "DATE/TIME: ",
            TXT_TRANSACTION_ID = "TRANSACTION ID: ",
            TXT_CARD_NUMBER = "CARD NUMBER: ",
            TXT_NO_INVOICE = "INVOICE#: ",
            TXT_AMOUNT = "AMOUNT: ",
            TXT_GIFT = " GIFT: ",
            TXT_LOYALTY = " LOYALTY: ",
            TXT_EARNED = "  EARNED: ",
            TXT_PROMOTION = "  PROMOTION: ",
            TXT_INVOICE_AMOUNT = "INVOICE AMOUNT: ";
    }
}
