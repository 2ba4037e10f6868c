// Stand-in for a serial card terminal (pinpad) on a pseudo-terminal: reads STX body ETX LRC frames
// from the pty master, answers STX reply ETX LRC (PinpadReply) and expects the host's ACK.
// The stand-in keeps the slave side open itself, so the host may close and reopen the port between
// its write and its read without losing the reply. Linux only (libc pty calls).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Pinpad
{
    public class SerialPinpad : IDisposable
    {
        private const int O_RDWR = 2, O_NOCTTY = 0x100;
        private const byte STX = 2, ETX = 3, ACK = 6;

        [DllImport("libc", SetLastError = true)] private static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] private static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] private static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] private static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] private static extern IntPtr write(int fd, byte[] buf, IntPtr count);

        private readonly int master;
        private readonly int slave;
        private readonly PinpadReply replies = new PinpadReply();
        private volatile bool stopped;

        public List<string> Requests { get; } = new List<string>();
        /// <summary>Whether each request frame's LRC was right.</summary>
        public List<bool> LrcOk { get; } = new List<bool>();
        public List<bool> Acks { get; } = new List<bool>();
        public Action<string> Log = s => { };

        /// <summary>The device path the host opens as its COM port, e.g. /dev/pts/3.</summary>
        public string PortName { get; }

        public SerialPinpad()
        {
            master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
                throw new IOException("cannot create a pseudo-terminal (errno " + Marshal.GetLastWin32Error() + ")");
            PortName = Marshal.PtrToStringAnsi(ptsname(master));
            slave = open(PortName, O_RDWR | O_NOCTTY);
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (!stopped)
                {
                    while (ReadByte() != STX) { }
                    var frame = new List<byte>();
                    byte b;
                    while ((b = ReadByte()) != ETX) frame.Add(b);
                    byte lrc = ReadByte();
                    byte x = ETX;
                    foreach (byte c in frame) x ^= c;

                    string body = Encoding.ASCII.GetString(frame.ToArray());
                    lock (Requests) { Requests.Add(body); LrcOk.Add(x == lrc); }
                    Log("request: " + body + (x == lrc ? "" : " (bad LRC)"));

                    string reply = replies.Reply(body);
                    byte[] r = Encoding.ASCII.GetBytes(reply);
                    byte rl = ETX;
                    foreach (byte c in r) rl ^= c;
                    var answer = new List<byte> { STX };
                    answer.AddRange(r);
                    answer.Add(ETX);
                    answer.Add(rl);
                    Write(answer.ToArray());
                    Log("reply: " + reply);

                    bool acked = ReadByte() == ACK;
                    lock (Acks) Acks.Add(acked);
                    Log(acked ? "ACK received" : "no ACK");
                }
            }
            catch (Exception e)
            {
                if (!stopped) Log("error: " + e.Message);
            }
        }

        private byte ReadByte()
        {
            byte[] b = new byte[1];
            while (true)
            {
                long n = (long)read(master, b, (IntPtr)1);
                if (n == 1) return b[0];
                if (stopped || n == 0) throw new IOException("closed");
                Thread.Sleep(10);
            }
        }

        private void Write(byte[] data)
        {
            if ((long)write(master, data, (IntPtr)data.Length) != data.Length)
                throw new IOException("write failed (errno " + Marshal.GetLastWin32Error() + ")");
        }

        public void Dispose()
        {
            stopped = true;
            close(slave);
            close(master);
        }
    }
}
