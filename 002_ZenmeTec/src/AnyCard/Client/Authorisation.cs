using System;
using System.Text;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Base class for authorisation headers support.
    /// </summary>
    public abstract class Authorisation
    {
        public abstract string GetHeaderValue();
    }

    /// <summary>
    /// Used to fetch a token only.
    /// </summary>
    public class BasicAuthorisation : Authorisation
    {
        /// <summary>
        /// Produces base64 of "user:password" in UTF-8, as HTTP basic authentication expects.
        /// </summary>
        public BasicAuthorisation( string user, string password )
        {
            var toEnc = user+":"+password;
            var res = Convert.ToBase64String(Encoding.UTF8.GetBytes(toEnc));
            _token = res;
        }
        string _token { get; }

        public override string GetHeaderValue()
        {
            return "Basic " + _token;
        }
    }

    /// <summary>
    /// Used to ... everything else.
    /// </summary>
    public class TokenAuthorisation : Authorisation
    {
        /// <summary>
        /// The token is stored as given; a null token yields "Bearer " with nothing after it.
        /// </summary>
        public TokenAuthorisation( string token )
        {
            _token = token;
        }
        string _token { get; }

        public override string GetHeaderValue()
        {
            return "Bearer " + _token;
        }
    }
}
