/*
 * Builds and sends JSON HTTP requests through HttpWebRequest, and turns each failure into a plain
 * Exception holding the server's response text or the transport message.
 * SetupHTTPAuthorizationHeader and CreateRequest build strings a caller passes to HttpCall.
 * HttpGet is a separate GET that sends the process's default credentials and logs failures to a
 * file. Both senders register ValidateServerCertificate on the process-wide ServicePointManager
 * callback, so that rule covers every connection in the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;

namespace ZenmeTec.ConnectnGo.Utils.Http;

public class Client
{
    /// <summary>
    /// Returns only the header value. Each entry in HttpCall's Headers list must be a full "Name:
    /// value" line, so a caller adds the header name itself.
    /// </summary>
    public static string SetupHTTPAuthorizationHeader(string token)
    {
        var result = "Bearer " + token;
        return result;
    }
    public static string CreateRequest(string path, string api_url)
    {
        var result = "https://" + api_url + path;

        return result;
    }

    public static string HttpCall(string URI, string Parameters, List<string> Headers, string Body, int Timeout, string method)
    {
        if (Parameters != "")
        {
            URI += Parameters;
            Parameters = "";
        }

        // Only accept certificates without policy errors
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        // Removing before adding keeps a single registration of this handler on the
        // process-wide event.
        ServicePointManager.ServerCertificateValidationCallback -= new RemoteCertificateValidationCallback(ValidateServerCertificate);
        ServicePointManager.ServerCertificateValidationCallback += new RemoteCertificateValidationCallback(ValidateServerCertificate);

        HttpWebRequest myReq = (HttpWebRequest)HttpWebRequest.Create(URI);


        if (Headers != null && Headers.Count > 0)
        {
            // WebHeaderCollection.Add(string) expects "Name: value" text and throws on an entry
            // without a colon. Assigning the collection replaces the request's default headers.
            WebHeaderCollection whc = new WebHeaderCollection();

            for (int i = 0; i < Headers.Count; i++)
                whc.Add(Headers[i]);
            myReq.Headers = whc;
        }

        myReq.Timeout = Timeout;
        // These are set after the header assignment above, so replacing the collection cannot drop
        // them.
        myReq.ContentType = "application/json";
        myReq.Accept = "application/json";

        myReq.Method = method;

        // The comparison is case-sensitive, so only upper-case POST, PUT or DELETE send Body. For
        // those methods Body must not be null, or GetBytes throws.
        if (method.Equals("POST") || method.Equals("PUT") || method.Equals("DELETE"))
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(Body);
            myReq.ContentLength = data.Length;

            Stream stream = myReq.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
        }

        try
        {
            using var response = myReq.GetResponse() as HttpWebResponse;
            {
                var reader = new StreamReader(response.GetResponseStream());
                string strResponse = reader.ReadToEnd().Trim();

                // Error statuses already surface as a WebException from GetResponse. A success
                // code other than 200, such as 201, reaches this line and is raised with its body.
                // The handler below does not catch it.
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(strResponse);
                }

                return strResponse;
            }
        }
        catch (WebException ex)
        {
            // Without an HTTP response, as on a timeout or a DNS failure, only the exception
            // message is kept. Otherwise the server's error body becomes the message.
            if (ex.Response is not HttpWebResponse errorResponse)
                throw new Exception(ex.Message);

            var reader = new StreamReader(errorResponse.GetResponseStream());
            string strResponse = reader.ReadToEnd().Trim();

            throw new Exception(strResponse);
        }
    }

    /// <summary>
    /// No method is set, so the request is a GET. logPath is used only when the request fails.
    /// </summary>
    public static string HttpGet(string URI, string logPath, int timeout)
    {
        HttpWebRequest req = WebRequest.Create(URI) as HttpWebRequest;
        req.Credentials = CredentialCache.DefaultCredentials;

        // Only accept certificates without policy errors
        System.Net.ServicePointManager.ServerCertificateValidationCallback -= new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);
        System.Net.ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);

        req.Timeout = timeout;

        try
        {
            using (var response = req.GetResponse() as HttpWebResponse)
            {
                var reader = new StreamReader(response.GetResponseStream());
                string strResponse = reader.ReadToEnd().Trim();

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw new Exception(strResponse);
                }

                return strResponse;
            }
        }
        catch (WebException ex)
        {
            // The full exception text is written before it is reduced to a message or a response
            // body, so status and stack details are kept only in the log.
            EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), logPath);

            if (ex.Response is not HttpWebResponse errorResponse)
                throw new Exception(ex.Message);

            var reader = new StreamReader(errorResponse.GetResponseStream());
            string strResponse = reader.ReadToEnd().Trim();

            throw new Exception(strResponse);
        }
    }
    public static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
            return true;
        else
            return false;
    }
}
