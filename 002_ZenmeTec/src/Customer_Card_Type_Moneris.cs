/*
 * Card brands and tender kinds, including gift, cash and EBT. Members take implicit values from 0,
 * so inserting one renumbers the rest.
 */
namespace ZenmeTec
{
    public enum Customer_Card_Type_Moneris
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
        CASH, 
        EBT_FOOD_STAMP, 
        EBT_CASH_BENEFIT 
    };      
}
