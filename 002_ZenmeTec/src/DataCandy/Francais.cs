/*
 * French text with the same member names as English, plus TXT_NO_REDDEEM3, so a caller can switch
 * classes by language. Most values are written without accents (RECOMPENSE, FIDELITE, RACHETES),
 * though MSG_MEMBER_NOT_FOUND uses É. The prefixes keep the colon and space. Several are longer
 * than their English ones: TXT_TRANSACTION_AMOUNT is 27 characters against 20 in English.
 */
namespace ZenmeTec.DataCandy;

public static class Francais
{
    /// <summary>
    /// WinWinFrancais spells this message MEMBRE NON TROUVE, without the accent used here.
    /// </summary>
    public const string MSG_MEMBER_NOT_FOUND = "MEMBRE NON TROUVÉ";
    public const string MSG_NO_COUPONS_AVAILABLE = "AUCUN COUPON DISPONIBLE";
    public const string MSG_NO_AMOUNT_AVAILABLE = "AUCUN MONTANT DISPONIBLE";
    public const string MSG_CONNECTION_ERROR = "ERREUR DE CONNEXION";
    public const string MSG_BAD_CARD_TYPE = "MAUVAIS TYPE DE CARTE";
    public const string TXT_CARD_INFO = "INFORMATION DE LA CARTE";
    public const string TXT_AVAILABLE_REWARDS = "RECOMPENSES DISPONIBLES";
    public const string TXT_REWARDS_PROGRESS = "PROGRES DES RECOMPENSES";
    public const string TXT_POINTS_DETAIL = "DETAIL DES POINTS";
    public const string TXT_POINTS_ACCUMULATION = "ACCUMULATION DES POINTS";
    public const string TXT_POINTS_REDEMPTION = "RACHAT DE POINTS";
    /// <summary>
    /// The notice runs over three constants here and two in English. English has no
    /// TXT_NO_REDDEEM3, so a reference to it compiles only against this class.
    /// </summary>
    public const string TXT_NO_REDDEEM1 = "Profil incomplet:";
    public const string TXT_NO_REDDEEM2 = "impossible d'utiliser les points";
    public const string TXT_NO_REDDEEM3 = "et/ou les recompenses.";
    public const string TXT_NO_REWARDS_AVAILABLE = "AUCUNE RECOMPENSE DISPONIBLE";
    public const string TXT_NO_PROGRESS_AVAILABLE = "AUCUN PROGRES DISPONIBLE";
    public const string TXT_CARD_ACTIVATION = "ACTIVATION DE CARTE";
    public const string TXT_CARD_INCREMENT = "RECHARGEMENT DE CARTE";
    public const string TXT_CARD_REDEMPTION = "RACHAT SUR LA CARTE";
    public const string TXT_CANCEL_TRANSACTION = "ANNULATION";
    public const string TXT_CARD_BALANCE = "SOLDE DE LA CARTE";
    /// <summary>
    /// Given as a refund of the card balance rather than a word-for-word rendering of EMPTY A CARD.
    /// </summary>
    public const string TXT_EMPTY_A_CARD = "REMBOURSEMENT DU SOLDE DE LA CARTE";
    public const string TXT_CANCEL_ACTIVATION = "ANNULATION D'ACTIVATION";
    public const string TXT_CANCEL_INCREMENT = "ANNULATION DE RECHARGEMENT";
    public const string TXT_CANCEL_REDEMPTION = "ANNULATION DE RACHAT";
    public const string TXT_CREDIT_NOTE = "NOTE DE CREDIT";
    public const string TXT_REWARD_REDEMPTION = "UTILISATION DE RECOMPENSE";
    public const string TXT_CANCEL_REWARD_REDEMPTION = "ANNULATION DE RECOMPENSE";
    public const string TXT_CANCEL_ACCUMULATION = "ANNULATION D'ACCUMULATION";
    public const string TXT_CARD_REFUND = "REMBOURSEMENT DE CARTE";
    public const string TXT_DATE_TIME = "DATE/HEURE: ";
    public const string TXT_LOYALTY_CARD = "CARTE FIDELITE: ";
    public const string TXT_POINTS_TOTAL = "TOTAL DES POINTS: ";
    public const string TXT_POINTS_VALUE = "MONTANT TOTAL: ";
    public const string TXT_POINTS_AVAILABLE = "POINTS DISPONIBLES: ";
    public const string TXT_POINTS_AVAILABLE_VALUE = "MONTANT DISPONIBLE: ";
    /// <summary>
    /// Lowercase, like the English TXT_EXPIRY.
    /// </summary>
    public const string TXT_EXPIRY = "expiration: ";
    public const string TXT_PROGRESS = "PROGRES: ";
    public const string TXT_NAME = "NOM: ";
    /// <summary>
    /// TXT_WORKSTATION and TXT_CLERK gain the NO abbreviation here, unlike the English WORKSTATION:
    /// and CLERK:.
    /// </summary>
    public const string TXT_WORKSTATION = "NO STATION: ";
    public const string TXT_CLERK = "NO COMMIS: ";
    public const string TXT_NO_CONFIRMATION = "NO CONFIRMATION: ";
    public const string TXT_NO_INVOICE = "NO FACTURE: ";
    public const string TXT_TRANSACTION_AMOUNT = "MONTANT DE LA TRANSACTION: ";
    public const string TXT_POINTS_EARNED = "POINTS ACCUMULES: ";
    public const string TXT_POINTS_REDEEMED = "POINTS RACHETES: ";
    public const string TXT_POINTS_REDEEMED_VALUE = "MONTANT RACHETE: ";
    public const string TXT_PORTION_PROMO_POINTS = "PORTION POINTS PROMO: ";
    public const string TXT_POINTS_EARNED_VALUE = "VALEUR POINTS ACCUMULES: ";
    public const string TXT_GIFT_CARD = "CARTE-CADEAU: ";
    public const string TXT_PROMO_CARD = "CARTE PROMO: ";
    public const string TXT_AMOUNT = "MONTANT: ";
    public const string TXT_DESCRIPTION = "DESCRIPTION: ";
    public const string TXT_CODE = "CODE: ";
}
