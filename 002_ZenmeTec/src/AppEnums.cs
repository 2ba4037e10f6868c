namespace ZenmeTec
{
    public static class AppEnums
    {
        /// <summary>
        /// Int flags sent by the POS (e.g. BIN_Secure): 1 true, 0 false.
        /// </summary>
        public enum Bool
        {
            False = 0,
            True = 1
        }
    }
}
