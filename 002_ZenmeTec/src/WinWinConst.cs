/*
 * Language tags "en" and "fr", plus amount, percent and points kinds numbered 0 to 2.
 */
namespace ZenmeTec;

public static class WinWinConst
{
  public const string WW_ENGLISH = "en";
  public const string WW_FRENCH = "fr";
  public const int WW_AMOUNT = 0;
  public const int WW_PERCENT = 1;
  public const int WW_POINTS = 2;
}
