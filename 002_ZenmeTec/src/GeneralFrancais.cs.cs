/*
 * French text for menus, status messages and operation labels, held as string constants in one
 * static class with no state or methods. The MSG_ and TXT_ values are whole messages, mostly upper
 * case with accents kept. Every INFO_ value is a label ending in a colon and a tab, so a status or
 * result appended after it starts at the next tab stop.
 */
namespace ZenmeTec
{
    public static class GeneralFrancais
    {
        public const string TXT_EXIT_MENU = "Quitter";
        /// <summary>
        /// Ends with "v" and no space, so a version number appended directly follows the letter
        /// with no gap.
        /// </summary>
        public const string TXT_EXIT_VERSION = "VelPAY v";

        public const string MSG_OK = "OK";
        public const string MSG_CONNECTION_ERROR = "ERREUR DE CONNEXION";
        public const string MSG_SUCCESS = "SUCCÈS";
        public const string MSG_BAD_REQUEST = "MAUVAISE REQUÊTE";
        public const string MSG_ZERO_AMOUNT = "MONTANT A ZÉRO";
        public const string MSG_OPEN_PORT_OK = "OUVERTURE DU PORT OK";
        public const string MSG_CLOSE_PORT_OK = "FERMETURE DU PORT OK";
        public const string MSG_CANNOT_OPEN_PORT = "OUVERTURE DU PORT IMPOSSIBLE";
        public const string MSG_CANNOT_CLOSE_PORT = "FERMETURE DU PORT IMPOSSIBLE";
        public const string MSG_COMMUNICATION_ERROR = "ERREUR DE COMMUNICATION";
        public const string MSG_TRANSACTION_NOT_COMPLETED = "TRANSACTION NON COMPLETÉE";
        public const string MSG_TIMEOUT = "DÉLAI D'ATTENTE DÉPASSÉ";
        public const string MSG_UNKNOWN = "INCONNU";
        public const string MSG_NO_RECORDS_FOUND = "AUCUN ENREGISTREMENT TROUVÉ";
        public const string MSG_NO_AMOUNT_AVAILABLE = "AUCUN MONTANT DISPONIBLE";
        public const string MSG_BAD_CARD_TYPE = "MAUVAIS TYPE DE CARTE";
        public const string MSG_NO_TOKEN = "JETON DE COMMUNICATION MANQUANT";
        /// <summary>
        /// Unlike the neighbouring messages, this one is in sentence case rather than upper case,
        /// so it will look different if shown beside them.
        /// </summary>
        public const string MSG_NO_ERR_MSG_PROVIDED = "Aucun message d'erreur fourni";
        public const string TXT_OPERATION_NOT_SUPPORTED = "OPERATION NON SUPPORTÉE";
        public const string TXT_TERMINAL_NOT_SUPPORTED = "TERMINAL NON SUPPORTÉ";
        public const string TXT_MISSING_DDL = "UNE DLL EST MANQUANTE";
        /// <summary>
        /// Has no trailing colon or separator, so any code appended after it needs its own
        /// punctuation.
        /// </summary>
        public const string TXT_ERROR_CODE = "Code d'erreur";

        /// <summary>
        /// The ": \t" suffix is shared by every INFO_ constant in this class. Changing it on one
        /// label would leave that label out of step with the rest.
        /// </summary>
        public const string INFO_COMMUNICATION_STATE = "État de la communication: \t";
        public const string INFO_PROFILE_SEARCH = "Recherche de profil: \t";
        public const string INFO_CREATE_VIRTUAL_CARD = "Création de carte virtuelle: \t";
        public const string INFO_ACCUMULATION_CANCEL = "Annulation d'accumulation: \t";
        public const string INFO_REWARD_REDEMPTION_CANCEL = "Annulation de récompense: \t";
        public const string INFO_REDEMPTION_CANCEL = "Annulation de rachat: \t";
        public const string INFO_REWARD_REDEMPTION = "Utilisation de récompense: \t";
        public const string INFO_CARD_INFO = "Info carte: \t";
        public const string INFO_ACCUMULATION = "Accumulation: \t";
        public const string INFO_BALANCE = "Solde: \t";
        public const string INFO_POINTS_REDEMPTION = "Rachat de points: \t";
        public const string INFO_DISCOUNT_PROMOS= "Escomptes promotionnels: \t";

        public const string INFO_CARD_ACTIVATION = "Activation de carte: \t";
        public const string INFO_RELOAD_CARD = "Rechargement de carte: \t";
        public const string INFO_REFUND_CARD = "Remboursement de carte: \t";
        public const string INFO_REDEMPTION = "Rachat: \t";
        public const string INFO_ACTIVATION_CANCEL = "Annulation d'activation: \t";
        public const string INFO_RELOAD_CANCEL = "Annulation de rechargement: \t";
        public const string INFO_REFUND_CANCEL = "Annulation de remboursement: \t";
        public const string INFO_EMPTY_CARD = "Remise du solde: \t";
        public const string INFO_CREATE_PROFILE = "Création du profil: \t";
    }
}
