namespace ZenmeTec.ConnectnGoEverest.Utils.Json
{
    /// <summary>
    /// Wallet holder; Image is the picture sent back to the POS as Photo.
    /// </summary>
    public class Account
    {
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Image { get; set; }
    }
}
