/*
 * Two English messages whose texts also appear in the DataCandy English class.
 */
namespace ZenmeTec;

public static class WinWinEnglish
{
  public const string MSG_MEMBER_NOT_FOUND = "MEMBER NOT FOUND";
  public const string MSG_NO_COUPONS_AVAILABLE = "NO COUPONS AVAILABLE";
}
