/*
 * Per-processor language enums, each with ENGLISH = 0, FRENCH = 1 and SPANISH = 2, plus a POS
 * Language enum that reverses the first two. Converting between them needs an explicit mapping:
 * casting Language.English (1) to Language_Moneris yields FRENCH.
 */
namespace ZenmeTec
{
    public enum Language_Moneris
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    public enum Language_FirstData
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    public enum Language_Heartland
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    public enum Language_Elavon
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    public enum Language_ChasePaymentech
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    public enum Language_TDBank
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    public enum Language_GlobalPayments
    {
        ENGLISH = 0,
        FRENCH = 1,
        SPANISH = 2
    }

    /// <summary>
    /// The POS language (as LanvaliaEftCardLanguage): French = 0, English = 1.
    /// </summary>
    public enum Language
    {
        French = 0,
        English = 1
    }
}
