namespace ZenmeTec;

/// <summary>
/// Numbers are explicit and grouped by range: under 1000 for card acquirers, 1000s for gift cards
/// (Gc), 2000s for loyalty (Loy), and 3000 for VelCloud. Never renumber existing members. Give a
/// new member an unused number in its group.
/// </summary>
public enum LanvaliaEftAcquirer
{
  Unknown = 0,
  GlobalPaymentsUK = 1,
  FirstDataCAN = 2,
  MonerisCAN = 4,
  GlobalPaymentsCAN = 5,
  ChasePaymentechCAN = 6,
  ElavonCAN = 7,
  HeartlandUSA = 8,
  CardConnectUSA = 12, // 0x0000000C
  PayFactoCAN = 13, // 0x0000000D
  PayFactoUSA = 14, // 0x0000000E
  PayFactoWorldPay = 15, // 0x0000000F
  GcGivex = 1000, // 0x000003E8
  GcConnectnGo = 1001, // 0x000003E9
  GcAckroo = 1002, // 0x000003EA
  GcDataCandy = 1003, // 0x000003EB
  GcSeeMyApps = 1004, // 0x000003EC
  GcAnyCard = 1005, // 0x000003ED
  GcFreebeesLegacy = 1006, // 0x000003EE
  GcFreebees = 1007, // 0x000003EF
  /// <summary>
  /// The loyalty entries at the top of their range (2998, 2999) and this one at 1999 sit apart from
  /// the running numbers. Keep them as they are.
  /// </summary>
  GcWinWin = 1999, // 0x000007CF
  LoyGivex = 2000, // 0x000007D0
  LoyDataCandy = 2001, // 0x000007D1
  LoyConnectnGo = 2002, // 0x000007D2
  LoySeeMyApps = 2003, // 0x000007D3
  LoySpendGo = 2004, // 0x000007D4
  LoyAntavoSoldezo = 2005, // 0x000007D5
  LoyFreebeesLegacy = 2006, // 0x000007D6
  LoyFreebees = 2007, // 0x000007D7
  LoyWinWin = 2998, // 0x00000BB6
  LoyAckroo = 2999, // 0x00000BB7
  VelCloud = 3000, // 0x00000BB8
}
