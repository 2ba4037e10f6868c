using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZenmeTec.DataCandy.Utils.Http
{
    /// <summary>
    /// HTTPS POST helpers for the FIT and card-creation services. The reply body is returned on
    /// success; an HTTP error surfaces as a plain Exception whose message is the error body (the
    /// callers parse a body starting with "LNG" as a reply).
    /// </summary>
    public class Client
    {
        public static string CreateRequest(string path, string host)
        {
            return "https://" + host + path;
        }

        /// <summary>
        /// With an empty body the query is posted as a form. Otherwise the query goes in the URL
        /// and the body (the items XML) is posted. Basic authentication is sent when authUser is
        /// not empty.
        /// </summary>
        public static string HttpPost(string URI, string query, string body, int Timeout, string authUser, string authPassword)
        {
            string contentType = "application/x-www-form-urlencoded";
            string content = query;

            if (body != "")
            {
                if (query != "")
                {
                    URI = URI + "?" + query;
                }
                contentType = "text/xml";
                content = body;
            }

            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;

            if (authUser != "")
            {
                req.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(authUser + ":" + authPassword));
            }

            req.Timeout = Timeout;
            req.ContentType = contentType;
            req.Method = "POST";

            byte[] dataStream = Encoding.UTF8.GetBytes(content);
            req.ContentLength = dataStream.Length;

            try
            {
                using (Stream postStream = req.GetRequestStream())
                {
                    postStream.Write(dataStream, 0, dataStream.Length);
                }

                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(resp.GetResponseStream());
                    return reader.ReadToEnd().Trim();
                }
            }
            catch (WebException ex)
            {
                // A null Response means a timeout or connection failure, so only the message is
                // rethrown. Otherwise the server's error body becomes the message.
                HttpWebResponse resp = ex.Response as HttpWebResponse;
                if (resp == null)
                {
                    throw new Exception(ex.Message);
                }
                StreamReader reader = new StreamReader(resp.GetResponseStream());
                throw new Exception(reader.ReadToEnd().Trim());
            }
        }
    }
}
