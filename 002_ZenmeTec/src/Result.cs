namespace ZenmeTec
{
    /// <summary>
    /// The value EftPayFactoUSAProcess writes to response.Result: 1 approved, 0 otherwise.
    /// </summary>
    public enum Result
    {
        NotValidated = 0,
        Approved = 1
    }
}
