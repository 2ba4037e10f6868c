/*
 * Holds French text for the gift and loyalty card flows, with the same member names as the English
 * class: twenty error messages and twenty-three receipt captions and labels. All are public const
 * strings, so their values are copied into each assembly that uses them at build time, and that
 * assembly must be rebuilt to see a change. When a message is added here, add the same name to the
 * English class so both languages stay aligned.
 */
namespace ZenmeTec
{
    public static class AckrooFrancais
    {
        /// <summary>
        /// Uppercase error messages, mostly plain ASCII. MSG_FUND_FIXED_VALUE contains 'À', so any
        /// output path must handle at least this one non-ASCII character. Most messages are longer
        /// than their English counterparts, and many exceed Const.LINE_WIDTH (40).
        /// </summary>
        public const string
            MSG_MISSING_PARAMETER = "UN PARAMETRE EST MANQUANT",
            MSG_DEVICE_INVALID = "L'APPAREIL EST INVALIDE / N'EXISTE PAS",
            MSG_DEVICE_INVALID_FOR_BUSINESS = "L'APPAREIL N'EST PAS AUTORISE POUR CETTE ENTREPRISE PARTICIPANTE",
            MSG_DEVICE_SUSPENDED = "L'UTLISATION DE CET APPAREIL EST SUSPENDU",
            MSG_CARD_INVALID = "LA CARTE EST INVALIDE / N'EXISTE PAS",
            MSG_CARD_INVALID_FOR_BUSINESS = "LA CARTE NE PEUT PAS ETRE UTILISEE DANS CETTE ENTREPRISE PARTICIPANTE",
            MSG_CARD_RESTRICTED = "LA CARTE EST RESTREINTE / NE PEUT PAS ETRE UTILISEE POUR CE TYPE DE TRANSACTION",
            MSG_CARD_NOT_ACTIVE = "LA CARTE N'EST PAS ACTIVE",
            MSG_CARD_ALREADY_ACTIVE = "LA CARTE A DEJA ETE ACTIVEE",
            MSG_ACKROO_ID_INVALID = "L'IDENTIFIANT ACKROO NE CORRESPOND PAS A CELUI SUR LA CARTE",
            MSG_AMOUNT_NEGATIVE = "LE MONTANT DE LA TRANSACTION EST NEGATIF",
            MSG_FUND_FIXED_VALUE = "LE MONTANT DE LA CARTE CADEAU NE CORRESPOND PAS À LA VALEUR FIXE DE LA CARTE",
            MSG_AMOUNT_NEGLIGIBLE = "LE MONTANT DE LA TRANSACTION EST NUL",
            MSG_AMOUNT_TOO_BIG = "LE MONTANT DE LA TRANSACTION EST TROP ELEVE",
            MSG_INSUFFICIENT_FUNDS = "LE SOLDE SUR LA CARTE EST INSUFFISANT POUR CE MONTANT DE RACHAT",
            MSG_CARD_INVALID_FOR_TRANSACTION = "LA TRANSACTION NEST PAS RELIEE A CETTE CARTE",
            MSG_TRANSACTION_NOT_FOUND = "LA TRANSACTION NE PEUT PAS ETRE TROUVEE",
            MSG_TRANSACTION_ALREADY_REVERSED = "LA TRANSACTION A DEJA ETE ANNULEE",
            MSG_PROMO_REVERSAL_NOT_POSSIBLE = "LA PROMOTION NE PEUT ETRE ANNULEE",
            MSG_UNAUTHORIZED = "NON AUTORISE";


        /// <summary>
        /// Captions and labels, where labels ending in ': ' take a value directly after them.
        /// TXT_ACCUMULATION and TXT_PROMOTION have the same text as in English, and TXT_EARNED and
        /// TXT_PROMOTION keep the two leading spaces of their English counterparts.
        /// </summary>
        public const string
            TXT_REDEEM_CARD = "RACHAT CARTE",
            TXT_FUND_CARD = "RECHARGEMENT CARTE",
            TXT_ACTIVATE_CARD = "ACTIVATION CARTE",
            TXT_REFUND_CARD = "REMBOURSEMENT CARTE",
            TXT_BALANCE = "SOLDE",
            TXT_CASH_OUT = "ENCAISSEMENT SOLDE",
            TXT_CANCEL_REDEEM_CARD = "ANNULATION RACHAT CARTE",
            TXT_CANCEL_FUND_CARD = "ANNULATION RECHARGEMENT CARTE",
            TXT_CANCEL_REFUND_CARD = "ANNULATION REMBOURSEMENT CARTE",
            TXT_CANCEL_ACTIVATION = "ANNULATION ACTIVATION CARTE",
            TXT_ACCUMULATION = "ACCUMULATION",
            TXT_CANCEL_ACCUMULATION = "ANNULATION ACUMULATION",
            TXT_BALANCES = "SOLDES",
            TXT_DATE_TIME = "DATE/HEURE: ",
            TXT_TRANSACTION_ID = "NO TRANSACTION: ",
            TXT_CARD_NUMBER = "NUMERO CARTE: ",
            TXT_NO_INVOICE = "FACTURE#: ",
            TXT_AMOUNT = "MONTANT: ",
            TXT_GIFT = " CADEAU: ",
            TXT_LOYALTY = " FIDELITE: ",
            TXT_EARNED = "  GAGNE: ",
            TXT_PROMOTION = "  PROMOTION: ",
            TXT_INVOICE_AMOUNT = "MONTANT FACTURE: ";
    }
}
