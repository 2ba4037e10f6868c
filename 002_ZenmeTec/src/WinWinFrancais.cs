/*
 * French counterparts of WinWinEnglish, written without the accent on TROUVE.
 */
namespace ZenmeTec;

public static class WinWinFrancais
{
  public const string MSG_MEMBER_NOT_FOUND = "MEMBRE NON TROUVE";
  public const string MSG_NO_COUPONS_AVAILABLE = "AUCUN COUPON N'EST DISPONIBLE";
}
