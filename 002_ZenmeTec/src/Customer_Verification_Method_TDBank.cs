/*
 * How the cardholder was verified: not at all, by PIN, by signature, or by both.
 */
namespace ZenmeTec
{
    public enum Customer_Verification_Method_TDBank
    {
        NO_VERIFICATION,
        VERIFIED_BY_PIN, 
        SIGNATURE_REQUIRED,
        PIN_AND_SIGNATURE
    };
}
