namespace ZenmeTec;

/// <summary>
/// Explicit numbers with gaps (7, 9, 10, 25, 27, 36, 37, 61 unused). Prefixes group the members:
/// Eft for card, Gc for gift card, Loy for loyalty, Pat for checks and tables, Cpn for coupons, Gen
/// for general. Existing numbers must never change. Give new members a number after the highest
/// one.
/// </summary>
public enum LanvaliaEftTypeTransaction
{
  /// <summary>
  /// Zero is the default, so a transaction type that was never set reads as GenUnknown.
  /// </summary>
  GenUnknown = 0,
  EftPurchase = 1,
  EftRefund = 2,
  EftReversal = 3,
  EftDuplicate = 4,
  EftPreAuth = 5,
  EftPreAuthCompletion = 6,
  EftLastReport = 8,
  EftCancel = 11, // 0x0000000B
  EftBanking = 12, // 0x0000000C
  EftCloseBatch = 13, // 0x0000000D
  EftXBalance = 14, // 0x0000000E
  EftZBalance = 15, // 0x0000000F
  EftCallTMS = 16, // 0x00000010
  EftLogon = 17, // 0x00000011
  EftReset = 18, // 0x00000012
  EftState = 19, // 0x00000013
  EftOpenPort = 20, // 0x00000014
  EftClosePort = 21, // 0x00000015
  EftImplicitReversal = 22, // 0x00000016
  GenCloseMiriRen = 23, // 0x00000017
  EftVoid = 24, // 0x00000018
  EftPhonePurchase = 26, // 0x0000001A
  GenClosePipe = 28, // 0x0000001C
  EftVoidRefund = 29, // 0x0000001D
  EftPingWithLog = 30, // 0x0000001E
  EftAutomaticVoid = 31, // 0x0000001F
  GcConfig = 32, // 0x00000020
  GcForcedRedemption = 33, // 0x00000021
  GcBalance = 34, // 0x00000022
  GcRedemptionCancel = 35, // 0x00000023
  EftCardVerify = 38, // 0x00000026
  GcReload = 39, // 0x00000027
  GcRedemption = 40, // 0x00000028
  LoyProfileSearch = 41, // 0x00000029
  LoyRewardCouponsList = 42, // 0x0000002A
  GcCashOutCard = 43, // 0x0000002B
  LoyAddPoints = 44, // 0x0000002C
  PatGetChecks = 45, // 0x0000002D
  PatApplyPayment = 46, // 0x0000002E
  GcActivation = 47, // 0x0000002F
  GcRefund = 48, // 0x00000030
  GcState = 49, // 0x00000031
  LoyState = 50, // 0x00000032
  LoyConfig = 51, // 0x00000033
  LoyCardInfo = 52, // 0x00000034
  LoyCreateProfile = 53, // 0x00000035
  LoyAssociateProfile = 54, // 0x00000036
  LoyAccumulation = 55, // 0x00000037
  LoyBalance = 56, // 0x00000038
  LoyRewardRedemptionCancel = 57, // 0x00000039
  LoyAccumulationCancel = 58, // 0x0000003A
  LoyDiscountPromos = 59, // 0x0000003B
  LoyRedemption = 60, // 0x0000003C
  LoyRewardRedemption = 62, // 0x0000003E
  LoyGetConfig = 63, // 0x0000003F
  EftExtendedConfiguration = 64, // 0x00000040
  LoyCreateCard = 65, // 0x00000041
  LoyRedemptionCancel = 66, // 0x00000042
  GcActivationCancel = 67, // 0x00000043
  GcReloadCancel = 68, // 0x00000044
  GcRefundCancel = 69, // 0x00000045
  GcRedemptionPartialCancel = 70, // 0x00000046
  GcReloadPartialCancel = 71, // 0x00000047
  CpnConfig = 72, // 0x00000048
  CpnState = 73, // 0x00000049
  CpnGetCoupon = 74, // 0x0000004A
  PatGetTables = 75, // 0x0000004B
  EftPair = 76, // 0x0000004C
  EftUnpair = 77, // 0x0000004D
  EftRetrieveCardTrackData = 78, // 0x0000004E
  EftForcedPurchase = 79, // 0x0000004F
  GenGetLogs = 80, // 0x00000050
  EftTipAdjust = 81, // 0x00000051
  LoyCommit = 82, // 0x00000052
  LoyRefund = 83, // 0x00000053
  LoyRefundCancel = 84, // 0x00000054
  LoyDiscountApply = 85, // 0x00000055
  LoyDiscountVoid = 86, // 0x00000056
  EftPreAuthAdjust = 87, // 0x00000057
  EftFinalizeAdjust = 88, // 0x00000058
  EftTrxData = 89, // 0x00000059
  EftRemediation = 90, // 0x0000005A
  TipConfiguration = 91, // 0x0000005B
  LoySeeMyAppsInit = 92, // 0x0000005C
  GcDeactivate = 93, // 0x0000005D
  LoyReleasePayment = 94, // 0x0000005E
  GcCreateCard = 95, // 0x0000005F
  // Older names still used by the gateway, each the member of the same meaning.
  NoTransaction = GenUnknown,
  Sale = EftPurchase,
  Refund = EftRefund,
  Duplicate = EftDuplicate,
  PreAuth = EftPreAuth,
  TransactionLog = EftLastReport,
  Reconciling = EftCloseBatch,
  TerminalStatistics = EftXBalance,
  EodQualifier = EftZBalance,
  OpenPort = EftState,
  Initialization = EftOpenPort,
  ClosePort = EftClosePort,
  CloseApplication = GenCloseMiriRen,
  ClosePipe = GenClosePipe,
  ReverseRefund = EftVoidRefund,
  CommLogging = EftPingWithLog,
  ReverseSale = EftAutomaticVoid,
  LoyUpdateProfile = LoyAssociateProfile,
  LoyRewardApply = LoyRewardRedemption,
  LoyReturnConfig = LoyGetConfig,
  TerminalConfig = EftExtendedConfiguration,
  VelConfig = CpnConfig,
  CouponsList = CpnState,
  CouponApply = CpnGetCoupon,
  ReadCardTrack2 = EftRetrieveCardTrackData,
  LoyDiscountsApply = LoyDiscountApply,
  LoyDiscountsRelease = LoyDiscountVoid,
  // Older names with no member of the same meaning.
  BatchUpload = 96,
  CardVerification = 97,
  Diagnostic = 98,
  FindDiscounts = 99,
  GcPreAuth = 100,
  GcPreAuthCompletion = 101,
  GetTerminalStatus = 102,
  GetTransaction = 103,
  LoyAccumulationUpdate = 104,
  LoyCardStatus = 105,
  MagstripeBin = 106,
  RecurringWithToken = 107,
  Registration = 108,
  SaleWithToken = 109,
  Token = 110,
  TokenDelete = 111,
  TokenUpdate = 112,
  UpdatePaymentInfos = 113,
}
