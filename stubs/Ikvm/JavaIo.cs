// Stand-in for IKVM's java.io (IKVM.OpenJDK.Core): only the stream and file members CryptoManager.cs calls.
using System;

namespace java.io
{
    public class IOException : Exception
    {
        public IOException(string message) : base(message) { }
    }

    public abstract class InputStream : IDisposable
    {
        /// <summary>Fills up to b.Length bytes; returns the count read, or -1 at the end of the stream.</summary>
        public abstract int read(byte[] b);

        public virtual void close() { }

        public void Dispose() { close(); }
    }

    public class FileInputStream : InputStream
    {
        private readonly System.IO.FileStream stream;

        public FileInputStream(string name)
        {
            try { stream = System.IO.File.OpenRead(name); }
            catch (Exception e) { throw new FileNotFoundException(name + " (" + e.Message + ")"); }
        }

        public override int read(byte[] b)
        {
            if (b.Length == 0) return 0;
            int n = stream.Read(b, 0, b.Length);
            return n == 0 ? -1 : n;
        }

        public override void close() { stream.Dispose(); }
    }

    public class FileNotFoundException : IOException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    public class BufferedInputStream : InputStream
    {
        private readonly InputStream inner;

        public BufferedInputStream(InputStream inner) { this.inner = inner; }

        /// <summary>
        /// Passes reads straight to the inner stream with no read-ahead buffer, unlike Java's
        /// BufferedInputStream.
        /// </summary>
        public override int read(byte[] b) { return inner.read(b); }

        public override void close() { inner.close(); }
    }

    public class StreamCorruptedException : IOException
    {
        public StreamCorruptedException(string message) : base(message) { }
    }

    /// <summary>
    /// Like Java's, the constructor reads the serialization stream header (magic AC ED, version 00 05)
    /// and rejects any other stream.
    /// </summary>
    public class ObjectInputStream : InputStream
    {
        private readonly InputStream inner;

        public ObjectInputStream(InputStream inner)
        {
            this.inner = inner;
            byte[] header = new byte[4];
            int got = 0;
            while (got < 4)
            {
                byte[] part = new byte[4 - got];
                int n = inner.read(part);
                if (n <= 0) throw new EOFException();
                Array.Copy(part, 0, header, got, n);
                got += n;
            }
            if (header[0] != 0xAC || header[1] != 0xED)
                throw new StreamCorruptedException(string.Format("invalid stream header: {0:X2}{1:X2}{2:X2}{3:X2}", header[0], header[1], header[2], header[3]));
            // Java reports a wrong version as "invalid stream header" too; this stub uses its own
            // text.
            if (header[2] != 0x00 || header[3] != 0x05)
                throw new StreamCorruptedException("unsupported version");
        }

        /// <summary>
        /// Hands back the raw bytes after the header, unlike Java, which reads them as block-data
        /// records.
        /// </summary>
        public override int read(byte[] b) { return inner.read(b); }

        public override void close() { inner.close(); }
    }

    public class EOFException : IOException
    {
        public EOFException() : base("EOF") { }
    }

    public abstract class OutputStream : IDisposable
    {
        public abstract void write(byte[] b);

        public virtual void flush() { }

        public virtual void close() { }

        public void Dispose() { close(); }
    }

    public class FileOutputStream : OutputStream
    {
        private readonly System.IO.FileStream stream;

        public FileOutputStream(string name)
        {
            try { stream = new System.IO.FileStream(name, System.IO.FileMode.Create, System.IO.FileAccess.Write); }
            catch (Exception e) { throw new FileNotFoundException(name + " (" + e.Message + ")"); }
        }

        public override void write(byte[] b) { stream.Write(b, 0, b.Length); }

        public override void flush() { stream.Flush(); }

        public override void close() { stream.Dispose(); }
    }

    public class File
    {
        private readonly string path;

        public File(string path) { this.path = path; }

        /// <summary>Creates the file if it does not exist; true when it was created.</summary>
        public bool createNewFile()
        {
            if (System.IO.File.Exists(path)) return false;
            System.IO.File.Create(path).Dispose();
            return true;
        }
    }
}
