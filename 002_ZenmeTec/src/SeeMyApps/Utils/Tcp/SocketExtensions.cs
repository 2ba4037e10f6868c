/*
 * Opens a TLS connection with a bounded connect time, writes one UTF-8 request and reads the reply
 * until it contains "</sma>" or the server closes the stream. CreateRequest uses the Connect
 * extension for the bounded connect and closes both streams on success or failure.
 */
using System;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace ZenmeTec.SeeMyApps.Utils.Tcp
{
	public static class SocketExtensions
	{
		/// <summary>
		/// Waits up to timeout for the connection. If it expires, the client is closed and a
		/// SocketException is thrown instead of blocking.
		/// </summary>
		public static void Connect(this TcpClient socket, string host, int port, TimeSpan timeout)
		{
            IAsyncResult result = socket.BeginConnect(host, port, null, null);

            bool success = result.AsyncWaitHandle.WaitOne(timeout, true);
            if (success)
            {
                socket.EndConnect(result);
            }
            else
            {
                socket.Close();
                throw new SocketException(10060);
            }
        }

        public static string CreateRequest(string requestXML, string hostname, int port, int timeout)
        {
            TcpClient client = new TcpClient();
            SslStream sslSocket = null;
            try
            {
            // timeout is in milliseconds, but the connect wait uses whole seconds: 10000 gives 10
            // s and 1500 gives 1 s.
            client.Connect(hostname, port, new TimeSpan(0, 0, timeout / 1000));
            // The server certificate is accepted only when there are no policy errors. SslStream
            // leaves the inner stream open, and client.Close in finally closes it.
            sslSocket = new SslStream(client.GetStream(), true,
                            delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) { return sslPolicyErrors == SslPolicyErrors.None; });

            sslSocket.AuthenticateAsClient(hostname);

            byte[] rBuffer = Encoding.UTF8.GetBytes(requestXML);
            sslSocket.Write(rBuffer);
            sslSocket.ReadTimeout = timeout;

            Int32 bytes = -1;
            byte[] message = new byte[2048];

            StringBuilder builder = new StringBuilder();
            UTF8Encoding utf8 = new UTF8Encoding();
            // One decoder for all chunks so a multi-byte UTF-8 character split across two
            // reads is joined back together.
            Decoder uniDecoder = utf8.GetDecoder();
            do
            {
                // Reads up to 2048 bytes per pass, and each read waits at most ReadTimeout. The
                // loop ends when the text so far contains "</sma>" or when Read returns 0 at end
                // of stream.
                bytes = sslSocket.Read(message, 0, message.Length);

                Char[] utf8Chars = new Char[uniDecoder.GetCharCount(message, 0, bytes)];
                uniDecoder.GetChars(message, 0, bytes, utf8Chars, 0);
                builder.Append(utf8Chars);

            } while (builder.ToString().IndexOf("</sma>") == -1 && bytes != 0);

            return builder.ToString();
            }
            finally
            {
                if (sslSocket != null)
                    sslSocket.Close();
                client.Close();
            }
        }
    }
}
