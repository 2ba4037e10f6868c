/*
 * Three values, 0 to 2, separating cashless, pre-purchased item and benefit transactions.
 */
namespace ZenmeTec.ConnectnGo.Utils.Enum;

public enum ConnectnGoSaveTxnType
{
  CASHLESS,
  PREPURCHASEDITEM,
  BENEFITS,
}
