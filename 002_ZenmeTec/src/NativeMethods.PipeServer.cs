/*
 * Runs a named-pipe request server. A listener thread creates pipe instances, greets each client
 * with a six-digit version string and gives every connection its own Read thread. Read decodes
 * each JSON request, merges it with settings cached in pipeValues by earlier configuration
 * messages, and logs a masked copy. It then starts a worker thread for the acquirer value the
 * request carries. Workers run an acquirer-specific processor and write the response back with a
 * six-digit length prefix. The thread-static requestClient routes each reply to the connection its
 * request came on, so configuration messages must arrive before the transactions that depend on
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;

namespace ZenmeTec
{
	public class NativeMethods
	{
        /// <summary>
        /// Read writes the raw text of each request it hands to a worker thread here. Like
        /// lastMessage, this is one field shared by every connection's Read thread, so it holds
        /// whichever request was dispatched last.
        /// </summary>
        private string currentMessage;

        /// <summary>
        /// Combined with FILE_FLAG_OVERLAPPED into the open mode passed to CreateNamedPipe. 3 is
        /// the Win32 value for read and write access on the pipe. The overlapped flag is what
        /// allows the handle to be wrapped later by a FileStream opened with isAsync set to true.
        /// </summary>
        public const uint DUPLEX = (0x00000003);
        public const uint FILE_FLAG_OVERLAPPED = (0x40000000);
        /// <summary>
        /// Used as the pipe's inbound and outbound buffer size, the FileStream buffer size and the
        /// size of each read buffer in Read. One stream Read returns at most this many bytes, and
        /// Read parses the bytes of each call as one whole request. A request must therefore reach
        /// the pipe in one piece of no more than 100000 bytes.
        /// </summary>
        public const int BUFFER_SIZE = 100000;

        /// <summary>
        /// ConnectNamedPipe reports this Win32 error when a client opened the pipe between
        /// CreateNamedPipe and ConnectNamedPipe. The listener counts it as a successful connection,
        /// not a failure.
        /// </summary>
        private const int ERROR_PIPE_CONNECTED = 535;
        /// <summary>
        /// Pairs a connection's stream with its handle so Read and the close paths can shut both
        /// down. On the Windows path the FileStream wraps that same handle. On the managed path the
        /// handle is a non-owning zero handle, so closing it releases nothing and the stream alone
        /// carries the connection.
        /// </summary>
        public class Client
        {
            public SafeFileHandle handle;
            public Stream stream;
        }

        /// <summary>
        /// Returns a SafeFileHandle, so a failed creation shows up as IsInvalid rather than as a
        /// raw value. SetLastError lets the listener read the reason through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern SafeFileHandle CreateNamedPipe(String pipeName,
                                          UInt32 dwOpenMode,
                                          UInt32 dwPipeMode,
                                          UInt32 nMaxInstances,
                                          UInt32 nOutBufferSize,
                                          UInt32 nInBufferSize,
                                          UInt32 nDefaultTimeOut,
                                          IntPtr lpSecurityAttributes);

        /// <summary>
        /// Blocks until a client connects, because the pipe is created with pipe mode 0. It returns
        /// nonzero on success and zero on failure, with the reason left in the thread's last Win32
        /// error.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int ConnectNamedPipe(SafeFileHandle hNamedPipe,
            IntPtr lpOverlapped);

        /// <summary>
        /// StopServer calls this on the most recent pipe instance to break its connection.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern int DisconnectNamedPipe(SafeFileHandle hNamedPipe);

        /// <summary>
        /// Its only caller in this class is CheckLibrary.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Runs ListenForClients. Start checks it to avoid starting a second listener, and
        /// StopServer joins it with a timeout.
        /// </summary>
        private Thread listenThread;
        /// <summary>
        /// Pipe instance the Windows listener created most recently. Each pass of the accept loop
        /// overwrites it, so StopServer can only disconnect this last instance. It stays null on
        /// the managed path.
        /// </summary>
        private SafeFileHandle clientHandle;
        /// <summary>
        /// Most recently connected client, reassigned on each connection. Processors pass clientse
        /// to SendMessage, so on its own it would address the newest connection. SendMessage swaps
        /// in requestClient whenever the calling thread has set one.
        /// </summary>
        public Client clientse;
        /// <summary>
        /// Thread-static: each worker thread started by Read sets its own copy to the connection
        /// the request came from before running a processor, so SendMessage on that thread writes
        /// there. The listener and Read threads never assign it, so on those threads it stays null
        /// and the client argument is used.
        /// </summary>
        [ThreadStatic]
        private static Client requestClient;
        /// <summary>
        /// Bare pipe name. The managed server listens on it, and configuration messages copy it
        /// into request.PipeName. pipeNamePath is the full path handed to CreateNamedPipe.
        /// </summary>
        public string pipeName;
        public string pipeNamePath;
        /// <summary>
        /// Label written into every log line and copied into request.PipeNumber. The constructor
        /// derives it from the digits of the pipe name.
        /// </summary>
        public int pipeNumber;
        /// <summary>
        /// Decoded text of the request being handled. It is one field shared by all Read threads of
        /// this instance and is emptied at the end of each pass.
        /// </summary>
        public string lastMessage;
        /// <summary>
        /// Volatile, so the listener and Read loops see StopServer's write on their next check
        /// instead of a cached value. The loops test it only between blocking calls. A thread
        /// waiting in ConnectNamedPipe, WaitForConnection or a stream Read notices it only after
        /// that call returns.
        /// </summary>
        private volatile bool stopRequested = false;

        /// <summary>
        /// Settings remembered from configuration messages: Initialization, GcConfig, LoyConfig,
        /// VelConfig and MagstripeBin. DeserializeMessage copies them into each later request of
        /// the matching family, and processors receive the object as well. It is a single object
        /// shared by every connection and worker thread of this instance, so a configuration
        /// message on one connection changes what requests on another receive.
        /// </summary>
        private IVelbeTecRequest pipeValues = new VelbeTecRequest();
        private IVelbeTecRequest prevPipeValues = new VelbeTecRequest();

        public uint timeoutValue = 60000;

        /// <summary>
        /// Empty until a configuration message in Read supplies a path. While it is empty,
        /// ModifyMessageForLog returns text without masking it.
        /// </summary>
        public string logPath = String.Empty;

        /// <summary>
        /// Stores both pipe names and derives pipeNumber. Nothing is opened until Start is called.
        /// </summary>
        public NativeMethods(string FullPath, string PName)
        {
            pipeName = PName;
            pipeNamePath = FullPath;
            // Keeps only the digit characters of the name and parses them. A name ending in 07
            // gives 7, and digits 1 and 2 separated by letters give 12. A name with no digits
            // yields an empty string, which Convert.ToInt32 rejects with a FormatException. A
            // digit run above 2147483647 throws OverflowException.
            pipeNumber = Convert.ToInt32(string.Join("", PName.ToCharArray().Where(char.IsDigit)));
        }

        /// <summary>
        /// Starts the accept loop on a new thread and returns at once. Calling it while the
        /// listener is still alive does nothing. Once StopServer has let the old thread end,
        /// calling it again starts a fresh one.
        /// </summary>
        public void Start()
        {
            if (listenThread != null && listenThread.IsAlive)
                return;

            // Cleared so that a server stopped earlier can be started again. StopServer sets it to
            // end the loops.
            stopRequested = false;

            // A thread created with new Thread is a foreground thread by default. The listener
            // therefore keeps the process alive until its loop ends or the process is exited.
            listenThread = new Thread(new ThreadStart(() => { ListenForClients(); }));
            listenThread.Start();
        }

        /// <summary>
        /// Accept loop on Windows. It creates a pipe instance, waits for a client, wraps the handle
        /// in a stream, starts a Read thread for it and sends the version greeting. It then loops
        /// to create the next instance while the earlier client is served by its own thread. An
        /// invalid handle from CreateNamedPipe returns from this method and so ends the listener
        /// thread.
        /// </summary>
        private void ListenForClients()
        {
            // Win32 named pipes exist only on the NT platform. Any other platform value goes to
            // the NamedPipeServerStream loop, and control never comes back here.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                ListenForClientsManaged();
                return;
            }
            // One pass per accepted client. The inner loop retries until a client is connected or
            // a stop is requested.
            while (!stopRequested)
            {
                bool bConnected = false;
                // Each failed ConnectNamedPipe closes the instance, and the loop goes straight
                // back to creating a new one with no pause between attempts.
                while (!bConnected && !stopRequested)
                {
                    // The open mode is duplex plus overlapped. Pipe mode 0 gives a byte-type,
                    // byte-read, blocking pipe. 255 allows an unlimited number of instances of
                    // this name. Both buffers use BUFFER_SIZE, timeout 0 keeps the system default,
                    // and IntPtr.Zero gives the default security.
                    clientHandle = CreateNamedPipe(
                         pipeNamePath,
                         NativeMethods.DUPLEX | NativeMethods.FILE_FLAG_OVERLAPPED,
                         0,
                         255,
                         NativeMethods.BUFFER_SIZE,
                         NativeMethods.BUFFER_SIZE,
                         0,
                         IntPtr.Zero);

                    // Logged for every instance created, including each retry after a failed
                    // connect.
                    EftProcessTools.LogToFile("Opening on # " + pipeNumber.ToString(), logPath);

                    // could not create named pipe
                    if (clientHandle.IsInvalid)
                        return;

                    // wait for connection
                    if (ConnectNamedPipe(clientHandle, IntPtr.Zero) == 0)
                    {
                        // Read immediately after the failed call, before any other P/Invoke (such
                        // as the log write or Close) could replace the thread's last error.
                        int lastError = 0;
                        lastError = Marshal.GetLastWin32Error();
                        // If a client opened the pipe between creation and connect,
                        // ConnectNamedPipe returns zero with this code. The pipe is already
                        // usable, so it counts as connected.
                        if (lastError == ERROR_PIPE_CONNECTED)
                        {
                            bConnected = true;
                        }
                        else
                        {
                            // Any other error leaves this instance unusable. Its handle is closed
                            // and the loop creates another, so a closed handle is not carried into
                            // the stream creation below unless the later checks catch it.
                            try
                            {
                                clientHandle.Close();
                            }
                            catch (Exception Ex)
                            {
                                EftProcessTools.LogToFile("***Close handle error on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
                            }

                            EftProcessTools.LogToFile("***ConnectNamedPipe failed on # " + pipeNumber.ToString() + ", Last error code: " + lastError.ToString(), logPath);
                        }
                    }
                    else
                        bConnected = true;
                }

                // A stop noticed after the connect loop ends the listener here without wrapping
                // the last handle. That handle is left for StopServer to disconnect.
                if (stopRequested)
                    break;

                // Double-check: if the handle is still invalid or closed, skip this iteration
                if (clientHandle.IsClosed || clientHandle.IsInvalid)
                {
                    EftProcessTools.LogToFile("***Pipe handle closed/invalid before stream creation on # " + pipeNumber.ToString(), logPath);
                    // Going back to the top creates a fresh pipe instance instead of building a
                    // stream on a dead handle.
                    continue;
                }

                // Reached only with an open, valid handle from a successful or already-connected
                // ConnectNamedPipe.
                EftProcessTools.LogToFile("Connection on # " + pipeNumber.ToString(), logPath);
                // A new Client object per connection. The Read thread started below keeps its own
                // reference, so reassigning clientse on the next connection does not redirect it.
                clientse = new Client();
                clientse.handle = clientHandle;
                try
                {
                    // isAsync true matches the FILE_FLAG_OVERLAPPED used when the instance was
                    // created. The FileStream takes over the SafeFileHandle, so disposing the
                    // stream also releases the pipe handle.
                    clientse.stream = new FileStream(clientse.handle, FileAccess.ReadWrite, NativeMethods.BUFFER_SIZE, true);
                }
                catch (ObjectDisposedException Ex)
                {
                    // A handle disposed between the checks above and this constructor is logged
                    // and skipped, and the loop creates a new instance.
                    EftProcessTools.LogToFile("***Pipe handle disposed before stream creation on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
                    continue;
                }
                catch (Exception Ex)
                {
                    // Any other failure here, such as FileStream refusing the handle, is logged,
                    // and the connection is abandoned by starting over with a new instance.
                    EftProcessTools.LogToFile("***Unexpected error creating stream on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
                    continue;
                }
                // Capture the current client in a local variable
                var contextClient = clientse;

                // Reads run on their own thread per connection. The thread captures contextClient
                // rather than clientse, so it keeps its own client when clientse moves on to the
                // next connection.
                Thread read = new Thread(() => {
                    Read(contextClient);
                });
                // Started before the greeting is sent, so anything the client writes straight
                // after the greeting is already being read.
                read.Start();

                // The greeting is the running assembly's version, major and minor parts only.
                System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // Each part is padded to three digits: version 1.5 gives 001005, and 12.34 gives
                // 012034. A part above 999 prints all its digits, making the string longer than
                // six characters.
                string versionString = String.Format("{0:000}{1:000}", version.Major, version.Minor);
                // A NUL ends the greeting. Unlike replies built by SerializeMessage, the greeting
                // carries no length prefix.
                string versionMessage = versionString + "\0";
                // Sent on the listener thread, where requestClient is never set, so it goes to the
                // client passed here.
                SendMessage(versionMessage, clientse);
            }
        }

        /// <summary>
        /// The lane server where kernel32's named pipes don't exist: a byte-mode NamedPipeServerStream
        /// (a Unix socket /tmp/CoreFxPipe_name under Mono), served by the same Read thread and greeting.
        /// </summary>
        private void ListenForClientsManaged()
        {
            // Same accept loop without Win32 calls. Each pass creates a new server stream, waits
            // for one client, starts its Read thread and sends the greeting. Nothing here catches
            // exceptions, so one thrown by the constructor or the wait ends the listener thread.
            while (!stopRequested)
            {
                // Byte transmission mode matches the Windows byte pipe, and asynchronous options
                // with BUFFER_SIZE buffers mirror the overlapped instance.
                // MaxAllowedServerInstances lets a new instance of this name be created while
                // earlier ones are still connected.
                var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous, NativeMethods.BUFFER_SIZE, NativeMethods.BUFFER_SIZE);
                EftProcessTools.LogToFile("Opening on # " + pipeNumber.ToString(), logPath);
                // Blocks until a client connects. stopRequested is checked only after this
                // returns.
                server.WaitForConnection();
                EftProcessTools.LogToFile("Connection on # " + pipeNumber.ToString(), logPath);
                // A zero handle with ownsHandle false, so the Close calls on it in Read and
                // CloseClientStream release nothing. The server stream is the connection.
                clientse = new Client { handle = new SafeFileHandle(IntPtr.Zero, false), stream = server };
                var contextClient = clientse;
                // One Read thread per client, holding the local copy for the same reason as on the
                // Windows path.
                new Thread(() => { Read(contextClient); }).Start();

                System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                // The same unprefixed version greeting ending in NUL as on the Windows path.
                SendMessage(String.Format("{0:000}{1:000}", version.Major, version.Minor) + "\0", clientse);
            }
        }

        /// <summary>
        /// Closes the stream and handle of the most recent connection only; earlier connections
        /// keep running. clientse is null until the first client connects, so calling this before
        /// then throws a NullReferenceException.
        /// </summary>
        public void CloseClientStream()
        {
            clientse.stream.Close();
            clientse.handle.Close();
        }

        /// <summary>
        /// Serves one connection until it closes, fails, asks to close or the server stops. Each
        /// pass reads one request, decodes and merges it in DeserializeMessage, and logs a masked
        /// copy. It then either starts a worker thread for the request's acquirer or handles the
        /// two close commands itself. However the loop ends, the stream and handle are closed
        /// afterwards.
        /// </summary>
        private void Read(Client client)
        {
            // Stream for io with pipe 
            byte[] buffer = null;
            // Requests are decoded as ASCII, which turns every byte above 127 into a question
            // mark. SendMessage encodes replies as windows-1252.
            ASCIIEncoding encoding = new ASCIIEncoding();
            // Cleared by ClosePipe, and by CloseApplication when closing is allowed. stopRequested
            // also ends the loop, but it is checked only once per request.
            bool bLoop = true;
            while (bLoop && !stopRequested)
            {
                int readBytes = 0;
                try
                {
                    // A new buffer on each pass starts zero-filled. The decoding below relies on
                    // this to strip the unread tail.
                    buffer = new byte[BUFFER_SIZE];
                    // Blocks until the client writes. The count returned is at most BUFFER_SIZE
                    // and may cover less than a full request if the client wrote it in pieces.
                    readBytes = client.stream.Read(buffer, 0, BUFFER_SIZE);
                }
                catch (Exception Ex)
                {
                    // A read failure, such as the client vanishing or the stream being closed
                    // elsewhere, is logged and ends the loop, which then closes the connection.
                    EftProcessTools.LogToFile("***Reading error on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
                    break;
                }


                // Zero bytes means the client closed its end. The loop ends and the connection is
                // closed below.
                if (readBytes == 0) // EOF 
                    break;


                byte[] dataArray = new byte[BUFFER_SIZE];

                Buffer.BlockCopy(buffer, 0, dataArray, 0, BUFFER_SIZE);

                // All BUFFER_SIZE bytes are decoded, not just readBytes. The buffer was new, so
                // everything past the request is zero and decodes to NUL characters, which the
                // next line removes. A 40-byte request thus yields 40 characters once the 99960
                // NULs are stripped.
                lastMessage = encoding.GetString(dataArray, 0, BUFFER_SIZE);
                // Also drops any NUL inside the received bytes, so a client may end its request
                // with a NUL as the greeting does.
                lastMessage = lastMessage.Replace("\0", string.Empty);

                // A fresh request and response per message. The worker thread's closure captures
                // these two objects, so concurrent requests on the same connection do not
                // overwrite each other's data.
                IVelbeTecRequest request = new VelbeTecRequest();
                IVelbeTecResponse response = new VelbeTecResponse();

                // Fills request from the JSON and from the cached pipeValues. On a failure it
                // sends BAD REQUEST itself and sets Acquirer to 0, which no case of the dispatch
                // switch below matches, so nothing more is sent for that message.
                DeserializeMessage(lastMessage, request, client);

                // Each configuration message redirects logging to the path it carries. This
                // happens before the message itself is logged, so the log line below already goes
                // to the new path.
                if (request.TransactionType == (int)LanvaliaEftTypeTransaction.Initialization
                    || request.TransactionType == (int)LanvaliaEftTypeTransaction.GcConfig
                    || request.TransactionType == (int)LanvaliaEftTypeTransaction.LoyConfig
                    || request.TransactionType == (int)LanvaliaEftTypeTransaction.VelConfig)
                {
                    logPath = request.LogPath;
                }

                // The log copy has secrets replaced by x characters. lastMessage itself stays
                // unmasked.
                string temp = lastMessage.Trim();
                temp = ModifyMessageForLog(request, temp);
                EftProcessTools.LogToFile("<- # " + pipeNumber.ToString() + ": " + temp, logPath);

                // A message of type NoTransaction is only logged. Nothing is dispatched and no
                // reply is sent.
                if (request.TransactionType != (int)LanvaliaEftTypeTransaction.NoTransaction)
                {
                    if (request.TransactionType != (int)LanvaliaEftTypeTransaction.CloseApplication &&
                            request.TransactionType != (int)LanvaliaEftTypeTransaction.ClosePipe)
                    {
                        currentMessage = lastMessage;

                        // Every case starts a new thread that first sets the thread-static
                        // requestClient to this connection, so the processor's replies reach this
                        // client. It then runs the processor for that acquirer value. Read does
                        // not wait for the thread, so several requests on one connection can be in
                        // progress at once. An acquirer value with no case starts nothing and gets
                        // no reply. DeserializeMessage has already rewritten 15 as 14, so 15
                        // reaches case 14.
                        switch (request.Acquirer)
                        {
                            // The lambda captures the request and response locals created for this
                            // message, so the thread works on its own pair even after Read has
                            // moved on to the next request.
                            case 13: //PayFacto CA
                                var threadPCA = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessPayFactoCAN(request, response);
                                    }
                                );
                                threadPCA.Start();
                                break;
                            // Also receives requests the client sent with acquirer 15, because of
                            // the rewrite in DeserializeMessage.
                            case 14: //PayFacto USA
                                var threadPUS = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessPayFactoUSA(request, response);
                                    }
                                );
                                threadPUS.Start();
                                break;
                            // The processor for this value picks a branch by request.DeviceModel,
                            // which comes from the settings the last Initialization stored.
                            case 4: //Moneris CA
                                var threadMCA = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessMonerisCAN(request, response);
                                    }
                                );
                                threadMCA.Start();
                                break;
                            case 5: //Global Payments CA
                                var threadMGPCA = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessGlobalPaymentsCAN(request, response);
                                    }
                                );

                                threadMGPCA.Start();
                                break;
                            case 2: //First Data CA
                                var threadFDCA = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessFirstDataCAN(request, response);
                                    }
                                );
                                threadFDCA.Start();
                                break;
                            case 6: //Chase Paymentech CA
                                var threadCPCA = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessChasePaymentechCAN(request, response);
                                    }
                                );

                                threadCPCA.Start();
                                break;
                            case 7: //Elavon CA
                                var threadECA = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessElavonCAN(request, response);
                                    }
                                );

                                threadECA.Start();
                                break;
                            case 12: //CardConnect USA
                                var threadCCUS = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessCardConnectUSA(request, response);
                                    }
                                );

                                threadCCUS.Start();
                                break;
                            case 8: //Heartland USA
                                var threadHUS = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessHeartlandUSA(request, response);
                                    }
                                );

                                threadHUS.Start();
                                break;
                            // This label and the other enum-valued labels below are constants cast
                            // to int. If one of them ever equals a literal label in this switch,
                            // the code no longer compiles, so a new acquirer value must differ
                            // from all existing labels.
                            case (int)LanvaliaEftsAcquirerIDType.GlobalPaymentsUK:
                                var threadGPUK = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessGlobalPaymentsUK(request, response);
                                    }
                                );

                                threadGPUK.Start();
                                break;
                            case 2001: //DataCandy Loyalty
                                var threadDataCandyLoy = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessDataCandyLoyalty(request, response);
                                    }
                                );

                                threadDataCandyLoy.Start();
                                break;
                            case 1003: //DataCandy GC
                                var threadDataCandyGC = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessDataCandyGiftCard(request, response);
                                    }
                                );

                                threadDataCandyGC.Start();
                                break;
                            case 2999: //Ackroo Loyalty
                                var threadAckrooLoy = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessAckrooLoyalty(request, response);
                                    }
                                );

                                threadAckrooLoy.Start();
                                break;
                            case 1002: //Ackroo GC
                                var threadAckrooGC = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessAckrooGiftCard(request, response);
                                    }
                                );

                                threadAckrooGC.Start();
                                break;
                            case 2998: //WinWin Loyalty
                                var threadWinWinLoy = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessWinWinLoyalty(request, response);
                                    }
                                );

                                threadWinWinLoy.Start();
                                break;
                            case 1999: //WinWin GC
                                var threadWinWinGC = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessWinWinGiftCard(request, response);
                                    }
                                );

                                threadWinWinGC.Start();
                                break;
                            case 2002: //Connect'n'Go Loyalty
                                var threadConnectnGoLoy = new Thread(
                                    () =>
                                    {
                                        requestClient = client;
                                        this.ProcessConnectnGoLoyalty(request, response);
                                    }
                                );

                                threadConnectnGoLoy.Start();
                                break;
                            // The processors for this case and for 1005, 2003, 1000, 2004, 2006,
                            // 1006 and the enum label between 2004 and 2006 behave alike. Each
                            // chooses a handler object by transaction type and passes request and
                            // response on to SendMessage, so the reply's log line goes through the
                            // second ModifyMessageForLog overload. This case's own processor is
                            // the exception: it switches on the type and sends without them.
                            case 1004: //SeeMyApps GC
                                Thread threadSeeMyAppsGC = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessSeeMyAppsGiftCard(request, response);
                                    }
                                );

                                threadSeeMyAppsGC.Start();
                                break;
                            case 1005: //AnyCard GC
                                Thread threadAnyCardGC = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessAnyCardGiftCard(request, response);
                                    }
                                );

                                threadAnyCardGC.Start();
                                break;
                            case 2003: //SeeMyApps Loyalty
                                Thread threadSeeMyApps = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessSeeMyAppsLoyalty(request, response);
                                    }
                                );

                                threadSeeMyApps.Start();
                                break;
                            case 1000: //Givex GC
                                Thread threadGivex = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessGivex(request, response);
                                    }
                                );

                                threadGivex.Start();
                                break;

                            case 2004: //Spendgo Loyalty
                                Thread threadSpendgo = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessSpendgoLoyalty(request, response);
                                    }
                                );

                                threadSpendgo.Start();
                                break;
                            // This label is a value of a different enum from the one at 365, cast
                            // to int. The compiler checks only the resulting number against the
                            // other labels.
                            case (int)LanvaliaWayloyBackendType.AntavoSoldezo:  //Antavo Loyalty
                                                                              //Antavo and Soldezo are doing now the same
                                Thread threadAntavo = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessAntavoSoldezoLoyalty(request, response);
                                    }
                                );

                                threadAntavo.Start();
                                break;
                            case 2006: //Freebees Loyalty
                                Thread threadFreebeesLegacy = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessFreebeesLegacyLoyalty(request, response);
                                    }
                                );

                                threadFreebeesLegacy.Start();
                                break;
                            case 1006: //Freebees GC
                                Thread threadFreebeesLegacyGC = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessFreebeesLegacyGift(request, response);
                                    }
                                );

                                threadFreebeesLegacyGC.Start();
                                break;
                            // A value of a third enum type, cast to int. Coupon requests carry it
                            // once VelConfig has stored the message's acquirer as AcquirerCoupons
                            // in pipeValues.
                            case (int)VelCloudBackendType.Coupon: //VelCloud Offers
                                Thread threadOffers = new Thread(
                                    delegate ()
                                    {
                                        requestClient = client;
                                        this.ProcessVelCloudCoupons(request, response);
                                    }
                                );

                                threadOffers.Start();
                                break;
                        }

                        Array.Clear(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        // ClosePipe ends only this connection. The reply is written before the
                        // stream closes so the client receives it, and the listener keeps
                        // accepting other clients.
                        if (request.TransactionType == (int)LanvaliaEftTypeTransaction.ClosePipe)
                        {
                            // Fermeture du pipe
                            bLoop = false;

                            // Result 1 with the ClosePipe type. SerializeMessage formats this type
                            // with ToStringManagement.
                            response.Result = 1;
                            response.TransactionType = (int)LanvaliaEftTypeTransaction.ClosePipe;
                            response.Message = "CLOSE THE PIPE";
                            string message;
                            SerializeMessage(response, out message);
                            // Sent on the Read thread, where requestClient is null, so it goes to
                            // this connection.
                            SendMessage(message, client);

                            // The connection is closed here and again after the loop. A failure in
                            // either place is logged, not thrown.
                            try
                            {
                                client.stream.Close();
                                client.handle.Close();
                            }
                            catch (Exception Ex)
                            {
                                EftProcessTools.LogToFile("***Error 1 for closing stream on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
                            }
                        }
                        else if (request.TransactionType == (int)LanvaliaEftTypeTransaction.CloseApplication)
                        {
                            // When the bypass flag in Globals is false, the whole process ends.
                            // When it is true, the request is refused with a reply and the
                            // connection keeps reading.
                            if (!Globals.ByPassCloseMiriRen)
                            {
                                // Fermeture du pipe et l'app...
                                bLoop = false;
                                EftProcessTools.LogToFile("Fermeture du MiriRen.", logPath);
                                try
                                {
                                    client.stream.Close();
                                    client.handle.Close();
                                }
                                catch (Exception Ex)
                                {
                                    EftProcessTools.LogToFile("***Error 2 for closing stream on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
                                }
                                // Application.Exit asks the Windows Forms message loops to close,
                                // and the pause gives them time. Environment.Exit then ends the
                                // process regardless of the listener and other foreground threads,
                                // which would otherwise keep it running.
                                Application.Exit();
                                Thread.Sleep(500);
                                System.Environment.Exit(0);
                            }
                            // Close Application
                            else if (Globals.ByPassCloseMiriRen)
                            {
                                // The refusal goes out with the ClosePipe type, so the client gets
                                // the close-style reply format with the refusal message. bLoop
                                // stays true and this connection keeps being served.
                                response.Result = 1;
                                response.TransactionType = (int)LanvaliaEftTypeTransaction.ClosePipe;
                                response.Message = "CLOSE MIRIREN IMPOSSIBLE";
                                string message;
                                SerializeMessage(response, out message);
                                SendMessage(message, client);
                            }
                        }
                    }
                }

                // Emptied so the shared field does not keep the previous request's text between
                // passes.
                lastMessage = "";
            }

            // Runs however the loop ended. On Windows the FileStream owns the pipe handle. On the
            // managed path the handle is a non-owning placeholder and the stream is the pipe.
            try
            {
                client.stream.Close();
                client.handle.Close();
            }
            catch (Exception Ex)
            {
                EftProcessTools.LogToFile("***Error 3 for closing stream on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
            }
        }

        /// <summary>
        /// Returns a copy of a request's text for the log, with its secret fields overwritten by x
        /// characters. Which fields count as secret depends on the acquirer value. Values are found
        /// by plain string replacement, so a secret is also masked wherever the same characters
        /// occur in other fields. Any exception is logged, and the text masked up to that point is
        /// returned instead of throwing.
        /// </summary>
        public string ModifyMessageForLog(IVelbeTecRequest request, string messageForLog)
        {
            string altMessageForLog = "";
            try
            {
                // With no log path yet, nothing is masked and the text comes back unchanged.
                if (logPath != "")
                {
                    // The non-empty checks matter because string.Replace throws on an empty search
                    // string. A null field passes the check and throws on .Length; the catch below
                    // turns that into a log entry. Example: a PIN of 1234 becomes xxxx in place,
                    // so the log line keeps its length.
                    if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.Givex)
                    {
                        if (request.GC_UserPw != "")  //Password in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserPw, new string('x', request.GC_UserPw.Length));
                        if (request.NoCard != "")  //Card number in clear text
                            messageForLog = messageForLog.Replace(request.NoCard, new string('x', request.NoCard.Length));
                        if (request.PIN != "")  //PIN in clear text
                            messageForLog = messageForLog.Replace(request.PIN, new string('x', request.PIN.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.Ackroo)
                    {
                        // For this acquirer the branch, device number and user id are treated as
                        // secrets, not only the password.
                        if (request.GC_UserId != "")  //UserId in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserId, new string('x', request.GC_UserId.Length));
                        if (request.GC_UserPw != "")  //Password in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserPw, new string('x', request.GC_UserPw.Length));
                        if (request.GC_Branch != "")  //Branch in clear text
                            messageForLog = messageForLog.Replace(request.GC_Branch, new string('x', request.GC_Branch.Length));
                        if (request.NoDevice != "")  //Device in clear text
                            messageForLog = messageForLog.Replace(request.NoDevice, new string('x', request.NoDevice.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.AckrooLoyalty)
                    {
                        // Same four kinds of field as the branch above, but read from the LOY_
                        // settings that LoyConfig stores instead of the GC_ ones.
                        if (request.LOY_UserId != "")  //UserId in clear text
                            messageForLog = messageForLog.Replace(request.LOY_UserId, new string('x', request.LOY_UserId.Length));
                        if (request.LOY_UserPw != "")  //Password in clear text
                            messageForLog = messageForLog.Replace(request.LOY_UserPw, new string('x', request.LOY_UserPw.Length));
                        if (request.LOY_Branch != "")  //Branch in clear text
                            messageForLog = messageForLog.Replace(request.LOY_Branch, new string('x', request.LOY_Branch.Length));
                        if (request.NoDevice != "")  //Device in clear text
                            messageForLog = messageForLog.Replace(request.NoDevice, new string('x', request.NoDevice.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.Connectngo)
                    {
                        // The client secret is masked here as well. Order matters only when one
                        // secret contains another: an earlier replacement can destroy a later
                        // match. With password ab12 and user id ab, masking the password first
                        // turns it into xxxx, so the id is no longer found there.
                        if (request.LOY_UserPw != "")  //UserPassword in clear text
                            messageForLog = messageForLog.Replace(request.LOY_UserPw, new string('x', request.LOY_UserPw.Length));
                        if (request.LOY_UserId != "")  //UserId in clear text
                            messageForLog = messageForLog.Replace(request.LOY_UserId, new string('x', request.LOY_UserId.Length));
                        if (request.LOY_Branch != "")  //Branch in clear text
                            messageForLog = messageForLog.Replace(request.LOY_Branch, new string('x', request.LOY_Branch.Length));
                        if (request.LOY_ClientSecret != "")  //Authorization in clear text
                            messageForLog = messageForLog.Replace(request.LOY_ClientSecret, new string('x', request.LOY_ClientSecret.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.WinWin)
                    {
                        // Only the gift-card user id and password are masked for this acquirer,
                        // password first.
                        if (request.GC_UserPw != "")  //UserPassword in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserPw, new string('x', request.GC_UserPw.Length));
                        if (request.GC_UserId != "")  //UserId in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserId, new string('x', request.GC_UserId.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.DataCandyGiftCard)
                    {
                        // Gift-card password, user id and branch are masked, in that order.
                        if (request.GC_UserPw != "")  //Password in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserPw, new string('x', request.GC_UserPw.Length));
                        if (request.GC_UserId != "")  //UserId in clear text
                            messageForLog = messageForLog.Replace(request.GC_UserId, new string('x', request.GC_UserId.Length));
                        if (request.GC_Branch != "")  //Branch in clear text
                            messageForLog = messageForLog.Replace(request.GC_Branch, new string('x', request.GC_Branch.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.DataCandyLoyalty)
                    {
                        // Six loyalty fields are masked, including the three app credentials that
                        // LoyConfig stores.
                        if (request.LOY_UserPw != "")  //Password in clear text
                            messageForLog = messageForLog.Replace(request.LOY_UserPw, new string('x', request.LOY_UserPw.Length));
                        if (request.LOY_UserId != "")  //UserId in clear text
                            messageForLog = messageForLog.Replace(request.LOY_UserId, new string('x', request.LOY_UserId.Length));
                        if (request.LOY_Branch != "")  //Branch in clear text
                            messageForLog = messageForLog.Replace(request.LOY_Branch, new string('x', request.LOY_Branch.Length));
                        if (request.LOY_AppUser != "")  //AppUser in clear text
                            messageForLog = messageForLog.Replace(request.LOY_AppUser, new string('x', request.LOY_AppUser.Length));
                        if (request.LOY_AppPw != "")  //AppPw in clear text
                            messageForLog = messageForLog.Replace(request.LOY_AppPw, new string('x', request.LOY_AppPw.Length));
                        if (request.LOY_AppKey != "")  //AppKey in clear text
                            messageForLog = messageForLog.Replace(request.LOY_AppKey, new string('x', request.LOY_AppKey.Length));
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.SeeMyAppsLoyalty)
                    {
                        // Collects the non-empty values and replaces each with five more x
                        // characters than it has. A three-character terminal id becomes eight x's,
                        // so the log line grows by five characters per match. Length > 0 throws on
                        // a null field, and the catch below handles it.
                        List<string> seeMyAppsElementsToMask = new List<string>();
                        if (request.LOY_UserId.Length > 0)
                            seeMyAppsElementsToMask.Add(request.LOY_UserId);
                        if (request.LOY_UserPw.Length > 0)
                            seeMyAppsElementsToMask.Add(request.LOY_UserPw);
                        if (request.TerminalId.Length > 0)
                            seeMyAppsElementsToMask.Add(request.TerminalId);
                        if (seeMyAppsElementsToMask.Count > 0)
                        {
                            foreach (string seeMyAppsElement in seeMyAppsElementsToMask)
                            {
                                messageForLog = messageForLog.Replace(seeMyAppsElement, new string('x', seeMyAppsElement.Length + 5));
                            }
                        }
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.SpendgoLoyalty)
                    {
                        // Same list approach with the client secret added, and the same five extra
                        // x characters per match. ProcessSpendgoLoyalty later swaps LOY_UserPw and
                        // LOY_ClientSecret, but both are in this list, so the swap does not change
                        // what is masked here.
                        List<string> spendgoElementsToMask = new List<string>();
                        if (request.LOY_UserId.Length > 0)
                            spendgoElementsToMask.Add(request.LOY_UserId);
                        if (request.LOY_UserPw.Length > 0)
                            spendgoElementsToMask.Add(request.LOY_UserPw);
                        if (request.TerminalId.Length > 0)
                            spendgoElementsToMask.Add(request.TerminalId);
                        if (request.LOY_ClientSecret.Length > 0)
                            spendgoElementsToMask.Add(request.LOY_ClientSecret);
                        if (spendgoElementsToMask.Count > 0)
                        {
                            foreach (string spendgoElement in spendgoElementsToMask)
                            {
                                messageForLog = messageForLog.Replace(spendgoElement, new string('x', spendgoElement.Length + 5));
                            }
                        }
                    }

                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.AnyCardGiftCard)
                    {
                        // Six values are each masked with exactly as many x characters as they
                        // have. For gift-card transaction types, the API key and INTERNAL_GC_Token
                        // arrive through DeserializeMessage from pipeValues, not from the message
                        // itself.
                        List<string> anyCardElementsToMask = new List<string>();
                        if (request.GC_UserId.Length > 0)
                            anyCardElementsToMask.Add(request.GC_UserId);
                        if (request.GC_UserPw.Length > 0)
                            anyCardElementsToMask.Add(request.GC_UserPw);
                        if (request.GC_ApiKey.Length > 0)
                            anyCardElementsToMask.Add(request.GC_ApiKey);
                        if (request.INTERNAL_GC_Token.Length > 0)
                            anyCardElementsToMask.Add(request.INTERNAL_GC_Token);
                        if (request.PIN.Length > 0)
                            anyCardElementsToMask.Add(request.PIN);
                        if (request.NoCard.Length > 0)
                            anyCardElementsToMask.Add(request.NoCard);
                        if (anyCardElementsToMask.Count > 0)
                        {
                            foreach (string anyCardElement in anyCardElementsToMask)
                            {
                                messageForLog = messageForLog.Replace(anyCardElement, new string('x', anyCardElement.Length));
                            }
                        }
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.AntavoSoldezoLoyalty)
                    {
                        // User id, password, client secret and card number are masked character
                        // for character. The card number is the one this message carried.
                        List<string> antavoSoldezoElementsToMask = new List<string>();
                        if (request.LOY_UserId.Length > 0)
                            antavoSoldezoElementsToMask.Add(request.LOY_UserId);
                        if (request.LOY_UserPw.Length > 0)
                            antavoSoldezoElementsToMask.Add(request.LOY_UserPw);
                        if (request.LOY_ClientSecret.Length > 0)
                            antavoSoldezoElementsToMask.Add(request.LOY_ClientSecret);
                        if (request.NoCard.Length > 0)
                            antavoSoldezoElementsToMask.Add(request.NoCard);
                        if (antavoSoldezoElementsToMask.Count > 0)
                        {
                            foreach (string antavoSoldezoElement in antavoSoldezoElementsToMask)
                            {
                                messageForLog = messageForLog.Replace(antavoSoldezoElement, new string('x', antavoSoldezoElement.Length));
                            }
                        }
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.FreebeesLegacyGiftCard)
                    {
                        // Reuses the list variable name from the branch above, but collects
                        // gift-card user id, password, branch and card number.
                        List<string> anyCardElementsToMask = new List<string>();
                        if (request.GC_UserId.Length > 0)
                            anyCardElementsToMask.Add(request.GC_UserId);
                        if (request.GC_UserPw.Length > 0)
                            anyCardElementsToMask.Add(request.GC_UserPw);
                        if (request.GC_Branch.Length > 0)
                            anyCardElementsToMask.Add(request.GC_Branch);
                        if (request.NoCard.Length > 0)
                            anyCardElementsToMask.Add(request.NoCard);
                        if (anyCardElementsToMask.Count > 0)
                        {
                            foreach (string anyCardElement in anyCardElementsToMask)
                            {
                                messageForLog = messageForLog.Replace(anyCardElement, new string('x', anyCardElement.Length));
                            }
                        }
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.FreebeesLegacyLoyalty)
                    {
                        // Loyalty variant of the branch above: LOY_ fields in place of GC_ ones,
                        // plus the card number.
                        List<string> anyCardElementsToMask = new List<string>();
                        if (request.LOY_UserId.Length > 0)
                            anyCardElementsToMask.Add(request.LOY_UserId);
                        if (request.LOY_UserPw.Length > 0)
                            anyCardElementsToMask.Add(request.LOY_UserPw);
                        if (request.LOY_Branch.Length > 0)
                            anyCardElementsToMask.Add(request.LOY_Branch);
                        if (request.NoCard.Length > 0)
                            anyCardElementsToMask.Add(request.NoCard);
                        if (anyCardElementsToMask.Count > 0)
                        {
                            foreach (string anyCardElement in anyCardElementsToMask)
                            {
                                messageForLog = messageForLog.Replace(anyCardElement, new string('x', anyCardElement.Length));
                            }
                        }
                    }
                    else if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.VelCloudCoupons)
                    {
                        // The token is masked in two forms: first as it appears inside JSON text
                        // with each slash escaped as \/, then as written raw. Example: token ab/cd
                        // is searched as ab\/cd and replaced by five x's, one per character of the
                        // raw token, so the escaped occurrence shrinks by one character.
                        if (request.CPN_Token != "")  //Authorization with forward slashes
                        {
                            altMessageForLog = request.CPN_Token;
                            altMessageForLog = altMessageForLog.Replace("/", "\\/");
                            messageForLog = messageForLog.Replace(altMessageForLog, new string('x', request.CPN_Token.Length));
                            messageForLog = messageForLog.Replace(request.CPN_Token, new string('x', request.CPN_Token.Length));
                        }
                    }
                    else if (request.Acquirer == 12 && request.TransactionType == (int)LanvaliaEftTypeTransaction.Initialization)  //CardConnect USA
                    {
                        // For acquirer 12's Initialization only, fields are found by their JSON
                        // key rather than by value. The text is cut a fixed number of characters
                        // past the key's start, as many x's as the value has are inserted, and the
                        // text resumes a fixed distance beyond the value. The offsets assume
                        // exactly one space after the colon, as in the searched key strings. With
                        // other spacing the key is not found and the value stays as it is.
                        int index = 0;
                        if (request.Authorization != "")  //Authorization in clear text
                        {
                            // The key with its quotes, colon and space is 17 characters, so index
                            // + 17 is the first character after it. The cut and resume points are
                            // both measured from the key's start.
                            index = messageForLog.IndexOf("\"Authorization\": ");
                            if (index != -1)
                                messageForLog = messageForLog.Substring(0, index + 18) +
                                                            new string('x', request.Authorization.Length) +
                                                            messageForLog.Substring(index + 19 + request.Authorization.Length);
                        }

                        // The Username key with its quotes, colon and space is 12 characters, so
                        // here the cut is made right after the key and its space.
                        if (request.Username != "")  //Username in clear text
                        {
                            index = messageForLog.IndexOf("\"Username\": ");
                            if (index != -1)
                                messageForLog = messageForLog.Substring(0, index + 12) +
                                                            new string('x', request.Username.Length) +
                                                            messageForLog.Substring(index + 13 + request.Username.Length);
                        }

                        // Same 12-character key length as Username, so the same offsets apply to
                        // the password value.
                        if (request.Password != "")  //Password in clear text
                        {
                            index = messageForLog.IndexOf("\"Password\": ");
                            if (index != -1)
                                messageForLog = messageForLog.Substring(0, index + 12) +
                                                            new string('x', request.Password.Length) +
                                                            messageForLog.Substring(index + 13 + request.Password.Length);
                        }
                    }
                    else if (request.Acquirer == 4)  //Moneris CA
                    {
                        // For acquirer 4, Initialization masks Username and Password by key
                        // position as above. MagstripeBin masks the BIN host and token through
                        // EftProcessTools.GetMaskedLogMessage.
                        int index = 0;
                        if (request.TransactionType == (int)LanvaliaEftTypeTransaction.Initialization)
                        {
                            if (request.Username != "")  //Username in clear text
                            {
                                index = messageForLog.IndexOf("\"Username\": ");
                                if (index != -1)
                                    messageForLog = messageForLog.Substring(0, index + 12) +
                                                                new string('x', request.Username.Length) +
                                                                messageForLog.Substring(index + 13 + request.Username.Length);
                            }

                            if (request.Password != "")  //Password in clear text
                            {
                                index = messageForLog.IndexOf("\"Password\": ");
                                if (index != -1)
                                    messageForLog = messageForLog.Substring(0, index + 12) +
                                                                new string('x', request.Password.Length) +
                                                                messageForLog.Substring(index + 13 + request.Password.Length);
                            }
                        }

                        if (request.TransactionType == (int)LanvaliaEftTypeTransaction.MagstripeBin)
                        { 
                            // The BIN values here are the ones DeserializeMessage just copied from
                            // this message, since MagstripeBin always takes its BIN fields from
                            // the message rather than from pipeValues.
                            messageForLog = EftProcessTools.GetMaskedLogMessage(messageForLog, request.LogPath, new string[] {request.BIN_Host, request.BIN_Token}); 
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Only the exception message is logged. The text is returned as far as it had been
                // masked.
                EftProcessTools.LogToFile("***Error: " + Ex.Message, logPath);
            }

            return messageForLog;
        }
        /// <summary>
        /// Masks the log text of a reply rather than a request. Only for the acquirer named in the
        /// check, the terminal id returned in the response is replaced by its length plus five x
        /// characters, as for that acquirer's request fields. For any other acquirer the text comes
        /// back unchanged. Unlike the request overload, it does not look at logPath and has no
        /// exception handler.
        /// </summary>
        public string ModifyMessageForLog(IVelbeTecRequest request, IVelbeTecResponse response, string messageForLog)
        {
            List<string> seeMyAppsElementsToMask = new List<string>();
            if (request.Acquirer == (int)LanvaliaEftsAcquirerIDType.SeeMyAppsLoyalty)
            {
                // A null SmaTerminalId throws here. With no catch in this overload, the exception
                // leaves SendMessage before anything is written.
                if (response.SmaTerminalId.Length > 0)
                    seeMyAppsElementsToMask.Add(response.SmaTerminalId);
            }
            if (seeMyAppsElementsToMask.Count > 0)
            {
                foreach (string seeMyAppsElement in seeMyAppsElementsToMask)
                {
                    messageForLog = messageForLog.Replace(seeMyAppsElement, new string('x', seeMyAppsElement.Length + 5));
                }
            }

            return messageForLog;
        }
        /// <summary>
        /// Writes one message to a client and logs it. On a worker thread the thread-static
        /// requestClient replaces the client argument, so a processor that passes clientse still
        /// answers the connection its request came on. The log line is masked only when both
        /// request and response are given. Write errors are logged and not rethrown, so the caller
        /// cannot tell whether the client received the reply.
        /// </summary>
        public void SendMessage(string message, Client client, IVelbeTecRequest request = null, IVelbeTecResponse response = null)
        {
            if (requestClient != null)
                client = requestClient;
            // windows-1252 maps each character to one byte, so the six-digit length
            // SerializeMessage counts in characters equals the number of bytes written. Characters
            // outside the code page are written as replacement bytes.
            byte[] data = System.Text.Encoding.GetEncoding("windows-1252").GetBytes(message);

            string temp = message;
            if (request != null && response != null)
            {
                temp = ModifyMessageForLog(request, response, temp);
            }
            // The log shows the text with surrounding whitespace trimmed. The bytes written are
            // not trimmed.
            EftProcessTools.LogToFile("-> # " + pipeNumber.ToString() + ": " + temp.Trim(), logPath);

            try
            {
                // A closed stream reports CanWrite false. In that case the message is not written
                // and nothing is logged for it.
                if (client.stream.CanWrite)
                {
                    client.stream.Write(data, 0, data.Length);
                    // Flush pushes the bytes through the FileStream buffer so the client gets the
                    // reply now, not when the buffer fills.
                    client.stream.Flush();
                }
            }
            catch (Exception Ex)
            {
                EftProcessTools.LogToFile("***Send message error on # " + pipeNumber.ToString() + ": " + temp.Trim() + ", Code: " + Ex.ToString(), logPath);
            }
        }

        /// <summary>
        /// Asks the loops to end and gives the listener up to half a second. The listener sees the
        /// flag only between blocking calls, and Read threads only between requests, so threads
        /// that are still blocked keep running after this returns.
        /// </summary>
        public void StopServer()
        {
            stopRequested = true;

            try
            {
                // Disconnect the named pipe to signal a graceful shutdown
                DisconnectNamedPipe(clientHandle);
            }
            catch (Exception Ex)
            {
                EftProcessTools.LogToFile("***Error disconnecting pipe on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);
            }

            // A Join with a timeout returns after at most 500 ms, whether or not the listener has
            // ended.
            if (listenThread != null && listenThread.IsAlive)
            {
                // Allow time for pending I/O to complete
                listenThread.Join(500);
            }
        }

        /// <summary>
        /// Chooses the body formatter by the response's transaction type, then prefixes the body
        /// with its length as six zero-padded digits. The result is what SendMessage writes, so the
        /// client reads six digits and then that many bytes.
        /// </summary>
        public void SerializeMessage(IVelbeTecResponse response, out string message)
        {
            string body = "";
            string length = "";

            // Several groups share one formatter. A type with no case falls to default and gets
            // the EFT transaction format, the same as Sale.
            switch (response.TransactionType)
            {
                case (int)LanvaliaEftTypeTransaction.Sale:
                case (int)LanvaliaEftTypeTransaction.Refund:
                case (int)LanvaliaEftTypeTransaction.Registration:
                case (int)LanvaliaEftTypeTransaction.SaleWithToken:
                case (int)LanvaliaEftTypeTransaction.Token:
                case (int)LanvaliaEftTypeTransaction.BatchUpload:
                case (int)LanvaliaEftTypeTransaction.GetTransaction:
                case (int)LanvaliaEftTypeTransaction.PreAuth:
                case (int)LanvaliaEftTypeTransaction.RecurringWithToken:
                    body = response.ToStringEftTransac();
                    break;
                case (int)LanvaliaEftTypeTransaction.Initialization:
                    body = response.ToStringOpenPort();
                    break;
                case (int)LanvaliaEftTypeTransaction.Duplicate:
                    body = response.ToStringDuplicate();
                    break;
                case (int)LanvaliaEftTypeTransaction.TransactionLog:
                case (int)LanvaliaEftTypeTransaction.TerminalStatistics:
                case (int)LanvaliaEftTypeTransaction.CardVerification:
                case (int)LanvaliaEftTypeTransaction.Reconciling:
                case (int)LanvaliaEftTypeTransaction.EodQualifier:
                case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                    body = response.ToStringReport();
                    break;
                case (int)LanvaliaEftTypeTransaction.Diagnostic:
                case (int)LanvaliaEftTypeTransaction.GetTerminalStatus:
                case (int)LanvaliaEftTypeTransaction.CommLogging:
                case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                case (int)LanvaliaEftTypeTransaction.OpenPort:
                case (int)LanvaliaEftTypeTransaction.ClosePort:
                // Both the ClosePipe reply built in Read and the refusal to close the application
                // use this type, so both get the management format.
                case (int)LanvaliaEftTypeTransaction.ClosePipe:
                case (int)LanvaliaEftTypeTransaction.EftCardVerify:
                case (int)LanvaliaEftTypeTransaction.GcState:
                case (int)LanvaliaEftTypeTransaction.LoyState:
                case (int)LanvaliaEftTypeTransaction.TerminalConfig:
                case (int)LanvaliaEftTypeTransaction.CouponsList:
                case (int)LanvaliaEftTypeTransaction.TokenUpdate:
                case (int)LanvaliaEftTypeTransaction.TokenDelete:
                    body = response.ToStringManagement();
                    break;
                case (int)LanvaliaEftTypeTransaction.ReadCardTrack2:
                    body = response.ToStringCardTrack2();
                    break;
                case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                case (int)LanvaliaEftTypeTransaction.GcBalance:
                case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.GcReload:
                case (int)LanvaliaEftTypeTransaction.GcRedemption:
                case (int)LanvaliaEftTypeTransaction.GcCashOutCard:
                case (int)LanvaliaEftTypeTransaction.GcActivation:
                case (int)LanvaliaEftTypeTransaction.GcRefund:
                case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                case (int)LanvaliaEftTypeTransaction.GcPreAuth:
                case (int)LanvaliaEftTypeTransaction.GcPreAuthCompletion:
                    body = response.ToStringRedemptionTrans();
                    break;
                // GcConfig, LoyConfig, LoyUpdateProfile and VelConfig all use the basic format;
                // they sit in separate cases but produce the same body.
                case (int)LanvaliaEftTypeTransaction.GcConfig:
                    body = response.ToStringBasic();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyAddPoints:
                    body = response.ToStringAddPoints();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyProfileSearch:
                    body = response.ToStringMemberInfo();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyRewardCouponsList:
                    body = response.ToStringRewardsList();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyBalance:
                case (int)LanvaliaEftTypeTransaction.LoyCardInfo:
                    body = response.ToStringCardInfo();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyConfig:
                case (int)LanvaliaEftTypeTransaction.LoyUpdateProfile:
                    body = response.ToStringBasic();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulation:
                case (int)LanvaliaEftTypeTransaction.LoyRefund:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulationUpdate:
                    body = response.ToStringAccumulation();
                    break;
                // LoyRewardApply and the cancel and commit group below use the same accumulation
                // format as the accumulation group above.
                case (int)LanvaliaEftTypeTransaction.LoyRewardApply:
                    body = response.ToStringAccumulation();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case (int)LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.LoyCommit:
                case (int)LanvaliaEftTypeTransaction.LoyReleasePayment:
                case (int)LanvaliaEftTypeTransaction.LoyRefundCancel:
                    body = response.ToStringAccumulation();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyDiscountPromos:
                case (int)LanvaliaEftTypeTransaction.LoyDiscountsApply:
                    body = response.ToStringDiscountsInfo();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyReturnConfig:
                    body = response.ToStringReturnConfig();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoyCreateCard:
                    body = response.ToStringNoCard();
                    break;
                case (int)LanvaliaEftTypeTransaction.GcCreateCard:
                    body = response.ToStringNoCardWithReceipt();
                    break;
                case (int)LanvaliaEftTypeTransaction.VelConfig:
                    body = response.ToStringBasic();
                    break;
                case (int)LanvaliaEftTypeTransaction.CouponApply:
                    body = response.ToStringCoupon();
                    break;
                case (int)LanvaliaEftTypeTransaction.LoySeeMyAppsInit:
                    body = response.ToStringSeeMyAppsInit();
                    break;
                // Any type not listed above, including NoTransaction, is formatted as an EFT
                // transaction.
                default:
                    body = response.ToStringEftTransac();
                    break;
            }

            // Message is prefixed by its length on 6 digits
            length = Convert.ToString(body.Length);
            // Pads to six digits: a 123-character body gives 000123 followed by the body. A body
            // of a million characters or more makes the pad count negative, and new string throws
            // ArgumentOutOfRangeException.
            length = new string('0', 6 - length.Length) + length;
            // No terminator is added, unlike the version greeting. The prefix alone tells the
            // client where the message ends.
            message = length + body;
        }

        /// <summary>
        /// Deserializes JSON into a new T, ignoring JSON nulls and properties T lacks, so an
        /// unknown field or a null value leaves the object's default in place. Null or empty input
        /// returns new T() without parsing. Malformed JSON throws to the caller, and the literal
        /// null returns null.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data) where T : new()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            if (string.IsNullOrEmpty(json_data))
                return new T();

            return JsonConvert.DeserializeObject<T>(json_data, settings);
        }

        /// <summary>
        /// Builds the request in two steps. First, for the family its transaction type belongs to,
        /// it restores the settings earlier configuration messages cached in pipeValues. Second, it
        /// copies the fields this message type carries from the parsed JSON, and configuration
        /// types also store what they copied into pipeValues. Any exception sends a BAD REQUEST
        /// reply and sets Acquirer to 0, so Read dispatches nothing.
        /// </summary>
        public void DeserializeMessage(string message, IVelbeTecRequest request, Client client)
        {
            try
            {
                // newRequest holds everything the client sent, but request receives only the
                // fields selected below for this type. A field the client sends for a type that
                // does not copy it is ignored.
                VelbeTecRequest newRequest = _download_serialized_json_data<VelbeTecRequest>(message);

                // 15 is rewritten to 14, so such requests are dispatched, masked and stored
                // exactly as 14. An Initialization sent with 15 stores 14 in pipeValues.
                if (newRequest.Acquirer == 15)
                    newRequest.Acquirer = 14;

                // Set before the steps that can fail further down, so the catch echoes the
                // requested type in its BAD REQUEST reply. If parsing itself fails, the type keeps
                // its default.
                request.TransactionType = newRequest.TransactionType;
                // Taken from this server, not from the message.
                request.PipeNumber = pipeNumber;

                // Restore the values kept from the configuration messages
                switch (request.TransactionType)
                {
                    // Payment-family types restore every terminal, connection, receipt and BIN
                    // setting stored by Initialization and MagstripeBin.
                    case (int)LanvaliaEftTypeTransaction.Sale:
                    case (int)LanvaliaEftTypeTransaction.Refund:
                    case (int)LanvaliaEftTypeTransaction.Duplicate:
                    case (int)LanvaliaEftTypeTransaction.SaleWithToken:
                    case (int)LanvaliaEftTypeTransaction.Token:
                    case (int)LanvaliaEftTypeTransaction.Diagnostic:
                    case (int)LanvaliaEftTypeTransaction.CardVerification:
                    case (int)LanvaliaEftTypeTransaction.GetTerminalStatus:
                    case (int)LanvaliaEftTypeTransaction.CommLogging:
                    case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                    case (int)LanvaliaEftTypeTransaction.OpenPort:
                    case (int)LanvaliaEftTypeTransaction.ClosePort:
                    case (int)LanvaliaEftTypeTransaction.BatchUpload:
                    case (int)LanvaliaEftTypeTransaction.GetTransaction:
                    case (int)LanvaliaEftTypeTransaction.PreAuth:
                    case (int)LanvaliaEftTypeTransaction.ReverseSale:
                    case (int)LanvaliaEftTypeTransaction.EftCardVerify:
                    case (int)LanvaliaEftTypeTransaction.TerminalConfig:
                    case (int)LanvaliaEftTypeTransaction.TokenUpdate:
                    case (int)LanvaliaEftTypeTransaction.TokenDelete:
                    case (int)LanvaliaEftTypeTransaction.ReadCardTrack2:
                    case (int)LanvaliaEftTypeTransaction.RecurringWithToken:
                    case (int)LanvaliaEftTypeTransaction.FindDiscounts:
                    case (int)LanvaliaEftTypeTransaction.UpdatePaymentInfos:
                    case (int)LanvaliaEftTypeTransaction.EftVoid:
                    case (int)LanvaliaEftTypeTransaction.EftPreAuthCompletion:
                    case (int)LanvaliaEftTypeTransaction.Reconciling:
                    case (int)LanvaliaEftTypeTransaction.TransactionLog:
                    case (int)LanvaliaEftTypeTransaction.TerminalStatistics:
                    case (int)LanvaliaEftTypeTransaction.EodQualifier:
                    case (int)LanvaliaEftTypeTransaction.Registration:
                    case (int)LanvaliaEftTypeTransaction.EftCallTMS:
                    case (int)LanvaliaEftTypeTransaction.EftReset:
                    case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                    case (int)LanvaliaEftTypeTransaction.EftPair:
                    case (int)LanvaliaEftTypeTransaction.EftUnpair:
                        // Acquirer comes from pipeValues here, whatever acquirer the message
                        // names. A payment request is therefore dispatched to the processor chosen
                        // by the last Initialization, and before any Initialization it has
                        // pipeValues' initial value.
                        request.Acquirer = pipeValues.Acquirer;
                        request.PipeName = pipeValues.PipeName;
                        request.Language = pipeValues.Language;
                        request.LogPath = pipeValues.LogPath;
                        request.NoStation = pipeValues.NoStation;
                        request.DeviceModel = pipeValues.DeviceModel;
                        request.Timeout = pipeValues.Timeout;
                        request.BaudRate = pipeValues.BaudRate;
                        request.ByteSize = pipeValues.ByteSize;
                        request.Parity = pipeValues.Parity;
                        request.StopBits = pipeValues.StopBits;
                        request.FlowControl = pipeValues.FlowControl;
                        request.NoPort = pipeValues.NoPort;
                        request.CommunicationType = pipeValues.CommunicationType;
                        request.IpAddress = pipeValues.IpAddress;
                        request.PrintOnPOS = pipeValues.PrintOnPOS;
                        // NoCheckToReverse is carried between payments: the handler for acquirer 2
                        // stores a timed-out check number in pipeValues and clears it after
                        // sending the reversal.
                        request.NoCheckToReverse = pipeValues.NoCheckToReverse;
                        request.Footer1 = pipeValues.Footer1;
                        request.Footer2 = pipeValues.Footer2;
                        request.Footer3 = pipeValues.Footer3;
                        request.Footer4 = pipeValues.Footer4;
                        request.Authorization = pipeValues.Authorization;
                        request.NoDevice = pipeValues.NoDevice;
                        request.NoMerchant = pipeValues.NoMerchant;
                        request.Token = pipeValues.Token;
                        request.CfgAddressA = pipeValues.CfgAddressA;
                        request.CfgAddressB = pipeValues.CfgAddressB;
                        request.CfgPortA = pipeValues.CfgPortA;
                        request.CfgPortB = pipeValues.CfgPortB;
                        request.Username = pipeValues.Username;
                        request.Password = pipeValues.Password;
                        request.CurrencyCode = pipeValues.CurrencyCode;
                        request.ComDetail = pipeValues.ComDetail;
                        request.AskForTip = pipeValues.AskForTip;
                        request.TipEntry = pipeValues.TipEntry;
                        request.AskForCashback = pipeValues.AskForCashback;
                        request.BIN_Timeout = pipeValues.BIN_Timeout;
                        request.BIN_Host = pipeValues.BIN_Host;
                        request.BIN_Token = pipeValues.BIN_Token;
                        request.BIN_Licence = pipeValues.BIN_Licence;
                        request.BIN_Secure = pipeValues.BIN_Secure;
                        break;

                    // Gift-card types restore the GC settings stored by GcConfig. Acquirer comes
                    // from AcquirerGC, so gift-card requests can go to a different processor than
                    // payments on the same pipe.
                    case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                    case (int)LanvaliaEftTypeTransaction.GcBalance:
                    case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                    case (int)LanvaliaEftTypeTransaction.GcReload:
                    case (int)LanvaliaEftTypeTransaction.GcRedemption:
                    case (int)LanvaliaEftTypeTransaction.GcCashOutCard:
                    case (int)LanvaliaEftTypeTransaction.GcActivation:
                    case (int)LanvaliaEftTypeTransaction.GcRefund:
                    case (int)LanvaliaEftTypeTransaction.GcState:
                    case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                    case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                    case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                    case (int)LanvaliaEftTypeTransaction.GcPreAuth:
                    case (int)LanvaliaEftTypeTransaction.GcPreAuthCompletion:
                    case (int)LanvaliaEftTypeTransaction.GcDeactivate:
                    case (int)LanvaliaEftTypeTransaction.GcCreateCard:
                        request.Acquirer = pipeValues.AcquirerGC;
                        request.PipeName = pipeValues.PipeName;
                        request.Language = pipeValues.Language;
                        request.LogPath = pipeValues.LogPath;
                        request.NoStation = pipeValues.NoStation;
                        // Operation is restored here, but the copy step below overwrites it from
                        // the message for every gift-card type except GcBalance and GcState.
                        request.Operation = pipeValues.Operation;
                        request.GC_NoDevice = pipeValues.GC_NoDevice;
                        request.GC_Timeout = pipeValues.GC_Timeout;
                        request.GC_Host1 = pipeValues.GC_Host1;
                        request.GC_Port1 = pipeValues.GC_Port1;
                        request.GC_Host2 = pipeValues.GC_Host2;
                        request.GC_Port2 = pipeValues.GC_Port2;
                        request.GC_UserId = pipeValues.GC_UserId;
                        request.GC_UserPw = pipeValues.GC_UserPw;
                        request.GC_Token = pipeValues.GC_Token;
                        request.GC_Branch = pipeValues.GC_Branch;
                        request.GC_ApiKey = pipeValues.GC_ApiKey;
                        // The internal token and its expiry are only read from pipeValues here.
                        // GcConfig below does not write them, so they carry whatever pipeValues
                        // holds for them, set outside this method.
                        request.INTERNAL_GC_Token = pipeValues.INTERNAL_GC_Token;
                        request.INTERNAL_GC_Token_Expiry = pipeValues.INTERNAL_GC_Token_Expiry;
                        break;

                    case (int)LanvaliaEftTypeTransaction.LoyProfileSearch:
                    case (int)LanvaliaEftTypeTransaction.LoyRewardCouponsList:
                    case (int)LanvaliaEftTypeTransaction.LoyAddPoints:
                    case (int)LanvaliaEftTypeTransaction.LoyState:
                    case (int)LanvaliaEftTypeTransaction.LoyBalance:
                    case (int)LanvaliaEftTypeTransaction.LoyUpdateProfile:
                    case (int)LanvaliaEftTypeTransaction.LoyCardStatus:
                    case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                    case (int)LanvaliaEftTypeTransaction.LoyCardInfo:
                    case (int)LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                    case (int)LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                    case (int)LanvaliaEftTypeTransaction.LoyDiscountPromos:
                    case (int)LanvaliaEftTypeTransaction.LoyAccumulation:
                    case (int)LanvaliaEftTypeTransaction.LoyRewardApply:
                    case (int)LanvaliaEftTypeTransaction.LoyReturnConfig:
                    case (int)LanvaliaEftTypeTransaction.LoyCreateCard:
                    case (int)LanvaliaEftTypeTransaction.LoyCommit:
                    case (int)LanvaliaEftTypeTransaction.LoyRefund:
                    case (int)LanvaliaEftTypeTransaction.LoyAccumulationUpdate:
                    case (int)LanvaliaEftTypeTransaction.LoyReleasePayment:
                    case (int)LanvaliaEftTypeTransaction.LoyDiscountsApply:
                    case (int)LanvaliaEftTypeTransaction.LoyDiscountsRelease:
                    case (int)LanvaliaEftTypeTransaction.LoySeeMyAppsInit:
                    case (int)LanvaliaEftTypeTransaction.LoyRefundCancel:
                        // Loyalty types restore the LOY_ settings stored by LoyConfig, with
                        // Acquirer taken from AcquirerLoy.
                        request.Acquirer = pipeValues.AcquirerLoy;
                        request.PipeName = pipeValues.PipeName;
                        request.Language = pipeValues.Language;
                        request.LogPath = pipeValues.LogPath;
                        request.NoStation = pipeValues.NoStation;
                        request.LanvaliaLicence = pipeValues.LanvaliaLicence;
                        request.LOY_NoDevice = pipeValues.LOY_NoDevice;
                        request.LOY_Timeout = pipeValues.LOY_Timeout;
                        request.LOY_Host1 = pipeValues.LOY_Host1;
                        request.LOY_Port1 = pipeValues.LOY_Port1;
                        request.LOY_AppHost = pipeValues.LOY_AppHost;
                        request.LOY_Port2 = pipeValues.LOY_Port2;
                        request.LOY_UserId = pipeValues.LOY_UserId;
                        request.LOY_UserPw = pipeValues.LOY_UserPw;
                        request.LOY_Branch = pipeValues.LOY_Branch;
                        request.LOY_PtsEarned = pipeValues.LOY_PtsEarned;
                        request.LOY_PortionPromoPts = pipeValues.LOY_PortionPromoPts;
                        request.LOY_PtsEarnedDollars = pipeValues.LOY_PtsEarnedDollars;
                        request.LOY_RewardEarned = pipeValues.LOY_RewardEarned;
                        request.LOY_PtsTotal = pipeValues.LOY_PtsTotal;
                        request.LOY_PtsTotalDollars = pipeValues.LOY_PtsTotalDollars;
                        request.LOY_PtsAvailable = pipeValues.LOY_PtsAvailable;
                        request.LOY_PtsAvailableDollars = pipeValues.LOY_PtsAvailableDollars;
                        request.LOY_RewardAvailable = pipeValues.LOY_RewardAvailable;
                        request.LOY_RewardExpiry = pipeValues.LOY_RewardExpiry;
                        request.LOY_RegistrationStatus = pipeValues.LOY_RegistrationStatus;
                        request.LOY_RewardProgress = pipeValues.LOY_RewardProgress;
                        request.LOY_AppUser = pipeValues.LOY_AppUser;
                        request.LOY_AppPw = pipeValues.LOY_AppPw;
                        request.LOY_AppKey = pipeValues.LOY_AppKey;
                        request.LOY_AppFormat = pipeValues.LOY_AppFormat;
                        request.LOY_PrintRewardReceipt = pipeValues.LOY_PrintRewardReceipt;
                        request.LOY_PrintAccumulationReceipt = pipeValues.LOY_PrintAccumulationReceipt;
                        request.LOY_TenantID = pipeValues.LOY_TenantID;
                        request.LOY_ClientSecret = pipeValues.LOY_ClientSecret;
                        request.LOY_CashlessID = pipeValues.LOY_CashlessID;
                        break;

                    case (int)LanvaliaEftTypeTransaction.CouponsList:
                    case (int)LanvaliaEftTypeTransaction.CouponApply:
                        // Coupon types restore the CPN_ settings stored by VelConfig, with
                        // Acquirer taken from AcquirerCoupons. PipeName is not restored for this
                        // family.
                        request.Acquirer = pipeValues.AcquirerCoupons;
                        request.Language = pipeValues.Language;
                        request.LogPath = pipeValues.LogPath;
                        request.NoStation = pipeValues.NoStation;
                        request.CPN_Timeout = pipeValues.CPN_Timeout;
                        request.CPN_Host = pipeValues.CPN_Host;
                        request.CPN_Token = pipeValues.CPN_Token;
                        request.CPN_Licence = pipeValues.CPN_Licence;
                        request.CPN_Secure = pipeValues.CPN_Secure;
                        break;

                    default:
                        // Any other type, including the configuration types and the close
                        // commands, gets the payment Acquirer and the log path. The configuration
                        // cases below then replace both from the message.
                        request.Acquirer = pipeValues.Acquirer;
                        request.LogPath = pipeValues.LogPath;
                        break;
                }

                // Copy the values of the current message
                switch (request.TransactionType)
                {
                    // Sale, SaleWithToken and Refund copy the amounts, tip, cashback and check
                    // data from the message.
                    case (int)LanvaliaEftTypeTransaction.Sale:
                    case (int)LanvaliaEftTypeTransaction.SaleWithToken:
                    case (int)LanvaliaEftTypeTransaction.Refund:
                        // Refund keeps the TipEntry restored from pipeValues instead of taking the
                        // message's.
                        if (request.TransactionType != (int)LanvaliaEftTypeTransaction.Refund)
                            request.TipEntry = newRequest.TipEntry;
                        request.Amount = newRequest.Amount;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.CardGroup = newRequest.CardGroup;
                        request.ManualEntry = newRequest.ManualEntry;
                        request.Tip = newRequest.Tip;
                        request.Cashback = newRequest.Cashback;
                        request.PaymentNumber = newRequest.PaymentNumber;
                        request.SurchargeFees = newRequest.SurchargeFees;
                        request.TotalBeforeTaxes = newRequest.TotalBeforeTaxes;
                        request.IsGiftTransactionManagedByEft = newRequest.IsGiftTransactionManagedByEft;
                        break;

                    // These types also carry a card number, the transaction to act on with its
                    // original type and amount, and token data.
                    case (int)LanvaliaEftTypeTransaction.Token:
                    case (int)LanvaliaEftTypeTransaction.GetTransaction:
                    case (int)LanvaliaEftTypeTransaction.PreAuth:
                    case (int)LanvaliaEftTypeTransaction.RecurringWithToken:
                    case (int)LanvaliaEftTypeTransaction.FindDiscounts:
                    case (int)LanvaliaEftTypeTransaction.UpdatePaymentInfos:
                    case (int)LanvaliaEftTypeTransaction.EftVoid:
                    case (int)LanvaliaEftTypeTransaction.EftPreAuthCompletion:
                    case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                        request.Amount = newRequest.Amount;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoCard = newRequest.NoCard;
                        request.NoTransaction = newRequest.NoTransaction;
                        request.OriginalTransactionType = newRequest.OriginalTransactionType;
                        request.OriginalAmount = newRequest.OriginalAmount;
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.TokenData = newRequest.TokenData;
                        request.PaymentNumber = newRequest.PaymentNumber;
                        request.SurchargeFees = newRequest.SurchargeFees;
                        request.IsGiftTransactionManagedByEft = newRequest.IsGiftTransactionManagedByEft;
                        break;

                    // EftCardVerify takes only the card group from the message. Everything else is
                    // the restored configuration.
                    case (int)LanvaliaEftTypeTransaction.EftCardVerify:
                        request.CardGroup = newRequest.CardGroup;
                        break;

                    // BatchUpload takes only the transaction number from the message.
                    case (int)LanvaliaEftTypeTransaction.BatchUpload:
                        request.NoTransaction = newRequest.NoTransaction;
                        break;

                    case (int)LanvaliaEftTypeTransaction.CardVerification:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        break;

                    // ReverseSale takes only the check number from the message.
                    case (int)LanvaliaEftTypeTransaction.ReverseSale:
                        request.NoCheck = newRequest.NoCheck;
                        break;

                    // TokenUpdate and EftPair take the token from the message, replacing the one
                    // restored from pipeValues.
                    case (int)LanvaliaEftTypeTransaction.TokenUpdate:
                    case (int)LanvaliaEftTypeTransaction.EftPair:
                        request.Token = newRequest.Token;
                        break;

                    // Initialization reads the terminal settings from the message and stores the
                    // same values in pipeValues, so every later payment request on any connection
                    // of this server is filled from them. The BIN fields and NoCheckToReverse are
                    // not touched, so values from an earlier MagstripeBin or timeout survive a new
                    // Initialization.
                    case (int)LanvaliaEftTypeTransaction.Initialization:
                        // PipeName comes from this server, not from the message.
                        request.PipeName = pipeName;
                        request.Acquirer = newRequest.Acquirer;
                        request.Language = newRequest.Language;
                        // OriginalLanguage records the language as sent. Several handlers below
                        // swap request.Language in place for some device models.
                        request.OriginalLanguage = newRequest.Language;
                        request.LogPath = newRequest.LogPath;
                        request.NoStation = newRequest.NoStation;
                        request.DeviceModel = newRequest.DeviceModel;
                        request.NoPort = newRequest.NoPort;
                        request.BaudRate = newRequest.BaudRate;
                        request.ByteSize = newRequest.ByteSize;
                        request.Parity = newRequest.Parity;
                        request.StopBits = newRequest.StopBits;
                        request.FlowControl = newRequest.FlowControl;
                        request.Timeout = newRequest.Timeout;
                        request.CommunicationType = newRequest.CommunicationType;
                        request.IpAddress = newRequest.IpAddress;
                        request.PrintOnPOS = newRequest.PrintOnPOS;
                        request.Footer1 = newRequest.Footer1;
                        request.Footer2 = newRequest.Footer2;
                        request.Footer3 = newRequest.Footer3;
                        request.Footer4 = newRequest.Footer4;
                        request.Authorization = newRequest.Authorization;
                        request.NoDevice = newRequest.NoDevice;
                        request.NoMerchant = newRequest.NoMerchant;
                        request.CfgAddressA = newRequest.CfgAddressA;
                        request.CfgAddressB = newRequest.CfgAddressB;
                        request.CfgPortA = newRequest.CfgPortA;
                        request.CfgPortB = newRequest.CfgPortB;
                        request.Username = newRequest.Username;
                        request.Password = newRequest.Password;
                        request.CurrencyCode = newRequest.CurrencyCode;
                        request.AskForTip = newRequest.AskForTip;
                        request.TipEntry = newRequest.TipEntry;
                        request.AskForCashback = newRequest.AskForCashback;

                        // Stored after the request fields are set, so pipeValues receives exactly
                        // the values the request carries.
                        pipeValues.Acquirer = request.Acquirer;
                        pipeValues.PipeName = request.PipeName;
                        pipeValues.Language = request.Language;
                        pipeValues.OriginalLanguage = request.OriginalLanguage;
                        pipeValues.LogPath = request.LogPath;
                        pipeValues.NoStation = request.NoStation;
                        pipeValues.DeviceModel = request.DeviceModel;
                        pipeValues.Timeout = request.Timeout;
                        pipeValues.BaudRate = request.BaudRate;
                        pipeValues.ByteSize = request.ByteSize;
                        pipeValues.Parity = request.Parity;
                        pipeValues.StopBits = request.StopBits;
                        pipeValues.FlowControl = request.FlowControl;
                        pipeValues.NoPort = request.NoPort;
                        pipeValues.CommunicationType = request.CommunicationType;
                        pipeValues.IpAddress = request.IpAddress;
                        pipeValues.PrintOnPOS = request.PrintOnPOS;
                        pipeValues.Footer1 = request.Footer1;
                        pipeValues.Footer2 = request.Footer2;
                        pipeValues.Footer3 = request.Footer3;
                        pipeValues.Footer4 = request.Footer4;
                        pipeValues.Authorization = request.Authorization;
                        pipeValues.NoDevice = request.NoDevice;
                        pipeValues.NoMerchant = request.NoMerchant;
                        pipeValues.CfgAddressA = request.CfgAddressA;
                        pipeValues.CfgAddressB = request.CfgAddressB;
                        pipeValues.CfgPortA = request.CfgPortA;
                        pipeValues.CfgPortB = request.CfgPortB;
                        pipeValues.Username = request.Username;
                        pipeValues.Password = request.Password;
                        pipeValues.CurrencyCode = request.CurrencyCode;
                        pipeValues.AskForTip = request.AskForTip;
                        pipeValues.TipEntry = request.TipEntry;
                        pipeValues.AskForCashback = request.AskForCashback;
                        break;

                    // Gift-card operations copy the card, PIN, amounts, operation and reversal
                    // references from the message.
                    case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                    case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                    case (int)LanvaliaEftTypeTransaction.GcReload:
                    case (int)LanvaliaEftTypeTransaction.GcRedemption:
                    case (int)LanvaliaEftTypeTransaction.GcCashOutCard:
                    case (int)LanvaliaEftTypeTransaction.GcActivation:
                    case (int)LanvaliaEftTypeTransaction.GcRefund:
                    case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                    case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                    case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                    case (int)LanvaliaEftTypeTransaction.GcPreAuth:
                    case (int)LanvaliaEftTypeTransaction.GcPreAuthCompletion:
                    case (int)LanvaliaEftTypeTransaction.GcDeactivate:
                    case (int)LanvaliaEftTypeTransaction.GcCreateCard:
                        request.MemberId = newRequest.MemberId;
                        request.Amount = newRequest.Amount;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoCard = newRequest.NoCard;
                        request.PIN = newRequest.PIN;
                        request.Token = newRequest.Token;
                        request.NoTransaction = newRequest.NoTransaction;
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.CardType = newRequest.CardType;
                        request.Expiration = newRequest.Expiration;
                        request.Operation = newRequest.Operation;
                        request.NoCheckToReverse = newRequest.NoCheckToReverse;
                        request.NoStationToReverse = newRequest.NoStationToReverse;
                        request.OriginalTransactionType = newRequest.OriginalTransactionType;
                        break;

                    // GcBalance copies only the card, PIN, token and employee.
                    case (int)LanvaliaEftTypeTransaction.GcBalance:
                        request.NoCard = newRequest.NoCard;
                        request.PIN = newRequest.PIN;
                        request.Token = newRequest.Token;
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        break;

                    // GcState copies only the employee and the token.
                    case (int)LanvaliaEftTypeTransaction.GcState:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.Token = newRequest.Token;
                        break;

                    // GcConfig reads the GC settings from the message and stores them in
                    // pipeValues under AcquirerGC, leaving the payment Acquirer as it was.
                    case (int)LanvaliaEftTypeTransaction.GcConfig:
                        request.PipeName = pipeName;
                        request.Acquirer = newRequest.Acquirer;
                        request.Language = newRequest.Language;
                        request.OriginalLanguage = newRequest.Language;
                        request.LogPath = newRequest.LogPath;
                        request.NoStation = newRequest.NoStation;
                        request.GC_Timeout = newRequest.GC_Timeout;
                        request.GC_Host1 = newRequest.GC_Host1;
                        request.GC_Port1 = newRequest.GC_Port1;
                        request.GC_Host2 = newRequest.GC_Host2;
                        request.GC_Port2 = newRequest.GC_Port2;
                        request.GC_UserId = newRequest.GC_UserId;
                        request.GC_UserPw = newRequest.GC_UserPw;
                        request.GC_Token = newRequest.GC_Token;
                        request.GC_Branch = newRequest.GC_Branch;
                        // The message's general NoDevice field becomes GC_NoDevice.
                        request.GC_NoDevice = newRequest.NoDevice;
                        request.GC_ApiKey = newRequest.GC_ApiKey;

                        pipeValues.AcquirerGC = request.Acquirer;
                        pipeValues.PipeName = request.PipeName;
                        pipeValues.Language = request.Language;
                        pipeValues.LogPath = request.LogPath;
                        pipeValues.NoStation = request.NoStation;
                        pipeValues.GC_Timeout = request.GC_Timeout;
                        pipeValues.GC_Host1 = request.GC_Host1;
                        pipeValues.GC_Port1 = request.GC_Port1;
                        pipeValues.GC_Host2 = request.GC_Host2;
                        pipeValues.GC_Port2 = request.GC_Port2;
                        pipeValues.GC_UserId = request.GC_UserId;
                        pipeValues.GC_UserPw = request.GC_UserPw;
                        pipeValues.GC_Token = request.GC_Token;
                        pipeValues.GC_Branch = request.GC_Branch;
                        pipeValues.GC_NoDevice = request.GC_NoDevice;
                        pipeValues.GC_ApiKey = request.GC_ApiKey;
                        break;

                    // Loyalty redemption copies totals, redemption and discount amounts, items,
                    // discounts and order details.
                    case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.Amount = newRequest.Amount;
                        request.TotalBeforeTaxes = newRequest.TotalBeforeTaxes;
                        request.TotalAmount = newRequest.TotalAmount;
                        request.RedemptionAmount = newRequest.RedemptionAmount;
                        request.DiscountAmount = newRequest.DiscountAmount;
                        request.NoCheck = newRequest.NoCheck;
                        request.TerminalId = newRequest.TerminalId;
                        // Items and Discounts are appended one by one to the lists of this
                        // request, so the request does not share list objects with newRequest.
                        for (int i = 0; i < newRequest.Items.Count; i++)
                            request.Items.Add(newRequest.Items[i]);
                        for (int i = 0; i < newRequest.Discounts.Count; i++)
                            request.Discounts.Add(newRequest.Discounts[i]);
                        request.LOY_OrderDetails = newRequest.LOY_OrderDetails;
                        break;

                    // LoyAddPoints copies the member, coupon, totals, check, card and item list.
                    case (int)LanvaliaEftTypeTransaction.LoyAddPoints:
                        request.MemberId = newRequest.MemberId;
                        request.CouponId = newRequest.CouponId;
                        request.Amount = newRequest.Amount;
                        request.TotalBeforeTaxes = newRequest.TotalBeforeTaxes;
                        request.TotalAmount = newRequest.TotalAmount;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoCard = newRequest.NoCard;
                        for (int i = 0; i < newRequest.Items.Count; i++)
                            request.Items.Add(newRequest.Items[i]);
                        break;

                    // LoyBalance also carries the screen width available for display and the
                    // terminal id.
                    case (int)LanvaliaEftTypeTransaction.LoyBalance:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.AvailableScreenWidth = newRequest.AvailableScreenWidth;
                        request.TerminalId = newRequest.TerminalId;
                        break;

                    // LoyCardInfo needs only the employee and the card number.
                    case (int)LanvaliaEftTypeTransaction.LoyCardInfo:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        break;

                    // LoyRewardApply carries a single reward and item rather than lists.
                    case (int)LanvaliaEftTypeTransaction.LoyRewardApply:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.Reward = newRequest.Reward;
                        request.Item = newRequest.Item;
                        break;

                    // Accumulation, refund and accumulation update carry totals, the check and
                    // station to reverse, and the reward, discount and payment lists. The item
                    // list is appended as above.
                    case (int)LanvaliaEftTypeTransaction.LoyAccumulation:
                    case (int)LanvaliaEftTypeTransaction.LoyRefund:
                    case (int)LanvaliaEftTypeTransaction.LoyAccumulationUpdate:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.Amount = newRequest.Amount;
                        request.TotalBeforeTaxes = newRequest.TotalBeforeTaxes;
                        request.TotalAmount = newRequest.TotalAmount;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoCheckToReverse = newRequest.NoCheckToReverse;
                        request.NoStationToReverse = newRequest.NoStationToReverse;
                        request.MemberId = newRequest.MemberId;
                        request.NoTransaction = newRequest.NoTransaction;
                        request.LOY_Rewards = newRequest.LOY_Rewards;
                        request.LOY_Discounts = newRequest.LOY_Discounts;
                        request.LOY_Payments = newRequest.LOY_Payments;
                        request.TerminalId = newRequest.TerminalId;
                        for (int i = 0; i < newRequest.Items.Count; i++)
                            request.Items.Add(newRequest.Items[i]);
                        request.LOY_OrderDetails = newRequest.LOY_OrderDetails;
                        break;

                    // Discount queries and their apply and release copy the discount list both as
                    // LOY_Discounts and, item by item, into Discounts.
                    case (int)LanvaliaEftTypeTransaction.LoyDiscountPromos:
                    case (int)LanvaliaEftTypeTransaction.LoyDiscountsApply:
                    case (int)LanvaliaEftTypeTransaction.LoyDiscountsRelease:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.Amount = newRequest.Amount;
                        request.NoTransaction = newRequest.NoTransaction;
                        request.LOY_Discounts = newRequest.LOY_Discounts;
                        for (int i = 0; i < newRequest.Items.Count; i++)
                            request.Items.Add(newRequest.Items[i]);
                        for (int i = 0; i < newRequest.Discounts.Count; i++)
                            request.Discounts.Add(newRequest.Discounts[i]);
                        request.LOY_OrderDetails = newRequest.LOY_OrderDetails;
                        break;

                    // Cancels, commit and payment release carry the references of the transaction
                    // they act on, including its original type.
                    case (int)LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                    case (int)LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                    case (int)LanvaliaEftTypeTransaction.LoyCommit:
                    case (int)LanvaliaEftTypeTransaction.LoyReleasePayment:
                    case (int)LanvaliaEftTypeTransaction.LoyRefundCancel:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.Amount = newRequest.Amount;
                        request.TotalBeforeTaxes = newRequest.TotalBeforeTaxes;
                        request.TotalAmount = newRequest.TotalAmount;
                        request.NoTransaction = newRequest.NoTransaction;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoCheckToReverse = newRequest.NoCheckToReverse;
                        request.NoStationToReverse = newRequest.NoStationToReverse;
                        request.OriginalTransactionType = newRequest.OriginalTransactionType;
                        request.TerminalId = newRequest.TerminalId;
                        for (int i = 0; i < newRequest.Items.Count; i++)
                            request.Items.Add(newRequest.Items[i]);
                        request.LOY_OrderDetails = newRequest.LOY_OrderDetails;
                        break;

                    // LoyState copies only the employee and the terminal id.
                    case (int)LanvaliaEftTypeTransaction.LoyState:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.TerminalId = newRequest.TerminalId;
                        break;

                    // LoyRewardCouponsList identifies the member, card, check and transaction.
                    case (int)LanvaliaEftTypeTransaction.LoyRewardCouponsList:
                        request.MemberId = newRequest.MemberId;
                        request.Amount = newRequest.Amount;
                        request.NoCheck = newRequest.NoCheck;
                        request.NoCard = newRequest.NoCard;
                        request.NoTransaction = newRequest.NoTransaction;
                        break;

                    // Profile search carries the kind of search and the text to search for.
                    case (int)LanvaliaEftTypeTransaction.LoyProfileSearch:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.SearchType = newRequest.SearchType;
                        request.SearchString = newRequest.SearchString;
                        break;

                    // Profile update and card creation carry the customer's profile fields from
                    // the message.
                    case (int)LanvaliaEftTypeTransaction.LoyUpdateProfile:
                    case (int)LanvaliaEftTypeTransaction.LoyCreateCard:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.NoCard = newRequest.NoCard;
                        request.FirstName = newRequest.FirstName;
                        request.LastName = newRequest.LastName;
                        request.Email = newRequest.Email;
                        request.Phone = newRequest.Phone;
                        request.ProfileLanguage = newRequest.ProfileLanguage;
                        break;

                    // LoyConfig reads every LOY_ setting from the message and stores them in
                    // pipeValues under AcquirerLoy, leaving the payment and gift-card acquirers as
                    // they were.
                    case (int)LanvaliaEftTypeTransaction.LoyConfig:
                        request.PipeName = pipeName;
                        request.Acquirer = newRequest.Acquirer;
                        request.Language = newRequest.Language;
                        request.OriginalLanguage = newRequest.Language;
                        request.LogPath = newRequest.LogPath;
                        request.NoStation = newRequest.NoStation;
                        request.LanvaliaLicence = newRequest.LanvaliaLicence;
                        request.LOY_Timeout = newRequest.LOY_Timeout;
                        request.LOY_Host1 = newRequest.LOY_Host1;
                        request.LOY_Port1 = newRequest.LOY_Port1;
                        request.LOY_AppHost = newRequest.LOY_AppHost;
                        request.LOY_Port2 = newRequest.LOY_Port2;
                        request.LOY_UserId = newRequest.LOY_UserId;
                        request.LOY_UserPw = newRequest.LOY_UserPw;
                        request.LOY_Branch = newRequest.LOY_Branch;
                        request.LOY_PtsEarned = newRequest.LOY_PtsEarned;
                        request.LOY_PortionPromoPts = newRequest.LOY_PortionPromoPts;
                        request.LOY_PtsEarnedDollars = newRequest.LOY_PtsEarnedDollars;
                        request.LOY_RewardEarned = newRequest.LOY_RewardEarned;
                        request.LOY_PtsTotal = newRequest.LOY_PtsTotal;
                        request.LOY_PtsTotalDollars = newRequest.LOY_PtsTotalDollars;
                        request.LOY_PtsAvailable = newRequest.LOY_PtsAvailable;
                        request.LOY_PtsAvailableDollars = newRequest.LOY_PtsAvailableDollars;
                        request.LOY_RewardAvailable = newRequest.LOY_RewardAvailable;
                        request.LOY_RewardExpiry = newRequest.LOY_RewardExpiry;
                        request.LOY_RegistrationStatus = newRequest.LOY_RegistrationStatus;
                        request.LOY_RewardProgress = newRequest.LOY_RewardProgress;
                        request.LOY_AppUser = newRequest.LOY_AppUser;
                        request.LOY_AppPw = newRequest.LOY_AppPw;
                        request.LOY_AppKey = newRequest.LOY_AppKey;
                        request.LOY_AppFormat = newRequest.LOY_AppFormat;
                        request.LOY_PrintRewardReceipt = newRequest.LOY_PrintRewardReceipt;
                        request.LOY_PrintAccumulationReceipt = newRequest.LOY_PrintAccumulationReceipt;
                        // As in GcConfig, the message's general NoDevice field becomes the loyalty
                        // device number.
                        request.LOY_NoDevice = newRequest.NoDevice;
                        request.LOY_TenantID = newRequest.LOY_TenantID;
                        request.LOY_ClientSecret = newRequest.LOY_ClientSecret;
                        request.LOY_CashlessID = newRequest.LOY_CashlessID;

                        // PipeName, Language, LogPath and NoStation are single fields in
                        // pipeValues shared by all families. The latest configuration message of
                        // any family therefore sets them for the others too.
                        pipeValues.AcquirerLoy = request.Acquirer;
                        pipeValues.PipeName = request.PipeName;
                        pipeValues.Language = request.Language;
                        pipeValues.LogPath = request.LogPath;
                        pipeValues.NoStation = request.NoStation;
                        pipeValues.LanvaliaLicence = request.LanvaliaLicence;
                        pipeValues.LOY_Timeout = request.LOY_Timeout;
                        pipeValues.LOY_Host1 = request.LOY_Host1;
                        pipeValues.LOY_Port1 = request.LOY_Port1;
                        pipeValues.LOY_AppHost = request.LOY_AppHost;
                        pipeValues.LOY_Port2 = request.LOY_Port2;
                        pipeValues.LOY_UserId = request.LOY_UserId;
                        pipeValues.LOY_UserPw = request.LOY_UserPw;
                        pipeValues.LOY_Branch = request.LOY_Branch;
                        pipeValues.LOY_NoDevice = request.LOY_NoDevice;
                        pipeValues.LOY_PtsEarned = request.LOY_PtsEarned;
                        pipeValues.LOY_PortionPromoPts = request.LOY_PortionPromoPts;
                        pipeValues.LOY_PtsEarnedDollars = request.LOY_PtsEarnedDollars;
                        pipeValues.LOY_RewardEarned = request.LOY_RewardEarned;
                        pipeValues.LOY_PtsTotal = request.LOY_PtsTotal;
                        pipeValues.LOY_PtsTotalDollars = request.LOY_PtsTotalDollars;
                        pipeValues.LOY_PtsAvailable = request.LOY_PtsAvailable;
                        pipeValues.LOY_PtsAvailableDollars = request.LOY_PtsAvailableDollars;
                        pipeValues.LOY_RewardAvailable = request.LOY_RewardAvailable;
                        pipeValues.LOY_RewardExpiry = request.LOY_RewardExpiry;
                        pipeValues.LOY_RegistrationStatus = request.LOY_RegistrationStatus;
                        pipeValues.LOY_RewardProgress = request.LOY_RewardProgress;
                        pipeValues.LOY_AppUser = request.LOY_AppUser;
                        pipeValues.LOY_AppPw = request.LOY_AppPw;
                        pipeValues.LOY_AppKey = request.LOY_AppKey;
                        pipeValues.LOY_AppFormat = request.LOY_AppFormat;
                        pipeValues.LOY_PrintRewardReceipt = request.LOY_PrintRewardReceipt;
                        pipeValues.LOY_PrintAccumulationReceipt = request.LOY_PrintAccumulationReceipt;
                        pipeValues.LOY_ClientSecret = request.LOY_ClientSecret;
                        pipeValues.LOY_TenantID = request.LOY_TenantID;
                        pipeValues.LOY_CashlessID = request.LOY_CashlessID;
                        break;

                    // CouponApply adds the coupon to apply. CouponsList, below, takes only the
                    // employee.
                    case (int)LanvaliaEftTypeTransaction.CouponApply:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        request.Coupon = newRequest.Coupon;
                        break;

                    case (int)LanvaliaEftTypeTransaction.CouponsList:
                        request.NoEmployee = newRequest.NoEmployee;
                        request.NameEmployee = newRequest.NameEmployee;
                        break;

                    // VelConfig reads the CPN_ settings from the message and stores them in
                    // pipeValues under AcquirerCoupons.
                    case (int)LanvaliaEftTypeTransaction.VelConfig:
                        request.PipeName = pipeName;
                        request.Acquirer = newRequest.Acquirer;
                        request.Language = newRequest.Language;
                        request.OriginalLanguage = newRequest.Language;
                        request.LogPath = newRequest.LogPath;
                        request.NoStation = newRequest.NoStation;
                        request.CPN_Timeout = newRequest.CPN_Timeout;
                        request.CPN_Host = newRequest.CPN_Host;
                        request.CPN_Token = newRequest.CPN_Token;
                        request.CPN_Licence = newRequest.CPN_Licence;
                        request.CPN_Secure = newRequest.CPN_Secure;

                        pipeValues.AcquirerCoupons = request.Acquirer;
                        pipeValues.PipeName = request.PipeName;
                        pipeValues.Language = request.Language;
                        pipeValues.LogPath = request.LogPath;
                        pipeValues.NoStation = request.NoStation;
                        pipeValues.CPN_Timeout = request.CPN_Timeout;
                        pipeValues.CPN_Host = request.CPN_Host;
                        pipeValues.CPN_Token = request.CPN_Token;
                        pipeValues.CPN_Licence = request.CPN_Licence;
                        pipeValues.CPN_Secure = request.CPN_Secure;
                        break;

                    // MagstripeBin is in the payment family, so the first step restored the cached
                    // BIN values. Here they are replaced by the message's and stored again, making
                    // each MagstripeBin message the source of BIN settings for later payments.
                    case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                        request.BIN_Timeout = newRequest.BIN_Timeout;
                        request.BIN_Host = newRequest.BIN_Host;
                        request.BIN_Token = newRequest.BIN_Token;
                        request.BIN_Licence = newRequest.BIN_Licence;
                        request.BIN_Secure = newRequest.BIN_Secure;

                        pipeValues.BIN_Timeout = request.BIN_Timeout;
                        pipeValues.BIN_Host = request.BIN_Host;
                        pipeValues.BIN_Token = request.BIN_Token;
                        pipeValues.BIN_Licence = request.BIN_Licence;
                        pipeValues.BIN_Secure = request.BIN_Secure;
                        break;
                }
            }
            catch (Exception Ex)
            {
                // Acquirer 0 matches no case of Read's dispatch switch, so after this reply
                // nothing else answers the request.
                request.Acquirer = 0;
                EftProcessTools.LogToFile("***Error on # " + pipeNumber.ToString() + ", Code: " + Ex.ToString(), logPath);

                IVelbeTecResponse badResponse = new VelbeTecResponse();
                string badMessage = "";
                badResponse.Result = 0;
                badResponse.TransactionType = request.TransactionType;
                badResponse.Message = "BAD REQUEST";
                SerializeMessage(badResponse, out badMessage);
                // Runs on the Read thread, where requestClient is null, so the reply goes to the
                // client passed in.
                SendMessage(badMessage, client);
            }
        }

        /// <summary>
        /// Answers requests dispatched for acquirer 4, choosing a branch by device model. Each
        /// branch may adjust request.Language, runs the matching call and sends one reply through
        /// SendMessage. An unknown device model gets a terminal-not-supported reply. Both processor
        /// objects are created up front, though each branch uses only one.
        /// </summary>
        public void ProcessMonerisCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            int currentReqTrx = 0;
            EftMonerisCANProcess monerisPayment = new EftMonerisCANProcess();
            EftMonerisCloudCANProcess monerisCloudPayment = new EftMonerisCloudCANProcess();

            switch (request.DeviceModel)
            {
                // Swaps the two language values before any call; any third value passes unchanged.
                // Every case in this branch sends its own reply.
                case (int)LanvaliaEftsDeviceModelsType.DXprod_8000_series:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                                // The processor fills response in place; SerializeMessage then
                                // picks the body format from response.TransactionType.
                                monerisPayment.SendTransactionIp(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                monerisPayment.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                monerisPayment.ClosePort(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            // Any other transaction type for this device is answered as not
                            // supported, without calling the processor.
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                // In this branch the cases only fill the response. The single SerializeMessage and
                // SendMessage after the switch answer all of them.
                case (int)LanvaliaEftsDeviceModelsType.Ingenico_iPP320:
                    {
                        // Unlike the if/else swaps, this turns any language other than French into
                        // French. French becomes English, English becomes French, and any third
                        // value also becomes French.
                        request.Language = (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French) ?
                            (int)LanvaliaEftsDisplayLanguagesType.English : (int)LanvaliaEftsDisplayLanguagesType.French;

                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.ReadCardTrack2:
                                // A sale is preceded by two configuration calls to the terminal,
                                // sent as TerminalConfig with ExtConfig set. The type is set back
                                // to Sale afterwards.
                                if (request.TransactionType == (int)LanvaliaEftTypeTransaction.Sale)
                                {
                                    // Configure tip and cashback on the terminal before the sale
                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.TerminalConfig;
                                    // Tip 1 with OpenTip gives TH, Tip 1 without it gives TB, and
                                    // any other Tip value gives TF.
                                    request.ExtConfig = (request.Tip == 1) ? (request.TipEntry.OpenTip ? "TH" : "TB") : "TF";
                                    // If the terminal rejects the setting, the type is restored
                                    // and the sale is skipped. The response of the failed
                                    // configuration call is what gets sent.
                                    if (!monerisPayment.SendTransactionIpp320(request, response))
                                    {
                                        request.TransactionType = (int)LanvaliaEftTypeTransaction.Sale;
                                        break;
                                    }

                                    // Cashback 1 gives HE; any other value gives CD.
                                    request.ExtConfig = (request.Cashback == 1) ? "HE" : "CD";
                                    if (!monerisPayment.SendTransactionIpp320(request, response))
                                    {
                                        request.TransactionType = (int)LanvaliaEftTypeTransaction.Sale;
                                        break;
                                    }
                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.Sale;
                                }

                                // If the main call fails with response code 160, the terminal is
                                // asked for a MagstripeBin, and that response is sent relabelled
                                // with the original type. Any other failure is sent as it is.
                                if (!monerisPayment.SendTransactionIpp320(request, response) && response.Code == 160)
                                {
                                    currentReqTrx = request.TransactionType;
                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.MagstripeBin;
                                    monerisPayment.SendTransactionIpp320(request, response);
                                    // Only response.TransactionType is restored;
                                    // request.TransactionType is left as MagstripeBin after this.
                                    response.TransactionType = currentReqTrx;
                                }
                                break;
                            // A successful card verification is followed by a MagstripeBin call
                            // whose response replaces it, relabelled as CardVerification. A failed
                            // verification is sent as it is.
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                                if (monerisPayment.SendTransactionIpp320(request, response))
                                {
                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.MagstripeBin;
                                    monerisPayment.SendTransactionIpp320(request, response);
                                    response.TransactionType = (int)LanvaliaEftTypeTransaction.CardVerification;
                                }
                                break;
                            // Initialization passes pipeValues, so the processor works with the
                            // shared settings object.
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                monerisPayment.OpenPort(request, response, pipeValues);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                monerisPayment.ClosePort(request, response);
                                break;
                            case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                                monerisPayment.SendTransactionIpp320(request, response);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;
                                response.Message = (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English) ?
                                    GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED : GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;
                                break;
                        }

                        // One reply for every case in this branch, including the default.
                        SerializeMessage(response, out message);
                        SendMessage(message, clientse);
                    }
                    break;
                // Same language swap as the first branch. Every listed type goes to the cloud
                // processor together with pipeValues, and each case sends its own reply.
                case (int)LanvaliaEftsDeviceModelsType.MonerisCloud:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.TokenUpdate:
                            case (int)LanvaliaEftTypeTransaction.TokenDelete:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                            case (int)LanvaliaEftTypeTransaction.EftReset:
                            case (int)LanvaliaEftTypeTransaction.EftPair:
                            case (int)LanvaliaEftTypeTransaction.EftUnpair:
                                // The listed types include token update and delete and pairing,
                                // which the other branches of this handler do not offer.
                                monerisCloudPayment.SendTransaction(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                monerisCloudPayment.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                monerisCloudPayment.ClosePort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                // Same swap as above. As in the second branch, the reply is sent once after the
                // switch.
                case (int)LanvaliaEftsDeviceModelsType.M400Pospad:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.GetTerminalStatus:
                            case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.ReadCardTrack2:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                            case (int)LanvaliaEftTypeTransaction.EftReset:
                            case (int)LanvaliaEftTypeTransaction.EftCallTMS:
                                // Set by the sale's pre-step; for other types it stays false and
                                // is not read.
                                bool bResultToReturn = false;

                                if (request.TransactionType == (int)LanvaliaEftTypeTransaction.Sale)
                                {
                                    // A sale first sends type 91 to the terminal. If that fails,
                                    // the switch is left and that response is sent as the reply.
                                    request.TransactionType = 91;   //Cash Price Refresh
                                    bResultToReturn = monerisPayment.SendTransactionP400Pospad(request, response);
                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.Sale;
                                    if (!bResultToReturn) break;
                                }

                                // If the main call fails with code 160, a MagstripeBin call is
                                // made, and only if that succeeds is the original type sent again.
                                // Example: a Sale rejected with 160 becomes MagstripeBin and then,
                                // on success, Sale again, whose response is the reply.
                                if (!monerisPayment.SendTransactionP400Pospad(request, response) &&
                                    response.Code == 160)
                                {
                                    currentReqTrx = request.TransactionType;
                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.MagstripeBin;
                                    if (monerisPayment.SendTransactionP400Pospad(request, response))
                                    {
                                        request.TransactionType = currentReqTrx;
                                        monerisPayment.SendTransactionP400Pospad(request, response);
                                    }
                                }
                                break;
                            // As in the second branch, Initialization and ClosePort only fill the
                            // response here; the reply is sent after the switch.
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                monerisPayment.OpenPort(request, response, pipeValues);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                monerisPayment.ClosePort(request, response);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;
                                break;
                        }

                        SerializeMessage(response, out message);
                        SendMessage(message, clientse);
                    }
                    break;
                // A device model with no branch gets a failure reply, and no processor is called.
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers requests dispatched for acquirer 5 on two device models, sharing its processor
        /// class with the handlers for acquirers 6 and 7. The language is swapped before the
        /// transaction switch, and every case sends its own reply.
        /// </summary>
        public void ProcessGlobalPaymentsCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftElavonCANProcess com = new EftElavonCANProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.DXprod_8000_series:
                case (int)LanvaliaEftsDeviceModelsType.DXprod_9000_series:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                                com.SendTransactionIp(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            // OpenPort swaps the language a second time, undoing the swap above.
                            // French becomes English and then French again, so the processor
                            // receives the language as sent.
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                com.ClosePort(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 2 requests on one device model. For sales, refunds and transaction
        /// lookups it keeps a pending reversal in pipeValues. A reversal owed from an earlier
        /// timeout is sent before the new request, and a new timeout records this check for the
        /// next one.
        /// </summary>
        public void ProcessFirstDataCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftFirstDataCANProcess ppa = new EftFirstDataCANProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.DXprod_8000_series:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        if (request.Language == ((int)LanvaliaEftsDisplayLanguagesType.French))
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == ((int)LanvaliaEftsDisplayLanguagesType.English))
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                                // Example: a sale for check 42 timed out, so
                                // pipeValues.NoCheckToReverse is 42, and DeserializeMessage
                                // restored it into this request. A ReverseSale is sent first; then
                                // the type is restored and the pending value cleared before the
                                // new request goes out.
                                if (request.NoCheckToReverse != 0)
                                {
                                    int reqTransactionType = request.TransactionType;

                                    request.TransactionType = (int)LanvaliaEftTypeTransaction.ReverseSale;
                                    ppa.SendTransactionIp(request, response, pipeValues);

                                    request.TransactionType = reqTransactionType;
                                    pipeValues.NoCheckToReverse = 0;
                                }

                                // The response of the reversal above is overwritten by this call,
                                // so only the new request's result is sent.
                                ppa.SendTransactionIp(request, response, pipeValues);

                                // A timed-out request stores its check number, so the next sale,
                                // refund or lookup reverses it first.
                                if (response.Timeout)
                                    pipeValues.NoCheckToReverse = request.NoCheck;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            // These types go straight to the processor, without the reversal
                            // handling.
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                            case (int)LanvaliaEftTypeTransaction.ReverseSale:
                            case (int)LanvaliaEftTypeTransaction.CommLogging:
                            case (int)LanvaliaEftTypeTransaction.TerminalStatistics:
                                ppa.SendTransactionIp(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                ppa.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                ppa.ClosePort(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 6 requests on one device model. Initialization and OpenPort share one
        /// case here, while the acquirer 5 handler swaps the language again for OpenPort.
        /// </summary>
        public void ProcessChasePaymentechCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftElavonCANProcess com = new EftElavonCANProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.DXprod_8000_series:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                                com.SendTransactionIp(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                com.ClosePort(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 7 requests. It follows the acquirer 6 pattern, adds void, reverse
        /// refund and reconciling, and keeps OpenPort and Initialization as separate cases that
        /// make the same call.
        /// </summary>
        public void ProcessElavonCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftElavonCANProcess com = new EftElavonCANProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.DXprod_8000_series:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.ReverseRefund:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                                com.SendTransactionIp(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                com.ClosePort(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Same structure and processor class as the acquirer 7 handler, with a shorter list of
        /// supported types.
        /// </summary>
        public void ProcessTDBankCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftElavonCANProcess com = new EftElavonCANProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.DXprod_8000_series:
                    {
                        // Language is managed in an enum type and indexed from 0,
                        // It's a bug from the partner and we have to change it
                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Duplicate:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                                com.SendTransactionIp(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                com.ClosePort(request, response);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 13 requests for one device model, with no language swap. Every
        /// supported type goes to a single SendTransaction call with pipeValues; Initialization and
        /// ClosePort have calls of their own.
        /// </summary>
        public void ProcessPayFactoCAN(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftPayFactoCANProcess com = new EftPayFactoCANProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.VP5300:
                    {
                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:  //Find the Original Transaction
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.EftPreAuthCompletion:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                                com.SendTransaction(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                com.ClosePort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Gets a handler object for the transaction type from the factory below and lets it fill
        /// the response, with access to pipeValues. The reply is sent with request and response, so
        /// its log line goes through the second masking overload. An unsupported type still gets
        /// the factory's unsupported-operation handler, so a reply is sent for it too.
        /// </summary>
        public void ProcessGivex(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            Givex.Client.GcGivexProc givexPayment = CreateGcGivexProc((LanvaliaEftTypeTransaction)request.TransactionType);
            givexPayment.Process(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers acquirer 1002 by transaction type rather than device model. GcConfig goes to its
        /// config call, the listed gift-card operations to SendTransaction, and anything else is
        /// answered as not supported.
        /// </summary>
        public void ProcessAckrooGiftCard(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            Ackroo.Client.GcAckrooProcess com = new Ackroo.Client.GcAckrooProcess();
            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.GcConfig:
                    com.GiftCardConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.GcBalance:
                case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.GcReload:
                case (int)LanvaliaEftTypeTransaction.GcRefund:
                case (int)LanvaliaEftTypeTransaction.GcCashOutCard:
                case (int)LanvaliaEftTypeTransaction.GcActivation:
                case (int)LanvaliaEftTypeTransaction.GcState:
                case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                    com.SendTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 2999. Configuration, a listed set of loyalty operations and the
        /// return-config query each get their own call and reply.
        /// </summary>
        public void ProcessAckrooLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            Ackroo.Client.LoyAckrooProcess com = new Ackroo.Client.LoyAckrooProcess();
            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.LoyConfig:
                    com.LoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyState:
                case (int)LanvaliaEftTypeTransaction.LoyBalance:
                case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                case (int)LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulation:
                case (int)LanvaliaEftTypeTransaction.LoyCommit:
                    com.SendTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyReturnConfig:
                    com.ReturnLoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 2998 with the same three-way split as above, over a different list of
        /// loyalty operations.
        /// </summary>
        public void ProcessWinWinLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            WinWin.Client.LoyWinWinProcess com = new WinWin.Client.LoyWinWinProcess();
            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.LoyProfileSearch:
                case (int)LanvaliaEftTypeTransaction.LoyRewardCouponsList:
                case (int)LanvaliaEftTypeTransaction.LoyAddPoints:
                case (int)LanvaliaEftTypeTransaction.LoyState:
                case (int)LanvaliaEftTypeTransaction.LoyBalance:
                case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                case (int)LanvaliaEftTypeTransaction.LoyDiscountPromos:
                    com.SendTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyConfig:
                    com.LoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyReturnConfig:
                    com.ReturnLoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 1999: GcConfig, the listed gift-card operations, and a not-supported
        /// reply for everything else.
        /// </summary>
        public void ProcessWinWinGiftCard(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            WinWin.Client.GcWinWinProcess com = new WinWin.Client.GcWinWinProcess();

            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.GcConfig:
                    com.GiftCardConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.GcBalance:
                case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.GcReload:
                case (int)LanvaliaEftTypeTransaction.GcRefund:
                case (int)LanvaliaEftTypeTransaction.GcCashOutCard:
                case (int)LanvaliaEftTypeTransaction.GcActivation:
                case (int)LanvaliaEftTypeTransaction.GcState:
                case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                    com.SendTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 2002. Besides the processor calls, some types are answered here without
        /// contacting the processor.
        /// </summary>
        public void ProcessConnectnGoLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            ConnectnGo.Client.LoyConnectnGoProcess com = new ConnectnGo.Client.LoyConnectnGoProcess();
            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.LoyState:
                case (int)LanvaliaEftTypeTransaction.LoyBalance:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case (int)LanvaliaEftTypeTransaction.LoyDiscountPromos:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulation:
                case (int)LanvaliaEftTypeTransaction.LoyRewardApply:
                case (int)LanvaliaEftTypeTransaction.LoyCommit:
                case (int)LanvaliaEftTypeTransaction.LoyRefund:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulationUpdate:
                case (int)LanvaliaEftTypeTransaction.LoyReleasePayment:
                case (int)LanvaliaEftTypeTransaction.LoyDiscountsApply:
                case (int)LanvaliaEftTypeTransaction.LoyDiscountsRelease:
                    com.SendLoyaltyTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyConfig:
                    com.LoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                // LoyReturnConfig is answered with the response as Read created it, since nothing
                // fills it before it is serialized.
                case (int)LanvaliaEftTypeTransaction.LoyReturnConfig:
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                // These three types are reported as successful without calling the processor. The
                // reply echoes acquirer, port, type and device, and uses the check number as the
                // transaction number, so check 42 gives NoTransaction 42.
                case (int)LanvaliaEftTypeTransaction.LoyRewardCouponsList:
                case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                case (int)LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                    response.Result = GatewayConst.RESULT_OK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;
                    response.NoTransaction = Convert.ToString(request.NoCheck);
                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_SUCCESS;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_SUCCESS;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 2001. One SendLoyaltyTransaction call covers fifteen loyalty types,
        /// alongside the configuration and return-config calls.
        /// </summary>
        public void ProcessDataCandyLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            DataCandy.Client.LoyDataCandyProcess com = new DataCandy.Client.LoyDataCandyProcess();
            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.LoyProfileSearch:
                case (int)LanvaliaEftTypeTransaction.LoyRewardCouponsList:
                case (int)LanvaliaEftTypeTransaction.LoyAddPoints:
                case (int)LanvaliaEftTypeTransaction.LoyState:
                case (int)LanvaliaEftTypeTransaction.LoyBalance:
                case (int)LanvaliaEftTypeTransaction.LoyUpdateProfile:
                case (int)LanvaliaEftTypeTransaction.LoyCardStatus:
                case (int)LanvaliaEftTypeTransaction.LoyRedemption:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case (int)LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.LoyDiscountPromos:
                case (int)LanvaliaEftTypeTransaction.LoyAccumulation:
                case (int)LanvaliaEftTypeTransaction.LoyRewardApply:
                case (int)LanvaliaEftTypeTransaction.LoyCreateCard:
                case (int)LanvaliaEftTypeTransaction.LoyCommit:
                    com.SendLoyaltyTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyConfig:
                    com.LoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.LoyReturnConfig:
                    com.ReturnLoyaltyConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 1003: GcConfig plus fourteen gift-card types sent through one call;
        /// everything else is not supported.
        /// </summary>
        public void ProcessDataCandyGiftCard(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            DataCandy.Client.GcDataCandyProcess com = new DataCandy.Client.GcDataCandyProcess();

            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.GcConfig:
                    com.GiftCardConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.GcBalance:
                case (int)LanvaliaEftTypeTransaction.GcActivation:
                case (int)LanvaliaEftTypeTransaction.GcReload:
                case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.GcRefund:
                case (int)LanvaliaEftTypeTransaction.GcCashOutCard:
                case (int)LanvaliaEftTypeTransaction.GcState:
                case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                case (int)LanvaliaEftTypeTransaction.GcPreAuth:
                case (int)LanvaliaEftTypeTransaction.GcPreAuthCompletion:
                    com.SendGiftCardTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 1004 in the same pattern; its list of gift-card types leaves out
        /// cash-out.
        /// </summary>
        public void ProcessSeeMyAppsGiftCard(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            SeeMyApps.Client.GcSeeMyAppsProcess com = new SeeMyApps.Client.GcSeeMyAppsProcess();
            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.GcConfig:
                    com.GiftCardConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.GcBalance:
                case (int)LanvaliaEftTypeTransaction.GcActivation:
                case (int)LanvaliaEftTypeTransaction.GcReload:
                case (int)LanvaliaEftTypeTransaction.GcForcedRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemption:
                case (int)LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case (int)LanvaliaEftTypeTransaction.GcRefund:
                case (int)LanvaliaEftTypeTransaction.GcState:
                case (int)LanvaliaEftTypeTransaction.GcRefundCancel:
                case (int)LanvaliaEftTypeTransaction.GcReloadCancel:
                case (int)LanvaliaEftTypeTransaction.GcActivationCancel:
                case (int)LanvaliaEftTypeTransaction.GcPreAuth:
                case (int)LanvaliaEftTypeTransaction.GcPreAuthCompletion:
                    com.SendGiftCardTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 1005 through the handler the factory below returns for the type. The
        /// reply's log line is masked by the second overload.
        /// </summary>
        public void ProcessAnyCardGiftCard(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            AnyCard.Client.GcAnyCardProc anyCardPayment = CreateGcAnyCardProc((LanvaliaEftTypeTransaction)request.TransactionType);
            anyCardPayment.Process(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers acquirer 2003 the same way. This is the acquirer the second ModifyMessageForLog
        /// overload masks a response field for.
        /// </summary>
        public void ProcessSeeMyAppsLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            SeeMyApps.Client.LoySeeMyAppsProcessLoy seeMyAppsTransaction = CreateLoySeeMyAppsProc((LanvaliaEftTypeTransaction)request.TransactionType);
            seeMyAppsTransaction.ProcessTransaction(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers acquirer 2004 through the handler chosen for the type, after exchanging two
        /// request fields.
        /// </summary>
        public void ProcessSpendgoLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            Spendgo.Client.LoySpendgoProc spendgoTransaction = CreateLoySpendgoProc((LanvaliaEftTypeTransaction)request.TransactionType);

            //LOY_UserPw and LOY_ClientSecret are inverted for Auth
            string tempSwap = request.LOY_ClientSecret;
            // The exchange affects this request only. pipeValues keeps the values as LoyConfig
            // stored them, so every request is swapped once from the same starting point.
            request.LOY_ClientSecret = request.LOY_UserPw;
            request.LOY_UserPw = tempSwap;

            spendgoTransaction.Process(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers the acquirer of the enum label in Read's dispatch, through the handler chosen
        /// for the type.
        /// </summary>
        public void ProcessAntavoSoldezoLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            AntavoSoldezo.Client.LoyAntavoSoldezoProc antavoSoldezoTransaction = CreateLoyAntavoSoldezoProc((LanvaliaEftTypeTransaction)request.TransactionType);
            antavoSoldezoTransaction.Process(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers acquirer 2006 through the loyalty factory below.
        /// </summary>
        public void ProcessFreebeesLegacyLoyalty(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            FreebeesLegacy.Client.LoyFreebeesLegacyProc freebeesLegacyTransaction = CreateLoyFreebeesLegacyProc((LanvaliaEftTypeTransaction)request.TransactionType);
            freebeesLegacyTransaction.Process(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers acquirer 1006 through the gift-card factory, whose handlers share the loyalty
        /// handler base type.
        /// </summary>
        public void ProcessFreebeesLegacyGift(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            FreebeesLegacy.Client.LoyFreebeesLegacyProc freebeesLegacyGift = CreateGcFreebeesLegacyProc((LanvaliaEftTypeTransaction)request.TransactionType);
            freebeesLegacyGift.Process(request, response, pipeValues);

            string message = "";
            SerializeMessage(response, out message);
            SendMessage(message, clientse, request, response);
        }

        /// <summary>
        /// Answers coupon requests: Duplicate, CouponsList and CouponApply go to SendTransaction,
        /// VelConfig to the config call, and anything else is not supported.
        /// </summary>
        public void ProcessVelCloudCoupons(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            VelCloud.Client.VcProcess ofr = new VelCloud.Client.VcProcess();

            int transType = request.TransactionType;
            switch (transType)
            {
                case (int)LanvaliaEftTypeTransaction.Duplicate:
                case (int)LanvaliaEftTypeTransaction.CouponsList:
                case (int)LanvaliaEftTypeTransaction.CouponApply:
                    ofr.SendTransaction(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                case (int)LanvaliaEftTypeTransaction.VelConfig:
                    ofr.VelCloudConfig(request, response, pipeValues);
                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;

                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 8. The language swap happens once, before the device switch, so it
        /// applies to every branch, including the reply for unknown devices.
        /// </summary>
        public void ProcessHeartlandUSA(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftHeartlandUSAProcess com = new EftHeartlandUSAProcess();

            // The POS sends French = 0; Heartland and the branches below read English = 0, as the other terminals do after their swap
            if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                request.Language = (int)LanvaliaEftsDisplayLanguagesType.English;
            else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                request.Language = (int)LanvaliaEftsDisplayLanguagesType.French;

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.VerifoneE285:
                    {
                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Token:
                            case (int)LanvaliaEftTypeTransaction.SaleWithToken:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.EftCardVerify:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.EftPreAuthCompletion:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.EftReset:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                                com.SendTransactionIp(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues, true);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                //Close USA Heartland
                                com.ClosePort(request, response, true);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 12 for four device models that share one case, with no language swap.
        /// </summary>
        public void ProcessCardConnectUSA(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftCardConnectUSAProcess com = new EftCardConnectUSAProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.VerifoneE285:                             
                case (int)LanvaliaEftsDeviceModelsType.Ingenico_iPP320:
                case (int)LanvaliaEftsDeviceModelsType.Verifone_P400:
                case (int)LanvaliaEftsDeviceModelsType.Verifone_P630:
                    {
                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.Token:
                            case (int)LanvaliaEftTypeTransaction.SaleWithToken:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.EftPreAuthCompletion:
                            case (int)LanvaliaEftTypeTransaction.EftVoid:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                                com.SendTransaction(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                //Close USA Card Connect
                                com.ClosePort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;

                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers acquirer 14, and 15 after DeserializeMessage's rewrite, for one device model.
        /// Its list of supported types is longer than acquirer 13's, with token, recurring and
        /// discount operations.
        /// </summary>
        public void ProcessPayFactoUSA(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            string message = "";
            EftPayFactoUSAProcess com = new EftPayFactoUSAProcess();

            switch (request.DeviceModel)
            {
                case (int)LanvaliaEftsDeviceModelsType.VP5300:
                    {
                        //Go get the terminal informations and bind it with the VeloPay
                        switch (request.TransactionType)
                        {
                            case (int)LanvaliaEftTypeTransaction.Sale:
                            case (int)LanvaliaEftTypeTransaction.Refund:
                            case (int)LanvaliaEftTypeTransaction.OpenPort:
                            case (int)LanvaliaEftTypeTransaction.Token:
                            case (int)LanvaliaEftTypeTransaction.SaleWithToken:
                            case (int)LanvaliaEftTypeTransaction.GetTransaction:
                            case (int)LanvaliaEftTypeTransaction.CardVerification:
                            case (int)LanvaliaEftTypeTransaction.PreAuth:
                            case (int)LanvaliaEftTypeTransaction.FindDiscounts:
                            case (int)LanvaliaEftTypeTransaction.RecurringWithToken:
                            case (int)LanvaliaEftTypeTransaction.UpdatePaymentInfos:
                            case (int)LanvaliaEftTypeTransaction.Reconciling:
                                com.SendTransaction(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.Initialization:
                                com.OpenPort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            case (int)LanvaliaEftTypeTransaction.ClosePort:
                                com.ClosePort(request, response, pipeValues);
                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                            default:
                                response.Result = GatewayConst.RESULT_NOK;
                                response.Acquirer = request.Acquirer;
                                response.NoPort = request.NoPort;
                                response.TransactionType = request.TransactionType;
                                response.DeviceModel = request.DeviceModel;

                                if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                    response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                    response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                SerializeMessage(response, out message);
                                SendMessage(message, clientse);
                                break;
                        }
                    }
                    break;
                default:
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                    break;
            }
        }

        /// <summary>
        /// Answers the acquirer of the enum label in Read's dispatch. Before creating the
        /// processor, it checks that two native library files exist in the current directory; if
        /// either is missing, a missing-library reply is sent instead.
        /// </summary>
        public void ProcessGlobalPaymentsUK(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            // Check that all dlls MiriRen require are loaded!
            string path = Directory.GetCurrentDirectory();
            // Paths are built from Directory.GetCurrentDirectory with backslashes, so the files
            // are looked for in the working directory, which need not be the executable's folder.
            // The second file is checked only when the first exists.
            bool bGCheckcomconcert = File.Exists(path + @"\ComConcert.dll");
            if (bGCheckcomconcert)
                bGCheckcomconcert = File.Exists(path + @"\com.ingenico.cli.comconcert.dll");
            string message = "";

            if (bGCheckcomconcert)
            {
                EftGlobalUKProcess Uk = new EftGlobalUKProcess();
                // Only one device model is supported. Sales and refunds, the administrative types,
                // Initialization and ClosePort each have their own call and reply.
                switch (request.DeviceModel)
                {
                    case (int)LanvaliaEftsDeviceModelsType.VerifoneE285:
                        {
                            switch (request.TransactionType)
                            {
                                case (int)LanvaliaEftTypeTransaction.Sale:
                                case (int)LanvaliaEftTypeTransaction.Refund:
                                    Uk.SendTransaction(request, response, pipeValues);
                                    SerializeMessage(response, out message);
                                    SendMessage(message, clientse);
                                    break;
                                case (int)LanvaliaEftTypeTransaction.Registration:
                                case (int)LanvaliaEftTypeTransaction.Duplicate:
                                case (int)LanvaliaEftTypeTransaction.TransactionLog:
                                case (int)LanvaliaEftTypeTransaction.Diagnostic:
                                case (int)LanvaliaEftTypeTransaction.TerminalStatistics:
                                case (int)LanvaliaEftTypeTransaction.CardVerification:
                                case (int)LanvaliaEftTypeTransaction.Reconciling:
                                case (int)LanvaliaEftTypeTransaction.EodQualifier:
                                case (int)LanvaliaEftTypeTransaction.GetTerminalStatus:
                                case (int)LanvaliaEftTypeTransaction.CommLogging:
                                case (int)LanvaliaEftTypeTransaction.MagstripeBin:
                                case (int)LanvaliaEftTypeTransaction.OpenPort:
                                case (int)LanvaliaEftTypeTransaction.BatchUpload:
                                    Uk.AdministrativeTask(request, response);
                                    SerializeMessage(response, out message);
                                    SendMessage(message, clientse);
                                    break;
                                case (int)LanvaliaEftTypeTransaction.Initialization:
                                    Uk.OpenPort(request, response, pipeValues, false);
                                    SerializeMessage(response, out message);
                                    SendMessage(message, clientse);

                                    break;
                                case (int)LanvaliaEftTypeTransaction.ClosePort:
                                    Uk.ClosePort(request, response);
                                    SerializeMessage(response, out message);
                                    SendMessage(message, clientse);
                                    break;
                                default:
                                    response.Result = GatewayConst.RESULT_NOK;
                                    response.Acquirer = request.Acquirer;
                                    response.NoPort = request.NoPort;
                                    response.TransactionType = request.TransactionType;
                                    response.DeviceModel = request.DeviceModel;

                                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                                        response.Message = GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED;
                                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                                        response.Message = GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;

                                    SerializeMessage(response, out message);
                                    SendMessage(message, clientse);
                                    break;
                            }
                        }
                        break;
                    default:
                        response.Result = GatewayConst.RESULT_NOK;
                        response.Acquirer = request.Acquirer;
                        response.NoPort = request.NoPort;
                        response.TransactionType = request.TransactionType;
                        response.DeviceModel = request.DeviceModel;

                        if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                            response.Message = GatewayConst.ERR_EN_TERMINAL_NOT_SUPPORTED;
                        else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                            response.Message = GatewayConst.ERR_FR_TERMINAL_NOT_SUPPORTED;

                        SerializeMessage(response, out message);
                        SendMessage(message, clientse);
                        break;
                }
            }
            else
            {
                // Reached only when a library file is missing. The reply reports it, and no
                // processor is created.
                if (bGCheckcomconcert == false)
                {
                    response.Result = GatewayConst.RESULT_NOK;
                    response.Acquirer = request.Acquirer;
                    response.NoPort = request.NoPort;
                    response.TransactionType = request.TransactionType;
                    response.DeviceModel = request.DeviceModel;

                    if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.French)
                        response.Message = GatewayConst.ERR_EN_A_DLL_IS_MISSING;
                    else if (request.Language == (int)LanvaliaEftsDisplayLanguagesType.English)
                        response.Message = GatewayConst.ERR_FR_A_DLL_IS_MISSING;

                    SerializeMessage(response, out message);
                    SendMessage(message, clientse);
                }
            }
        }


        /// <summary>
        /// Checks the native method.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        /// <returns></returns>
	    static bool CheckLibrary(string fileName)
		{
			// Returns true when LoadLibrary returns zero, meaning the library could not be loaded.
			// A successful load leaves the module loaded in the process.
			return ((LoadLibrary(fileName)) == IntPtr.Zero);
		}
        /// <summary>
        /// Maps a transaction type to a new handler object. Types without a case get the
        /// unsupported-operation handler, so the caller never receives null. Several types share a
        /// handler: the three cancel types all map to the void handler, and forced and normal
        /// redemption to the redeem handler.
        /// </summary>
        private ZenmeTec.Givex.Client.GcGivexProc CreateGcGivexProc(LanvaliaEftTypeTransaction trxType)
        {
            switch (trxType)
            {
                case LanvaliaEftTypeTransaction.GcConfig:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexConfigProc();
                    }
                case LanvaliaEftTypeTransaction.GcState:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexStateProc();
                    }
                case LanvaliaEftTypeTransaction.GcBalance:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexBalanceProc();
                    }
                case LanvaliaEftTypeTransaction.GcForcedRedemption:
                case LanvaliaEftTypeTransaction.GcRedemption:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexRedeemProc();
                    }
                case LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case LanvaliaEftTypeTransaction.GcRefundCancel:
                case LanvaliaEftTypeTransaction.GcReloadCancel:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexVoidProc();
                    }
                case LanvaliaEftTypeTransaction.GcReload:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexIncrementProc();
                    }
                case LanvaliaEftTypeTransaction.GcActivation:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexActivateProc();
                    }
                case LanvaliaEftTypeTransaction.GcCreateCard:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexRegisterProc();
                    }
                default:
                    {
                        return new ZenmeTec.Givex.Client.GcGivexUnsupportedOperation();
                    }
            }
        }

        /// <summary>
        /// Same kind of mapping for acquirer 2003, written with a result variable; every branch
        /// assigns it, so null is never returned. The void handler is the only one told which of
        /// its two cancel types it serves.
        /// </summary>
        private ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoy CreateLoySeeMyAppsProc(LanvaliaEftTypeTransaction seeMyAppsTrxType)
        {
            ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoy result = null;
            switch (seeMyAppsTrxType)
            {
                case LanvaliaEftTypeTransaction.LoySeeMyAppsInit:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyActivation();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyState:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyState();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyConfig:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyConfig();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyRedemption:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyRedeem();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyCardInfo:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyBalance();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulation:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyReward();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyRefund:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyRedeemRefund();
                        break;
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                    {
                        // Passing the type lets one handler class tell an accumulation cancel from
                        // a redemption cancel.
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyRedeemVoid(seeMyAppsTrxType);
                        break;
                    }
                default:
                    {
                        result = new ZenmeTec.SeeMyApps.Client.LoySeeMyAppsProcessLoyNotSupportOp();
                        break;
                    }
            }
            return result;
        }

        /// <summary>
        /// Maps loyalty types to new handlers for acquirer 2004. Accumulation, its cancel and
        /// commit share the post-order handler; balance, card info and discount promos share the
        /// balance handler.
        /// </summary>
        private ZenmeTec.Spendgo.Client.LoySpendgoProc CreateLoySpendgoProc(LanvaliaEftTypeTransaction trxType)
        {
            switch (trxType)
            {
                case LanvaliaEftTypeTransaction.LoyConfig:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoConfigProc();
                    }
                case LanvaliaEftTypeTransaction.LoyState:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoStateProc();
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulation:
                case LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case LanvaliaEftTypeTransaction.LoyCommit:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoPostOrderProc();
                    }
                case LanvaliaEftTypeTransaction.LoyCreateCard:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoRegisterProc();
                    }
                case LanvaliaEftTypeTransaction.LoyCardInfo:
                case LanvaliaEftTypeTransaction.LoyBalance:
                case LanvaliaEftTypeTransaction.LoyDiscountPromos:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoBalanceProc();
                    }
                case LanvaliaEftTypeTransaction.LoyProfileSearch:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoFindProc();
                    }
                default:
                    {
                        return new ZenmeTec.Spendgo.Client.LoySpendgoUnsupportedOperation();
                    }
            }
        }

        /// <summary>
        /// Maps gift-card types for acquirer 1005. The four cancel types share the reversal
        /// handler, and GcDeactivate has one of its own.
        /// </summary>
        private ZenmeTec.AnyCard.Client.GcAnyCardProc CreateGcAnyCardProc(LanvaliaEftTypeTransaction trxType)
        {
            switch (trxType)
            {
                case LanvaliaEftTypeTransaction.GcConfig:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardConfigProc();
                    }
                case LanvaliaEftTypeTransaction.GcState:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardStateProc();
                    }
                case LanvaliaEftTypeTransaction.GcBalance:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardBalanceProc();
                    }
                case LanvaliaEftTypeTransaction.GcForcedRedemption:
                case LanvaliaEftTypeTransaction.GcRedemption:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardRedeemProc();
                    }
                case LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case LanvaliaEftTypeTransaction.GcRefundCancel:
                case LanvaliaEftTypeTransaction.GcReloadCancel:
                case LanvaliaEftTypeTransaction.GcActivationCancel:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardReversalProc();
                    }
                case LanvaliaEftTypeTransaction.GcRefund:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardRefundProc();
                    }
                case LanvaliaEftTypeTransaction.GcReload:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardReloadProc();
                    }
                case LanvaliaEftTypeTransaction.GcActivation:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardActivateProc();
                    }
                case LanvaliaEftTypeTransaction.GcDeactivate:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardDeactivateProc();
                    }
                default:
                    {
                        return new ZenmeTec.AnyCard.Client.GcAnyCardUnsupportedOperation();
                    }
            }
        }

        /// <summary>
        /// Maps loyalty types for the enum-labelled acquirer. LoyRedemption goes to the reserve
        /// handler and LoyAccumulation to the commit handler.
        /// </summary>
        private ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoProc CreateLoyAntavoSoldezoProc(LanvaliaEftTypeTransaction trxType)
        {
            switch (trxType)
            {
                case LanvaliaEftTypeTransaction.LoyConfig:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoConfigProc();
                    }
                case LanvaliaEftTypeTransaction.LoyState:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoStateProc();
                    }
                case LanvaliaEftTypeTransaction.LoyCardInfo:
                case LanvaliaEftTypeTransaction.LoyBalance:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoBalanceProc();
                    }
                case LanvaliaEftTypeTransaction.LoyRedemption:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoReserveProc();
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoVoidProc();
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulation:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoCommitProc();
                    }
                case LanvaliaEftTypeTransaction.LoyReleasePayment:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoReleaseProc();
                    }
                default:
                    {
                        return new ZenmeTec.AntavoSoldezo.Client.LoyAntavoSoldezoUnsupportedOperation();
                    }
            }
        }

        /// <summary>
        /// Maps loyalty types for acquirer 2006; the three cancel types share the void handler.
        /// </summary>
        private ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyProc CreateLoyFreebeesLegacyProc(LanvaliaEftTypeTransaction trxType)
        {
            switch (trxType)
            {
                case LanvaliaEftTypeTransaction.LoyConfig:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyConfigProc();
                    }
                case LanvaliaEftTypeTransaction.LoyState:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyLoyStateProc();
                    }
                case LanvaliaEftTypeTransaction.LoyCardInfo:
                case LanvaliaEftTypeTransaction.LoyBalance:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyLoyBalanceProc();
                    }
                case LanvaliaEftTypeTransaction.LoyRedemption:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyLoyPurchaseProc();
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulation:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyLoyAccumulationProc();
                    }
                case LanvaliaEftTypeTransaction.LoyRefund:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyLoyRefundProc();
                    }
                case LanvaliaEftTypeTransaction.LoyAccumulationCancel:
                case LanvaliaEftTypeTransaction.LoyRedemptionCancel:
                case LanvaliaEftTypeTransaction.LoyRefundCancel:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyLoyVoidProc();
                    }
                default:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyUnsupportedOperation();
                    }
            }
        }

        /// <summary>
        /// Maps gift-card types for acquirer 1006 onto the loyalty handler base type. GcConfig
        /// reuses the loyalty config handler, and the four cancel types share the gift-card void
        /// handler.
        /// </summary>
        private ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyProc CreateGcFreebeesLegacyProc(LanvaliaEftTypeTransaction trxType)
        {
            switch (trxType)
            {
                case LanvaliaEftTypeTransaction.GcConfig:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyConfigProc();
                    }
                case LanvaliaEftTypeTransaction.GcState:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcStateProc();
                    }
                case LanvaliaEftTypeTransaction.GcBalance:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcBalanceProc();
                    }
                case LanvaliaEftTypeTransaction.GcForcedRedemption:
                case LanvaliaEftTypeTransaction.GcRedemption:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcPurchaseProc();
                    }
                case LanvaliaEftTypeTransaction.GcRedemptionCancel:
                case LanvaliaEftTypeTransaction.GcRefundCancel:
                case LanvaliaEftTypeTransaction.GcReloadCancel:
                case LanvaliaEftTypeTransaction.GcActivationCancel:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcVoidProc();
                    }
                case LanvaliaEftTypeTransaction.GcRefund:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcRefundProc();
                    }
                case LanvaliaEftTypeTransaction.GcReload:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcLoadProc();
                    }
                case LanvaliaEftTypeTransaction.GcActivation:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcActivateProc();
                    }
                case LanvaliaEftTypeTransaction.GcCashOutCard:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyGcCashOutProc();
                    }
                default:
                    {
                        return new ZenmeTec.FreebeesLegacy.Client.LoyFreebeesLegacyUnsupportedOperation();
                    }
            }
        }
    }
}
