// Stand-in for the POS, the host program that drives MiriRen over its lane pipes.
// Usage: Pos.exe <lane number> [pipe base name, default MiriRen]
//        Pos.exe table <pipe name> <seed>   the POS side of pay at the table (Tables.cs)
// It connects to the lane's pipe, prints the version greeting, then sends each JSON request line it
// reads from standard input and prints each framed reply (6-digit length + body), one at a time.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Pos
{
    static class Program
    {
        static readonly Encoding Ansi = Encoding.GetEncoding(1252);

        static int Main(string[] args)
        {
            if (args[0] == "table")
                return Tables.Serve(args[1], args[2]);
            string pipe = (args.Length > 1 ? args[1] : "MiriRen") + args[0];
            using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut))
            {
                client.Connect(10000);
                Console.WriteLine("greeting: " + ReadExactly(client, 7).TrimEnd('\0'));
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0)
                        continue;
                    string length;
                    try
                    {
                        byte[] request = Ansi.GetBytes(line);
                        client.Write(request, 0, request.Length);
                        client.Flush();
                        length = ReadExactly(client, 6);
                    }
                    catch (IOException)
                    {
                        length = null;
                    }
                    if (length == null)
                    {
                        Console.WriteLine("pipe closed");
                        return 0;
                    }
                    Console.WriteLine(length + ReadExactly(client, int.Parse(length)));
                }
            }
            return 0;
        }

        /// <summary>Reads count bytes, or returns null when the pipe closes first.</summary>
        static string ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(buffer, read, count - read)) <= 0)
                    return null;
            return Ansi.GetString(buffer);
        }
    }
}
