/*
 * Sends JSON to a payment service over HTTPS and waits for results. CreateRequest builds the URL.
 * HttpPost sends a POST under TLS 1.2 and turns any non-success reply into an Exception carrying
 * the body. HttpPolling repeatedly GETs a URL until the body contains a marker or a time limit
 * passes. The TLS version and the certificate callback are both set on the process-wide
 * ServicePointManager.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ZenmeTec.MonerisCloudCAN.Utils.Http
{
    public class Client
    {
        static public String CreateRequest(String path, String api_url)
        {
            return "https://" + api_url + path;
        }

        public static String HttpPost(string URI, String parameters, int timeout)
        {
            String result = "";
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // Removing before adding keeps a single copy of the handler on the shared callback
            // across repeated calls, and removing one that is not registered does nothing.
            ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;
            URI += parameters;

            req.ContentType = "application/json";
            req.Method = "POST";
            req.KeepAlive = true;
            req.Timeout = timeout;
            // Encoding.ASCII writes '?' for any non-ASCII character, and ContentLength must equal
            // the number of bytes written.
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(parameters);
            req.ContentLength = bytes.Length;
            System.IO.Stream os = req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            os.Close();
            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    result = new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();
                    // GetResponse already throws a WebException for 4xx and 5xx codes, so this
                    // check only rejects other successful codes such as 202 or 204.
                    if (resp.StatusCode != HttpStatusCode.Created && resp.StatusCode != HttpStatusCode.OK)
                        throw new Exception(result);

                    return result;
                }
            }
            catch (WebException ex)
            {
                // ex.Response is null when no reply arrived, for example on a timeout or DNS
                // failure, so the original network exception is rethrown in that case.
                if (ex.Response == null)
                    throw;
                result = new System.IO.StreamReader((ex.Response as HttpWebResponse).GetResponseStream()).ReadToEnd().Trim();
                throw new Exception(result);
            }
        }

        public static String HttpPolling(string URI, int timeout)
        {
            String result = "";
            bool timeouted = false;
            var start = DateTime.Now;
            // Elapsed time is checked only after each reply, so the wait can exceed timeout by one
            // request plus a 500 ms pause. With timeout 1200, replies without "TxnName" are
            // retried until more than 1200 ms have passed, and then "" is returned.
            while (result == "" && !timeouted)
            {
                using (HttpWebResponse resp = (WebRequest.Create(URI) as HttpWebRequest).GetResponse() as HttpWebResponse)
                {
                    result = new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();
                    if (result.IndexOf("TxnName") == -1)
                    {
                        result = "";
                        System.Threading.Thread.Sleep(500);
                    }
                }
                timeouted = (DateTime.Now - start).TotalMilliseconds > timeout;
            }
            return result;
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
    }
}
