/*
 * Lists operating modes. NONE is zero, so an unset field of this type reads as NONE.
 */
namespace ZenmeTec
{
    public enum Moneris_POSPAD_Mode
    {
        NONE = 0,
        SPT_MODE = 1,
        DHC_MODE = 2,
        SPT_CLOUD_MODE = 3
    }
}
