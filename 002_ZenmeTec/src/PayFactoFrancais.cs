/*
 * French receipt labels, and each member has a counterpart with the same name in PayFactoEnglish.
 * Several strings contain accented letters, so the encoding of the source file and the character
 * set of the output device both have to carry them intact.
 */
namespace ZenmeTec
{
    public static class PayFactoFrancais
    {
        /// <summary>
        /// TID, HTS, AID, TVR, TSI, APP and the batch TOTAL label keep their English text.
        /// </summary>
        public const string TXT_TERMINAL_ID = "TID: ";
        public const string TXT_TERMINAL_INVOICE_NUMBER = "# FACTURE TERMINAL: ";
        public const string TXT_HOST_SEQUENCE_NUMBER = "# SÉQ: ";
        public const string TXT_INVOICE_NUMBER = "NUMÉRO DE FACTURE: ";
        public const string TXT_CARD_NUMBER = "CARTE: ";
        public const string TXT_AUTH_NUMBER = "# AUTO: ";
        public const string TXT_BATCH_NUMBER = "LOT #: ";
        public const string TXT_HTS = "HTS: ";
        public const string TXT_AID = "AID: ";
        public const string TXT_TVR = "TVR: ";
        public const string TXT_TSI = "TSI: ";
        public const string TXT_DEBIT = "DÉBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_AMEX = "AMERICAN EXPRESS";
        public const string TXT_DINERS_CLUB = "DINERS CLUB";
        public const string TXT_DISCOVER = "DISCOVER";
        public const string TXT_JCB = "JCB";
        public const string TXT_UNIONPAY = "UNIONPAY";
        public const string TXT_DEFAULT = "PAR DÉFAUT";
        public const string TXT_SAVINGS = "ÉPARGNE";
        public const string TXT_CHEQUING = "CHÈQUES";
        public const string TXT_THANK_YOU = "MERCI";
        public const string TXT_PURCHASE = "ACHAT";
        public const string TXT_REFUND = "REMBOURSEMENT";
        public const string TXT_VOID = "ANNULATION";
        /// <summary>
        /// As in the English class, the leading space on these five labels lets them follow a
        /// transaction word; for example, TXT_REFUND + TXT_AMOUNT gives "REMBOURSEMENT MONTANT".
        /// </summary>
        public const string TXT_AMOUNT = " MONTANT";
        public const string TXT_TIP = " POURBOIRE";
        public const string TXT_CASHBACK = " RETRAIT";
        public const string TXT_SURCHARGE = " FRAIS SUPP.";
        public const string TXT_TOTAL = " TOTAL";
        public const string TXT_SWIPED = "GLISSÉE";
        public const string TXT_CHIP = "PUCE";
        public const string TXT_TAP = "SANS CONTACT";
        public const string TXT_MANUAL = "MANUELLE";
        public const string TXT_SYSTEM = "SYSTÊME";
        public const string TXT_ENTRY_METHOD = "MÉTHODE SAISIE: ";
        public const string TXT_CARD_TYPE = "TYPE CARTE: ";
        public const string TXT_ACCOUNT_TYPE = "TYPE COMPTE: ";
        public const string TXT_DATE_TIME = "DATE/HEURE: ";
        /// <summary>
        /// The first two disclaimer lines are each 39 characters long, four more than the English
        /// ones, so any width limit on receipts has to fit these. Reword the three lines together.
        /// </summary>
        public const string TXT_DISCLAIMER1 = "J'ACCEPTE DE PAYER LE MONTANT CI-DESSUS";
        public const string TXT_DISCLAIMER2 = "SELON LA CONVENTION DE L'ÉMETTEUR DE LA";
        public const string TXT_DISCLAIMER3 = "CARTE.";
        public const string TXT_CLOSE_BATCH_TITLE = "FERMETURE DE LOT";
        public const string TXT_CLOSE_BATCH_TOTAL = "TOTAL: ";
        public const string TXT_MERCHANT_COPY = "COPIE DU MARCHAND";
        public const string TXT_CARDHOLDER_COPY = "COPIE DU CLIENT";
        public const string TXT_APP = "APP: ";
    }
}
