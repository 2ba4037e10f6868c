/*
 * Holds English receipt and status labels as constants. The member names match those in
 * SpendgoFrancais one for one, fourteen in each class.
 */
namespace ZenmeTec
{
    public static class SpendgoEnglish
    {
        public const string TXT_CARD_INFO = "ACCOUNT INFO";
        /// <summary>
        /// Each label ending in a colon also carries a trailing space, so a value can be
        /// concatenated straight after it, as in TXT_DATE_TIME followed by the time text.
        /// </summary>
        public const string TXT_DATE_TIME = "DATE/TIME: ";
        public const string TXT_MEMBER_WAITING_FOR_VERIFICATION = "Member awaiting email verification";
        public const string TXT_STATUS = "STATUS: ";
        public const string TXT_LOYALTY_CARD = "ACCOUNT: ";

        public const string TXT_STATUS_UNKNOWN = "Inconnu";
        public const string TXT_STATUS_AWAITINGVERIFICATION = "Verif. courriel";
        public const string TXT_STATUS_STARTER = "Non activé";
        public const string TXT_STATUS_ACTIVATED = "Activé";
        public const string TXT_STATUS_EXTERNAL = "Not linked";

        public const string TXT_REWARD_QUANTITY = "QTY: ";
        public const string TXT_REWARD_EXPIRY = "EXPIRY: ";
        public const string TXT_REWARD_COST = "COST: ";
        public const string TXT_REWARD_VALUE = "VALUE: ";
    }
}
