// Stand-in for ComConcert.dll, the native library under the Concert wrapper
// (com.ingenico.cli.comconcert, stubs/Ingenico): it owns the serial link to the terminal. Here the
// link is a session without serial I/O: it is opened with the serial settings, which it checks, and
// closed; the wrapper exchanges its Concert messages only while it is open. MiriRen's dispatcher runs
// the Global Payments UK processor only when this file sits in its working folder. Built by
// stubs/Ingenico (a project reference), not started on its own.
namespace ComConcert
{
    public static class SerialLink
    {
        private static readonly object sync = new object();
        private static bool open;

        /// <summary>Opens the link: false for a port of 0, a baud rate of 0 or settings out of range.</summary>
        public static bool Open(uint port, uint baudRate, uint byteSize, uint parity, uint stopBits, uint flowControl)
        {
            lock (sync)
            {
                if (port == 0 || baudRate == 0 || parity > 4 || stopBits > 2 || flowControl > 3 || (byteSize != 0 && (byteSize < 5 || byteSize > 8)))
                    return false;
                return open = true;
            }
        }

        /// <summary>Closes the link: false if it was not open.</summary>
        public static bool Close()
        {
            lock (sync)
            {
                bool was = open;
                open = false;
                return was;
            }
        }

        public static bool IsOpen
        {
            get { lock (sync) return open; }
        }
    }
}
