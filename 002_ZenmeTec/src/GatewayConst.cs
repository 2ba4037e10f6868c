namespace ZenmeTec
{
    /// <summary>
    /// Result codes and error texts of the gateway's own replies. The texts are the GeneralEnglish
    /// and GeneralFrancais ones of the same meaning.
    /// </summary>
    public static class GatewayConst
    {
        public const int RESULT_NOK = 0;
        public const int RESULT_OK = 1;

        public const string ERR_EN_SUCCESS = GeneralEnglish.MSG_SUCCESS;
        public const string ERR_FR_SUCCESS = GeneralFrancais.MSG_SUCCESS;
        public const string ERR_EN_OPERATION_NOT_SUPPORTED = GeneralEnglish.TXT_OPERATION_NOT_SUPPORTED;
        public const string ERR_FR_OPERATION_NOT_SUPPORTED = GeneralFrancais.TXT_OPERATION_NOT_SUPPORTED;
        public const string ERR_EN_TERMINAL_NOT_SUPPORTED = GeneralEnglish.TXT_TERMINAL_NOT_SUPPORTED;
        public const string ERR_FR_TERMINAL_NOT_SUPPORTED = GeneralFrancais.TXT_TERMINAL_NOT_SUPPORTED;
        public const string ERR_EN_A_DLL_IS_MISSING = GeneralEnglish.TXT_MISSING_DDL;
        public const string ERR_FR_A_DLL_IS_MISSING = GeneralFrancais.TXT_MISSING_DDL;
    }
}
