/*
 * Accepts TCP connections from pay-at-table terminals, wraps each one in server-side TLS, and
 * relays one request per connection to a local named pipe, converting formats in both directions.
 * Start launches a listener thread, and each accepted client gets its own thread running
 * DoCommunication. That thread reads the terminal's length-prefixed XML. It picks the get-table
 * conversion when ttype is 45 and the apply-payment conversion otherwise, writes the JSON to the
 * pipe and reads the JSON answer. It then converts the answer back to XML with a five-digit length
 * prefix and writes it to the TLS stream. All threads log to the path the listener computes at
 * startup, shared through patLogPath.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;

namespace ZenmeTec
{
    public class PayAtTable
    {
        /// <summary>
        /// Listener thread created by Start; it runs ListenPayAtTable until a socket error ends it.
        /// </summary>
        Thread listenPat;
        /// <summary>
        /// Log file path shared by every thread; it stays empty until ListenPayAtTable sets it, so
        /// anything logged before that goes to an empty path.
        /// </summary>
        private string patLogPath = "";
        /// <summary>
        /// Overwritten on each accept and again in StartClient, so it holds the most recently
        /// accepted client; each worker thread uses the socket passed to it instead.
        /// </summary>
        TcpClient clientSocket;
        /// <summary>
        /// Sequence number of the most recently started client, set by StartClient.
        /// </summary>
        string clientNo;

        /// <summary>
        /// Returns as soon as the listener thread starts; the catch only sees errors from creating
        /// or starting the thread, not from listening.
        /// </summary>
        public void Start(int noPort)
        {
            try
            {
                listenPat = new Thread(() => ListenPayAtTable(noPort));
                listenPat.Start();
            }
            catch (Exception eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
            }
        }

        private void ListenPayAtTable(int noPort)
        {
            try
            {
                // Binds on every local interface at the given port; a port already in use makes
                // Start throw a SocketException, caught below, which ends listening.
                TcpListener serverSocket = new TcpListener(IPAddress.Any, noPort);
                int counter = 0;
                serverSocket.Start();
                counter = 0;
                // If the startup folder contains VELPAY in any letter case, the path is cut just
                // before it: D:\x\VelPay\bin becomes D:\x\ plus a separator and pospad.log.
                // Otherwise pospad.log goes inside the startup folder.
                patLogPath = Application.StartupPath;
                int index = patLogPath.ToUpper().IndexOf("VELPAY");
                if(index != -1)
                    patLogPath = patLogPath.Substring(0, index) + Path.DirectorySeparatorChar + "pospad.log";
                else
                    patLogPath += Path.DirectorySeparatorChar + "pospad.log";

                // Blocks on each accept; the counter gives the first client number 1, the second
                // 2, and so on. Only a SocketException leaves this loop.
                while (true)
                {
                    counter++;
                    clientSocket = serverSocket.AcceptTcpClient();
                    StartClient(clientSocket, Convert.ToString(counter));
                }
            }
            catch (SocketException eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
            }
        }

        /// <summary>
        /// Starts one thread per client, named after its number; the thread receives the socket
        /// directly, so later accepts that overwrite the shared fields don't change which client it
        /// serves.
        /// </summary>
        public void StartClient(TcpClient theClientSocket, string clientNo)
        {
            clientSocket = theClientSocket;
            this.clientNo = clientNo;
            Thread ctThread = new Thread(() => DoCommunication(theClientSocket));
            ctThread.Name = clientNo;
            ctThread.Start();
        }

        /// <summary>
        /// Loads the PKCS#12 file tmcpayattable.p12 from the application base directory with a
        /// fixed password; it is called again for each connection, so a replaced file affects later
        /// connections.
        /// </summary>
        private X509Certificate GetCertificate()
        {
             string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tmcpayattable.p12");
             return new X509Certificate2(path, "CERTIFICATE_PASSWORD");
        }

        /// <summary>
        /// Handles one exchange per connection: the finally block sets isRunning to false after the
        /// first pass, so the loop body runs once and the TLS stream is closed afterwards.
        /// </summary>
        private void DoCommunication(TcpClient clientSocket)
        {
            int counter = 0;
            // Sized to the socket's receive buffer; the request must arrive in the single Read
            // below, and bytes not filled stay zero.
            byte[] bytesFrom = new byte[clientSocket.ReceiveBufferSize];
            byte[] sendBytes = null;

            counter = 0;

            bool isRunning = true;
            int tType = 0;
            string strTType = "";

            while (isRunning)
            {
                counter += 1;
                // leaveInnerStreamOpen is false, so closing sslStream also closes the client's
                // network stream.
                SslStream sslStream = new System.Net.Security.SslStream(clientSocket.GetStream(), false);
                try
                {
                    X509Certificate serverCertificate = GetCertificate();
                    // Server-only TLS handshake with no client certificate requested; a handshake
                    // failure lands in the outer catch and no reply is sent.
                    sslStream.AuthenticateAsServer(serverCertificate);
                    sslStream.Read(bytesFrom, 0, clientSocket.ReceiveBufferSize);
                    sslStream.Flush();
                    // Strips the zero bytes left in the buffer after the received data.
                    string s = Encoding.UTF8.GetString(bytesFrom).Replace("\0", string.Empty);
                    EftProcessTools.LogToFile("Reception de x: " + s, patLogPath);

                    NamedPipeClientStream pipeClient = null;
                    try
                    {
                        // Connects to the local pipe VelPayAtTable, waiting at most 5000 ms; a
                        // timeout throws into the inner catch, which closes the pipe and rethrows.
                        pipeClient = new NamedPipeClientStream(".", @"VelPayAtTable", PipeDirection.InOut, PipeOptions.None);
                        pipeClient.Connect(5000);
                        // Message read mode is set only on Windows NT platforms, and the read loop
                        // below checks IsMessageComplete only there too.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            pipeClient.ReadMode = PipeTransmissionMode.Message;

                        // For a request containing ttype='45' this yields "45". A missing or
                        // non-numeric value leaves tType at 0, which selects the apply-payment
                        // conversion.
                        strTType = GetBetween(s, "ttype='", "'");
                        EftProcessTools.LogToFile("ttype: " + strTType, patLogPath);
                        if (IsNumeric(strTType))
                            tType = Convert.ToInt32(strTType);

                        // Type 45 is the get-table request and every other type is treated as
                        // apply payment; the same test later picks the reply converter.
                        if (tType == 45)
                            s = ConvertGetTableXmlToJson(s);
                        else
                            s = ConvertApplyPaymentXmlToJson(s);

                        EftProcessTools.LogToFile("Envoi sur v: " + s, patLogPath);
                        byte[] messageBytes = Encoding.UTF8.GetBytes(s);
                        int messageLength = messageBytes.Length;
                        // Sends the whole JSON in one write, which forms a single message in
                        // message mode.
                        pipeClient.Write(messageBytes, 0, messageLength);

                        // Reads up to 10000 bytes per pass and strips trailing zeros; on Windows
                        // it keeps reading while the pipe reports the message incomplete, on other
                        // platforms it reads once.
                        do
                        {
                            byte[] buffer = new byte[10000];
                            int bufferLength = buffer.Length;
                            pipeClient.Read(buffer, 0, bufferLength);
                            s = Encoding.UTF8.GetString(buffer).TrimEnd('\0');
                             EftProcessTools.LogToFile("Reception de v: " + s, patLogPath);
                        } while (Environment.OSVersion.Platform == PlatformID.Win32NT && !pipeClient.IsMessageComplete);
                    }
                    catch (Exception eX)
                    {
                        EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
                        if (pipeClient != null)
                        {
                            pipeClient.Close();
                            pipeClient = null;
                        }
                        // Rethrows after closing, so the outer catch logs again, closes the TLS
                        // stream and the terminal gets no answer; the finally then finds
                        // pipeClient already null.
                        throw;
                    }
                    finally
                    {
                        if (pipeClient != null)
                        {
                            pipeClient.Close();
                            pipeClient = null;
                        }
                    }

                    // A conversion error here yields an empty string, which is still written to
                    // the terminal below.
                    if (tType == 45)
                        s = ConvertGetTableJsonToXml(s);
                    else
                        s = ConvertApplyPaymentJsonToXml(s);

                    EftProcessTools.LogToFile("Envoi sur x: " + s, patLogPath);

                    sendBytes = Encoding.UTF8.GetBytes(s);
                    sslStream.Write(sendBytes, 0, sendBytes.Length);
                    sslStream.Flush();
                }
                catch (Exception eX)
                {
                    // Any failure in the handshake, read, pipe exchange or write ends up here, and
                    // the connection is finished.
                    EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
                    sslStream.Close();
                    isRunning = false;
                }
                finally
                {
                    sslStream.Close();
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it, or "" when
        /// either is missing. Example: in "ttype='45' id='7'" with ttype=' and ' as markers it
        /// returns 45. An end marker found only before the start gives "" through the end check.
        /// </summary>
        public static string GetBetween(string strSource, string strStart, string strEnd)
        {
            int start, end;
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                start = strSource.IndexOf(strStart, 0) + strStart.Length;
                end = strSource.IndexOf(strEnd, start);
                if (end != -1)
                    return strSource.Substring(start, end - start);
                return "";
            }
            else
                return "";
        }

        #region ConvertData
        /// <summary>
        /// Turns a get-table request into the JSON sent on the pipe: the five-character prefix is
        /// dropped, Json.NET converts the XML, and the result binds to PatTransaction. Any
        /// exception is logged and an empty string is returned.
        /// </summary>
        private string ConvertGetTableXmlToJson(string message)
        {
            string transaction = "";
            try
            {
                //Le premier caractère indique le nombre de message en attente.
                //Les caractères 2-5 indique lé longueur du message. On lit donc à partir du 6 caractère.
                message = message.Substring(5, message.Length - 5);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(message);
                // SerializeXmlNode names attributes with a leading @; the Replace below removes
                // every @ in the JSON, values included, so attributes bind as plain property
                // names.
                string json = Newtonsoft.Json.JsonConvert.SerializeXmlNode(doc);
                PatTransaction pealist = _download_serialized_json_data<PatTransaction>(json.Replace("@", string.Empty), patLogPath);

                Int64 id = Convert.ToInt64(pealist.PosRequest.Ident.Id);
                int transactionType = Convert.ToInt32(pealist.PosRequest.Ident.TType);
                int POSVer = Convert.ToInt32(pealist.PosRequest.Ident.Ver);
                string tid = pealist.PosRequest.Ident.Tid;
                string noSerial = pealist.PosRequest.Ident.TermSerialNo;
                string noServer = pealist.PosRequest.PosDefaultInfo.Server;
                Int64 table = 0;
                // An empty table attribute gives 0, which also drops NoTable from the output;
                // Convert.ToInt64 of a null string likewise returns 0.
                if (pealist.PosRequest.PosDefaultInfo.Table != "")
                    table = Convert.ToInt64(pealist.PosRequest.PosDefaultInfo.Table);
                Int64 check = Convert.ToInt64(pealist.PosRequest.PosDefaultInfo.Check);
                string track2 = pealist.PosRequest.PosDefaultInfo.Track2;

                // A server value longer than three characters is taken as track 2 data: for server
                // "12345" the JSON gets NoServer 0 and Track2 "12345", replacing any track2
                // attribute.
                if(noServer.Length > 3)
                {
                    track2 = noServer;
                    noServer = "0";
                }

                // Numbers are written raw, text goes through JsonString, and NoServer and Tid
                // appear bare when all digits: Tid "42" becomes 42, while "T42" stays quoted.
                transaction = "{ " + "\"Id\"" + ": " + id.ToString() + ", " +
                                     "\"TransactionType\"" + ": " + transactionType.ToString() + ", " +
                                     "\"NoSerial\"" + ": " + JsonString(noSerial) + ", " +
                                     "\"NoServer\"" + ": " + JsonNumberOrString(noServer) + ", " +
                                     "\"Tid\"" + ": " + JsonNumberOrString(tid) + ", " +
                                     "\"Ver\"" + ": " + POSVer.ToString();
                // NoTable, NoCheck and Track2 are included only when non-zero or non-empty.
                if (table != 0)
                    transaction = transaction + ", " + "\"NoTable\"" + ": " + table.ToString();
                if (check != 0)
                    transaction = transaction + ", " + "\"NoCheck\"" + ": " + check.ToString();
                if (track2 != "")
                    transaction = transaction + ", " + "\"Track2\"" + ": " + JsonString(track2);
                transaction = transaction + "}";
            }
            catch (Exception eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
            }
            return transaction;
        }

        /// <summary>
        /// Builds the get-table XML reply from the pipe's JSON, translating the result code and
        /// adding one Check element per entry.
        /// </summary>
        private string ConvertGetTableJsonToXml(string message)
        {
            string transaction = "";
            string checks = "";
            try
            {
                // An empty or unparsable reply from the pipe yields a default PatPosAnswer rather
                // than an exception.
                PatPosAnswer list = _download_serialized_json_data<PatPosAnswer>(message, patLogPath);

                Int64 id = Convert.ToInt64(list.Id);
                int transactionType = Convert.ToInt32(list.TransactionType);
                string POSVer = list.PosVersion;
                string noServer = Convert.ToString(list.NoServer);
                string result = Convert.ToString(list.Result);
                // Maps the pipe's result code to the terminal's code and text; for example 4
                // becomes res 951 with rtext TABLE DOES NOT EXIST.
                int errorCodeLanvalia = Convert.ToInt32(result);
                string rTextLanvalia;
                int errorCodePayAtTable;
                rTextLanvalia = GetResultTextFromLanvalia(errorCodeLanvalia, out errorCodePayAtTable);
                result = Convert.ToString(errorCodePayAtTable);

                string sLen;

                if (list.Checks != null)
                {
                    for(int iC = 0; iC < list.Checks.Count; iC++)
                    {
                        string checkName = "";
                        // These values pass through Convert.ToInt32; one outside the Int32 range
                        // throws, which is logged and returns an empty reply.
                        Int64 tableNo = Convert.ToInt32(list.Checks[iC].NoTable);
                        string tableName = list.Checks[iC].TableName;
                        Int64 checkNo = Convert.ToInt32(list.Checks[iC].NoCheck);
                        Int64 amount = Convert.ToInt32(list.Checks[iC].Amount);
                        string refNo = list.Checks[iC].RefNo;
                        Int64 taxAmount = Convert.ToInt32(list.Checks[iC].TaxAmount);
                        Int64 maxSplits = Convert.ToInt32(list.Checks[iC].MaxSplits);
                        Int64 tax = 0;
                        int paymentnum = list.Checks[iC].PaymentNumber;

                        // chkname is empty and tax is 0 for every check. The table name is escaped
                        // with SecurityElement.Escape so quotes and angle brackets become
                        // entities; the other values are inserted as they are.
                        checks = checks + "<Check tableno='" + tableNo.ToString() + "' tablename='" + System.Security.SecurityElement.Escape(tableName) + "' chkname='" + checkName +
                            "' chkno='" + checkNo.ToString() + "' amt='" + amount.ToString() + "' tax='" + tax.ToString() +
                            "' taxamt='" + taxAmount.ToString() + "' maxsplits='" + maxSplits.ToString() + "' paymentnum='" + paymentnum.ToString();
                        // refno and termserialno are added only for a check with a non-empty
                        // reference number.
                        if (refNo != "")
                        {
                            checks = checks + "' refno='" + refNo;
                            checks = checks + "' termserialno='" + list.Checks[iC].TerminalSerialNumber;
                        }
                        // last4 takes the final four characters of the card number, or the whole
                        // number when it is shorter; "123456789" gives 6789.
                        checks = checks + "' last4='" + (list.Checks[iC].CardNumber.Length >= 4 ? list.Checks[iC].CardNumber.Substring(list.Checks[iC].CardNumber.Length - 4) : list.Checks[iC].CardNumber);
                        // The pipe's card type is cast to LanvaliaEftCardBrand and mapped to the
                        // terminal's code; values not in the mapping become PRIVATELABEL.
                        checks = checks + "' cardtype='" + ((Int32)GetPayAtTableCardTypeFromCustomerCard((LanvaliaEftCardBrand)list.Checks[iC].CardType)).ToString();
                        checks = checks + "'/>";
                    }
                }

                // With checks, the reply ends with <Checks>…</Checks></POSResponse>; with none,
                // only the closing POSResponse tag is added.
                if(checks != "")
                {
                    checks = checks + "</Checks></POSResponse>";
                    checks = "<Checks>" + checks;
                }
                else if(checks == "")
                    checks = "</POSResponse>";

                // The table and check attributes are left empty in this reply.
                transaction = "<POSResponse><Ident id='" + id.ToString() + "' ttype='" + transactionType.ToString() + "' POSVer='" + POSVer + "'/>" +
                                         "<POSDefaultInfo server='" + noServer + "' table='' check='' res='" + result + "' rtext='" + rTextLanvalia + "'/>";
                transaction = transaction + checks;

                // Prefixes the body length as five zero-padded digits: a 312-character body gets
                // 00312. A body of 100000 characters or more makes the pad count negative, which
                // throws, is logged, and returns the XML without a prefix.
                sLen = Convert.ToString(transaction.Length);
                sLen = new string('0', 5 - sLen.Length) + sLen;
                transaction = sLen + transaction;
            }
            catch (Exception eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
            }
            return transaction;
        }

        /// <summary>
        /// Turns an apply-payment request into the JSON sent on the pipe; Result, PrintReceipt and
        /// Message are fixed at 1, 0 and SUCCESS. Any exception is logged and an empty string is
        /// returned.
        /// </summary>
        private string ConvertApplyPaymentXmlToJson(string message)
        {
            string transaction = "";
            Int64 cBack = 0;
            string track2 = "";
            int tip = 0;
            int result = 1;
            int printReceipt = 0;
            int cardBrand = 0;
            string message2 = "SUCCESS";
            try
            {
                //Le premier caractère indique le nombre de message en attente.
                //Les caractères 2-5 indique lé longueur du message. On lit donc à partir du 6 caractère.
                message = message.Substring(5, message.Length - 5);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(message);
                string json = Newtonsoft.Json.JsonConvert.SerializeXmlNode(doc);
                PatTransaction paylist = _download_serialized_json_data<PatTransaction>(json.Replace("@", string.Empty), patLogPath);
                
                Int64 id2 = Convert.ToInt64(paylist.PosRequest.Ident.Id);
                int transactionType = Convert.ToInt32(paylist.PosRequest.Ident.TType);
                string noSerial = paylist.PosRequest.Ident.TermSerialNo;
                string noServer = paylist.PosRequest.PosDefaultInfo.Server;
                // Unlike the get-table conversion, table and check have no empty test here;
                // Convert.ToInt64 of an empty string throws, while null gives 0.
                Int64 table = Convert.ToInt64(paylist.PosRequest.PosDefaultInfo.Table);
                Int64 check = Convert.ToInt64(paylist.PosRequest.PosDefaultInfo.Check);
                Int64 amount = Convert.ToInt64(paylist.PosRequest.Payment.PAmt);
                Int64 tAmt = Convert.ToInt64(paylist.PosRequest.Payment.TAmt);
                cBack = Convert.ToInt64(paylist.PosRequest.Payment.CBack);
                Int64 sCharge = Convert.ToInt64(paylist.PosRequest.Payment.SChrg);
                cardBrand = Convert.ToInt32(paylist.PosRequest.Payment.CardType);
                string refNo = paylist.PosRequest.Payment.RefNo;
                string acct = paylist.PosRequest.Payment.Acct;
                string originalRefNo = paylist.PosRequest.Payment.OriginalRefNo;
                string paymentNumber = paylist.PosRequest.Payment.PaymentNum;

                // Same rule as the get-table request: a server value longer than three characters
                // moves to Track2 and NoServer becomes 0.
                if (noServer.Length > 3)
                {
                    track2 = noServer;
                    noServer = "0";
                }

                // Amount2 sums tip, cash back and surcharge, and Total adds the payment amount.
                // Example: amount 1000, tAmt 150, cBack 0 and sCharge 50 give Amount2 200 and
                // Total 1200.
                Int64 totalAmount = amount;
                Int64 amountwtip = tAmt + cBack + sCharge;
                Int64 grandtotal = totalAmount + amountwtip;

                // Tip is 1 when the tip amount is at least cash back plus surcharge, which
                // includes the case where all three are 0.
                if (tAmt >= (cBack + sCharge))
                    tip = 1;

                // Maps the terminal's card type to the pipe's brand; values outside the known list
                // become Unknown.
                cardBrand = Convert.ToInt32(GetCustomerCardTypeFromPayAtTable((CardType_PayAtTable)cardBrand));

                transaction = "{ " + "\"Id\"" + ": " + id2.ToString() + ", " +
                                     "\"TransactionType\"" + ": " + transactionType.ToString() + ", " +
                                     "\"NoSerial\"" + ": " + JsonString(noSerial) + ", " +
                                     "\"NoServer\"" + ": " + JsonString(noServer) + ", " +
                                     "\"NoTable\"" + ": " + table.ToString() + ", " +
                                     "\"NoCheck\"" + ": " + check.ToString() + ", " +
                                     "\"Amount\"" + ": " + amount.ToString() + ", " +
                                     "\"Amount2\"" + ": " + amountwtip.ToString() + ", " +
                                     "\"Total\"" + ": " + grandtotal.ToString() + ", " +
                                     "\"CardBrand\"" + ": " + cardBrand.ToString() + ", " +
                                     "\"Result\"" + ": " + result.ToString() + ", " +
                                     "\"Tip\"" + ": " + tip.ToString() + ", " +
                                     "\"PrintReceipt\"" + ": " + printReceipt.ToString() + ", " +
                                     "\"Message\"" + ": " + JsonString(message2);
                if (track2 != "")
                    transaction = transaction + ", " + "\"Track2\"" + ": " + JsonString(track2);
                if (refNo != "")
                    transaction = transaction + ", " + "\"RefNo\"" + ": " + JsonString(refNo);
                if (acct != "")
                    transaction = transaction + ", " + "\"Acct\"" + ": " + JsonString(acct);
                if (originalRefNo != "")
                    transaction = transaction + ", " + "\"OriginalRefNo\"" + ": " + JsonString(originalRefNo);
                int iPaymentNumber = 0;
                // PaymentNumber is added, as a quoted string, only when it parses as an Int32: "3"
                // gives "PaymentNumber": "3", and "x3" is left out.
                if(!String.IsNullOrEmpty(paymentNumber) && Int32.TryParse(paymentNumber, out iPaymentNumber))
                    transaction = transaction + ", " + "\"PaymentNumber\"" + ": " + "\"" + paymentNumber + "\"";

                transaction = transaction + "}";
            }
            catch (Exception eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
            }

            return transaction;
        }

        /// <summary>
        /// Builds the apply-payment XML reply from the pipe's JSON, with ident, server, table and
        /// translated result, using the same five-digit length prefix as the get-table reply. An
        /// exception before the body is built returns an empty string.
        /// </summary>
        private string ConvertApplyPaymentJsonToXml(string message)
        {
            string transaction = "";
            string sLen = "";
            Int64 id = 0;
            int transactionType = 0;
            string noSerial = "";
            string noServer = "";
            Int64 table = 0;
            string result = "";
            int errorCodeLanvalia = 0;
            string rTextLanvalia = "";
            try
            {
                PatPosAnswer list = _download_serialized_json_data<PatPosAnswer>(message, patLogPath);

                id = Convert.ToInt64(list.Id);
                transactionType = Convert.ToInt32(list.TransactionType);
                noSerial = list.NoSerial;
                noServer = Convert.ToString(list.NoServer);
                table = Convert.ToInt32(list.NoTable);
                result = Convert.ToString(list.Result);
                errorCodeLanvalia = Convert.ToInt32(result);
                int errorCodePayAtTable;
                // Uses the same result mapping as the get-table reply, so an unknown code reports
                // 808 with NO OPEN TABLES.
                rTextLanvalia = GetResultTextFromLanvalia(errorCodeLanvalia, out errorCodePayAtTable);
                result = Convert.ToString(errorCodePayAtTable);

                transaction = "<POSResponse><Ident id='" + id.ToString() + "' termserialno='" + noSerial + "' ttype='" + transactionType.ToString() + "'/>" +
                "<POSDefaultInfo server='" + noServer + "' table = '" + table.ToString() + "' res='" + result + "' rtext='" + rTextLanvalia + "'/>" +
                "</POSResponse>";

                sLen = Convert.ToString(transaction.Length);
                sLen = new string('0', 5 - sLen.Length) + sLen;
                transaction = sLen + transaction;
            }
            catch (Exception eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), patLogPath);
            }
            return transaction;
        }

        /// <summary>
        /// Null values and unknown members are ignored. Empty input or a parse error yields a new T
        /// instead of an exception, so callers get a default-constructed object.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            if (string.IsNullOrEmpty(json_data))
                return new T();
            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, jsonSettings);
            }
            catch (Exception eX)
            {
                EftProcessTools.LogToFile("***Erreur (ligne " + GetLineNumber(eX).ToString() + "): " + eX.ToString(), logPath);
                return new T();
            }
        }

        /// <summary>
        /// Maps the pipe's card brand to the terminal's code; anything not listed, including
        /// Unknown, becomes PRIVATELABEL, so the two mappings don't round-trip for unknown values.
        /// </summary>
        private CardType_PayAtTable GetPayAtTableCardTypeFromCustomerCard(LanvaliaEftCardBrand cardBrand)
        {
            switch (cardBrand)
            {
                case LanvaliaEftCardBrand.Debit:
                    return CardType_PayAtTable.DEBIT;
                case LanvaliaEftCardBrand.Visa:
                    return CardType_PayAtTable.VISA;
                case LanvaliaEftCardBrand.Mastercard:
                    return CardType_PayAtTable.MCRD;
                case LanvaliaEftCardBrand.Amex:
                    return CardType_PayAtTable.AMEX;
                case LanvaliaEftCardBrand.Diners:
                    return CardType_PayAtTable.DINER;
                case LanvaliaEftCardBrand.Discover:
                    return CardType_PayAtTable.DSCVR;
                case LanvaliaEftCardBrand.Jcb:
                    return CardType_PayAtTable.JCB;
                case LanvaliaEftCardBrand.Private:
                    return CardType_PayAtTable.PRIVATELABEL;
                case LanvaliaEftCardBrand.SmartCardCharge:
                    return CardType_PayAtTable.GIFT;
                case LanvaliaEftCardBrand.Cash:
                    return CardType_PayAtTable.CASH;
                default:
                    return CardType_PayAtTable.PRIVATELABEL;
            }
        }

        /// <summary>
        /// Reverses the previous mapping for the ten listed types; any other value becomes Unknown.
        /// </summary>
        private LanvaliaEftCardBrand GetCustomerCardTypeFromPayAtTable(CardType_PayAtTable cardType)
        {
            switch (cardType)
            {
                case CardType_PayAtTable.DEBIT:
                    return LanvaliaEftCardBrand.Debit;
                case CardType_PayAtTable.VISA:
                    return LanvaliaEftCardBrand.Visa;
                case CardType_PayAtTable.MCRD:
                    return LanvaliaEftCardBrand.Mastercard;
                case CardType_PayAtTable.AMEX:
                    return LanvaliaEftCardBrand.Amex;
                case CardType_PayAtTable.DINER:
                    return LanvaliaEftCardBrand.Diners;
                case CardType_PayAtTable.DSCVR:
                    return LanvaliaEftCardBrand.Discover;
                case CardType_PayAtTable.JCB:
                    return LanvaliaEftCardBrand.Jcb;
                case CardType_PayAtTable.PRIVATELABEL:
                    return LanvaliaEftCardBrand.Private;
                case CardType_PayAtTable.GIFT:
                    return LanvaliaEftCardBrand.SmartCardCharge;
                case CardType_PayAtTable.CASH:
                    return LanvaliaEftCardBrand.Cash;
                default:
                    return LanvaliaEftCardBrand.Unknown;
            }
        }

        /// <summary>
        /// Translates the pipe's result code into the terminal's code and text; 1 to 7 have their
        /// own pairs, and any other value gives the same pair as 3, that is 808 with NO OPEN
        /// TABLES.
        /// </summary>
        private string GetResultTextFromLanvalia(int errorCodeLanvalia, out int errorCodePayAtTable)
        {
            string resultText;
            int errorCodePat;

            switch (errorCodeLanvalia)
            {
                case 1: //Success
                    resultText = "SUCCESS";
                    errorCodePat = 1;
                    break;
                case 2: //VCL_ERR_INVALID_SERVER
                    resultText = "INVALID SERVER";
                    errorCodePat = 801;
                    break;
                case 3: //VCL_ERR_NO_OPEN_CHECKS
                    resultText = "NO OPEN TABLES";
                    errorCodePat = 808;
                    break;
                case 4: //VCL_ERR_NO_TABLE_NAME
                    resultText = "TABLE DOES NOT EXIST";
                    errorCodePat = 951;
                    break;
                case 5: //VCL_ERR_NO_CHECK_NO
                    resultText = "CHECK DOES NOT EXIST";
                    errorCodePat = 810;
                    break;
                case 6: //VCL_ERR_UNAUTHORIZED
                    resultText = "UNAUTHORIZED SERVER";
                    errorCodePat = 1003;
                    break;
                case 7: //VCL_ERR_TABLE_IN_USE
                    resultText = "TABLE IN USE";
                    errorCodePat = 878;
                    break;
                default: //All others
                    resultText = "NO OPEN TABLES";
                    errorCodePat = 808;
                    break;
            }

            errorCodePayAtTable = errorCodePat;
            return resultText;
        }
        #endregion ConvertData

        #region utilitaires
        /// <summary>
        /// Quotes and escapes the value as a JSON string literal; null becomes "".
        /// </summary>
        internal static string JsonString(string value)
        {
            return JsonConvert.ToString(value ?? string.Empty);
        }

        /// <summary>
        /// NumberStyles.None accepts digits only, so "12" is returned bare, while "-5", " 12", ""
        /// and null are quoted by JsonString.
        /// </summary>
        internal static string JsonNumberOrString(string value)
        {
            long number;
            if (Int64.TryParse(value, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out number))
                return value;
            return JsonString(value);
        }

        /// <summary>
        /// True when the value parses as a double under any number style with invariant formatting,
        /// so "45", "4.5" and "1e3" count, while "" and null do not.
        /// </summary>
        private static bool IsNumeric(Object Expression)
        {
            double first;

            return Double.TryParse(Convert.ToString(Expression),
                System.Globalization.NumberStyles.Any,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out first);
        }

        /// <summary>
        /// Parses the rest of the stack trace after the last ":line " marker, or after ":ligne "
        /// when the first is absent. It returns 0 when neither marker is found or when the text
        /// after the marker is not just a number.
        /// </summary>
        private static Int32 GetLineNumber(Exception ex)
        {
            Int32 lineNumber = 0;
            const string lineSearch = ":line ";
            const string lineSearch2 = ":ligne ";
            var index = ex.StackTrace.LastIndexOf(lineSearch);
            if (index != -1)
            {
                if (Int32.TryParse(ex.StackTrace.Substring(index + lineSearch.Length), out lineNumber))
                {
                }
            }
            else if (index == -1)
            {
                index = ex.StackTrace.LastIndexOf(lineSearch2);
                if (index != -1)
                {
                    var lineNumberText = ex.StackTrace.Substring(index + lineSearch2.Length);
                    Int32.TryParse(lineNumberText, out lineNumber);
                }
            }
            return lineNumber;
        }
        #endregion utilitaires
    }
}
