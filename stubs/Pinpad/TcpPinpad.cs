// Stand-in for a TCP card terminal (pinpad): reads a request "NNNNN" + caret body, answers
// "NNNNN" + caret reply (PinpadReply) and expects the host's ACK (0x06).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Pinpad
{
    public class TcpPinpad : IDisposable
    {
        private readonly TcpListener listener;
        private readonly PinpadReply replies = new PinpadReply();
        private volatile bool stopped;

        /// <summary>Request bodies received, in order.</summary>
        public List<string> Requests { get; } = new List<string>();
        /// <summary>Whether the host acknowledged each reply with ACK.</summary>
        public List<bool> Acks { get; } = new List<bool>();
        public Action<string> Log = s => { };

        public TcpPinpad(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { if (stopped) return; continue; } // a client that left before its accept is no reason to stop
                new Thread(() => Handle(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>One connection, on its own thread, so a host that never acknowledges holds up no other.</summary>
        private void Handle(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream s = client.GetStream();
                    s.ReadTimeout = 5000;
                    byte[] head = ReadExactly(s, 5);
                    string body = Encoding.ASCII.GetString(ReadExactly(s, int.Parse(Encoding.ASCII.GetString(head))));
                    lock (Requests) Requests.Add(body);
                    Log("request: " + body);

                    string reply;
                    lock (replies) reply = replies.Reply(body);
                    byte[] answer = Encoding.ASCII.GetBytes(reply.Length.ToString("00000") + reply);
                    s.Write(answer, 0, answer.Length);
                    Log("reply: " + reply);

                    int ack = -1;
                    try { ack = s.ReadByte(); } catch (Exception) { }
                    lock (Acks) Acks.Add(ack == 0x06);
                    Log(ack == 0x06 ? "ACK received" : "no ACK");
                }
            }
            catch (Exception e) { Log("error: " + e.Message); }
        }

        private static byte[] ReadExactly(NetworkStream s, int n)
        {
            byte[] b = new byte[n];
            for (int got = 0; got < n;)
            {
                int r = s.Read(b, got, n - got);
                if (r <= 0) throw new System.IO.EndOfStreamException("connection closed");
                got += r;
            }
            return b;
        }

        public void Dispose() { stopped = true; listener.Stop(); }
    }
}
