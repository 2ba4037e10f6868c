/*
 * The French counterpart of SpendgoEnglish, with the same fourteen member names, so code that
 * picks a class by language finds each label under the same name.
 */
namespace ZenmeTec
{
    public static class SpendgoFrancais
    {
        public const string TXT_CARD_INFO = "INFO COMPTE";
        public const string TXT_DATE_TIME = "DATE/HEURE: ";
        public const string TXT_MEMBER_WAITING_FOR_VERIFICATION = "Membre en attente de vérification de courriel";
        public const string TXT_LOYALTY_CARD = "COMPTE: ";
        public const string TXT_STATUS = "STATUT: ";

        public const string TXT_STATUS_UNKNOWN = "Inconnu";
        public const string TXT_STATUS_AWAITINGVERIFICATION = "Verif. courriel";
        public const string TXT_STATUS_STARTER = "Non activé";
        public const string TXT_STATUS_ACTIVATED = "Activé";
        public const string TXT_STATUS_EXTERNAL = "Non lié";

        /// <summary>
        /// The reward labels end in a colon and space like the others. EXPIRATION: with its space
        /// is twelve characters, against eight for the English EXPIRY:, which matters where a
        /// receipt line has a fixed width.
        /// </summary>
        public const string TXT_REWARD_QUANTITY = "QTE: ";
        public const string TXT_REWARD_EXPIRY = "EXPIRATION: ";
        public const string TXT_REWARD_COST = "COUT: ";
        public const string TXT_REWARD_VALUE = "VALEUR: ";
    }

}
