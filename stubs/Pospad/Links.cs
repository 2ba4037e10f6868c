// Part of the Moneris P400 (POSPAD) terminal stand-in. The terminal's two links: TCP on 127.0.0.1,
// and a serial line on a pseudo-terminal (Linux libc pty calls; the stand-in keeps the slave side open
// so MiriRen may close and reopen the port). On both, ACK/NAK bytes between frames are skipped, and
// each answer is sent as ACK + frame in one write.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Pospad
{
    abstract class Link
    {
        const byte ACK = 6, NAK = 0x15;
        static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");
        protected Terminal terminal;

        /// <summary>Reads frames from read (one byte, -1 at the end) and writes each answer.</summary>
        protected void Serve(Func<int> read, Action<byte[]> write)
        {
            var frame = new List<byte>();
            int b;
            while ((b = read()) >= 0)
            {
                if (frame.Count == 0 && (b == ACK || b == NAK)) continue;
                if (b != Terminal.EOT) { frame.Add((byte)b); continue; }
                string reply;
                lock (terminal) reply = terminal.Handle(Latin1.GetString(frame.ToArray()));
                frame.Clear();
                if (reply != null) write(Latin1.GetBytes((char)ACK + reply));
            }
        }
    }

    class TcpLink : Link
    {
        readonly TcpListener listener;
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public TcpLink(int port, Terminal terminal)
        {
            this.terminal = terminal;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() =>
                    {
                        using (client)
                        {
                            var stream = client.GetStream();
                            try { Serve(stream.ReadByte, data => stream.Write(data, 0, data.Length)); }
                            catch (IOException) { }
                        }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }

    class PtyLink : Link
    {
        const int O_RDWR = 2, O_NOCTTY = 0x100;
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);

        readonly int master, slave;
        public string PortName { get; }

        public PtyLink(Terminal terminal)
        {
            this.terminal = terminal;
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("cannot create a pseudo-terminal (errno " + Marshal.GetLastWin32Error() + ")");
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(PortName, O_RDWR | O_NOCTTY);
            new Thread(() => Serve(ReadByte, data => write(master, data, (IntPtr)data.Length))) { IsBackground = true }.Start();
        }

        int ReadByte()
        {
            byte[] b = new byte[1];
            while ((long)read(master, b, (IntPtr)1) != 1)
                Thread.Sleep(10);
            return b[0];
        }
    }
}
