/*
 * Supplies English text for receipts, reports and status messages: field labels, amount labels,
 * settlement lines, errors, transaction and card names, card modes and account types.
 * ElavonFrancais declares the same constant names in the same order with French text, so a caller
 * can pick a language by choosing the class while keeping the member name. All members are
 * compile-time constants, copied into every assembly that reads them.
 */
namespace ZenmeTec
{
    public static class ElavonEnglish
    {
        // COMMON MESSAGES
        public const string TXT_DUPLICATE = "DUPLICATE";
        public const string TXT_DEMO_MODE = "DEMO MODE";
        /// <summary>
        /// Labels that end in a colon and a space take their value straight after them. For
        /// example, TXT_MID followed by 1234 gives MID: 1234.
        /// </summary>
        public const string TXT_MID = "MID: ";
        public const string TXT_TID = "TID: ";
        public const string TXT_REF_NUMBER = "REF#: ";
        public const string TXT_BATCH_NUMBER = "BATCH #: ";
        public const string TXT_RRN = "RRN: ";
        public const string TXT_APPR_CODE = "APPR CODE: ";
        public const string TXT_TRACE = "TRACE: ";
        public const string TXT_CLERK_ID = "EMPLOYEE ID: ";
        /// <summary>
        /// Masked placeholder with two trailing spaces. The spaces are part of the value, so
        /// trimming it changes the printed spacing.
        /// </summary>
        public const string TXT_EXPIRATION = "**/**  ";

        /// <summary>
        /// Amount labels start with one space, so appending TXT_TIP to 12.50 gives 12.50 TIP with
        /// no separator added.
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
        public const string TXT_INVOICE_NUMBER = "INVOICE#: ";
        public const string TXT_MERCHANT_COPY = "MERCHANT COPY";
        public const string TXT_CUSTOMER_COPY = "CUSTOMER COPY";

        //PAYMENT MESSAGES
        public const string TXT_SETTLEMENT_RPT = "SETTLEMENT RPT";
        public const string TXT_BATCH_SALES = "SALES";
        /// <summary>
        /// TIPS and CASH BACK carry two leading spaces while SALES, RETURNS, VOIDS and TOTAL carry
        /// none. This indents them when each label starts a printed line.
        /// </summary>
        public const string TXT_BATCH_TIPS = "  TIPS";
        public const string TXT_BATCH_CASHBACK = "  CASH BACK";
        public const string TXT_BATCH_RETURNS = "RETURNS";
        public const string TXT_BATCH_VOID = "VOIDS";
        public const string TXT_BATCH_TOTAL = "TOTAL";
        public const string TXT_SETTLEMENT_SUCCESSFUL = "SETTLEMENT SUCCESSFUL";
        public const string TXT_000_ACCEPTED = "000 ACCEPTED";
        public const string TXT_END_OF_REPORT = "END OF REPORT";

        // TEXT ERROR MESSAGES
        public const string TXT_DECLINED_BY_HOST = "DECLINED BY HOST";
        public const string TXT_COMMUNICATION_ERROR = "COMMUNICATION ERROR";
        public const string TXT_CANCELLED_BY_USER = "CANCELLED BY USER";
        /// <summary>
        /// This text is 23 characters long, while its French counterpart is 54, so a layout sized
        /// to this string will not fit both languages.
        /// </summary>
        public const string TXT_TIMED_OUT = "TIMED OUT ON USER INPUT";
        public const string TXT_TRANSACTION_NOT_COMPLETED = "TRANSACTION NOT COMPLETED";
        public const string TXT_BATCH_EMPTY = "BATCH EMPTY";
        public const string TXT_DECLINED_BY_MERCHANT = "DECLINED BY MERCHANT"; 
        public const string TXT_RECORD_NOT_FOUND = "RECORD NOT FOUND";
        public const string TXT_TRANSACTION_ALREADY_VOIDED = "TRANSACTION ALREADY VOIDED";
        public const string TXT_INVALID_ECR_PARAMETER = "INVALID ECR PARAMETER";
        public const string TXT_BATTERY_LOW = "BATTERY LOW";
        public const string TXT_UNKNOWN_STATUS = "UNKNOWN STATUS";

        //TRANSACTIONS
        public const string TXT_DEBIT_SALE = "DEBIT SALE";
        public const string TXT_DEBIT_RETURN = "DEBIT RETURN";
        public const string TXT_DEBIT_VOID = "DEBIT VOID";

        public const string TXT_SALE = "SALE";
        public const string TXT_RETURN = "RETURN";
        public const string TXT_VOID_SALE = "VOID SALE";

        //CARD TYPES
        public const string TXT_DEBIT = "DEBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_AMEX = "AMEX";
        public const string TXT_DINERS_CLUB = "DINERS CLUB";
        public const string TXT_DISCOVER = "DISCOVER";
        public const string TXT_JCB = "JCB";
        public const string TXT_UNION_PAY_CARD = "UNION PAY CARD";
        public const string TXT_CREDIT_CARD = "CREDIT CARD";

        public const string TXT_GIFT_CARD = "GIFT CARD";

        public const string TXT_CASH = "CASH";
        public const string TXT_EBT_FOOD_STAMP = "EBT FOOD STAMP";
        public const string TXT_EBT_CASH_BENEFIT = "EBT CASH BENEFIT";

        /// <summary>
        /// Short outcome words, kept apart from TXT_DECLINED_BY_HOST and TXT_DECLINED_BY_MERCHANT
        /// above, which name who declined.
        /// </summary>
        public const string TXT_APPROVED = "APPROVED";
        public const string TXT_DECLINED = "DECLINED";
        public const string TXT_TRANSACTION_CANCELLED = "TRANSACTION CANCELLED";
        public const string TXT_NOT_COMPLETED = "NOT COMPLETED";

        // CARD MODES
        public const string TXT_SWIPED = "Swiped";
        public const string TXT_CHIP = "Chip";
        public const string TXT_PROXIMITY = "Proximity";
        public const string TXT_MANUAL_CP = "Manual CP";
        public const string TXT_CHIP_SWIPED = "Chip/Swiped";
        public const string TXT_CHIP_MANUAL = "Chip/Manual";
        public const string TXT_MANUAL_CNP = "Manual CNP";

        // ACCOUNTS
        public const string TXT_DEFAULT = "DEFAULT";
        public const string TXT_SAVINGS = "SAVINGS";
        public const string TXT_CHEQUING = "CHEQUING";
    }
}
