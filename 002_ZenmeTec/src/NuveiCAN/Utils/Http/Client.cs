/*
 * Calls a card service's REST endpoints. HttpGet and HttpPut sign each request with a Basic
 * authorization header built from a username and password. HttpPost takes a ready header value
 * plus an optional session key and returns the response headers through an out parameter. All
 * three throw an Exception whose message is the response body on non-success codes, and GET and
 * PUT log each WebException to the given path before throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace ZenmeTec.NuveiCAN.Utils.Http
{
    public class Client
    {
        /// <summary>
        /// Joins the parts as request + ":" + port + path, so request holds the scheme and host;
        /// for example, ("/p", "R", 443) gives "R:443/p".
        /// </summary>
        static public String CreateRequest(String path, String request, int noPort)
        {
            return request + ":" + noPort.ToString() + path;
        }

        public static String HttpGet(string URI, string query, string logPath, string username, string password)
        {
            // URI and query are concatenated with no separator, so query must start with "?" or
            // "/" when one is needed.
            HttpWebRequest req = WebRequest.Create(URI + query) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;

            ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            // The value is "Basic " followed by the Base64 of "username:password"; for example,
            // "a" and "b" give "Basic YTpi".
            req.Headers["Authorization"] = "Basic " + Base64Encode(username + ":" + password);

            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    string result = new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();

                    // Only 200 passes here, so other 2xx codes such as 201 or 204 are thrown with
                    // the body as the message, while 4xx and 5xx arrive as a WebException below.
                    if (resp.StatusCode != HttpStatusCode.OK)
                        throw new Exception(result);

                    return result;
                }
            }
            catch (WebException ex)
            {
                // The full exception is logged first, so the file keeps the stack trace even
                // though the thrown message holds only the body or the error text.
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), logPath);
                // With no reply, the message is rewrapped and the original is kept as
                // InnerException; otherwise the response body becomes the message.
                if (ex.Response == null)
                    throw new Exception(ex.Message, ex);
                throw new Exception(new System.IO.StreamReader((ex.Response as HttpWebResponse).GetResponseStream()).ReadToEnd().Trim());
            }
        }

        public static String HttpPut(string URI, string query, string logPath, string username, string password)
        {
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;

            ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            req.Headers["Authorization"] = "Basic " + Base64Encode(username + ":" + password);

            req.ContentType = "application/json";
            req.Method = "PUT";
            // In a PUT, query is the JSON body sent as ASCII and is not appended to the URI.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(query);
            req.ContentLength = bytes.Length;
            System.IO.Stream os = req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            os.Close();

            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    string result = new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();

                    if (resp.StatusCode != HttpStatusCode.OK)
                        throw new Exception(result);

                    return result;
                }
            }
            catch (WebException ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), logPath);
                if (ex.Response == null)
                    throw new Exception(ex.Message, ex);
                throw new Exception(new System.IO.StreamReader((ex.Response as HttpWebResponse).GetResponseStream()).ReadToEnd().Trim());
            }
        }

        public static String HttpPost(string URI, String Parameters, string authorization, string sessionKey, out string headerAnswer)
        {
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;

            ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            req.Headers["Authorization"] = authorization;
            // The session key header is added only when sessionKey is non-empty, so null and ""
            // both skip it.
            if (sessionKey != "" && sessionKey != null)
            {
                req.Headers["X-CardConnect-SessionKey"] = sessionKey;
            }

            URI += Parameters;
            req.ContentType = "application/json";
            req.Method = "POST";
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(Parameters);
            req.ContentLength = bytes.Length;
            System.IO.Stream os = req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            os.Close();
            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    string result = new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();
                    // On success headerAnswer holds every response header as "Name: value" lines.
                    // On failure it gets the error text or the body, so every path assigns it
                    // before returning or throwing.
                    headerAnswer = resp.Headers.ToString();
                    // Unlike HttpGet and HttpPut, 201 Created is also accepted here.
                    if (resp.StatusCode != HttpStatusCode.Created && resp.StatusCode != HttpStatusCode.OK)
                        throw new Exception(result);

                    return result;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response == null)
                {
                    headerAnswer = ex.Message;
                    throw new Exception(ex.Message, ex);
                }
                string result = new System.IO.StreamReader((ex.Response as HttpWebResponse).GetResponseStream()).ReadToEnd().Trim();
                headerAnswer = result;
                throw new Exception(result);
            }
        }

        public static bool ValidateServerCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            return false;
        }

        /// <summary>
        /// Encodes the UTF-8 bytes as Base64; for example, "a:b" gives "YTpi".
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
    }
}
