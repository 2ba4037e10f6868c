/*
 * Card brands and tender kinds, including gift and cash but not EBT, with implicit values from 0.
 */
namespace ZenmeTec
{
    public enum Customer_Card_Type_TDBank
    {
        DEBIT,
        VISA,
        MASTERCARD,
        AMEX,
        DINERS_CLUB,
        DISCOVER_CARD,
        JCB,
        UNION_PAY_CARD,
        OTHER_CREDIT_CARD,
        GIFT_CARD,
        CASH
    };
}
