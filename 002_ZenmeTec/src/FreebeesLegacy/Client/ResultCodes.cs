/*
 * Result codes as two-digit strings, "00" through "03", with the warning variants placed between
 * plain success and failure.
 */
namespace ZenmeTec.FreebeesLegacy.Client;

public static class ResultCodes
{
  public const string Success = "00";
  public const string SuccessWithWarnings = "01";
  public const string FailureWithWarnings = "02";
  public const string Failure = "03";
}
