namespace ZenmeTec;

/// <summary>
/// Explicit values with gaps (12–17, 20, 24–96). Keep the existing numbers and give new brands
/// unused ones.
/// </summary>
public enum LanvaliaEftCardBrand
{
  Unknown = 0,
  Visa = 1,
  Mastercard = 2,
  Debit = 3,
  Amex = 4,
  Diners = 5,
  Private = 6,
  Jcb = 7,
  Gas = 8,
  Sears = 9,
  Discover = 10, // 0x0000000A
  Blanche = 11, // 0x0000000B
  AccordD = 18, // 0x00000012
  Cap = 19, // 0x00000013
  Electron = 21, // 0x00000015
  Maestro = 22, // 0x00000016
  ChinaUnionPay = 23, // 0x00000017
  /// <summary>
  /// Values 97–99 are set apart from the card brands for non-card tenders.
  /// </summary>
  SmartCardCharge = 97, // 0x00000061
  SmartCardPoint = 98, // 0x00000062
  Cash = 99, // 0x00000063
}
