namespace ZenmeTec
{
    /// <summary>
    /// The request.TransactionType numbers EftMonerisCANProcess gives names to on the P400 POSPAD
    /// path. They are the wire values of LanvaliaEftTypeTransaction that GetRequestMessageP400Pospad
    /// builds a command for: 4 asks for the last response (79), 13 closes the batch (65), 16 runs a
    /// code download (85), 19 asks for the state (97), 29 is the refund correction (12) and 91 the
    /// tip configuration (57). The BIN range refresh is the dispatcher's MagstripeBin, sent after a
    /// "re-initialization required" (160): the terminal is initialised (90), then its BIN ranges
    /// are reloaded, as after status 52.
    /// </summary>
    public enum EftTransactionType
    {
        TRANSACTION_GET_LAST_RESPONSE = 4,
        TRANSACTION_CLOSE_BATCH = 13,
        TRANSACTION_UPDATE = 16,
        TRANSACTION_BINRANGE_REFRESH = (int)LanvaliaEftTypeTransaction.MagstripeBin,
        TRANSACTION_RELEVE = 19,
        TRANSACTION_CANCEL = 29,
        TRANSACTION_TIP_CONFIGURATION = 91
    }
}
