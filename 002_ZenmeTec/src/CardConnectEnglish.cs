/*
 * Holds English receipt text for card payments: field labels, amount and batch totals, and the
 * cardholder agreement split over four lines. It also covers copy titles, transaction type words
 * and card brand names. All are public const strings, so an assembly that uses them must be
 * rebuilt to see a change.
 */
namespace ZenmeTec
{
    public static class CardConnectEnglish
    {
        /// <summary>
        /// Labels ending in ': ' take a value right after them. TXT_CHECK_NUMBER ends in '#' with
        /// no space. The amount and total labels start with two spaces, so their lines begin
        /// indented.
        /// </summary>
        public const string
            TXT_MERCHANT_ID = "MERCHANT ID: ",
            TXT_SEQUENCE_NUMBER = "SEQUENCE NUMBER: ",
            TXT_DATE_TIME = "DATE/TIME: ",
            TXT_PAYMENT_TYPE = "PAYMENT TYPE: ",
            TXT_TRANSACTION_TYPE = "TRANSACTION TYPE: ",
            TXT_CARD_NUMBER = "CARD NUMBER: ",
            TXT_AUTH_CODE = "AUTH CODE: ",
            TXT_CLERK_ID = "EMPLOYEE ID: ",
            TXT_CHECK_NUMBER = "CHECK #",
            TXT_AMOUNT = "  AMOUNT: ",
            TXT_TIP = "  TIP: ",
            TXT_TOTAL = "  TOTAL: ",
            TXT_STATEMENT1 = "I AGREE TO PAY THE ABOVE AMOUNT",
            TXT_STATEMENT2 = "PER THE MERCHANT AGREEMENT.",
            TXT_STATEMENT3 = "RETAIN THIS COPY FOR",
            TXT_STATEMENT4 = "STATEMENT VALIDATION.",
            TXT_CARDHOLDER_COPY = "CARDHOLDER COPY",
            TXT_MERCHANT_COPY = "MERCHANT COPY",
            TXT_NO_BATCH = "NO BATCH: ",
            TXT_CHARGE_TOTAL = "  CHARGE TOTAL: ",
            TXT_REFUND_TOTAL = "  REFUND TOTAL: ",
            TXT_SALE = "SALE",
            TXT_AUTHORIZATION = "AUTHORIZATION",
            TXT_CAPTURE = "CAPTURE",
            TXT_REFUND = "REFUND",
            TXT_VOID = "VOID",
            TXT_PURCHASE = "PURCHASE",
            TXT_BATCH_ALREADY_CLOSED = "BATCH ALREADY CLOSED",
            TXT_VISA = "VISA",
            TXT_MASTERCARD = "MASTERCARD",
            TXT_JCB = "JCB",
            TXT_AMEX = "AMEX",
            TXT_DISCOVER = "DISCOVER";
    }
}
