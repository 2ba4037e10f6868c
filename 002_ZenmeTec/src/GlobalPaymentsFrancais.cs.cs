/*
 * French receipt, report and status text for Global Payments transactions, mirroring
 * GlobalPaymentsEnglish name for name and in the same order, with no behaviour of its own. Because
 * the two classes are kept parallel, a label added or renamed here needs the same change in the
 * English class. Unlike GeneralFrancais, most values here are written without accents, for example
 * REFUSEE and ANNULEE. The card brands, EMV tag labels and EBT texts stay identical to the English
 * ones.
 */
namespace ZenmeTec
{
    public static class GlobalPaymentsFrancais
    {
        public const string TXT_DUPLICATE = "DUPLICATA";
        public const string TXT_DEMO_MODE = "MODE DEMO";

        public const string TXT_IIN = "IIN: ";
        /// <summary>
        /// MID and TID keep their constant names but their text becomes IDM and IDT, so only the
        /// name, not the text, matches the English class.
        /// </summary>
        public const string TXT_MID = "IDM: ";
        public const string TXT_TID = "IDT: ";
        public const string TXT_REF_NUMBER = "NO REF: ";
        public const string TXT_BATCH_NUMBER = "NO LOT: ";
        public const string TXT_SEQ = "SEQ: ";
        public const string TXT_APPR_CODE = "CODE APPR: ";
        public const string TXT_CLERK_ID = "NO COMMIS: ";

        public const string TXT_EXPIRATION = "**/**  ";
        public const string TXT_AMOUNT = " MONTANT";
        /// <summary>
        /// The tip label is shortened to POURB. Like the other amount labels, it starts with a
        /// space and has no colon.
        /// </summary>
        public const string TXT_TIP = " POURB";
        public const string TXT_CASHBACK = " RETRAIT";
        public const string TXT_SURCHARGE = " FRAIS SUPP.";
        public const string TXT_TOTAL = " TOTAL";

        public const string TXT_SIGNATURE_NOT_REQUIRED = "SIGNATURE NON REQUISE";
        public const string TXT_AID = "AID: ";
        public const string TXT_TVR = "TVR: ";
        public const string TXT_TSI = "TSI: ";
        public const string TXT_TTQ = "TTQ: ";

        public const string TXT_INVOICE_NUMBER = "FACTURE#: ";

        public const string TXT_MERCHANT_COPY = "COPIE MARCHAND";
        public const string TXT_CUSTOMER_COPY = "COPIE CLIENT";

        public const string TXT_SETTLEMENT_RPT = "RAP REGLEMENT";
        public const string TXT_BATCH_SALES = "VENTES";
        public const string TXT_BATCH_TIPS = "  POURB";
        /// <summary>
        /// The cash back line reads REMISE D'ARGENT, with the same two-space indent as the English
        /// version, so the indentation is kept when the language changes.
        /// </summary>
        public const string TXT_BATCH_CASHBACK = "  REMISE D'ARGENT";
        public const string TXT_BATCH_RETURNS = "RETOURS";
        public const string TXT_BATCH_VOID = "ANNULATIONS";
        public const string TXT_BATCH_TOTAL = "TOTAL";
        public const string TXT_SETTLEMENT_SUCCESSFUL = "REGLEMENT ACCOMPLI";
        public const string TXT_000_ACCEPTED = "000 ACCEPTE";
        public const string TXT_END_OF_REPORT = "FIN DE RAPPORT";

        public const string TXT_DECLINED_BY_ACQUIRER = "REFUSEE PAR L'ACQUEREUR";
        public const string TXT_COMMUNICATION_ERROR = "ERREUR DE COMMUNICATION";
        public const string TXT_CANCELLED_BY_USER = "ANNULEE PAR L'USAGER";
        /// <summary>
        /// This message is several times the length of the English TIMED OUT ON USER INPUT, so any
        /// layout sized for the English text may need to allow for it.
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

        public const string TXT_DEBIT_SALE = "VENTE DEBIT";
        public const string TXT_DEBIT_RETURN = "RETOUR DEBIT";
        public const string TXT_DEBIT_VOID = "ANNULER DEBIT";
        public const string TXT_SALE = "VENTE";
        public const string TXT_RETURN = "RETOUR";
        public const string TXT_VOID_SALE = "ANNULER VENTE";
        public const string TXT_DEBIT = "DEBIT";
        public const string TXT_VISA = "VISA";
        public const string TXT_MASTERCARD = "MASTERCARD";
        public const string TXT_AMEX = "AMERICAN EXPRESS";
        public const string TXT_DINERS_CLUB = "DINERS CLUB";
        public const string TXT_DISCOVER = "DISCOVER";
        public const string TXT_JCB = "JCB";
        public const string TXT_UNIONPAY = "UNIONPAY";
        public const string TXT_CREDIT_CARD = "CARTE DE CREDIT";
        public const string TXT_GIFT_CARD = "CARTE CADEAU";
        public const string TXT_CASH = "COMPTANT";
        /// <summary>
        /// The EBT labels are left in English in this French class.
        /// </summary>
        public const string TXT_EBT_FOOD_STAMP = "EBT FOOD STAMP";
        public const string TXT_EBT_CASH_BENEFIT = "EBT CASH BENEFIT";
        public const string TXT_APPROVED = "APPROUVEE";
        public const string TXT_DECLINED = "REFUSEE";
        public const string TXT_TRANSACTION_CANCELLED = "OPERATION ANNULEE";
        public const string TXT_NOT_COMPLETED = "NON COMPLETEE";
        public const string TXT_DEFAULT = "PAR DEFAUT";
        public const string TXT_SAVINGS = "EPARGNE";
        public const string TXT_CHEQUING = "CHEQUES";
    }
}
