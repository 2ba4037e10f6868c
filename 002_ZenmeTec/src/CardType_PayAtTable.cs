/*
 * Card and tender kinds for pay-at-table, numbered implicitly from 0.
 */
namespace ZenmeTec
{
    public enum CardType_PayAtTable
    {
        DEBIT,
        MCRD,
        VISA,
        DINER,
        DSCVR,
        AMEX,
        JCB,
        PRIVATELABEL,
        CASH,
        GIFT
    };
}
