/*
 * How the card was read, with taps split by whether a chip is supported.
 */
namespace ZenmeTec
{
    public enum Card_Entry_Mode_Moneris
    {
        SWIPED,
        MANUALLY_ENTERED,
        INSERTED,
        SWIPED_AT_FALLBACK,
        MANUALLY_ENTERED_AT_FALLBACK,
        TAPPED_CHIP_NOT_SUPPORTED,
        TAPPED_CHIP_SUPPORTED
    };
}
