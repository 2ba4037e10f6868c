/*
 * Two card kinds; GiftCard is 0 and therefore the default value.
 */
namespace ZenmeTec;

public enum LanvaliaPrepaidCardType
{
  GiftCard,
  Promo,
}
