/*
 * Kind of card-not-present sale: generic, phone, mail or e-commerce.
 */
namespace ZenmeTec
{
    public enum Card_Not_Present_TDBank
    {
        CARD_NOT_PRESENT,
        PHONE_ORDER,
        MAIL_ORDER,
        E_COMMERCE
    };
}
