/*
 * Action codes as two-digit strings, "01" to "07"; the first four match LoyActionTypes in both
 * name and value.
 */
namespace ZenmeTec.FreebeesLegacy.Client;

public static class GcActionTypes
{
  public const string Transaction = "01";
  public const string Void = "02";
  public const string Refund = "03";
  public const string Negative = "04";
  public const string Load = "05";
  public const string Empty = "06";
  public const string Activate = "07";
}
