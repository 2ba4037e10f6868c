/*
 * Three execution-mode names kept as strings, each equal to its own member name.
 */
namespace ZenmeTec.FreebeesLegacy.Client;

public static class ExecutionTypes
{
  public const string Calculate = "Calculate";
  public const string Execute = "Execute";
  public const string Authorize = "Authorize";
}
