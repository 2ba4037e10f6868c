namespace ZenmeTec
{
    /// <summary>
    /// One element of the JSON list the BIN service returns from /partners/binRanges, e.g.
    /// [{"BinRange":4512}]. BinRange is the card-number prefix the P400 adds as a low/high range.
    /// </summary>
    public class BINResponse
    {
        public int BinRange { get; set; }
    }
}
