/*
 * Selects a blank tip line alone or with a tip-approval signature line.
 */
namespace ZenmeTec
{
    public enum Blank_Tip_Line_TDBank
    {
        PRINT_BLANK_TIP_LINE,
        PRINT_BLANK_TIP_lINE_WITH_TIP_APPROVAL_SIGNATURE_LINE
    };
}
