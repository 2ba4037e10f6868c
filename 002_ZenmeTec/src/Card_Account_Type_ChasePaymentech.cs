/*
 * Account choice for this processor: default, savings or chequing.
 */
namespace ZenmeTec
{
    public enum Card_Account_Type_ChasePaymentech
    {
        DEFAULT,
        SAVINGS,
        CHEQUING
    };
}
