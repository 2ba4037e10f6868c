using System;
using System.Globalization;

namespace ZenmeTec.AnyCard.Client
{
    public class GetTokenResponse : ResponseBase
    {
        [Newtonsoft.Json.JsonProperty("TOKEN")]
        public string Token { get; set; }

        /// <summary>
        /// The expiry is not in the JSON body; it is filled from a response header after parsing.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime TokenExpiry { get; set; }
    }

    internal class GcAnyCardGetToken : GcAnyCardBase<GetTokenResponse>
    {
        public GcAnyCardGetToken( IVelbeTecRequest req )
            : base(req)
        {
        }

        public override (GetTokenResponse, Error) Send( IVelbeTecRequest req )
        {
            var query = "apiKey="+ApiKey;
            // The token call uses basic authorisation, since no bearer token exists yet.
            var (status, body, headers, err) = Send( POST, "api_get_token/", query, new EmptyContent(), new BasicAuthorisation( Username, Password) );
            if ( err != null )
                return (null, err);
            (GetTokenResponse resp, err) = ParseJson<GetTokenResponse>( status, body );
            if ( err != null )
                return (resp, err);
            // A missing, empty or unparsable expiry header leaves TokenExpiry at its default
            // value, and the token is still returned.
            string strExpiry = headers.Get(HEADER_TOKEN_EXPIRY);
            if ( !String.IsNullOrEmpty( strExpiry ) ) {
                DateTime exp;
                if (  DateTime.TryParseExact( strExpiry, "R",  // Use the rfc1123 / RFC850 expected format InvariantCulture is important ( .NET .. the none culture one is english, and is to be used with 'universal' culture formats).
                                             CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal // Make sure we get UTC time.
                                            , out exp ) )
                    resp.TokenExpiry = exp;
            }
            return (resp, err);
        }
    }
}
