/*
 * How the card was read: swipe, chip, tap, manual, or a fallback from chip.
 */
namespace ZenmeTec
{
    public enum Card_Entry_Mode_Elavon
    {
        MAGNETIC_STRIPE,
        INSERT_CHIP,
        TAP_CONTACTLESS,
        MANUAL_ENTRY,
        CHIP_FALLBACK_TO_SWIPE,
        CHIP_FALLBACK_TO_MANUAL,
        CARD_NOT_PRESENT_MANUAL
    };
}
