/*
 * Bridges a table-payment cloud request to a local process over a named pipe and sends the answer
 * back to the cloud client. ListenCorePayAtTableCloud accepts TCP clients in an endless loop. For
 * each client, StartClient creates a new CorePayAtTableCloud instance and runs its DoCommunication
 * on a new thread. DoCommunication reads one JSON request and converts getTables, getTable and
 * applyPayment actions into the pipe's JSON format. It then exchanges one message on the pipe,
 * converts the reply back and writes it with two length bytes built from the byte count. A
 * separate set of static methods drives a callback-based test client, synchronised through three
 * shared ManualResetEvents.
 */
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZenmeTec.MonerisCAN.Utils.Json;

namespace ZenmeTec
{
    //state object for receiving data from remote device.
    public class StateObject
    {
        //client socket;
        public Socket workSocket = null;
        //Size of buffer
        public const int BufferSize = 256;
        //receive buffer.
        public byte[] buffer = new byte[BufferSize];
        //received data string.
        public StringBuilder sb = new StringBuilder();
    }

    /// <summary>
    /// One instance listens and creates a fresh instance for each accepted client, so the instance
    /// fields hold the state of one connection handled on its own thread. The static events and the
    /// static response are shared by every caller of the static test client.
    /// </summary>
    public class CorePayAtTableCloud : EftProcessTools
    {
        //variable globale
        static ManualResetEvent connectDone = new ManualResetEvent(false);
        /// <summary>
        /// sendDone and receiveDone, like connectDone, start unsignalled; StartClient(int) blocks
        /// on each in turn and the matching callback sets it, which keeps connect, send and receive
        /// in that order.
        /// </summary>
        static ManualResetEvent sendDone = new ManualResetEvent(false);
        static ManualResetEvent receiveDone = new ManualResetEvent(false);

        // variable globals
        //Number de port
        private const int port = 443;

        // The response from the remote device.
        private static string response = String.Empty;

        // Information from v
        private TcpClient clientSocket;
        /// <summary>
        /// Sequence number given by the accept loop, starting at "1"; it is also used as the name
        /// of the handling thread.
        /// </summary>
        private string clientNo;
        /// <summary>
        /// Empty until ListenCorePayAtTableCloud computes it, then copied into each per-client
        /// handler before that handler's thread starts.
        /// </summary>
        private string coreLogPath = "";

        /// <summary>
        /// Leaves every field at its initializer; StartClient fills clientSocket, clientNo and
        /// coreLogPath on the new instance after construction.
        /// </summary>
        public CorePayAtTableCloud()
        {
        }

        #region "Serveur pour velpaya la communication asynchrone avec V"
        /// <summary>
        /// Resolves a fixed host name, connects to noPort, sends "Test", waits for the peer to
        /// close its side, prints the collected text and closes the socket. Each phase starts
        /// asynchronously but is awaited at once, so the method is synchronous overall. Any
        /// exception is printed and swallowed.
        /// </summary>
        private static void StartClient(int noPort)
        {
            try
            {
                // Connect to a remote device.
                IPHostEntry ipHostInfo = Dns.GetHostEntry("payatthetabledev.moneris.com");
                // Takes the first DNS result; its AddressFamily decides whether the socket created
                // below is IPv4 or IPv6.
                IPAddress ipAddress = ipHostInfo.AddressList[0];
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, noPort);

                // Create a TCP/IP socket.
                Socket client = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                // Connect to the remote endpoint.
                client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
                // Blocks until ConnectCallback finishes EndConnect and sets connectDone.
                connectDone.WaitOne();

                // Send test data to the remote device.
                Send(client, "Test");
                sendDone.WaitOne();

                // Receive the response from the remote device.
                Receive(client);
                // ReceiveCallback sets receiveDone only after the peer closes the connection (a
                // zero-byte read), not after the first chunk arrives.
                receiveDone.WaitOne();

                // Write the response to the console.
                Console.WriteLine("Response received : {0}", response);

                // Release the socket.
                client.Shutdown(SocketShutdown.Both);
                client.Close();

            }
            catch (Exception e)
            {
                // Failures in the DNS lookup, socket creation or sending are written to the
                // console instead of being propagated.
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Completes the BeginConnect started in StartClient(int); the socket arrives as the
        /// AsyncState passed there.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete the connection.
                client.EndConnect(ar);

                Console.WriteLine("Socket connected to {0}",client.RemoteEndPoint.ToString());

                // Signal that the connection has been made.
                connectDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Allocates a fresh StateObject for this receive sequence, so its 256-byte buffer and
        /// StringBuilder belong to this socket only. ReceiveCallback re-arms itself with the same
        /// state object.
        /// </summary>
        private static void Receive(Socket client)
        {
            try
            {
                // Create the state object.
                StateObject state = new StateObject();
                state.workSocket = client;

                // Begin receiving the data from the remote device.
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Appends each chunk as ASCII and posts another receive on the same state. A 600-byte
        /// reply may arrive, for example, as reads of 256, 256 and 88 bytes, followed by a
        /// zero-byte read when the peer closes.
        /// </summary>
        private static void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket 
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Read data from the remote device.
                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // There might be more data, so store the data received so far.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                    //  Get the rest of the data.
                    client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                        new AsyncCallback(ReceiveCallback), state);
                }
                else
                {
                    // All the data has arrived; put it in response.
                    if (state.sb.Length > 1)
                    {
                        // Reached only when more than one character arrived; shorter text leaves
                        // response at its previous value.
                        response = state.sb.ToString();
                    }
                    // Signal that all bytes have been received.
                    receiveDone.Set();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Encodes as ASCII, so characters outside that range become '?' bytes. SendCallback
        /// signals sendDone when the send completes.
        /// </summary>
        private static void Send(Socket client, String data)
        {
            // Convert the string data to byte data using ASCII encoding.
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            // Begin sending the data to the remote device.
            client.BeginSend(byteData, 0, byteData.Length, 0,
                new AsyncCallback(SendCallback), client);
        }

        /// <summary>
        /// Prints the byte count returned by EndSend and releases the wait on sendDone in
        /// StartClient(int).
        /// </summary>
        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.
                int bytesSent = client.EndSend(ar);
                Console.WriteLine("Sent {0} bytes to server.", bytesSent);

                // Signal that all bytes have been sent.
                sendDone.Set();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
        #endregion

        #region "Serveur pour pos pad la communication asynchrone avec V"
        //Server thread En attente de connexion de pospad

        #region la communication asynchrone

        private void ListenCorePayAtTableCloud(int noPort)
        {
            // Information pour le serveur
            //Socket Communication.
            try
            {
                // Listens on every local interface at noPort; the listener runs until a
                // SocketException ends the loop.
                TcpListener heServeur = new TcpListener(IPAddress.Any, noPort);
                int conter = 0;
                heServeur.Start();
                conter = 0;
                // Builds the log path from the upper-cased startup folder. For C:\APPS\MIRIREN\BIN
                // it keeps C:\APPS\ and appends pospad.log. For a folder that does not contain
                // MIRIREN it appends \pospad.log.
                coreLogPath = System.Windows.Forms.Application.StartupPath.ToUpper();
                int indice = coreLogPath.IndexOf("MIRIREN");
                if (indice != -1)
                {
                    coreLogPath = coreLogPath.Substring(0, indice) + ("pospad.log");
                }
                else
                {
                    // pour l'analyse
                    coreLogPath += "\\pospad.log"; 
                }

                // AcceptTcpClient blocks until the next connection arrives. Each client is
                // numbered 1, 2, 3 and so on and handed to its own thread, so the loop goes
                // straight back to accepting.
                while (true) //temporaire
                {
                    conter += 1;
                    clientSocket = heServeur.AcceptTcpClient();
                    // clientSocket is overwritten on every accept; StartClient copies it into a
                    // new handler before the next accept replaces it.
                    StartClient(clientSocket, Convert.ToString(conter));
                }

            }
#pragma warning disable 168
            catch (SocketException ex)
            {
                // Only SocketException is caught here, and it ends listening; other exceptions
                // propagate to the caller.
                LogToFile("***Erreur: " + ex.ToString(), coreLogPath);
            }
#pragma warning restore 168
        }

        //--
        public void StartClient(TcpClient theClientSocket, string clientNo)
        {
            // The listening instance also records the latest client. The work itself runs on
            // handler, a separate instance, so concurrent clients do not share clientSocket or
            // clientNo.
            this.clientSocket = theClientSocket;
            this.clientNo = clientNo;
            CorePayAtTableCloud handler = new CorePayAtTableCloud();
            handler.clientSocket = theClientSocket;
            handler.clientNo = clientNo;
            handler.coreLogPath = coreLogPath;
            // The thread runs handler.DoCommunication, which closes the client's stream when it
            // finishes; nothing joins the thread.
            Thread ctThread = new Thread(handler.DoCommunication);
            ctThread.Name = clientNo;
            ctThread.Start();
        }

        /// <summary>
        /// Handles one request and response on the connection: read from the TCP client, translate,
        /// relay over the named pipe, translate back and reply. Errors are logged and the stream is
        /// closed.
        /// </summary>
        private void DoCommunication()
        {
            //Information Automate
            int iEtat = 0;
            //Information pour la communication socket
            byte[] bytesFrom = new byte[65536];
            byte[] sendBytes = null;
            iEtat = 0;
            bool blnConnect = true;
            string strTransactionType = "";
            while (blnConnect)
            {
                iEtat = iEtat + 1;
                NetworkStream networkStream = clientSocket.GetStream();
                try
                {
                    //***Reception des données de pospad
                    networkStream.Read(bytesFrom, 0, clientSocket.ReceiveBufferSize);
                    networkStream.Flush();

                    // The whole 65536-byte buffer is decoded, not only the bytes read, so unused
                    // space becomes '\0' characters. The first two characters are dropped before
                    // parsing.
                    string strData = Encoding.UTF8.GetString(bytesFrom).Substring(2);

                    //corrige le probleme d'envoie pour la nettoyage du message recu
                    string returnData = strData;
                    // Strips those '\0' characters. This cleaned text is what gets logged and, for
                    // unrecognised actions, forwarded to the pipe unchanged.
                    returnData = returnData.Replace("\0", string.Empty);
                    LogToFile("Reception de x: " + returnData, coreLogPath);

                    //*** Envoie les données à Veltpay
                    //Ecrit les donner sur le pipe
                    NamedPipeClientStream objPipePatPost = null;
                    // Parses the text taken before '\0' stripping. A parse failure yields a
                    // default CorePayAtTableResponse instead of an exception.
                    CorePayAtTableResponse transaction = _download_serialized_json_data<CorePayAtTableResponse>(strData, coreLogPath);
                    strData = returnData;
                    try
                    {
                        // Opens the local pipe by name with read and write access. Connect waits
                        // up to 5000 ms and throws on timeout, which reaches the catch below.
                        objPipePatPost = new NamedPipeClientStream(
                        ".", "MiriRenAtTable",
                        PipeDirection.InOut, PipeOptions.None);
                        objPipePatPost.Connect(5000);
                        // Message mode lets the read loop use IsMessageComplete to find the end of
                        // one reply.
                        objPipePatPost.ReadMode = PipeTransmissionMode.Message;

                        if (transaction != null)
                        {
                            //5 possibilites
                            //getTables - returns the list of tables on server
                            //getTable - returns a specified table information
                            //applyPayment - send a payment operation to VELocore 
                            //getKioskTables - returns the list of table on the kiosk server
                            //getKioskTable - returns the specified kiosk table information
                            strTransactionType = transaction.Action;
                            // Only these three actions are translated. Any other Action, or a null
                            // transaction, leaves strData as the cleaned raw text.
                            if (strTransactionType == "getTables")
                            {
                                strData = ConvertGetTablesCoreToLanvalia(transaction);
                            }
                            else if (strTransactionType == "getTable")
                            {
                                strData = ConvertGetChecksCoreToLanvalia(transaction);
                            }
                            else if (strTransactionType == "applyPayment")
                                {
                                strData = ConvertApplyPaymentCoreToLanvalia(transaction);
                            }
                        }
                        LogToFile("Envoi sur v: " + strData, coreLogPath);
                        // The request, translated or raw, is encoded as UTF-8 and written in a
                        // single Write call.
                        byte[] binTempon = Encoding.UTF8.GetBytes(strData);
                        int intTaille = binTempon.Length;
                        objPipePatPost.Write(binTempon, 0, intTaille);
                        //Attend la reponse
                        var responseBytes = new System.IO.MemoryStream();
                        // Reads the reply in chunks of up to 10000 bytes and appends each chunk to
                        // responseBytes. It re-decodes the whole accumulated buffer on every pass,
                        // so a multibyte UTF-8 character split across chunks still decodes.
                        // strData ends up holding the full reply, with trailing '\0' trimmed.
                        do
                        {
                            string strResponse = "";
                            Byte[] biResponse = new Byte[10000];
                            int intLbuf = biResponse.Length;
                            int intRead = objPipePatPost.Read(biResponse, 0, intLbuf);
                            responseBytes.Write(biResponse, 0, intRead);
                            strResponse = Encoding.UTF8.GetString(responseBytes.ToArray()).TrimEnd('\0');
                            LogToFile("Reception de v: " + strResponse, coreLogPath);
                            strData = strResponse;
                        } while (!objPipePatPost.IsMessageComplete);
                    }
#pragma warning disable 168
                    catch (Exception ex)
#pragma warning restore 168
                    {
                        // Closes the pipe and sets it to null before rethrowing, so the finally
                        // block does not close it twice. The rethrow lands in the outer catch, so
                        // no reply is sent to the client.
                        LogToFile("***Erreur: " + ex.ToString(), coreLogPath);
                        if (objPipePatPost != null)
                        {
                            objPipePatPost.Close();
                            objPipePatPost = null;
                        }
                        throw;
                    }
                    finally
                    {
                        if (objPipePatPost != null)
                        {
                            objPipePatPost.Close();
                            objPipePatPost = null;
                        }
                    }

                    //Retransmet les donnees a zenmetec
                    if (strTransactionType == "getTables")
                    {
                        // The reverse conversions reuse the original transaction for identifiers.
                        // Replies for other actions go back to the client exactly as received from
                        // the pipe.
                        strData = ConvertGetTablesLanvaliaToCore(transaction, strData);
                    }
                    else if (strTransactionType == "getTable")
                    {
                        strData = ConvertGetChecksLanvaliaToCore(transaction, strData);
                    }
                    else if (strTransactionType == "applyPayment")
                    {
                        strData = ConvertApplyPaymentLanvaliaToCore(strData);
                    }
                    LogToFile("Envoi sur x: " + strData, coreLogPath);
                    //Envoie la reponse a zenmetec
                    sendBytes = Encoding.UTF8.GetBytes(strData);
                    // Takes the 4-byte length and puts it in big-endian order. For 300 bytes
                    // (0x0000012C) result is {00, 00, 01, 2C}, so result[3] is 0x2C and result[2]
                    // is 0x01. Only these two low bytes are passed to addByteToArray, so lengths
                    // above 65535 are not represented.
                    var result = BitConverter.GetBytes(sendBytes.Length);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(result);
                    sendBytes = addByteToArray(sendBytes, result[3]);
                    sendBytes = addByteToArray(sendBytes, result[2]);
                    networkStream.Write(sendBytes, 0, sendBytes.Length);
                    networkStream.Flush();
#pragma warning disable 168
                }
                catch (Exception ex)
#pragma warning restore 168
                {
                    // Any failure, including one rethrown from the pipe section, is logged and the
                    // client stream is closed without a reply.
                    LogToFile("***Erreur: " + ex.ToString(), coreLogPath);
                    networkStream.Close();
                    blnConnect = false;
                }
                finally
                {
                    // Also runs after success, so the stream is closed and blnConnect cleared
                    // after one exchange; the loop body therefore runs once per connection.
                    networkStream.Close();
                    blnConnect = false;
                }
            }

            return;
        }

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it;
        /// GetBetween("a[bc]d", "[", "]") gives "bc". It returns an empty string if either marker
        /// is missing, or if strEnd occurs only before strStart.
        /// </summary>
        public static string GetBetween(string strSource, string strStart, string strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                End = strSource.IndexOf(strEnd, Start);
                if (End != -1)
                {
                    return strSource.Substring(Start, End - Start);
                }
                else
                {
                    return "";
                }
            }
            return "";
        }

        /// <summary>
        /// Turns any value into a quoted, escaped JSON string literal, so 42 becomes "42" including
        /// the quotes. Null becomes an empty quoted string, because Convert.ToString returns an
        /// empty string for a null object.
        /// </summary>
        private static string JsonText(object value)
        {
            return JsonConvert.ToString(Convert.ToString(value));
        }

        /// <summary>
        /// Builds the getTables pipe request by concatenation, with TransactionType fixed at 45.
        /// ServerId is inserted without quotes, so it must already be valid JSON number text. A
        /// null Data or Server throws NullReferenceException.
        /// </summary>
        private string ConvertGetTablesCoreToLanvalia(CorePayAtTableResponse transaction)
        {
            string result = "{ \"Id\": ";
            result += JsonText(transaction.RequestId);
            result += ", \"TransactionType\": " + Convert.ToString(45);
            result += ", \"NoSerial\": " + JsonText(transaction.TerminalId);
            result += ", \"NoServer\": " + transaction.Data.Server.ServerId;
            result += "}";
            return result;
        }

        /// <summary>
        /// Same as the getTables request plus NoTable, taken from Data.TableId and also inserted
        /// without quotes.
        /// </summary>
        private string ConvertGetChecksCoreToLanvalia(CorePayAtTableResponse transaction)
        {
            string result = "{ \"Id\": ";
            result += JsonText(transaction.RequestId);
            result += ", \"TransactionType\": " + Convert.ToString(45);
            result += ", \"NoSerial\": " + JsonText(transaction.TerminalId);
            result += ", \"NoServer\": " + transaction.Data.Server.ServerId;
            result += ", \"NoTable\": " + transaction.Data.TableId;
            result += "}";
            return result;
        }

        /// <summary>
        /// Builds the applyPayment pipe request with TransactionType 46. Identifiers are quoted
        /// through JsonText while amounts are written raw. Total is PaidAmount plus TipAmount, so
        /// 2500 and 300 give 2800. CardBrand 0, Result 1, Tip 1, PrintReceipt 0 and Message SUCCESS
        /// are fixed values, not taken from the request.
        /// </summary>
        private string ConvertApplyPaymentCoreToLanvalia(CorePayAtTableResponse transaction)
        {
            int lAmount = 0, lTip = 1, lPrintReceipt = 0;
            int intCardBrand = 0;
            int intFinSW1SW2 = 1;
            string lMessage = "SUCCESS";
            lAmount = (transaction.Data.Payment.PaidAmount + transaction.Data.Payment.TipAmount);
            string strNotification = "{ \"Id\": ";
            strNotification += JsonText(transaction.RequestId);
            strNotification += ", \"TransactionType\": " + Convert.ToString(46);
            strNotification += ", \"NoSerial\": " + JsonText(transaction.TerminalId);
            strNotification += ", \"NoServer\": " + JsonText(transaction.Data.Server.ServerId);
            strNotification += ", \"NoTable\": " + JsonText(transaction.Data.Check.TableId);
            strNotification += ", \"NoCheck\": " + JsonText(transaction.Data.Check.CheckId);
            strNotification += ", \"Amount\": " + transaction.Data.Payment.PaidAmount;
            strNotification += ", \"Amount2\": " + transaction.Data.Payment.TipAmount;
            strNotification += ", \"Total\": " + lAmount;
            strNotification += ", \"CardBrand\": " + Convert.ToString(intCardBrand);
            strNotification += ", \"Result\": " + Convert.ToString(intFinSW1SW2);
            strNotification += ", \"Tip\": " + Convert.ToString(lTip);
            strNotification += ", \"PrintReceipt\": " + Convert.ToString(lPrintReceipt);
            strNotification += ", \"Message\": " + "\"" + lMessage + "\"";
            strNotification += "}";
            return strNotification;
        }

        #endregion

        #region "Fonction"

        /// <summary>
        /// Parses the pipe reply and builds the cloud getTables response. Each check becomes one
        /// object; the objects are joined by commas and wrapped as ,"data": { "tables": [ ... ]}}.
        /// With no checks, only the closing brace is added. Status is fixed at 200 OK whatever
        /// Result the pipe returned, and the identifiers come from transaction, not from the reply.
        /// </summary>
        private string ConvertGetTablesLanvaliaToCore(CorePayAtTableResponse transaction, string message)
        {
            string lResult ="";

            long lIdFromPayload = 0;
            int intTransactionTypeFromPayload;
            String strNoSerial;
            String strNoServer;
            string strNoResultFromLanvalia;
            string strTrack2;

            String strTableNo = "";
            String strTableName = "";
            long lCheckNo = 0;
            long lAmount = 0;
            int intResultFromLanvalia = 0;
            int intResultFromPayAtTable = 0;
            string strResultTextFromPayAtTable = "";

            LanvaliaCoreAnswer lanvaliaAnswer = _download_serialized_json_data<LanvaliaCoreAnswer>(message, coreLogPath);
            //RequestId si on veut faire du encryption
            lIdFromPayload = Convert.ToInt64(lanvaliaAnswer.Id);
            //Transaction Type
            intTransactionTypeFromPayload = Convert.ToInt32(lanvaliaAnswer.TransactionType);
            //NoSerial
            strNoSerial = lanvaliaAnswer.NoSerial;
            //NoServer
            strNoServer = Convert.ToString(lanvaliaAnswer.NoServer);
            // Result must convert to an integer; a non-numeric string throws FormatException,
            // which DoCommunication's outer catch logs.
            strNoResultFromLanvalia = Convert.ToString(lanvaliaAnswer.Result);
            strTrack2 = Convert.ToString(lanvaliaAnswer.Track2);
            intResultFromLanvalia = Convert.ToInt32(strNoResultFromLanvalia);
            GetResultTextFromLanvalia(intResultFromLanvalia, out intResultFromPayAtTable);
            strResultTextFromPayAtTable = Convert.ToString(intResultFromPayAtTable);

            // Checks must be non-null here; a null list throws before any table is written.
            if(lanvaliaAnswer.Checks.Count > 0)
            {
                for (int i = 0; i < lanvaliaAnswer.Checks.Count; i++)
                {
                    strTableNo = "";
                    lAmount = 0;
                    // NoTable passes through Convert.ToInt32, so the ids are integer text. One
                    // check with NoTable 12 and Amount 4500 yields { "tableId": "12", ...,
                    // "tableTotalAmount": 4500, "tableRemainingAmount": 4500 }.
                    strTableNo = Convert.ToInt32(lanvaliaAnswer.Checks[i].NoTable).ToString();
                    strTableName = lanvaliaAnswer.Checks[i].TableName;
                    lCheckNo = Convert.ToInt32(lanvaliaAnswer.Checks[i].NoCheck);
                    lAmount = Convert.ToInt32(lanvaliaAnswer.Checks[i].Amount);
                    if (lResult != "")
                    {
                        lResult += ",";
                    }
                    lResult += "{ \"tableId\": " + "\"" + strTableNo + "\"";
                        lResult += ", \"tableNumber\": " + "\"" + strTableNo + "\"";
                        lResult += ", \"tableName\": " + "\"" + strTableNo + "\"";
                        lResult += ", \"tableTotalAmount\": " + lAmount;
                        lResult += ", \"tableRemainingAmount\": " + lAmount;
                    lResult += "}";
                }
            }

            if (lResult != "")
            {
                lResult += "]}}";
                lResult = ",\"data\": { \"tables\": [" + lResult;
            }
            else if (lResult == "")
            {
                lResult = "}";
            }

            string result = "{ \"terminalId\": " + JsonText(transaction.TerminalId);
            result += ", \"merchantId\": " + JsonText(transaction.MerchantId);
            result += ", \"requestId\": " + JsonText(transaction.RequestId);
            result += ", \"responseTimestamp\": \"" + EftProcessTools.DateAndTimeGeneric("-") + "\"";
            result += ", \"status\": 200";
            result += ", \"statusDesc\": \"OK\"";
            result += lResult;
            return result;
        }

        /// <summary>
        /// Builds the cloud getTable response the same way as getTables. Each entry also carries
        /// splitMethod 1 and a masterCheck whose checkId and checkNumber are NoCheck and whose
        /// total and remaining amounts both equal Amount. A null Checks list is allowed here and
        /// gives a response with no data section.
        /// </summary>
        private string ConvertGetChecksLanvaliaToCore(CorePayAtTableResponse transaction, string message)
        {
            string lResult = "";

            long lIdFromPayload = 0;
            int intTransactionTypeFromPayload;
            String strNoSerial;
            String strNoServer;
            string strNoResultFromLanvalia;
            string strTrack2;

            String strTableNo = "";
            String strTableName = "";
            long lCheckNo = 0;
            long lAmount = 0;
            int intResultFromLanvalia = 0;
            int intResultFromPayAtTable = 0;
            string strResultTextFromPayAtTable = "";

            LanvaliaCoreAnswer lanvaliaAnswer = _download_serialized_json_data<LanvaliaCoreAnswer>(message, coreLogPath);
            //RequestId si on veut faire du encryption
            lIdFromPayload = Convert.ToInt64(lanvaliaAnswer.Id);
            //Transaction Type
            intTransactionTypeFromPayload = Convert.ToInt32(lanvaliaAnswer.TransactionType);
            //NoSerial
            strNoSerial = lanvaliaAnswer.NoSerial;
            //NoServer
            strNoServer = Convert.ToString(lanvaliaAnswer.NoServer);
            strNoResultFromLanvalia = Convert.ToString(lanvaliaAnswer.Result);
            strTrack2 = Convert.ToString(lanvaliaAnswer.Track2);
            intResultFromLanvalia = Convert.ToInt32(strNoResultFromLanvalia);
            GetResultTextFromLanvalia(intResultFromLanvalia, out intResultFromPayAtTable);
            strResultTextFromPayAtTable = Convert.ToString(intResultFromPayAtTable);

            if (lanvaliaAnswer.Checks != null)
            {
                for (int i = 0; i < lanvaliaAnswer.Checks.Count; i++)
                {
                    strTableNo = "";
                    lCheckNo = 0;
                    lAmount = 0;
                    strTableNo = Convert.ToInt32(lanvaliaAnswer.Checks[i].NoTable).ToString();
                    strTableName = lanvaliaAnswer.Checks[i].TableName;
                    // NoCheck and Amount pass through Convert.ToInt32 before being stored in
                    // longs, so both must fit in 32 bits.
                    lCheckNo = Convert.ToInt32(lanvaliaAnswer.Checks[i].NoCheck);
                    lAmount = Convert.ToInt32(lanvaliaAnswer.Checks[i].Amount);
                    if (lResult != "")
                    {
                        lResult += ",";
                    }

                    lResult += "{ \"tableId\": " + "\"" + strTableNo + "\"";
                        lResult += ", \"tableNumber\": " + "\"" + strTableNo + "\"";
                        lResult += ", \"tableName\": " + "\"" + strTableNo + "\"";
                        lResult += ", \"splitMethod\": " + "1";
                        lResult += ", \"masterCheck\": " +
                            "{ " +
                                "\"checkId\": " + "\"" + lCheckNo + "\"" +
                                ", \"checkNumber\": " + "\"" + lCheckNo + "\"" +
                                ", \"totalAmount\": " + lAmount +
                                ", \"remainingAmount\": " + lAmount +
                            "}";
                    lResult += "}";
                }
            }

            if (lResult != "")
            {
                lResult += "]}}";
                lResult = ",\"data\": { \"tables\": [" + lResult;
            }
            else if (lResult == "")
            {
                lResult = "}";
            }
            string result = "{ \"terminalId\": " + JsonText(transaction.TerminalId);
            result += ", \"merchantId\": " + JsonText(transaction.MerchantId);
            result += ", \"requestId\": " + JsonText(transaction.RequestId);
            result += ", \"responseTimestamp\": \"" + EftProcessTools.DateAndTimeGeneric("-") + "\"";
            result += ", \"status\": 200";
            result += ", \"statusDesc\": \"OK\"";
            result += lResult;
            return result;
        }

        /// <summary>
        /// Converts the pipe's applyPayment reply into one POSResponse markup string, with every
        /// value taken from the reply. The string is prefixed with its character count padded to
        /// five digits, so a 187-character body becomes "00187" followed by the body. A body of
        /// 100000 characters or more makes the padding count negative, and new string throws.
        /// </summary>
        private string ConvertApplyPaymentLanvaliaToCore(string message)
        {
            string strResult = "";
            string strLength = "";

            long lIdFromPayload = 0;
            int intTransactionTypeFromPayload;

            String strNoSerial = "";
            String strNoServer = "";
            long lNoTable = 0;
            string strResultCodeFromLanvalia;
            string strResultCodeFromPayAtTable;
            string strResultTextFromPayAtTable = "";
            int intResultFromLanvalia = 0;
            int intResultFromPayAtTable = 0;

            PatPosAnswer poseftAnswer = _download_serialized_json_data<PatPosAnswer>(message, coreLogPath);

            //RequestId si on veut faire du encryption
            lIdFromPayload = Convert.ToInt64(poseftAnswer.Id);
            //Transaction Type
            intTransactionTypeFromPayload = Convert.ToInt32(poseftAnswer.TransactionType);
            //NoSerial
            strNoSerial = poseftAnswer.NoSerial;
            //NoServer
            strNoServer = Convert.ToString(poseftAnswer.NoServer);
            //TableId
            lNoTable = Convert.ToInt32(poseftAnswer.NoTable);

            strResultCodeFromLanvalia = Convert.ToString(poseftAnswer.Result);
            intResultFromLanvalia = Convert.ToInt32(strResultCodeFromLanvalia);
            // Both the text and the mapped code come from GetResultTextFromLanvalia; Result 4, for
            // example, gives rtext TABLE DOES NOT EXIST and res 951.
            strResultTextFromPayAtTable = GetResultTextFromLanvalia(intResultFromLanvalia, out intResultFromPayAtTable);
            strResultCodeFromPayAtTable = Convert.ToString(intResultFromPayAtTable);

            strResult = "<POSResponse><Ident id='" + lIdFromPayload + "' termserialno='" + strNoSerial + "' ttype='" + intTransactionTypeFromPayload + "'/><POSDefaultInfo server='" + strNoServer + "' table = '" + lNoTable + "' res='" + strResultCodeFromPayAtTable + "' rtext='" + strResultTextFromPayAtTable + "'/></POSResponse>";
            strLength = Convert.ToString(strResult.Length);
            strLength = new string('0', 5 - strLength.Length) + strLength;
            strResult = strLength + strResult;
            return strResult;
        }

        /// <summary>
        /// Deserialises json_data into T, ignoring nulls and unknown members. Empty or null input
        /// gives new T(), and so does any exception, whose message is logged to logPath, so callers
        /// never see a parse exception. JSON text that is literally null can still produce null,
        /// which DoCommunication checks for.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            if (string.IsNullOrEmpty(json_data))
            {
                return new T();
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, settings);
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, logPath);
                return new T();
            }
        }

        /// <summary>
        /// Maps a numeric card type to LanvaliaEftCardBrand; 2 gives Visa and 1 gives Mastercard.
        /// Both 9 and any value outside 0 to 9 give Unknown.
        /// </summary>
        private LanvaliaEftCardBrand GetCustomerCardTypeFromPayAtTable(int customerCardType)
        {
            LanvaliaEftCardBrand cardBrand;
            switch (customerCardType)
            {
                case 0:
                    cardBrand = LanvaliaEftCardBrand.Debit;
                    break;
                case 2:
                    cardBrand = LanvaliaEftCardBrand.Visa;
                    break;
                case 1:
                    cardBrand = LanvaliaEftCardBrand.Mastercard;
                    break;
                case 5:
                    cardBrand = LanvaliaEftCardBrand.Amex;
                    break;
                case 3:
                    cardBrand = LanvaliaEftCardBrand.Diners;
                    break;
                case 4:
                    cardBrand = LanvaliaEftCardBrand.Discover;
                    break;
                case 6:
                    cardBrand = LanvaliaEftCardBrand.Jcb;
                    break;
                case 7:
                    cardBrand = LanvaliaEftCardBrand.Private;
                    break;
                case 9:
                    cardBrand = LanvaliaEftCardBrand.Unknown;
                    break;
                case 8:
                    cardBrand = LanvaliaEftCardBrand.Cash;
                    break;
                default:
                    cardBrand = LanvaliaEftCardBrand.Unknown;
                    break;
            }
            return cardBrand;
        }

        /// <summary>
        /// Returns the text for a result code and writes the mapped numeric code to
        /// errorCodePayAtTable; 2 gives INVALID SERVER and 801, and 6 gives UNAUTHORIZED SERVER and
        /// 1003. Only 1 means SUCCESS. Any unlisted code, including 0, is handled like 3 and
        /// returns NO OPEN TABLES with 808.
        /// </summary>
        private string GetResultTextFromLanvalia(int errorCodeLanvalia, out int errorCodePayAtTable)
        {
            string strText = "";
            int intCode = 0;
            switch (errorCodeLanvalia)
            {
                case 1:
                    strText = "SUCCESS";
                    intCode = 1;
                    break;
                case 2:
                    strText = "INVALID SERVER";
                    intCode = 801;
                    break;
                case 3:
                    strText = "NO OPEN TABLES";
                    intCode = 808;
                    break;
                case 4:
                    strText = "TABLE DOES NOT EXIST";
                    intCode = 951;
                    break;
                case 5:
                    strText = "CHECK DOES NOT EXIST";
                    intCode = 810;
                    break;
                case 6:
                    strText = "UNAUTHORIZED SERVER";
                    intCode = 1003;
                    break;
                case 7:
                    strText = "TABLE IN USE";
                    intCode = 878;
                    break;
                default:
                    strText = "NO OPEN TABLES";
                    intCode = 808;
                    break;
            }
            errorCodePayAtTable = intCode;
            return strText;
        }
        #endregion
        #endregion

    }
}
