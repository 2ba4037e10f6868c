// Stand-in for Heartland's HeartSIP library (the SIP client for the Heartland iSC250/E285
// terminals, not served by NuGet). It does the transport for real: a TCP connection to the
// terminal's ip:port, each Send writes one XML message as UTF-8, and each Recv returns one XML
// reply, read up to its closing </SIP>. Only the members EftHeartlandUSAProcess calls are here.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace ZenmeTec
{
    public class HeartSIP
    {
        private const string EndTag = "</SIP>";
        private readonly string ip;
        private readonly int port;
        private readonly string logPath;
        private readonly StringBuilder pending = new StringBuilder();
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private TcpClient client;
        private NetworkStream stream;

        public HeartSIP(string ip, int port, string logPath)
        {
            this.ip = ip;
            this.port = port;
            this.logPath = logPath;
        }

        /// <summary>
        /// Connects to the terminal. An open connection is kept unless stop is true, which drops
        /// it and connects again. Returns whether the link is up.
        /// </summary>
        public bool Connect(bool stop = false)
        {
            if (IsConnected() && !stop)
            {
                return true;
            }
            Disconnect();
            try
            {
                client = new TcpClient();
                client.Connect(ip, port);
                stream = client.GetStream();
                return true;
            }
            catch (Exception e)
            {
                Log("HeartSIP connect " + ip + ":" + port + " failed: " + e.Message);
                Disconnect();
                return false;
            }
        }

        public void Disconnect()
        {
            try
            {
                if (stream != null) stream.Close();
                if (client != null) client.Close();
            }
            catch (Exception e)
            {
                Log("HeartSIP disconnect: " + e.Message);
            }
            stream = null;
            client = null;
            pending.Clear();
        }

        /// <summary>
        /// True while the socket is open and the terminal has not closed its side.
        /// </summary>
        public bool IsConnected()
        {
            try
            {
                if (client == null || !client.Connected) return false;
                Socket s = client.Client;
                return !(s.Poll(0, SelectMode.SelectRead) && s.Available == 0) || pending.Length > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsSendReady()
        {
            return IsConnected() && stream != null && stream.CanWrite;
        }

        /// <summary>
        /// True when reply bytes are waiting, on the socket or already buffered.
        /// </summary>
        public bool IsRecvReady()
        {
            try
            {
                return pending.Length > 0 || (stream != null && stream.DataAvailable);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the message as UTF-8. Returns the message when it was sent, "" otherwise.
        /// </summary>
        public string Send(string xml)
        {
            if (string.IsNullOrEmpty(xml) || !IsSendReady())
            {
                return "";
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(xml);
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
                return xml;
            }
            catch (Exception e)
            {
                Log("HeartSIP send: " + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Returns the next reply, from its first '&lt;' up to and including &lt;/SIP&gt;; text after
        /// it is kept for the next call. Blocks until the reply is complete; returns "" when the
        /// terminal closes the link or the read fails first.
        /// </summary>
        public string Recv()
        {
            byte[] buffer = new byte[4096];
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];
            try
            {
                while (true)
                {
                    string text = pending.ToString();
                    int end = text.IndexOf(EndTag, StringComparison.OrdinalIgnoreCase);
                    if (end >= 0)
                    {
                        int start = text.IndexOf('<');
                        pending.Remove(0, end + EndTag.Length);
                        while (pending.Length > 0 && char.IsWhiteSpace(pending[0])) pending.Remove(0, 1);
                        return text.Substring(start, end + EndTag.Length - start);
                    }
                    if (stream == null)
                    {
                        return "";
                    }
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        pending.Clear();
                        Disconnect();
                        return "";
                    }
                    int count = decoder.GetChars(buffer, 0, read, chars, 0);
                    pending.Append(chars, 0, count);
                }
            }
            catch (Exception e)
            {
                Log("HeartSIP receive: " + e.Message);
                Disconnect();
                return "";
            }
        }

        private void Log(string message)
        {
            if (string.IsNullOrEmpty(logPath)) return;
            try
            {
                File.AppendAllText(logPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
