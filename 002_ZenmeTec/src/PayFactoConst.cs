/*
 * Single-letter codes for card brands, receipt language and account type.
 */
namespace ZenmeTec
{
    public static class PayFactoConst
    {
        public const string PF_DEBIT = "D";
        public const string PF_VISA = "V";
        public const string PF_MASTERCARD = "M";
        public const string PF_AMEX = "A";
        public const string PF_DISCOVER = "O";
        public const string PF_DINERS = "I";
        public const string PF_JCB = "J";

        public const string PF_ENGLISH = "E";
        public const string PF_FRENCH = "F";

        /// <summary>
        /// PF_DEFAULT below uses "D", the same letter as PF_DEBIT, so the letter alone does not say
        /// which group it came from; read it together with the field it belongs to.
        /// </summary>
        public const string PF_CHEQUING = "C";
        public const string PF_SAVINGS = "S";
        public const string PF_DEFAULT = "D";
    }
}
