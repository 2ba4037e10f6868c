/*
 * English receipt and batch-report labels for Heartland transactions, kept as string constants in
 * a static class with no behaviour. Batch labels end with a bare colon, while account, expiry and
 * amount labels end with a colon and a space. A value appended to a batch label therefore has no
 * gap unless one is added.
 */
namespace ZenmeTec
{
    public static class HeartlandEnglish
    {
        public const string TXT_SITE_ID = "Site ID:";
        public const string TXT_DEVICE_ID = "Device ID:";
        public const string TXT_BATCH_ID = "Batch ID:";
        public const string TXT_BATCH_SEQUENCE_NUMBER = "Batch Sequence #:";
        public const string TXT_BATCH_STATUS = "Batch Status:";
        public const string TXT_BATCH_OPEN_TIME = "Batch Open Time:";
        public const string TXT_BATCH_OPEN_TXN = "Batch Open Txn:";
        public const string TXT_BATCH_CLOSE_TIME = "Batch Close Time:";
        public const string TXT_BATCH_CLOSE_TXN = "Batch Close Txn:";
        public const string TXT_BATCH_TRANS_COUNT = "Batch Trans Count:";
        public const string TXT_BATCH_TRANS_AMOUNT = "Batch Trans Amount:";
        public const string TXT_BATCH_RECORD_NUMBER = "Batch Record #:";
        public const string TXT_ACCEPTED_BATCH_NUMBER = "Accepted Batch #:";
        /// <summary>
        /// These two labels begin with a space, so they read as a separate phrase when appended to
        /// other text.
        /// </summary>
        public const string TXT_CARD_SUMMARY_RECORD = " Card Summary Record";
        public const string TXT_TRANSACTION_SUMMARY_RECORD = " Transaction Summary Record";

        public const string TXT_SWIPE = "SWIPE";
        public const string TXT_ACCT = "ACCT: ";
        public const string TXT_EXP = "EXP: ";
        /// <summary>
        /// Four asterisks, usable as a mask in place of hidden digits.
        /// </summary>
        public const string TXT_STARS = "****";
        public const string TXT_TVR = "TVR: ";
        public const string TXT_TSI = "TSI: ";
        public const string TXT_ARQC = "ARQC: ";
        public const string TXT_ENTRY = "ENTRY: ";
        public const string TXT_APPROVAL = "APPROVAL: ";
        public const string TXT_CHECK_NUMBER = "CHECK #: ";
        public const string TXT_CLERK_ID = "EMPLOYEE ID: ";

        public const string TXT_AMOUNT = " AMOUNT: ";
        public const string TXT_TIP = " TIP: ";
        public const string TXT_CASHBACK = " CASHBACK: ";
        public const string TXT_TOTAL = " TOTAL: ";

        /// <summary>
        /// The agreement sentence is split at a word boundary across TXT_STATEMENT1 and
        /// TXT_STATEMENT2, so the two halves must be kept together and changed together.
        /// </summary>
        public const string TXT_STATEMENT1 = "I agree to pay above total amount";
        public const string TXT_STATEMENT2 = "according to card issuer agreement.";
        public const string TXT_PIN_VERIFIED = "PIN VERIFIED";
        public const string TXT_MERCHANT_COPY = "MERCHANT COPY";
        public const string TXT_CUSTOMER_COPY = "CUSTOMER COPY";
        public const string TXT_DEBIT = "DEBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_JCB = "JCB";
        /// <summary>
        /// Brand names here are shortened, for example AMEX and DSCVR, unlike the full names in the
        /// Global Payments classes.
        /// </summary>
        public const string TXT_AMEX = "AMEX";
        public const string TXT_DSCVR = "DSCVR";
        public const string TXT_DINERS = "DINERS";
    }
}
