/*
 * English receipt labels. Members ending in a colon and a space are prefixes printed before a
 * value. Every member except TXT_DATE has a counterpart with the same name in PayFactoFrancais, so
 * a receipt can be built from either class using the same names.
 */
namespace ZenmeTec
{
    public static class PayFactoEnglish
    {
        /// <summary>
        /// The TID, HTS, AID, TVR, TSI and APP labels have the same text in both languages.
        /// </summary>
        public const string TXT_TERMINAL_ID = "TID: ";
        public const string TXT_TERMINAL_INVOICE_NUMBER = "TERMINAL INVOICE #: ";
        public const string TXT_HOST_SEQUENCE_NUMBER = "SEQ #: ";
        public const string TXT_INVOICE_NUMBER = "INVOICE NUMBER: ";
        public const string TXT_CARD_NUMBER = "CARD: ";
        public const string TXT_AUTH_NUMBER = "AUTH #: ";
        public const string TXT_BATCH_NUMBER = "BATCH #: ";
        public const string TXT_HTS = "HTS: ";
        public const string TXT_AID = "AID: ";
        public const string TXT_TVR = "TVR: ";
        public const string TXT_TSI = "TSI: ";
        public const string TXT_DEBIT = "DEBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_AMEX = "AMERICAN EXPRESS";
        public const string TXT_DINERS_CLUB = "DINERS CLUB";
        public const string TXT_DISCOVER = "DISCOVER";
        public const string TXT_JCB = "JCB";
        public const string TXT_UNIONPAY = "UNIONPAY";
        public const string TXT_DEFAULT = "DEFAULT";
        public const string TXT_SAVINGS = "SAVINGS";
        public const string TXT_CHEQUING = "CHEQUING";
        public const string TXT_THANK_YOU = "THANK YOU";
        public const string TXT_PURCHASE = "PURCHASE";
        public const string TXT_REFUND = "REFUND";
        public const string TXT_VOID = "VOID";
        /// <summary>
        /// The leading space on this label and the next four lets each one follow another word
        /// directly; for example, TXT_PURCHASE + TXT_AMOUNT gives "PURCHASE AMOUNT".
        /// </summary>
        public const string TXT_AMOUNT = " AMOUNT";
        public const string TXT_TIP = " TIP";
        public const string TXT_CASHBACK = " CASHBACK";
        public const string TXT_SURCHARGE = " SURCHARGE";
        public const string TXT_TOTAL = " TOTAL";
        public const string TXT_SWIPED = "SWIPED";
        public const string TXT_CHIP = "CHIP";
        public const string TXT_TAP = "TAP";
        public const string TXT_MANUAL = "MANUAL";
        public const string TXT_SYSTEM = "SYSTEM";
        public const string TXT_ENTRY_METHOD = "ENTRY METHOD: ";
        public const string TXT_CARD_TYPE = "CARD TYPE: ";
        public const string TXT_ACCOUNT_TYPE = "ACCOUNT TYPE: ";
        public const string TXT_DATE_TIME = "DATE/TIME: ";
        /// <summary>
        /// Holds the same text as TXT_DATE_TIME.
        /// </summary>
        public const string TXT_DATE = "DATE/TIME: ";
        /// <summary>
        /// These three constants hold one sentence split across three lines, printed in order. The
        /// first two lines are each 35 characters long, so reword all three together to keep the
        /// line widths matched.
        /// </summary>
        public const string TXT_DISCLAIMER1 = "I, THE CARDHOLDER, AGREE TO PAY THE";
        public const string TXT_DISCLAIMER2 = "ABOVE TOTAL AMOUNT ACCORDING TO THE";
        public const string TXT_DISCLAIMER3 = "CARDHOLDER AGREEMENT.";
        public const string TXT_CLOSE_BATCH_TITLE = "CLOSE BATCH";
        public const string TXT_CLOSE_BATCH_TOTAL = "TOTAL: ";
        /// <summary>
        /// These are the headings for the two printouts of one transaction.
        /// </summary>
        public const string TXT_MERCHANT_COPY = "MERCHANT COPY";
        public const string TXT_CARDHOLDER_COPY = "CARDHOLDER COPY";
        public const string TXT_APP = "APP: ";
    }
}
