/*
 * Connects as a client to the named pipe "VelPayAtTable" on the local machine, sends one
 * null-terminated UTF-8 request, and reads the reply in message mode until the server's message is
 * complete. Any exception ends the call quietly, and the finally block closes the pipe in every
 * case.
 */
using System;
using System.IO.Pipes;
using System.Text;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace ZenmeTec
{
    class SystemIONamedPipeClient
    {
        public static void Run()
        {
            NamedPipeClientStream pipeClient = null;
            try
            {
                pipeClient = new NamedPipeClientStream(".", @"VelPayAtTable", PipeDirection.InOut, PipeOptions.None);
                // Waits up to 5000 ms for the server; on timeout an exception is thrown and the
                // catch below simply returns.
                pipeClient.Connect(5000);
                // Message mode must be set after connecting, and IsMessageComplete in the loop
                // relies on it.
                pipeClient.ReadMode = PipeTransmissionMode.Message;

                string message = "Default request from client" + '\0';

                // Send a request to the server
                byte[] messageBytes = Encoding.UTF8.GetBytes(message);
                int messageLength = messageBytes.Length;
                pipeClient.Write(messageBytes, 0, messageLength);

                do
                {
                    byte[] buffer = new byte[10000];
                    int bufferLength = buffer.Length;
                    pipeClient.Read(buffer, 0, bufferLength);
                    // Unfilled bytes of the fresh buffer are zero and decode to '\0', so they are
                    // trimmed off.
                    message = Encoding.UTF8.GetString(buffer).TrimEnd('\0');
                } while (!pipeClient.IsMessageComplete);
                
                return;
            }
            catch (Exception) { return; }
            finally
            {
                // Stays null if the constructor threw, so Close is skipped.
                if (pipeClient != null)
                {
                    pipeClient.Close();
                    pipeClient = null;
                }
            }
        }
    }
}
