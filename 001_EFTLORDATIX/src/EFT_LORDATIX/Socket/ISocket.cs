/*
 * Abstracts a socket connection. Callers can connect, send text or bytes, and receive with or
 * without a length. They can also set a receive timeout given as text, shut down or close, and
 * query the remote endpoint and the connection state.
 */
using System;
using System.Net.Sockets;

namespace EFT_LORDATIX.Socket
{
    /// <summary>
    ///  socket client for EFT-Server connections.
    /// </summary>
    public interface ISocket
    {
        void Connect();

        int Send(String request);

        int Send(byte[] b);

        void SetReceiveTimeout(String timeout);

        byte[] Receive(int length);

        byte[] Receive();

        void Shutdown(SocketShutdown ss);

        void Close();

        string GetRemoteEndpoint();

        bool isConnected();
    }
}
