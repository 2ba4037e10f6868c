/*
 * Wraps the loyalty HTTP API: builds HTTPS requests from the settings carried in the incoming
 * request, sends them with an x-api-key header, reads and decompresses the reply, and turns
 * failures into an Error instead of throwing. Subclasses implement Send(req) by calling the
 * protected Send and then ParseJson. Log masks the API key and account id before anything reaches
 * the log file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ZenmeTec.AntavoSoldezo.Client
{
    abstract class LoyAntavoSoldezoBase<T> : EftProcessTools where T : class
    {
        protected string LogPath { get; private set; }
        protected string Host { get; private set; }
        protected string AccountId { get; private set; }
        protected string ApiKey { get; private set; }

        /// <summary>
        /// Applied as HttpWebRequest.Timeout, in milliseconds.
        /// </summary>
        protected int TimeoutInMs { get; private set; }

        public abstract (T, Error) Send(IVelbeTecRequest req);

        /// <summary>
        /// Settings are copied once; AccountId is checked before each call and masked in logs but
        /// is not put into the requests built here.
        /// </summary>
        public LoyAntavoSoldezoBase(IVelbeTecRequest req)
        {
            AccountId = req.LOY_UserId;
            ApiKey = req.LOY_UserPw;
            LogPath = req.LogPath;
            Host = req.LOY_Host1;

            TimeoutInMs = req.LOY_Timeout;
        }

        protected Uri Uri(string path, string query)
        {
            // Scheme and port are forced to https and 443 whatever Host contains; path and query
            // replace any that Host carries.
            return new UriBuilder(Host)
            {
                Scheme = "https",
                Port = 443,
                Path = path,
                Query = query,
            }.Uri;
        }

        protected string UrlEncode(string s)
        {
            return System.Uri.EscapeDataString(s);
        }

        protected string TransactionNumFromRequest(IVelbeTecRequest req)
        {
            return $"{req.LanvaliaLicence}-{req.NoCheck}";
        }

        /// <summary>
        /// Null or empty input comes back unchanged; otherwise whitespace is trimmed and one
        /// leading 'm' or 'M' is dropped, so " M1234 " becomes "1234".
        /// </summary>
        public static string SanitiseCardNum(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            else
            {
                s = s.Trim();
            }

            if (s?.ToLowerInvariant()?.FirstOrDefault() == 'm')
            {
                return s.Substring(1);
            }
            return s;
        }

        private const string HEADER_APIKEY = "x-api-key";
        protected const string CARDID_QUERY_PARAM = "bennyco_id_private";

        protected const string POST = "POST";
        protected const string GET = "GET";

        /// <summary>
        /// Yields a body or an Error: success gives (status, text, null), an HTTP error reply gives
        /// (status, null, error built from its body), and other failures give (null, null, error).
        /// Missing credentials fail before any network work.
        /// </summary>
        protected (HttpStatusCode? status, string res, Error err) Send(string method, string path, string query = null, object body = null)
        {
            if (string.IsNullOrEmpty(AccountId))
            {
                return (null, null, new Error(null, "Merchant id not set"));
            }
            if (string.IsNullOrEmpty(ApiKey))
            {
                return (null, null, new Error(null, "API key not set"));
            }

            try
            {
                var req = MakeWebRequest(method, path, query, body);
                req.Timeout = TimeoutInMs;
                using (var resp = req.GetResponse() as HttpWebResponse)
                {
                    using (var sr = new StreamReader(WrapDecompressionIfNeeded(resp, resp.GetResponseStream())))
                    {
                        var ret = sr.ReadToEnd();
                        LogRecv(ret);
                        return (resp.StatusCode, ret, null);
                    }
                }
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws WebException for non-success statuses such as 490, so the
                // status and error body are recovered from ex.Response here.
                if (ex.Response is HttpWebResponse)
                {
                    try
                    {
                        using (var errResp = ex.Response as HttpWebResponse)
                        {
                            using (var sr = new StreamReader(WrapDecompressionIfNeeded(errResp, errResp.GetResponseStream())))
                            {
                                Log("***Erreur: " + ex.Message + Environment.NewLine + "Status Code: " + errResp.StatusCode.ToString());
                                var retTxt = sr.ReadToEnd();
                                LogRecv(retTxt);
                                return (errResp.StatusCode, null, GetMessageFromGenericError(errResp, retTxt));
                            }
                        }
                    }
                    catch (Exception innerEx)
                    {
                        Log("***Erreur: " + innerEx.Message);
                        return (null, null, new Error(innerEx));
                    }
                }
                // Reached when there is no HTTP reply at all, such as a timeout; the Error carries
                // no status.
                Log("***Erreur: " + ex.Message);
                return (null, null, new Error(ex));
            }
            catch (Exception ex)
            {
                Log("***Erreur: " + ex.Message);
                return (null, null, new Error(ex));
            }
        }

        protected (TT, Error) ParseJson<TT>(string payload) where TT : class
        {
            try
            {
                return (JsonConvert.DeserializeObject<TT>(payload), null);
            }
            catch (Exception ex)
            {
                Log("***Erreur: " + ex.Message);
                return (null, new Error(ex));
            }
        }

        /// <summary>
        /// Picks decompression from the Content-Encoding header, checking gzip first; replies with
        /// neither encoding pass through as is.
        /// </summary>
        private static Stream WrapDecompressionIfNeeded(HttpWebResponse resp, Stream stream)
        {
            if (resp.ContentEncoding.Contains("gzip"))
            {
                return new GZipStream(stream, CompressionMode.Decompress);
            }
            if (resp.ContentEncoding.Contains("deflate"))
            {
                return new DeflateStream(stream, CompressionMode.Decompress);
            }
            return stream;
        }

        /// <summary>
        /// The message is the prefix followed by the reason; with no reason it is the prefix alone,
        /// which is empty when status is null.
        /// </summary>
        protected Error GetMessageFromGenericError(HttpStatusCode? status, string statusDesc, GenericError genErr)
        {
            // Prefix looks like "HTTP 490 (Card not found) from AntavoSoldezo. " and is empty
            // when there is no status.
            var httpStatusPrefix = status == null ? "" : $"HTTP {(int)status} " + (!string.IsNullOrEmpty(statusDesc) ? "(" + statusDesc + ") " : "") + "from AntavoSoldezo. ";
            if (!string.IsNullOrEmpty(genErr.Reason))
            {
                return new Error(status, httpStatusPrefix + genErr.Reason);
            }
            return new Error(status, httpStatusPrefix);
        }

        /// <summary>
        /// Deserializes the body as GenericError; if that throws, falls back to the bare status
        /// prefix, or to the parse exception's message when there is no status. E.g. status 490
        /// with description "Card not found" and reason "Unknown card" gives "HTTP 490 (Card not
        /// found) from AntavoSoldezo. Unknown card".
        /// </summary>
        protected Error GetMessageFromGenericError(HttpWebResponse webResp, string payload)
        {
            var status = webResp?.StatusCode;
            var statusDesc = webResp?.StatusDescription;
            var httpStatusPrefix = status == null ? "" : $"HTTP {(int)status} " + (!string.IsNullOrEmpty(statusDesc) ? "(" + statusDesc + ") " : "") + "from AntavoSoldezo. ";

            try
            {
                var genErr = JsonConvert.DeserializeObject<GenericError>(payload);
                return GetMessageFromGenericError(status, statusDesc, genErr);
            }
            catch (Exception ex)
            {
                Log("***Erreur: " + ex.Message);
                if (!string.IsNullOrEmpty(httpStatusPrefix))
                {
                    return new Error(webResp?.StatusCode, httpStatusPrefix);
                }
                return new Error(webResp?.StatusCode, ex.Message);
            }
        }

        protected void LogSend(string data) => Log("ANTVAL <- " + data);
        protected void LogRecv(string data) => Log("ANTVAL -> " + data);

        protected void Log(string data)
        {
            // Each occurrence of the key and the id is replaced by x's of the same length, so log
            // line lengths are kept.
            data = data.Replace(ApiKey, new string('x', ApiKey.Length));
            data = data.Replace(AccountId, new string('x', AccountId.Length));
            LogToFile(data, LogPath);
        }

        protected HttpWebRequest MakeWebRequest(string method, string path, string query, object bodyObject)
        {
            var uri = Uri(path, query);

            // buffer stays null without a body, so GET requests get no content type and no request
            // stream.
            byte[] buffer = null;
            if (bodyObject != null)
            {
                var payload = JsonConvert.SerializeObject(bodyObject);
                LogSend(uri?.ToString() + Environment.NewLine + payload);
                buffer = Encoding.UTF8.GetBytes(payload);
            }
            else
            {
                LogSend(uri?.ToString() + " <no body>");
            }

            var req = WebRequest.CreateHttp(uri);
            req.Method = method;
            req.Headers[HEADER_APIKEY] = ApiKey;
            if (buffer != null && buffer.Length > 0)
            {
                req.ContentType = "application/json";
                // The body is written as UTF-8 JSON while the request is built, so the caller only
                // has to set Timeout and call GetResponse.
                using (var stream = req.GetRequestStream())
                {
                    stream.Write(buffer, 0, buffer.Length);
                }
            }

            return req;
        }
    }
}
