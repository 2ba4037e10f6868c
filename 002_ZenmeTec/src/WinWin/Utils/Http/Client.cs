/*
 * Builds request URLs and sends GET or POST calls that carry an "api-token" header, returning the
 * trimmed response body as a string. Before each request, a method registers
 * ValidateServerCertificate on the process-wide ServicePointManager callback, so from then on
 * every HttpWebRequest in the process accepts only certificates with no SSL policy errors.
 * Failures come back as a plain Exception whose message is the server's error body when one
 * exists, else the WebException message; only HttpGet also writes the error to a log file.
 * HttpPost puts Parameters both in the query string and in the JSON body, while HttpPostBody sends
 * them only as the body.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using System.Security.Authentication;


namespace ZenmeTec.WinWin.Utils.Http
{
    public class Client
    {
        /// <summary>
        /// No separator is inserted, so path needs its own leading slash and api_url must be a bare
        /// host without a scheme.
        /// </summary>
        public static string CreateRequest(string path, string api_url)
        {            
            return "https://"+ api_url + path;
        }

        /// <summary>
        /// Unlike CreateRequest, no scheme is added, so oauth_url must already be a complete base
        /// URL.
        /// </summary>
        public static string CreateOAuthRequest(string path, string oauth_url)
        {            
            return oauth_url + path;
        }
        
        /// <summary>
        /// Timeout is in milliseconds. Only a 200 OK body is returned; GetResponse already throws
        /// WebException for error statuses, so the status check here rejects other success codes
        /// such as 204.
        /// </summary>
        public static string HttpGet(string URI, string Parameters, string oauth_token, string logPath, int Timeout)            
        {
            // Adding Authorization header factory is broken in that it smashes the pre-existing
            // canonical headers instead of just adding a new one, so doing it manually
            if (Parameters != "")
            {
                // Parameters are appended as they are, so they must already be URL-encoded. A null
                // value also passes the check above and leaves a bare "?".
                URI = URI + "?" + Parameters;
            }

            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;
            // Delegates for the same static method compare equal, so removing first keeps repeated
            // calls from stacking duplicate handlers on the shared callback.
            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(ValidateServerCertificate);
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate); 

            req.Headers["api-token"] = oauth_token;

            req.Timeout = Timeout;

            try
            { 
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(resp.GetResponseStream());
                    string content = reader.ReadToEnd().Trim();

                    if (resp.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(content);
                    }
                    
                    return content;
                }
            }
            catch (System.Net.WebException ex) 
            {
                // Logs the full exception text, stack included, before it is replaced by a shorter
                // message.
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), logPath);

                HttpWebResponse resp = ex.Response as HttpWebResponse;
                // Response is null when no HTTP reply arrived, as with a timeout, name lookup or
                // TLS failure, so only the exception message is left.
                if (resp == null)
                {
                    throw new Exception(ex.Message);
                }
                StreamReader reader = new StreamReader(resp.GetResponseStream());
                // The status code is dropped here; callers see only the server's error text.
                throw new Exception(reader.ReadToEnd().Trim());
            }
        }

        public static string HttpPost(string URI, string Parameters, string oauth_token, int Timeout)
        {
            if (Parameters != "")
            {
                // The same Parameters string is also written as the request body below, so it
                // travels twice.
                URI = URI + "?" + Parameters;
            }

            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;

            req.Credentials = CredentialCache.DefaultCredentials;
            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(ValidateServerCertificate);
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate); 

            req.Headers["api-token"] = oauth_token;

            req.Timeout = Timeout;
            req.ContentType = "application/json";
            req.Method = "POST";
                         
            byte[] dataStream = Encoding.UTF8.GetBytes(Parameters);
            req.ContentLength = dataStream.Length;

            // The body is written before the try, so a connection failure at this point reaches
            // the caller as a raw WebException rather than the wrapped Exception.
            using (Stream postStream = req.GetRequestStream())
            {
                postStream.Write(dataStream, 0, dataStream.Length);
            }
               
            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(resp.GetResponseStream());
                    string content = reader.ReadToEnd().Trim();

                    // Accepts 201 Created as well as 200 OK, unlike HttpGet.
                    if (resp.StatusCode != HttpStatusCode.Created && resp.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(content);
                    }
                    return content;
                }
            }
            catch (System.Net.WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp == null)
                {
                    throw new Exception(ex.Message);
                }
                StreamReader reader = new StreamReader(resp.GetResponseStream());
                string content = reader.ReadToEnd().Trim();

                throw new Exception(content);
            }
           
        }
        /// <summary>
        /// Same flow as HttpPost, but the URI is used unchanged and Parameters go only in the JSON
        /// body.
        /// </summary>
        public static string HttpPostBody(string URI, string Parameters, string oauth_token, int Timeout)
        {   
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;

            req.Credentials = CredentialCache.DefaultCredentials;
            ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(ValidateServerCertificate);
            ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate); 

            req.Headers["api-token"] = oauth_token;

            req.Timeout = Timeout;
            req.ContentType = "application/json";
            req.Method = "POST";

            byte[] dataStream = Encoding.UTF8.GetBytes(Parameters);
            req.ContentLength = dataStream.Length;

            using (Stream postStream = req.GetRequestStream())
            {
                postStream.Write(dataStream, 0, dataStream.Length);
            }

            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(resp.GetResponseStream());
                    string content = reader.ReadToEnd().Trim();

                    if (resp.StatusCode != HttpStatusCode.Created && resp.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(content);
                    }
                    return content;
                }
            }
            catch (System.Net.WebException ex)
            {
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp == null)
                {
                    throw new Exception(ex.Message);
                }
                StreamReader reader = new StreamReader(resp.GetResponseStream());
                string content = reader.ReadToEnd().Trim();
                throw new Exception(content);
            }

        }

        /// <summary>
        /// Returns true only when SslPolicyErrors is None; a name mismatch or an untrusted or
        /// unavailable chain rejects the connection.
        /// </summary>
        public static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            return false;
        }
    }
}
