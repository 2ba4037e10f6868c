using ZenmeTec;

namespace MiriRen.Generic;

/// <summary>
/// Connect'n'Go operations, numbered as the POS transaction types the dispatcher routes to each of
/// them; compared as (byte) with request.TransactionType.
/// </summary>
public enum TypeOperation : byte
{
  LoyaltyIssue = (byte)LanvaliaEftTypeTransaction.LoyState,
  LoyaltyConfig = (byte)LanvaliaEftTypeTransaction.LoyConfig,
  LoyaltyRedeem = (byte)LanvaliaEftTypeTransaction.LoyAccumulation,
  LoyaltyBalance = (byte)LanvaliaEftTypeTransaction.LoyBalance,
  LoyaltyCancel = (byte)LanvaliaEftTypeTransaction.LoyAccumulationCancel,
  LoyaltyHisto = (byte)LanvaliaEftTypeTransaction.LoyDiscountPromos,
  LoyaltyRedeemItem = (byte)LanvaliaEftTypeTransaction.LoyRewardApply,
  LoyaltyCancelItem = (byte)LanvaliaEftTypeTransaction.LoyCommit,
  LoyaltyRedeem2 = (byte)LanvaliaEftTypeTransaction.LoyRefund,
  LoyaltyRedeemBenefit = (byte)LanvaliaEftTypeTransaction.LoyDiscountsApply,
  LoyaltyCancelBenefit = (byte)LanvaliaEftTypeTransaction.LoyDiscountsRelease,
  LoyaltyRedeemByAmount = (byte)LanvaliaEftTypeTransaction.LoyReleasePayment,
  LoyaltyComplete = (byte)LanvaliaEftTypeTransaction.LoyAccumulationUpdate,
}

/// <summary>
/// POS language codes (LanvaliaEftCardLanguage).
/// </summary>
public enum UserLanguage : byte
{
  French = 0,
  English = 1,
}
