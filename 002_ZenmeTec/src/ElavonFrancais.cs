/*
 * Gives French counterparts for every constant in ElavonEnglish, with the same names in the same
 * order. They cover receipt labels, settlement lines, errors, transaction and card names, card
 * modes and accounts. Some values are identical to the English ones, such as TRACE, AID, TVR, TSI,
 * the card brands and the two EBT strings. No string here uses an accented letter, so all text
 * stays within plain ASCII.
 */
namespace ZenmeTec
{
    public static class ElavonFrancais
    {
        // COMMON MESSAGES
        public const string TXT_DUPLICATE = "DUPLICATA";
        public const string TXT_DEMO_MODE = "MODE DEMO";
        /// <summary>
        /// French labels keep the colon-and-space ending, so appending a value gives IDM: 1234. The
        /// letters differ from the English labels, so matching on English label text will not find
        /// these.
        /// </summary>
        public const string TXT_MID = "IDM: ";
        public const string TXT_TID = "IDT: ";
        public const string TXT_REF_NUMBER = "NO REF: ";
        public const string TXT_BATCH_NUMBER = "NO LOT: ";
        public const string TXT_RRN = "NRE: ";
        public const string TXT_APPR_CODE = "CODE APPR: ";
        public const string TXT_TRACE = "TRACE: ";
        public const string TXT_CLERK_ID = "NO COMMIS: ";
        /// <summary>
        /// Same masked placeholder and the same two trailing spaces as the English value.
        /// </summary>
        public const string TXT_EXPIRATION = "**/**  ";

        /// <summary>
        /// Leading spaces match the English amount labels, but the words are longer. For example,
        /// FRAIS SUPP. is 12 characters with its space, against 10 for SURCHARGE.
        /// </summary>
        public const string TXT_AMOUNT = " MONTANT";
        public const string TXT_TIP = " POURB";
        public const string TXT_CASHBACK = " RETRAIT";
        public const string TXT_SURCHARGE = " FRAIS SUPP.";
        public const string TXT_TOTAL = " TOTAL";
        public const string TXT_SIGNATURE_NOT_REQUIRED = "SIGNATURE NON REQUISE";
        public const string TXT_AID = "AID: ";
        public const string TXT_TVR = "TVR: ";
        public const string TXT_TSI = "TSI: ";
        public const string TXT_INVOICE_NUMBER = "FACTURE#: ";
        public const string TXT_MERCHANT_COPY = "COPIE MARCHAND";
        public const string TXT_CUSTOMER_COPY = "COPIE CLIENT";

        //PAYMENT MESSAGES
        public const string TXT_SETTLEMENT_RPT = "RAP REGLEMENT";
        public const string TXT_BATCH_SALES = "VENTES";
        /// <summary>
        /// Indented with two spaces like the English batch sub-lines. The batch cashback text is
        /// REMISE D'ARGENT while the single-transaction label above reads RETRAIT, so the two are
        /// not interchangeable.
        /// </summary>
        public const string TXT_BATCH_TIPS = "  POURB";
        public const string TXT_BATCH_CASHBACK = "  REMISE D'ARGENT";
        public const string TXT_BATCH_RETURNS = "RETOURS";
        public const string TXT_BATCH_VOID = "ANNULATIONS";
        public const string TXT_BATCH_TOTAL = "TOTAL";
        public const string TXT_SETTLEMENT_SUCCESSFUL = "REGLEMENT ACCOMPLI";
        public const string TXT_000_ACCEPTED = "000 ACCEPTE";
        public const string TXT_END_OF_REPORT = "FIN DE RAPPORT";

        // TEXT ERROR MESSAGES
        public const string TXT_DECLINED_BY_HOST = "REFUSEE PAR L'HOTE";
        public const string TXT_COMMUNICATION_ERROR = "ERREUR DE COMMUNICATION";
        public const string TXT_CANCELLED_BY_USER = "ANNULEE PAR L'USAGER";
        /// <summary>
        /// At 54 characters, this is more than twice the 23-character English TXT_TIMED_OUT.
        /// </summary>
        public const string TXT_TIMED_OUT = "DELAI DE TEMPS DEPASSE SUR LA SAISIE PAR L'UTILISATEUR";
        public const string TXT_TRANSACTION_NOT_COMPLETED = "TRANSACTION NON COMPLETEE";
        public const string TXT_BATCH_EMPTY = "LOT VIDE";
        public const string TXT_DECLINED_BY_MERCHANT = "REFUSEE PAR LE MARCHAND";
        public const string TXT_RECORD_NOT_FOUND = "ENREGISTREMENT NON TROUVE";
        public const string TXT_TRANSACTION_ALREADY_VOIDED = "TRANSACTION DEJA ANNULEE";
        public const string TXT_INVALID_ECR_PARAMETER = "MAUVAIS PARAMETRE ECR";
        public const string TXT_BATTERY_LOW = "BATTERIE FAIBLE";
        public const string TXT_UNKNOWN_STATUS = "STATUT INCONNU";

        //TRANSACTIONS
        public const string TXT_DEBIT_SALE = "VENTE DEBIT";
        public const string TXT_DEBIT_RETURN = "RETOUR DEBIT";
        /// <summary>
        /// Debit names put DEBIT after the action word, as in VENTE DEBIT. Text therefore cannot be
        /// built by swapping single words between the two languages.
        /// </summary>
        public const string TXT_DEBIT_VOID = "ANNULER DEBIT";
        
        public const string TXT_SALE = "VENTE";
        public const string TXT_RETURN = "RETOUR";
        public const string TXT_VOID_SALE = "ANNULER VENTE";

        //CARD TYPES
        public const string TXT_DEBIT = "DEBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_AMEX = "AMEX";
        public const string TXT_DINERS_CLUB = "DINERS CLUB";
        public const string TXT_DISCOVER = "DISCOVER";
        public const string TXT_JCB = "JCB";
        public const string TXT_UNION_PAY_CARD = "CARTE UNION PAY";
        public const string TXT_CREDIT_CARD = "CARTE DE CREDIT";

        public const string TXT_GIFT_CARD = "CARTE CADEAU"; 
        
        public const string TXT_CASH = "COMPTANT";
        public const string TXT_EBT_FOOD_STAMP = "EBT FOOD STAMP";
        public const string TXT_EBT_CASH_BENEFIT = "EBT CASH BENEFIT";

        public const string TXT_APPROVED = "APPROUVEE";
        public const string TXT_DECLINED = "REFUSEE";
        public const string TXT_TRANSACTION_CANCELLED = "OPERATION ANNULEE";
        public const string TXT_NOT_COMPLETED = "NON COMPLETEE";

        // CARD MODES
        public const string TXT_SWIPED = "Glissee";
        public const string TXT_CHIP = "Puce";
        public const string TXT_PROXIMITY = "Proximite";
        public const string TXT_MANUAL_CP = "Manuelle CP";
        public const string TXT_CHIP_SWIPED = "Puce/Glissee";
        public const string TXT_CHIP_MANUAL = "Puce/Manuelle";
        public const string TXT_MANUAL_CNP = "Manuelle CNP";

        // ACCOUNTS
        public const string TXT_DEFAULT = "PAR DEFAUT";
        public const string TXT_SAVINGS = "EPARGNE";
        public const string TXT_CHEQUING = "CHEQUES";
    }
}
