/*
 * Action codes as two-digit strings, "01" to "04", matching the first four of GcActionTypes.
 */
namespace ZenmeTec.FreebeesLegacy.Client;

public static class LoyActionTypes
{
  public const string Transaction = "01";
  public const string Void = "02";
  public const string Refund = "03";
  public const string Negative = "04";
}
