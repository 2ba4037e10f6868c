/*
 * Gives French texts matching FirstDataEnglish name for name, covering CREDIT, DEBIT and the host
 * response messages. CREDIT and DEBIT read the same as in English, and none of the strings uses an
 * accented letter.
 */
namespace ZenmeTec
{
    public static class FirstDataFrancais
    {
        // TEXT Common Messages
        public const string TXT_CREDIT = "CREDIT";
        public const string TXT_DEBIT = "DEBIT";

        //TEXT Common Host Response Messages
        public const string TXT_TRANSACTION_APPROVED = "OPERATION APPROUVEE";
        public const string TXT_REFERRED_TO_CARD_ISSUER = "REFERE A L'EMETTEUR DE LA CARTE";
        public const string TXT_INVALID_MESSAGE_TYPE = "MESSAGE INVALIDE";
        public const string TXT_INVALID_AMOUNT = "MONTANT INVALIDE";
        public const string TXT_INVALID_CARD_NUMBER = "NUMERO DE CARTE INVALIDE";
        public const string TXT_MISC_DATA_ERROR = "ERREUR DE DONNEES";
        public const string TXT_INVALID_TERMINAL_ID = "NUMERO DE TERMINAL INVALIDE";
        public const string TXT_MISC_FORMAT_ERROR = "ERREUR DE FORMAT";
        /// <summary>
        /// Equal to TXT_TRANSACTION_NOT_APPROVED below, so mapping this text back to a constant
        /// cannot tell which of the two was meant.
        /// </summary>
        public const string TXT_DECLINED = "OPERATION REFUSEE";
        public const string TXT_EXPIRED_CARD = "CARTE EXPIREE";
        public const string TXT_INCORRECT_PIN = "NIP INCORRECT";
        public const string TXT_INVALID_TRANSACTION = "OPERATION INVALIDE";
        public const string TXT_INVALID_PRODUCT_CODE = "CODE DE PRODUIT INVALIDE";
        public const string TXT_RECONCILE_ERROR = "ERREUR DE RECONCILIATION";
        public const string TXT_TIMEOUT = "DELAI DEPASSE";
        public const string TXT_INIT_REQUIRED = "INITIALISATION REQUISE";
        public const string TXT_DUPLICATE_TRANSMISSION = "TRANSMISSION DUPLIQUEE";
        public const string TXT_MISC_PROCESSING_ERROR = "ERREUR DE TRAITEMENT";
        public const string TXT_NO_TRANSACTION_TO_RELOAD = "AUCUNE TRANSACTION A RECHARGER";
        /// <summary>
        /// Same text as ElavonFrancais.TXT_TRANSACTION_CANCELLED, though the two are separate
        /// constants.
        /// </summary>
        public const string TXT_TRANSACTION_CANCELLED = "OPERATION ANNULEE";
        public const string TXT_MAC_FAILURE = "ECHEC MAC";
        public const string TXT_TRANSACTION_NOT_APPROVED = "OPERATION REFUSEE";
    }
}
