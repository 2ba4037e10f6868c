/*
 * Three values; DebitCredit is 0, so it is what default(LanvaliaEftCardGroup) gives.
 */
namespace ZenmeTec;

public enum LanvaliaEftCardGroup
{
  DebitCredit,
  CreditOnly,
  DebitOnly,
}
