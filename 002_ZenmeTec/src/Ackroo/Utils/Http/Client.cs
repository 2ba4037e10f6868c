using System;
using System.Text;
using System.Net;
using System.IO;


namespace ZenmeTec.Ackroo.Utils.Http
{
    /// <summary>
    /// HTTPS helpers for the Ackroo service. Every request sends the token as an OAuth bearer
    /// token, and a failure surfaces as a plain Exception whose message is the response body.
    /// Server certificates get the default validation (no policy error allowed).
    /// </summary>
    public class Client
    {
        public static string CreateRequest(string path, string api_url)
        {
            return "https://" + api_url + path;
        }

        /// <summary>
        /// URI must already hold its query string (built by the caller, starting with "?").
        /// </summary>
        public static string HttpGet(string URI, string oauth_token, string logPath, int Timeout)
        {
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;

            req.Headers["Authorization"] = "Bearer " + oauth_token;
            req.Accept = "application/json";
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
            catch (WebException ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), logPath);
                throw new Exception(ReadErrorBody(ex));
            }
        }

        /// <summary>
        /// Parameters are sent as a form-encoded body; the URI is used unchanged.
        /// </summary>
        public static string HttpPost(string URI, string Parameters, string oauth_token, int Timeout)
        {
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;

            req.Headers["Authorization"] = "Bearer " + oauth_token;
            req.Accept = "application/json";
            req.Timeout = Timeout;
            req.ContentType = "application/x-www-form-urlencoded";
            req.Method = "POST";

            byte[] dataStream = Encoding.UTF8.GetBytes(Parameters ?? "");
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
                    string content = reader.ReadToEnd().Trim();

                    // POST accepts both 201 Created and 200 OK.
                    if (resp.StatusCode != HttpStatusCode.Created && resp.StatusCode != HttpStatusCode.OK)
                    {
                        throw new Exception(content);
                    }
                    return content;
                }
            }
            catch (WebException ex)
            {
                throw new Exception(ReadErrorBody(ex));
            }
        }

        /// <summary>
        /// The server's error body, or the exception message when there is no response (timeout,
        /// connection failure).
        /// </summary>
        private static string ReadErrorBody(WebException ex)
        {
            HttpWebResponse resp = ex.Response as HttpWebResponse;
            if (resp == null)
            {
                return ex.Message;
            }
            using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
            {
                return reader.ReadToEnd().Trim();
            }
        }
    }
}
