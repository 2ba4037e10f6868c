using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ZenmeTec.AnyCard.Client
{
    /// <summary>
    /// Shared HTTPS transport of the AnyCard calls. Settings come from the request's GC_ fields at
    /// construction; every parameter travels in the query string and replies are JSON wrapped
    /// under "response".
    /// </summary>
    internal abstract class GcAnyCardBase<R> : EftProcessTools where R : ResponseBase
    {
        protected const string POST = "POST";
        protected const string GET = "GET";
        /// <summary>
        /// Reply header of api_get_token/ holding the token expiry (RFC 1123 date).
        /// </summary>
        protected const string HEADER_TOKEN_EXPIRY = "X-Token-Expiry";

        public GcAnyCardBase( IVelbeTecRequest req )
        {
            BaseUrl = req.GC_Host1 ?? "";
            TimeoutInMs = req.GC_Timeout;
            LogPath = req.LogPath;
            Username = req.GC_UserId;
            Password = req.GC_UserPw;
            ApiKey = req.GC_ApiKey;
            Token = req.INTERNAL_GC_Token;
            Card = SanitiseCardNum( req.NoCard );
            PIN = req.PIN;
            LocationId = req.GC_Branch;
        }

        protected string BaseUrl { get; private set; }
        protected int TimeoutInMs { get; private set; }
        protected string LogPath { get; private set; }

        public string Card { get; set; }
        public string PIN { get; set; }
        public string LocationId { get; set; }
        public string Token { get; set; }
        public string ApiKey { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }

        public abstract (R, Error) Send( IVelbeTecRequest req );

        /// <summary>
        /// Called after a new token was fetched, so the next Send uses it.
        /// </summary>
        public void UpdateToken( string token )
        {
            Token = token;
        }

        /// <summary>
        /// Trims the card number and drops one leading "m" or "M" (manual entry).
        /// </summary>
        public static string SanitiseCardNum( string s )
        {
            if ( string.IsNullOrEmpty( s ) )
                return s;
            s = s.Trim();
            if ( s.ToLowerInvariant().FirstOrDefault() == 'm' )
                return s.Substring( 1 );
            return s;
        }

        protected string UrlEncode( string s )
        {
            return Uri.EscapeDataString( s ?? "" );
        }

        /// <summary>
        /// Currency units with two decimals and a period, so 12.5 becomes "12.50".
        /// </summary>
        protected string AmountEncode( decimal amount )
        {
            return amount.ToString( "0.00", CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// The path is relative to GC_Host1 (https:// is added when no scheme is given).
        /// </summary>
        protected Uri MakeUri( string path, string query )
        {
            var baseUrl = BaseUrl.Contains( "://" ) ? BaseUrl : "https://" + BaseUrl;
            if ( !baseUrl.EndsWith( "/" ) )
                baseUrl += "/";
            return new Uri( baseUrl + path + ( string.IsNullOrEmpty( query ) ? "" : "?" + query ) );
        }

        /// <summary>
        /// Never throws. Any HTTP reply, error statuses included, comes back with its status, body
        /// and headers for ParseJson to judge; only a call that got no reply returns an Error.
        /// </summary>
        protected (HttpStatusCode? status, string body, WebHeaderCollection headers, Error err) Send( string method, string path, string query, BodyContent content, Authorisation auth )
        {
            try
            {
                var uri = MakeUri( path, query );
                var payload = content?.GetBody();
                LogSend( uri + ( payload == null ? " <no body>" : Environment.NewLine + payload ) );

                var req = WebRequest.CreateHttp( uri );
                req.Method = method;
                req.Timeout = TimeoutInMs;
                req.Accept = "application/json";
                if ( auth != null )
                    req.Headers[HttpRequestHeader.Authorization] = auth.GetHeaderValue();

                if ( payload != null )
                {
                    var buffer = Encoding.UTF8.GetBytes( payload );
                    req.ContentType = content.GetContentType();
                    req.ContentLength = buffer.Length;
                    using ( var stream = req.GetRequestStream() )
                        stream.Write( buffer, 0, buffer.Length );
                }
                else if ( method == POST )
                {
                    req.ContentLength = 0;
                }

                using ( var resp = req.GetResponse() as HttpWebResponse )
                    return ReadReply( resp );
            }
            catch ( WebException ex ) when ( ex.Response is HttpWebResponse )
            {
                Log( "***Erreur: " + ex.Message );
                using ( var resp = ex.Response as HttpWebResponse )
                    return ReadReply( resp );
            }
            catch ( Exception ex )
            {
                Log( "***Erreur: " + ex.Message );
                return (null, null, null, new Error( ex ));
            }
        }

        private (HttpStatusCode? status, string body, WebHeaderCollection headers, Error err) ReadReply( HttpWebResponse resp )
        {
            using ( var reader = new StreamReader( resp.GetResponseStream() ) )
            {
                var body = reader.ReadToEnd();
                LogRecv( $"{(int)resp.StatusCode} {body}" );
                return (resp.StatusCode, body, resp.Headers, null);
            }
        }

        /// <summary>
        /// Unwraps {"response":{...}}. HTTP 401 (bad or expired token) gives an AuthenticationError
        /// so the caller can fetch a new token and retry; any other HTTP error, or a STATUS other
        /// than success, gives an Error with the service's MSG.
        /// </summary>
        protected (T, Error) ParseJson<T>( HttpStatusCode? status, string body ) where T : ResponseBase
        {
            T resp = null;
            try
            {
                if ( !string.IsNullOrWhiteSpace( body ) )
                    resp = JsonConvert.DeserializeObject<GenericResponse<T>>( body )?.Response;
            }
            catch ( Exception ex )
            {
                Log( "***Erreur: " + ex.Message );
                // An error status with an unreadable body still reports the status below.
                if ( IsSuccessStatus( status ) )
                    return (null, new Error( ex ));
            }

            if ( status == HttpStatusCode.Unauthorized )
                return (resp, new AuthenticationError( resp ?? new ResponseBase { Message = "HTTP 401 (Unauthorized) from AnyCard." } ));

            if ( !IsSuccessStatus( status ) )
                return (resp, resp != null && !string.IsNullOrEmpty( resp.Message ) ? new Error( resp ) : new Error( $"HTTP {(int?)status} from AnyCard." ));

            if ( resp == null )
                return (null, new Error( "Invalid response from AnyCard." ));

            if ( !IsSuccess( resp ) )
                return (resp, new Error( resp ));

            return (resp, null);
        }

        private static bool IsSuccessStatus( HttpStatusCode? status )
        {
            return status != null && (int)status >= 200 && (int)status < 300;
        }

        /// <summary>
        /// STATUS "success" or "ok", in any case.
        /// </summary>
        private static bool IsSuccess( ResponseBase resp )
        {
            var st = resp.Status?.Trim().ToLowerInvariant();
            return st == "success" || st == "ok";
        }

        protected void LogSend( string data ) => Log( "ANYCARD <- " + data );
        protected void LogRecv( string data ) => Log( "ANYCARD -> " + data );

        /// <summary>
        /// Masks the credentials, token, PIN and card with x's of the same length before writing.
        /// </summary>
        protected void Log( string data )
        {
            foreach ( var secret in new[] { Password, ApiKey, Token, PIN, Card, Username } )
            {
                if ( !string.IsNullOrEmpty( secret ) )
                    data = data.Replace( secret, new string( 'x', secret.Length ) );
            }
            LogToFile( data, LogPath );
        }
    }
}
