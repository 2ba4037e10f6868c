namespace ZenmeTec
{
    /// <summary>
    /// The small enums GcGivexProcess reads. They are nested so they cannot clash with the
    /// processors' own TransactionType in namespace ZenmeTec.
    /// </summary>
    public partial class GcGivexProcess
    {
        /// <summary>
        /// Compared with request.TransactionType, so the values are the POS gift-card types:
        /// the configuration step (32), forced redemption (33), balance (34), cancel (35) and
        /// state (49). Void is the timeout reversal, which the POS does not send (31, automatic
        /// void).
        /// </summary>
        public enum TransactionType
        {
            TransactionType_Void = 31,
            TransactionType_Redemption = 32,
            TransactionType_ForcedRedemption = 33,
            TransactionType_SecureBalance = 34,
            TransactionType_Cancel = 35,
            TransactionType_State = 49,
        }

        /// <summary>
        /// Compared with request.Language: French 0 and English 1, as the POS sends them.
        /// </summary>
        public enum VelLanguage
        {
            VelLanguage_French = 0,
            VelLanguage_English = 1,
            VelLanguage_Spanish = 2,
            VelLanguage_Portuguese = 3,
            VelLanguage_Chinois = 4,
            VelLanguage_Suedois = 5,
            VelLanguage_Allemand = 6,
            VelLanguage_Italien = 7,
        }

        /// <summary>
        /// Keys of the parsed Givex reply fields.
        /// </summary>
        public enum SPSI_Givex
        {
            TRANSACTION_CODE,
            RESULT,
            ERROR_MESSAGE,
            GIVEX_TRANSACTION_REFERENCE,
            AMOUNT_REDEEMED,
            CERTIFICATE_BALANCE,
            CERTIFICATE_EXPIRATION_DATE,
            POINTS_BALANCE,
            CURRENCY_CODE,
            MEMBER_NAME,
            RECEIPT_MESSAGE,
        }

        /// <summary>
        /// Receipt line style; Normal is written as "Font" 0, the standard printer line.
        /// </summary>
        public enum ReceiptLineType
        {
            Normal = 0,
        }
    }
}
