/*
 * Prepaid card operation codes with explicit, non-contiguous values. Casting a member to int gives
 * its code, and reordering the members leaves the codes unchanged.
 */
namespace ZenmeTec
{
    public enum DC_PrepaidOperationConst
    {
        DC_PosPadPrepaidActivation = 10,
        DC_PosPadPrepaidAdd = 11,
        DC_PosPadPrepaidClear = 12,
        DC_PosPadPrepaidVoid = 15,
        DC_PosPadPrepaidPurchase = 18,
        DC_PosPadPrepaidRefund = 19,
        DC_PosPadPrepaidActivationVoid = 26,
        DC_PosPadPrepaidAddVoid = 27,
        DC_PosPadPrepaidPurchaseVoid = 34,
        DC_PosPadPrepaidRefundVoid = 35,
    }
}
