/*
 * Sends signed JSON requests to Spendgo over HTTPS and turns each reply into either a payload or
 * an Error. The constructor reads the host, account id, base64 secret and log path from the
 * request. Send builds the request through MakeWebRequest, which serialises the body, logs it and
 * signs it with MakeSignature. Send then reads the response, decompressing it if needed.
 * Subclasses pass the payload to ParseJson. Every log line goes through Log, which masks the
 * secret and account id before writing to the file.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.IO.Compression;
using System.Security.Cryptography;

namespace ZenmeTec.Spendgo.Client
{
  /// <summary>
  /// Shared HTTPS, signing, error-reading and masked logging for Spendgo calls. Each subclass
  /// implements Send(IVelbeTecRequest) and returns T or an Error.
  /// </summary>
  internal abstract class LoySpendgoBase<T> : EftProcessTools
    where T : class
  {
    private const string HEADER_ACCOUNT_ID = "X-Class-Key";
    private const string HEADER_SIGNATURE = "X-Class-Signature";

    protected string LogPath { get; private set; }
    protected string Host { get; private set; }
    protected string AccountId { get; private set; }
    protected string KeyB64 { get; private set; }

    protected const string POST = "POST";
    protected const string GET = "GET";

    public LoySpendgoBase(IVelbeTecRequest req)
    {
      // AccountId comes from LOY_UserPw; it is sent as the X-Class-Key header and masked in every
      // log line.
      AccountId = req.LOY_UserPw;
      // KeyB64 must be valid base64, or MakeSignature throws and Send reports an Error.
      KeyB64 = req.LOY_ClientSecret;
      this.LogPath = req.LogPath;
      this.Host = req.LOY_Host1;
    }

    /// <summary>
    /// Only the host part of Host is kept; scheme and port are forced to https and 443, and path
    /// and query are replaced.
    /// </summary>
    protected Uri Uri(string path, string query)
    {
      return new UriBuilder(this.Host)
      {
        Scheme = "https",
        Port = 443,
        Path = path,
        Query = query,
      }.Uri;
    }

    /// <summary>
    /// Drops one leading 'm' or 'M', so "M1234" becomes "1234". Null and empty strings are returned
    /// unchanged, because the compared character is null or '\0'.
    /// </summary>
    public static string SanitiseCardNum(string s)
    {
      if (s?.ToLowerInvariant()?.FirstOrDefault() != 'm')
        return s;
      return s.Substring(1);
    }

    /// <summary>
    /// No exception escapes. On success error is null; on failure payload is null. statusCode is
    /// set only when an HTTP response was received.
    /// </summary>
    protected (System.Net.HttpStatusCode? statusCode, string payload, Error error) Send(string method, string path, string query, object body)
    {
      try
      {
        using (var webResp = this.MakeWebRequest(method, path, query, body).GetResponse() as HttpWebResponse)
        {
          using (var responseStream = webResp.GetResponseStream())
          {
            using (var stream = new StreamReader(WrapDecompressionIfNeeded(webResp, responseStream)))
            {
              var payload = stream.ReadToEnd();
              LogRecv(payload);
              return (statusCode: webResp.StatusCode, payload: payload, error: null);
            }
          }
        }
      }
      catch (WebException ex)
      {
        // A WebException with a response means a non-success status; its body is read and turned
        // into a readable Error.
        if (ex.Response is HttpWebResponse)
        {
          try
          {
            using (var webResp = ex.Response as HttpWebResponse)
            {
              using (var responseStream = webResp.GetResponseStream())
              {
                using (var stream = new StreamReader(WrapDecompressionIfNeeded(webResp, responseStream)))
                {
                  Log($"***Erreur: {ex.Message}{Environment.NewLine}Status Code: {webResp.StatusCode}");
                  var payload = stream.ReadToEnd();
                  LogRecv(payload);
                  return (statusCode: webResp.StatusCode, payload: null, error: GetMessageFromGenericError(webResp, payload));
                }
              }
            }
          }
          catch (Exception ex2)
          {
            Log($"***Erreur: {ex2.Message}");
            return (statusCode: null, payload: null, error: new Error(ex2));
          }
        }
        else
        {
          // No response, such as a connection failure or timeout: only the exception message is
          // returned.
          Log($"***Erreur: {ex.Message}");
          return (statusCode: null, payload: null, error: new Error(ex));
        }
      }
      catch (Exception ex)
      {
          Log($"***Erreur: {ex.Message}");
          return (statusCode: null, payload: null, error: new Error(ex));
      }
    }

    /// <summary>
    /// A null payload makes the deserialiser throw; this is caught and returned as an Error.
    /// </summary>
    protected (TT, Error) ParseJson<TT>(string payload) where TT : class
    {
      try
      {
        return (JsonConvert.DeserializeObject<TT>(payload), null);
      }
      catch (Exception ex)
      {
        Log($"***Erreur: {ex.Message}");
        return (null, new Error(ex));
      }
    }

    /// <summary>
    /// The encoding is matched by substring, and gzip is tested before deflate.
    /// </summary>
    private static Stream WrapDecompressionIfNeeded(HttpWebResponse resp, Stream stream)
    {
      if (resp.ContentEncoding.Contains("gzip"))
        return new GZipStream(stream, CompressionMode.Decompress);
      if (resp.ContentEncoding.Contains("deflate"))
        return new DeflateStream(stream, CompressionMode.Decompress);
      return stream;
    }

    protected Error GetMessageFromGenericError(HttpWebResponse webResp, string payload)
    {
      var statusCode = webResp?.StatusCode;
      var statusDesc = webResp?.StatusDescription;
      // A 422 with description "Unprocessable Entity" yields "HTTP 422 (Unprocessable Entity) from
      // Spendgo. ".
      var prefix = statusCode == null
        ? ""
        : $"HTTP {(int)statusCode} " + (string.IsNullOrEmpty(statusDesc) ? "" : $"({statusDesc}) ") + "from Spendgo. ";

      try
      {
        var respObj = JsonConvert.DeserializeObject<GenericError>(payload);
        // A nonzero code wins and skips the prefix. Otherwise message, then details, then status
        // is used, else the prefix alone. A payload that parses to null or fails to parse goes to
        // the catch.
        if (respObj.Code != 0)
          return new Error(respObj);
        else if (!string.IsNullOrEmpty(respObj.Message))
          return new Error($"{prefix}{respObj.Message}");
        else if (!string.IsNullOrEmpty(respObj.Details))
          return new Error($"{prefix}{respObj.Details}");
        else if (!string.IsNullOrEmpty(respObj.Status))
          return new Error($"{prefix}{respObj.Status}");
        return new Error(prefix);
      }
      catch (Exception ex)
      {
        Log($"***Erreur: {ex.Message}");
        // Prefers the HTTP prefix over the parser's message when a status is known.
        if (!string.IsNullOrEmpty(prefix))
          return new Error($"{prefix}");
        return new Error($"{ex.Message}");
      }
    }

    protected void LogSend(string data)
    {
      this.Log($"SGO <- {data}");
    }

    protected void LogRecv(string data)
    {
      this.Log($"SGO -> {data}");
    }

    protected void Log(string data)
    {
      // Each occurrence is replaced with the same number of 'x' characters. Empty values are
      // skipped because Replace cannot search for an empty string.
      if (!string.IsNullOrEmpty(this.KeyB64))
        data = data.Replace(this.KeyB64, new string('x', this.KeyB64.Length));
      if (!string.IsNullOrEmpty(this.AccountId))
        data = data.Replace(this.AccountId, new string('x', this.AccountId.Length));
      EftProcessTools.LogToFile(data, this.LogPath);
    }

    public abstract (T, Error) Send(IVelbeTecRequest req);

    protected HttpWebRequest MakeWebRequest(string method, string path, string query, object bodyObject)
    {
      var uri = this.Uri(path, query);

      // With no body object, body stays null, so the signature covers only the path and query.
      byte[] body = null;
      if (bodyObject != null)
      {
        var payload = JsonConvert.SerializeObject(bodyObject);
        this.LogSend($"{uri?.ToString()}" + Environment.NewLine + payload);
        body = Encoding.UTF8.GetBytes(payload);
      }
      else
      {
        this.LogSend($"{uri?.ToString()}" + " <no body>");
      }

      var req = WebRequest.CreateHttp(uri);
      req.Method = method;

      // Headers must be set before GetRequestStream, which starts sending the request.
      req.Headers[HEADER_ACCOUNT_ID] = AccountId;
      req.Headers[HEADER_SIGNATURE] = MakeSignature(uri, body, KeyB64);

      if (body != null && body.Length > 0)
      {
        req.ContentType = "application/json";
        // The body is already written here, so callers only call GetResponse.
        using (Stream stream = req.GetRequestStream())
          stream.Write(body, 0, body.Length);
      }
      return req;
    }

    /// <summary>
    /// Produces the X-Class-Signature Header.
    /// </summary>
    /// <param name="uri"></param>
    /// <param name="body"></param>
    /// <param name="keyb64"></param>
    /// <returns></returns>
    private string MakeSignature(Uri uri, byte[] body, string keyb64)
    {
      // HMAC-SHA256 runs over the UTF-8 escaped PathAndQuery followed directly by the body bytes.
      // For "/v1/x?a=1" with body {"k":1}, the signed bytes are "/v1/x?a=1{"k":1}". The result is
      // base64.
      byte[] key = null;
      try
      {
        key = Convert.FromBase64String(keyb64);
      }
      catch (Exception ex)
      {
        // These exceptions leave MakeWebRequest and are turned into an Error by Send's last catch.
        throw new Exception("Secret is invalid base64: " + ex.Message);
      }
      
      try
      {
        using (var hmac = new System.Security.Cryptography.HMACSHA256(key))
        {
          var pathQuery = Encoding.UTF8.GetBytes(uri.PathAndQuery);
          var message = pathQuery;
          if ((body?.Length ?? 0) > 0)
            message = pathQuery.Concat(body).ToArray();
          var ret = Convert.ToBase64String(hmac.ComputeHash(message));
          return ret;
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Unable to sign request: " + ex.Message);
      }
    }
  }
}
