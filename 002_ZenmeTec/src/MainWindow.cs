namespace ZenmeTec
{
    /// <summary>
    /// Cardholder verification methods as the Moneris receipts compare them, in the order of
    /// Customer_Verification_Method_Moneris and of the field-315 mapping (M/N 0, P 1, S 2, B 3).
    /// Ints, because the receipts compare them as Convert.ToString(x) with "0".."3".
    /// </summary>
    public static class MainWindow
    {
        public const int CUSTOMER_VERIFICATION_METHOD_NO_SIG = 0;
        public const int CUSTOMER_VERIFICATION_METHOD_PIN = 1;
        public const int CUSTOMER_VERIFICATION_METHOD_SIG = 2;
        public const int CUSTOMER_VERIFICATION_METHOD_PIN_AND_SIGNATURE = 3;
    }
}
