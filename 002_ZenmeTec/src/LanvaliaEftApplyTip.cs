namespace ZenmeTec
{
    /// <summary>
    /// response.Tip flag: 1 when the amount includes a tip.
    /// </summary>
    public enum LanvaliaEftApplyTip
    {
        LanvaliaApplyTip = 1
    }
}
