/*
 * French coupon messages that match VelCloudEnglish member for member, written without accents.
 */
namespace ZenmeTec;

public static class VelCloudFrancais
{
  public const string MSG_COUPON_NOT_FOUND = "LE COUPON EST INEXISTANT";
  public const string MSG_COUPON_EXPIRED = "LE COUPON EST EXPIRE";
}
