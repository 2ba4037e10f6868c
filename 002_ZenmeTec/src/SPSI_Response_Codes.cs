namespace ZenmeTec
{
    /// <summary>
    /// Final codes EftMonerisCANProcess tests on the P400 path. APPROVED is 99, the code the
    /// terminal's "099" status and the approved host codes (000-009, 023-029) map to;
    /// PARTIAL_APPROVED is 10 (TRANSACTION_PARTIALLY_APPROVED, host code 010). PRINT_ONLY, a
    /// success code with no amounts to read, has no number in the code; it gets one of its own.
    /// </summary>
    public enum SPSI_Response_Codes
    {
        PARTIAL_APPROVED = 10,
        APPROVED = 99,
        PRINT_ONLY = 999
    }
}
