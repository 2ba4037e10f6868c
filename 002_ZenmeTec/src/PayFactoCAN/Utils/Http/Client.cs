/*
 * Posts JSON to a payment service as a form. HttpPost forces TLS 1.2 and wraps the JSON in Base64
 * under a payload field next to the API key. It returns the trimmed body or throws an Exception
 * carrying it. CreateRequest builds the HTTPS URL, and Base64Encode does the UTF-8 Base64 step.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace ZenmeTec.PayFactoCAN.Utils.Http
{
    /// <summary>Helper methods for HTTP.</summary>
    public class Client
    {
        static public String CreateRequest(String path, String api_url)
        {
            return "https://" + api_url + path;
        }

        public static String HttpPost(string URI, String parameters, string authKey)
        {
            // Setting SecurityProtocol replaces the protocol flags for the whole process and must
            // happen before the connection opens, so it comes first.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
            req.Credentials = CredentialCache.DefaultCredentials;

            ServicePointManager.ServerCertificateValidationCallback -= ValidateServerCertificate;
            ServicePointManager.ServerCertificateValidationCallback += ValidateServerCertificate;

            // The key is not escaped, so it must not contain '&', '=' or any other character
            // reserved in form data.
            string query = "auth-api-key=" + authKey;              
            // Base64 output can contain '+', '/' and '=', so it is URL-encoded; otherwise a form
            // decoder may read '+' as a space.
            query += "&payload=" + Uri.EscapeDataString(Base64Encode(parameters));

            req.ContentType = "application/x-www-form-urlencoded";
            req.Accept = "application/json";
            req.Method = "POST";
            req.UserAgent = "Lanvalia";

            // For key K and parameters "{}", the Base64 is "e30=", the escaped form is "e30%3D",
            // and the body is "auth-api-key=K&payload=e30%3D".
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(query);
            req.ContentLength = bytes.Length;
            System.IO.Stream os = req.GetRequestStream();
            os.Write(bytes, 0, bytes.Length);
            os.Close();

            try
            {
                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    string result = new System.IO.StreamReader(resp.GetResponseStream()).ReadToEnd().Trim();

                    // GetResponse throws for 4xx and 5xx, so this check only rejects other 2xx
                    // codes.
                    if (resp.StatusCode != HttpStatusCode.Created && resp.StatusCode != HttpStatusCode.OK)
                        throw new Exception(result);

                    return result;
                }
            }
            catch (WebException ex)
            {              
                // ex.Response is null when no reply was received, so the original error is
                // rethrown on a timeout or a connection error.
                if (ex.Response == null)
                    throw;
                throw new Exception(new System.IO.StreamReader((ex.Response as HttpWebResponse).GetResponseStream()).ReadToEnd().Trim());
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

        public static string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }
    }
}
