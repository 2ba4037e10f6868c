/*
 * Provide user-facing strings in French and English behind one ITranslations interface. Error
 * texts become Error messages, and TXT_ entries are transaction titles returned by the responses'
 * GetLabel. LBL_ entries are receipt labels that each end with ": " so the value can follow on the
 * same line.
 */
namespace ZenmeTec.Givex.Translations
{
    /// <summary>
    /// Stateless struct: every member is a constant expression-bodied property, so a default
    /// instance is all that is needed.
    /// </summary>
    public struct French : ITranslations
    {
        /// <summary>
        /// Used when a send or receive times out; that Error is flagged reversible.
        /// </summary>
        public string ERR_TIMEDOUT => "Délai d'attente dépassé";

        public string MSG_INVALID_RESPONSE => "Format de réponse invalide";
        public string MSG_INTERNAL_ERROR => "Erreur interne";

        public string TXT_FORCEDREDEMPTION => "ENCAISSEMENT";
        public string TXT_SECUREBALANCE => "SOLDE SECURISE";
        public string TXT_CANCEL => "ANNULATION";
        public string TXT_ACTIVATE => "ACTIVATION";
        public string TXT_REGISTER => "ENREGISTREMENT";
        public string TXT_INCREMENT => "INCREMENT";

        public string LBL_DATETIME => "DATE/HEURE: ";
        public string LBL_USER => "NO UTILISATEUR: ";
        public string LBL_CHECK => "FACTURE: ";
        public string LBL_TRANSACTION => "NO TRANS: ";
        public string LBL_CARD => "CARTE: ";
        public string LBL_PIN => "NIP: ";
        public string LBL_EXPIRY => "EXPIRATION: ";
        public string LBL_BALANCE => "SOLDE: ";
        public string LBL_AMOUNT_REDEEMED => "MONTANT ENCAISSE: ";
        public string TXT_APPROVED => "APPROUVEE";
        public string TXT_DECLINED => "REFUSEE";
        public string TXT_THANKYOU => "MERCI!";
    }

    /// <summary>
    /// Mirrors French member for member; both must implement the whole ITranslations interface.
    /// </summary>
    public struct English : ITranslations
    {
        public string ERR_TIMEDOUT => "Request timed out";
        public string MSG_INVALID_RESPONSE => "Invalid response format";
        public string MSG_INTERNAL_ERROR => "Interne error";

        public string TXT_FORCEDREDEMPTION => "REDEMPTION";
        public string TXT_SECUREBALANCE => "SECURE BALANCE";
        public string TXT_CANCEL => "CANCEL";
        public string TXT_ACTIVATE => "ACTIVATION";
        public string TXT_REGISTER => "REGISTER";
        public string TXT_INCREMENT => "INCREMENT";

        public string LBL_DATETIME => "DATE/TIME: ";
        public string LBL_USER => "USER ID: ";
        public string LBL_CHECK => "CHECK: ";
        public string LBL_TRANSACTION => "TRANS. NO: ";
        public string LBL_CARD => "CARD: ";
        public string LBL_PIN => "PIN: ";
        public string LBL_EXPIRY => "EXPIRY: ";
        public string LBL_BALANCE => "BALANCE: ";
        public string LBL_AMOUNT_REDEEMED => "REDEEM AMOUNT: ";
        public string TXT_APPROVED => "APPROVED";
        public string TXT_DECLINED => "DECLINED";
        public string TXT_THANKYOU => "THANK YOU!";
    }
}
