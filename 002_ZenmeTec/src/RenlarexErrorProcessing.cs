namespace ZenmeTec.Eft450
{
    /// <summary>
    /// Receipt language numbers the Moneris receipts compare with (0 English, 1 French).
    /// </summary>
    public static class RenlarexErrorProcessing
    {
        public const int LANGUAGE_ENG = 0;
        public const int LANGUAGE_FRW = 1;
    }
}
