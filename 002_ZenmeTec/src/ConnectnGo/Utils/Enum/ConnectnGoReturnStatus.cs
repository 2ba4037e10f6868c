/*
 * Outcome codes for this provider's calls.
 */
namespace ZenmeTec.ConnectnGo.Utils.Enum;

public enum ConnectnGoReturnStatus
{
  SUCCESS,
  CONNECTION_ERROR,
  TRANSACTION_NOT_COMPLETED,
  NO_AMOUNT_AVAILABLE,
  NO_RECORDS_FOUND,
  INVALID_CARD_INFO,
  NO_BENEFITS_AVAILABLE,
  /// <summary>
  /// Aliases: INVALID_AMOUNT equals NO_AMOUNT_AVAILABLE (3) and BAD_CARD_TYPE equals
  /// INVALID_CARD_INFO (5), so one switch cannot list both names of a pair as cases.
  /// </summary>
  INVALID_AMOUNT = NO_AMOUNT_AVAILABLE,
  BAD_CARD_TYPE = INVALID_CARD_INFO,
}
