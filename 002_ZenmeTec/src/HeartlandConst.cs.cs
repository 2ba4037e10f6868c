/*
 * Three mode strings selecting debit and credit, credit only, or debit only.
 */
namespace ZenmeTec
{
    public static class HeartlandConst
    {
        public const string HP_SPSI_DEBIT_CREDIT = "All";
        public const string HP_SPSI_CREDIT_ONLY = "Credit";
        public const string HP_SPSI_DEBIT_ONLY = "Debit";
    }
}
