/*
 * Wraps one IPv4 TCP stream socket behind the ISocket interface and exchanges ASCII text or raw
 * bytes with a host. The constructor only resolves the address and creates the socket. Connect
 * must be called before Send or Receive, and Shutdown followed by Close ends the session.
 */
using System;
using System.Text;
using Tyro.Integ;

namespace EFT_LORDATIX.Socket
{
    class SocketAdapter : ISocket
    {
        private System.Net.Sockets.Socket socket;
        private System.Net.IPEndPoint remoteEP;
        private const int MAX_MESSAGE_LENGTH = 99999;
        public SocketAdapter(string ip, string port)
        {
            this.socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
            // The host name or address is resolved and the first entry in the address list is
            // used; a non-numeric port makes int.Parse throw.
            System.Net.IPHostEntry localMachineInfo = System.Net.Dns.GetHostByName(ip);
            System.Net.IPAddress IPaddr = localMachineInfo.AddressList[0];
            this.remoteEP = new System.Net.IPEndPoint(IPaddr, int.Parse(port));
        }

        public void Connect()
        {
            socket.Connect(this.remoteEP);
        }

        public int Send(string request)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(request);
            return this.socket.Send(bytes);
        }

        public int Send(byte[] b) {
            return this.socket.Send(b);
        }

        public void SetReceiveTimeout(string timeoutSeconds)
        {
            // Converts seconds to milliseconds: 120 gives 120000.
            this.socket.ReceiveTimeout = int.Parse(timeoutSeconds) * 1000;
        }

        public byte[] Receive(int length)
        {
            byte[] bytes = new byte[length];
            // Makes one read; the array keeps its full requested length, with zeros after whatever
            // bytes arrived.
            this.socket.Receive(bytes);
            return bytes;
        }


        public byte[] Receive()
        {
            byte[] bytes = new byte[MAX_MESSAGE_LENGTH];
            // Reads at most 99999 bytes in one call and trims the result to the count received; a
            // peer that has closed gives 0 and an empty array.
            int responseLength = this.socket.Receive(bytes);
            byte[] r = new byte[responseLength];
            Array.Copy(bytes, 0, r, 0, responseLength);
            return r;
        }


        public void Shutdown(System.Net.Sockets.SocketShutdown ss)
        {
            // Skipped when the socket is not connected, so calling it after a failed Connect does
            // not reach Socket.Shutdown.
            if (this.socket.Connected)
                this.socket.Shutdown(ss);
        }

        public void Close()
        {
            this.socket.Close();
        }

        public string GetRemoteEndpoint() {
            return socket.RemoteEndPoint.ToString();
        }


        public bool isConnected()
        {
            return this.socket.Connected;

        }


    }
}
