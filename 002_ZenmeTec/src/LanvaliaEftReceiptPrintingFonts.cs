namespace ZenmeTec
{
    /// <summary>
    /// Receipt line fonts. Large3 is 3, the font the twin EftCardConnectUSAProcess writes as a
    /// literal on the same amount lines.
    /// </summary>
    public enum LanvaliaEftReceiptPrintingFonts
    {
        Large3 = 3
    }
}
