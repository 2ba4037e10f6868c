using System;
using System.IO;
using System.Net;
using System.Text;

namespace ZenmeTec.VelCloud.Utils.Http
{
    /// <summary>
    /// REST JSON helpers for the VelCloud services (coupons, BIN ranges). The URL already holds its
    /// scheme (https when secure is 1, else http). Every call sends the token as a Bearer
    /// Authorization header and the licence number in a Licence header; a failure surfaces as a
    /// plain Exception whose message is the response body.
    /// </summary>
    public class Client
    {
        public static string CreateRequest(string path, string host, int secure)
        {
            return (secure == 1 ? "https://" : "http://") + host + path;
        }

        public static string HttpGet(string URI, string oauth_token, int licence, int secure, string logPath, int Timeout)
        {
            return HttpCall(URI, "GET", "", oauth_token, licence, secure, logPath, Timeout);
        }

        public static string HttpPost(string URI, string Body, string oauth_token, int licence, int secure, string logPath, int Timeout)
        {
            return HttpCall(URI, "POST", Body, oauth_token, licence, secure, logPath, Timeout);
        }

        private static string HttpCall(string URI, string method, string Body, string oauth_token, int licence, int secure, string logPath, int Timeout)
        {
            // secure only picked the scheme of URI; over https the default validation accepts
            // only certificates without policy errors.
            HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
            req.Headers["Authorization"] = "Bearer " + oauth_token;
            req.Headers["Licence"] = licence.ToString();
            req.Accept = "application/json";
            req.Method = method;
            req.Timeout = Timeout;

            try
            {
                if (method == "POST")
                {
                    byte[] dataStream = Encoding.UTF8.GetBytes(Body);
                    req.ContentType = "application/json";
                    req.ContentLength = dataStream.Length;

                    using (Stream postStream = req.GetRequestStream())
                    {
                        postStream.Write(dataStream, 0, dataStream.Length);
                    }
                }

                using (HttpWebResponse resp = req.GetResponse() as HttpWebResponse)
                {
                    StreamReader reader = new StreamReader(resp.GetResponseStream());
                    string content = reader.ReadToEnd().Trim();

                    if (resp.StatusCode != HttpStatusCode.OK && resp.StatusCode != HttpStatusCode.Created)
                    {
                        throw new Exception(content);
                    }

                    return content;
                }
            }
            catch (WebException ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.Message, logPath);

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
