namespace ZenmeTec
{
    /// <summary>
    /// The 0/1 flags of the response (PrintReceipt, Tip, PrintHeader, VerifySignature).
    /// </summary>
    public enum OptionWindow
    {
        No = 0,
        Yes = 1
    }
}
