namespace ZenmeTec
{
    /// <summary>
    /// The POS language numbers (as LanvaliaEftCardLanguage), as int constants for comparisons
    /// with request.Language.
    /// </summary>
    public static class LanvaliaLanguage
    {
        public const int FR = 0;
        public const int EN = 1;
    }

    public enum EftLanguages
    {
        French = 0,
        English = 1
    }

    /// <summary>
    /// The value written to response.Result: 1 for a success, 0 otherwise.
    /// </summary>
    public enum LanvaliaEftResult
    {
        Failed = 0,
        Declined = 0,
        Success = 1,
        Approved = 1
    }
}
