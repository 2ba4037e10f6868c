namespace ZenmeTec
{
    /// <summary>
    /// Line type passed to BlankLine; the default is 0, BlankLine's own default.
    /// </summary>
    public enum PrintPosition
    {
        PPos_DEFAULT = 0
    }
}
