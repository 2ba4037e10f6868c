/*
 * English coupon error messages; VelCloudFrancais holds the same two names.
 */
namespace ZenmeTec;

public static class VelCloudEnglish
{
  public const string MSG_COUPON_NOT_FOUND = "THE COUPON IS NOT FOUND";
  public const string MSG_COUPON_EXPIRED = "THE COUPON HAS EXPIRED";
}
