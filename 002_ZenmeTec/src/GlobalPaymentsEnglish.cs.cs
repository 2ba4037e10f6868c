/*
 * English receipt, report and status text for Global Payments transactions, held as string
 * constants in a static class with no behaviour. Field labels such as MID or SEQ end in a colon
 * and a space so a value can be appended directly. Amount labels start with a space so they read
 * as a separate word after preceding text, and two of the settlement lines are indented by two
 * spaces. Every constant here has a same-named counterpart in GlobalPaymentsFrancais, so a new
 * label should be added to both classes to keep them parallel.
 */
namespace ZenmeTec
{
    public static class GlobalPaymentsEnglish
    {
        public const string TXT_DUPLICATE = "DUPLICATE";
        public const string TXT_DEMO_MODE = "DEMO MODE";

        public const string TXT_IIN = "IIN: ";
        public const string TXT_MID = "MID: ";
        public const string TXT_TID = "TID: ";
        public const string TXT_REF_NUMBER = "REF#: ";
        public const string TXT_BATCH_NUMBER = "BATCH #: ";
        public const string TXT_SEQ = "SEQ: ";
        public const string TXT_APPR_CODE = "APPR CODE: ";
        public const string TXT_CLERK_ID = "EMPLOYEE ID: ";

        /// <summary>
        /// A fixed mask with two trailing spaces rather than a real date; being a constant, nothing
        /// in it is filled in from a card.
        /// </summary>
        public const string TXT_EXPIRATION = "**/**  ";
        /// <summary>
        /// Each of these amount labels begins with a single space and has no colon, unlike the
        /// Heartland amount labels, which end in ": ".
        /// </summary>
        public const string TXT_AMOUNT = " AMOUNT";
        public const string TXT_TIP = " TIP";
        public const string TXT_CASHBACK = " CASHBACK";
        public const string TXT_SURCHARGE = " SURCHARGE";
        public const string TXT_TOTAL = " TOTAL";

        public const string TXT_SIGNATURE_NOT_REQUIRED = "SIGNATURE NOT REQUIRED";
        public const string TXT_AID = "AID: ";
        public const string TXT_TVR = "TVR: ";
        public const string TXT_TSI = "TSI: ";
        public const string TXT_TTQ = "TTQ: ";

        public const string TXT_INVOICE_NUMBER = "INVOICE#: ";

        public const string TXT_MERCHANT_COPY = "MERCHANT COPY";
        public const string TXT_CUSTOMER_COPY = "CUSTOMER COPY";

        public const string TXT_SETTLEMENT_RPT = "SETTLEMENT RPT";
        public const string TXT_BATCH_SALES = "SALES";
        /// <summary>
        /// TIPS and CASH BACK carry two leading spaces, which indents them relative to SALES and
        /// the other batch headings.
        /// </summary>
        public const string TXT_BATCH_TIPS = "  TIPS";
        public const string TXT_BATCH_CASHBACK = "  CASH BACK";
        public const string TXT_BATCH_RETURNS = "RETURNS";
        public const string TXT_BATCH_VOID = "VOIDS";
        public const string TXT_BATCH_TOTAL = "TOTAL";
        public const string TXT_SETTLEMENT_SUCCESSFUL = "SETTLEMENT SUCCESSFUL";
        /// <summary>
        /// The leading 000 is part of the literal text, not a formatted number.
        /// </summary>
        public const string TXT_000_ACCEPTED = "000 ACCEPTED";
        public const string TXT_END_OF_REPORT = "END OF REPORT";

        /// <summary>
        /// Status texts in this group are plain phrases with no prefix or code number.
        /// </summary>
        public const string TXT_DECLINED_BY_ACQUIRER = "DECLINED BY ACQUIRER";
        public const string TXT_COMMUNICATION_ERROR = "COMMUNICATION ERROR";
        public const string TXT_CANCELLED_BY_USER = "CANCELLED BY USER";
        public const string TXT_TIMED_OUT = "TIMED OUT ON USER INPUT";
        public const string TXT_TRANSACTION_NOT_COMPLETED = "TRANSACTION NOT COMPLETED";
        public const string TXT_BATCH_EMPTY = "BATCH EMPTY";
        public const string TXT_DECLINED_BY_MERCHANT = "DECLINED BY MERCHANT";
        public const string TXT_RECORD_NOT_FOUND = "RECORD NOT FOUND";
        public const string TXT_TRANSACTION_ALREADY_VOIDED = "TRANSACTION ALREADY VOIDED";
        public const string TXT_INVALID_ECR_PARAMETER = "INVALID ECR PARAMETER";
        public const string TXT_BATTERY_LOW = "BATTERY LOW";
        public const string TXT_UNKNOWN_STATUS = "UNKNOWN STATUS";

        /// <summary>
        /// DEBIT appears both alone and inside DEBIT SALE, DEBIT RETURN and DEBIT VOID. Each is a
        /// separate constant, so changing one does not change the others.
        /// </summary>
        public const string TXT_DEBIT_SALE = "DEBIT SALE";
        public const string TXT_DEBIT_RETURN = "DEBIT RETURN";
        public const string TXT_DEBIT_VOID = "DEBIT VOID";
        public const string TXT_SALE = "SALE";
        public const string TXT_RETURN = "RETURN";
        public const string TXT_VOID_SALE = "VOID SALE";
        public const string TXT_DEBIT = "DEBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_AMEX = "AMERICAN EXPRESS";
        public const string TXT_DINERS_CLUB = "DINERS CLUB";
        public const string TXT_DISCOVER = "DISCOVER";
        public const string TXT_JCB = "JCB";
        public const string TXT_UNIONPAY = "UNIONPAY";
        public const string TXT_CREDIT_CARD = "CREDIT CARD";
        public const string TXT_GIFT_CARD = "GIFT CARD";
        public const string TXT_CASH = "CASH";
        public const string TXT_EBT_FOOD_STAMP = "EBT FOOD STAMP";
        public const string TXT_EBT_CASH_BENEFIT = "EBT CASH BENEFIT";
        public const string TXT_APPROVED = "APPROVED";
        public const string TXT_DECLINED = "DECLINED";
        public const string TXT_TRANSACTION_CANCELLED = "TRANSACTION CANCELLED";
        public const string TXT_NOT_COMPLETED = "NOT COMPLETED";
        public const string TXT_DEFAULT = "DEFAULT";
        public const string TXT_SAVINGS = "SAVINGS";
        public const string TXT_CHEQUING = "CHEQUING";
    }
}
