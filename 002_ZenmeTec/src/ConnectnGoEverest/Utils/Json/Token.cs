namespace ZenmeTec.ConnectnGoEverest.Utils.Json
{
    /// <summary>
    /// OAuth password-grant reply of /oauth/token.
    /// </summary>
    public class Token
    {
        public string Token_Type { get; set; }
        public int Expires_In { get; set; }
        public string Access_Token { get; set; }
        public string Refresh_Token { get; set; }
    }
}
