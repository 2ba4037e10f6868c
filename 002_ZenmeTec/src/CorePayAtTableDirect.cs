/*
 * Accepts TCP connections from the till PC, translates each JSON pay-at-table request into the
 * message format expected on a local named pipe, waits for the pipe's answer and translates it
 * back into the caller's JSON format. Start launches a listener thread; each accepted socket is
 * handed to a fresh instance whose DoCommunication thread serves exactly one request and then
 * closes the connection. The request's Action field ("getTables", "getTable", "applyPayment")
 * selects the matching pair of outbound and inbound converters, and any other action is relayed
 * unchanged. All messages and errors are logged to the pospad.log path the listener works out.
 */
using System;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using ZenmeTec.MonerisCAN.Utils.Json;
using System.Windows.Forms;
using System.Text;
using System.Threading;

namespace ZenmeTec
{
	/// <summary>
    /// Communication directe avec le pc caisse, pour le pay at table.
    /// Conversion des appels traditionnels du serveur CORE avec la communication de Lanvalia, avec les informations du terminal, etc
    /// </summary>
    public class CorePayAtTableDirect : EftProcessTools
    {
        /// <summary>
        /// Thread running the accept loop; held only on the listener instance.
        /// </summary>
        private Thread listenCore;
        /// <summary>
        /// On a handler instance this is the connection it serves; on the listener instance it is
        /// overwritten by every accepted connection and is not read afterwards.
        /// </summary>
        private TcpClient clientSocket;
        /// <summary>
        /// Sequence number of the connection, also used as the handler thread's name.
        /// </summary>
        private string clientNo;
        /// <summary>
        /// Empty until the listener thread computes it, so anything logged before that goes to an
        /// empty path; handler instances copy it when they are created.
        /// </summary>
        private string coreLogPath = "";

        /// <summary>
        /// Ecoute en continue le serveur CORE
        /// </summary>
        /// <param name="noPort">Le no de port ecoute</param>
        public void Start(int noPort)
        {
            try
            {
                // The accept loop runs on its own thread so Start returns at once; this catch only
                // sees failures from creating or starting that thread, not from the listener
                // itself.
                listenCore = new Thread(() => ListenCorePayAtTableDirect(noPort));
                listenCore.Start();
            }
            catch (Exception exception)
            {                                                            
                LogToFile("***Erreur: " + exception.ToString(), coreLogPath);
            }
        }

        /// <summary>
        /// Binds on every local interface, works out the log path, then accepts clients forever,
        /// giving each one a number from 1 upward; only a SocketException ends the loop, and it is
        /// logged.
        /// </summary>
        private void ListenCorePayAtTableDirect(int noPort)
        {
            try
            {
                var server = new TcpListener(IPAddress.Any, noPort);
                int counter = 0;
                server.Start();

                counter = 0;

                // The log file goes next to the folder above the marker text if the startup path
                // contains it (case-insensitive), e.g. "C:\App\<marker>\bin" becomes
                // "C:\App\pospad.log"; otherwise it goes inside the startup folder.
                coreLogPath = Application.StartupPath;
                int iPosMiriren = coreLogPath.ToUpper().IndexOf("MIRIREN");
                if (iPosMiriren != -1)
                    coreLogPath = coreLogPath.Substring(0, iPosMiriren) + "pospad.log";
                else
                    coreLogPath = coreLogPath + System.IO.Path.DirectorySeparatorChar + "pospad.log";

                while (true)
                {
                    counter++;
                    // Blocks until a till connects; the next client is only accepted after
                    // StartClient has launched the previous one's thread.
                    clientSocket = server.AcceptTcpClient();
                    StartClient(clientSocket, counter.ToString());
                }
            }
            catch (SocketException socketException)
            {                                                            
                LogToFile("***Erreur: " + socketException.ToString(), coreLogPath);
            }
        }

        /// <summary>
        /// Hands the socket to a new instance so each connection thread reads its own socket,
        /// number and log path; the listener's own fields are also set but the handler does not
        /// share them.
        /// </summary>
        public void StartClient(TcpClient theClientSocket, string clientNo)
        {
            clientSocket = theClientSocket;
            this.clientNo = clientNo;
            CorePayAtTableDirect handler = new CorePayAtTableDirect();
            handler.clientSocket = theClientSocket;
            handler.clientNo = clientNo;
            handler.coreLogPath = coreLogPath;
            // The thread is named after the client number so log and debugger output can tell
            // connections apart.
            Thread thread = new Thread(new ThreadStart(handler.DoCommunication))
            {
                Name = clientNo
            };
            thread.Start();
        }

        /********************** TRAITEMENT **********************/
        /*  L'appel du PC caisse est traite ici.                */
        /*  L'appel est d'abord converti entre les formats)     */
        /*  On fait l'appel à Lanvalia, puis on le converti       */
        /*********************************************************/
        private void DoCommunication()
        {
            // Each handler serves a single request: the finally block below closes the stream and
            // clears loop after the first pass, whether or not an error occurred.
            int counter = 0;

            byte[] bytes = new byte[65536];
            byte[] noStartPacket = null;
		    
            counter = 0;
		    
            bool loop = true;

            string callAction = "";

            while (loop == true)
            {
                counter++;
                NetworkStream clientStream = clientSocket.GetStream();
                try
                {
                    // The number of bytes read is not used; the whole 64 KB buffer is decoded, so
                    // unused trailing bytes come through as '\0' characters.
                    clientStream.Read(bytes, 0, Math.Min(bytes.Length, clientSocket.ReceiveBufferSize));                                            
                    clientStream.Flush();			                

                    // The first two decoded characters are dropped before the rest is treated as
                    // JSON.
                    string message = Encoding.UTF8.GetString(bytes).Substring(2);
                    string messageToSend = message;
                    // Only the forwarded and logged copy has the '\0' padding removed; the copy in
                    // message still carries it into the deserializer.
                    messageToSend = messageToSend.Replace("\0", String.Empty);
                    LogToFile("Reception de m: " + messageToSend, coreLogPath);

                    NamedPipeClientStream pipeStream = null;
                    CorePayAtTableResponse transaction;

                    // A failed or empty parse yields a default CorePayAtTableResponse rather than
                    // null; null is still checked below because the deserializer itself can return
                    // null.
                    transaction = _download_serialized_json_data<CorePayAtTableResponse>(message, coreLogPath);
                                        

                    try
                    {
                        // Connects to the local pipe with a 5-second timeout; a timeout throws, is
                        // logged and rethrown, and the outer catch closes the client connection
                        // without replying.
                        pipeStream = new NamedPipeClientStream(".", "MiriRenAtTable", PipeDirection.InOut, PipeOptions.None);
                        pipeStream.Connect(5000);
                        // Message mode is only set on Windows NT, where IsMessageComplete can then
                        // be used to read a whole reply across several reads.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            pipeStream.ReadMode = PipeTransmissionMode.Message;
                                                
                        // When the request could not be parsed, or its action is not one of the
                        // three known ones, the cleaned original text is forwarded to the pipe as
                        // is.
                        if (transaction != null)
                        {
                            callAction = transaction.Action;
                            if (callAction == "getTables")
                            {                                
                                messageToSend = ConvertGetTablesCoreToLanvalia(transaction);
                            }
                            else if (callAction == "getTable")
                            {
                                messageToSend = ConvertGetChecksCoreToLanvalia(transaction);
                            }
                            else if (callAction == "applyPayment")
                            {                                
                                messageToSend = ConvertApplyPaymentCoreToLanvalia(transaction);
                            }
                        }

                        LogToFile("Envoi sur v: " + messageToSend, coreLogPath);

                        byte[] bytesSend = Encoding.UTF8.GetBytes(messageToSend);
                        int iNoBytes = bytesSend.Length;

                        // Envoi à Lanvalia de le la transaction format traditionnel
                        pipeStream.Write(bytesSend, 0, iNoBytes);

                        // Attente de la réponse de Lanvalia
                        var responseBytes = new System.IO.MemoryStream();
                        // On Windows NT this keeps reading 10,000-byte chunks until the pipe
                        // reports the message complete, re-decoding everything gathered so far
                        // each time; on other platforms a single read is taken as the whole reply.
                        do
                        {
                            byte[] buffer = new byte[10000];
                            int iBufferSize = buffer.Length;

                            int iRead = pipeStream.Read(buffer, 0, iBufferSize);
                            responseBytes.Write(buffer, 0, iRead);
                            messageToSend = Encoding.UTF8.GetString(responseBytes.ToArray()).TrimEnd('\0');
                            LogToFile("Reception de v: " + messageToSend, coreLogPath);

                        } while (Environment.OSVersion.Platform == PlatformID.Win32NT && pipeStream.IsMessageComplete == false);
                    }
                    catch (Exception exception)
                    {                        
                        LogToFile("***Erreur: " + exception.ToString(), coreLogPath);
                        // The pipe is closed before rethrowing so the outer handler only deals
                        // with the client stream; the finally block then finds it null and skips a
                        // second close.
                        if (pipeStream != null)
                        {
                            pipeStream.Close();
                            pipeStream = null;
                        }
                        throw;
                    }
                    finally
                    {
                        if(pipeStream != null)
                        {
                            pipeStream.Close();
                            pipeStream = null;
                        }
                    }
                    
                    // Replies to unknown actions are sent back to the till unconverted, as raw
                    // pipe text.
                    if (callAction == "getTables")
                    {                        
                        messageToSend = ConvertGetTablesLanvaliaToCore(transaction, messageToSend);
                    }
                    else if (callAction == "getTable")
                    {
                        messageToSend = ConvertGetChecksLanvaliaToCore(transaction, messageToSend);
                    }
                    else if (callAction == "applyPayment")
                    {                        
                        messageToSend = ConvertApplyPaymentLanvaliaToCore(transaction, messageToSend);
                    }

                    LogToFile("Envoi sur m: " + messageToSend, coreLogPath);
                    // The reply is UTF-8 encoded and its byte count, not its character count,
                    // feeds the length header.
                    noStartPacket = Encoding.UTF8.GetBytes(messageToSend);
                    // GetBytes gives the int in machine order, and reversing it on little-endian
                    // machines makes it big-endian, so index 3 is always the lowest byte; e.g. a
                    // 300-byte reply (0x0000012C) gives 0x2C at [3] and 0x01 at [2].
                    byte[] bytesNumberOfBytes = BitConverter.GetBytes(noStartPacket.Length);
                    if (BitConverter.IsLittleEndian)
                        Array.Reverse(bytesNumberOfBytes);

                    Console.WriteLine("byte array: " + BitConverter.ToString(bytesNumberOfBytes));

                    // Only the two lowest length bytes are passed to addByteToArray, the lowest
                    // one first, so only the lower 16 bits of the length are carried in the
                    // header.
                    noStartPacket = addByteToArray(noStartPacket, bytesNumberOfBytes[3]);
                    noStartPacket = addByteToArray(noStartPacket, bytesNumberOfBytes[2]);

                    clientStream.Write(noStartPacket, 0, noStartPacket.Length);
                    clientStream.Flush();
                }
                catch (Exception exception)
                {                    
                    // Any error, including one rethrown from the pipe section, ends the connection
                    // with no reply sent to the till.
                    LogToFile("***Erreur: " + exception.ToString(), coreLogPath);
                    clientStream.Close();
                    loop = false;
                }
                finally
                {
                    clientStream.Close();
                    loop = false;                    
                }                
            }
        }


        /****************** CONVERSION ******************/
        /*     Conversion du format COREPAyATTABLE      */ 
        /****************** CONVERSION ******************/
        private string ConvertGetTablesCoreToLanvalia(CorePayAtTableResponse transaction)
        {
            string output = "";
            string trk2 = "";
            string overflowTrack2 = "";
            // Reading Length requires a non-null ServerId; a null ServerId throws here, and
            // DoCommunication then logs the error and drops the connection.
            if (transaction.Data.Server.ServerId.Length > 3)
            {
                overflowTrack2 = trk2;
                trk2 = "0";
            }
            // The JSON is assembled by hand with PayAtTable.JsonString and JsonNumberOrString
            // formatting each value; the closing brace is added after the optional Track2 field.
            output = "{ \n\"Id\": " + PayAtTable.JsonString(transaction.RequestId) + ", \n\"TransactionType\": " + ((int)TransType.TransGetTable).ToString() + ", \n\"NoSerial\": " + PayAtTable.JsonString(transaction.TerminalId) + ", \n\"NoServer\": " + PayAtTable.JsonNumberOrString(transaction.Data.Server.ServerId) + "\n";
            if (overflowTrack2 != "")
            {
                output += ", \"Track2\": \"" + overflowTrack2 + "\"";
            }
            output += "}";

            return output;
        }

        private string ConvertGetChecksCoreToLanvalia(CorePayAtTableResponse transaction)
        {
            string output = "";
            string trk2 = "";
            string overflowTrack2 = "";
            if (transaction.Data.Server.ServerId.Length > 3)
            {
                overflowTrack2 = trk2;
                trk2 = "0";
            }
            // Uses the same TransactionType value as the get-tables request and differs from it
            // only by the added NoTable field taken from Data.TableId.
            output = "{ \n \"Id\": " + PayAtTable.JsonString(transaction.RequestId) + ", \n\"TransactionType\": " + ((int)TransType.TransGetTable).ToString() + ", \n\"NoSerial\": " + PayAtTable.JsonString(transaction.TerminalId) + ", \n\"NoServer\": " + PayAtTable.JsonNumberOrString(transaction.Data.Server.ServerId) + ", \n\"NoTable\": " + PayAtTable.JsonNumberOrString(transaction.Data.TableId) + "\n";
            if (overflowTrack2 != "")
            {
                output += ", \"Track2\": \"" + overflowTrack2 + "\"";
            }
            output += "}";

            return output;
        }

        /// <summary>
        /// Builds a table-paid message; Result, Tip, PrintReceipt and Message are always sent with
        /// the fixed values set below, and only amounts, identifiers and card brand come from the
        /// request.
        /// </summary>
        private string ConvertApplyPaymentCoreToLanvalia(CorePayAtTableResponse transaction)
        {
            string output = "";

            int amount = 0;
            int customerCardType = (int)CardPaidType.CARD_UNKNOWN;
            int tip = (int)TipType.IMPLICITE;
            int result = (int)TransResult.OK;
            int printReceipt = (int)PrintReceiptEnum.DO_NOT_PRINT;
            string message = "SUCCESS";
            string sCustomerCardType = "";
            string trk2 = "";
            string overflowTrack2 = "";

            // The brand comes from the card when one is present and otherwise from the tender
            // type, so a cash payment with no card resolves to the "CASH" code.
            if(transaction.Data.Payment.Card != null)
            {
                sCustomerCardType = transaction.Data.Payment.Card.CardType;
            }
            else
            {
                sCustomerCardType = transaction.Data.Payment.TenderType;
            }

            customerCardType = GetCustomerCardTypeFromCore(sCustomerCardType, coreLogPath);

            // The pipe side gets the amount without the tip plus the tip and the total separately,
            // e.g. PaidAmount 2500 and TipAmount 300 give Amount 2200, Amount2 300 and Total 2500.
            amount = transaction.Data.Payment.PaidAmount - transaction.Data.Payment.TipAmount;

            if (transaction.Data.Server.ServerId.Length > 3)
            {
                overflowTrack2 = trk2;
                trk2 = "0";
            }            
            // Unlike the two get converters, NoServer is formatted here with JsonString, and the
            // table and check numbers come from Data.Check rather than Data.TableId.
            output = "{ \n \"Id\": " + PayAtTable.JsonString(transaction.RequestId) + ", \n\"TransactionType\": " + ((int)TransType.TransTablePaid).ToString() + ", \n\"NoSerial\": " + PayAtTable.JsonString(transaction.TerminalId) + ", \n\"NoServer\": " + PayAtTable.JsonString(transaction.Data.Server.ServerId) + ", \n\"NoTable\": " + PayAtTable.JsonNumberOrString(transaction.Data.Check.TableId) + ", \n\"NoCheck\": " + PayAtTable.JsonNumberOrString(transaction.Data.Check.CheckId) + ", \n\"Amount\": " + amount + ", \n\"Amount2\": " + transaction.Data.Payment.TipAmount + ", \n\"Total\": " + transaction.Data.Payment.PaidAmount + ", \n\"CardBrand\": " + customerCardType + ", \n\"Result\": " + result + ", \n\"Tip\": " + tip + ", \n\"PrintReceipt\": " + printReceipt + ", \n\"Message\": \"" + message + "\" \n";
            if (overflowTrack2 != "")
            {
                output += ", \"Track2\": \"" + overflowTrack2 + "\"";
            }
            output += "}";

            return output;
        }


        /****************** CONVERSION ******************/
        /*        Conversion du format LANVALIA           */ 
        /****************** CONVERSION ******************/
        private string ConvertGetTablesLanvaliaToCore(CorePayAtTableResponse transaction, string message)
        {
            string output = "";
            string result = "";
            string resultText = "";

            string noTable = "";
            string oldNoTable = "";

            long amount;
            long masterAmount = 0;

            int iResult = 0;
            int errorCodePayAtTable = 0;

            LanvaliaCoreAnswer answer = _download_serialized_json_data<LanvaliaCoreAnswer>(message, coreLogPath);

            long lTransactionId = Convert.ToInt64(answer.Id);
            int iTransType = Convert.ToInt32(answer.TransactionType);
            string strNoSerial = answer.NoSerial;
            string strNoServer = Convert.ToString(answer.NoServer);
            result = Convert.ToString(answer.Result);
            string strTrack2 = Convert.ToString(answer.Track2);

            // The pipe result code is mapped to a CORE status and text, e.g. 1 becomes status
            // "200" with "OK"; Convert.ToInt32 throws on a non-numeric result, which ends the
            // connection without a reply.
            iResult = Convert.ToInt32(result);

            resultText = GetResultTextFromLanvalia(iResult, out errorCodePayAtTable);
            result = Convert.ToString(errorCodePayAtTable);

            // Checks are grouped by runs of the same NoTable in list order, so a table whose
            // checks are not adjacent appears more than once.
            if (answer.Checks != null && answer.Checks.Count > 0)
            {
                for (int i = 0; i < answer.Checks.Count; i++)
                {
                    noTable = "";
                    long noCheck = 0;

                    noTable = Convert.ToInt32(answer.Checks[i].NoTable).ToString();
                    string strTableName = answer.Checks[i].TableName;
                    noCheck = Convert.ToInt32(answer.Checks[i].NoCheck);
                    amount = Convert.ToInt32(answer.Checks[i].Amount);

                    // Checks with a zero or negative amount are skipped for totals, although
                    // noTable has already been updated from them.
                    if (amount > 0) 
                    {
                        // A table change flushes the previous group and starts a new one, e.g.
                        // checks (5, 1000), (5, 500), (7, 200) emit table 5 with 1500 here and
                        // leave table 7 holding 200 for the final flush.
                        if (noTable != oldNoTable && oldNoTable != "")
                        {
                            if (output != "")
                            {
                                output += ", \n";
                            }
                            // Total and remaining amounts are both set to the summed check amount,
                            // and the table name is built as "TABLE " plus its number.
                            output += "{ \n" + "\"tableId\": " + "\"" + oldNoTable + "\"" + ", \n" + "\"tableName\": " + "\"" + "TABLE " + oldNoTable + "\"" + ", \n" + "\"tableTotalAmount\": " + masterAmount + ", \n" + "\"tableRemainingAmount\": " + masterAmount + " \n" + "} \n";
                            masterAmount = amount;
                            oldNoTable = noTable;                            
                        }
                        else
                        {
                            masterAmount += amount;
                            oldNoTable = noTable;                            
                        }
                    }
                }

                // noTable is set by every check read, so this final flush runs whenever the list
                // was not empty and writes out the group held in oldNoTable and masterAmount.
                if (noTable != "")
                {
                    if (output != "")
                    {
                        output += ", \n";
                    }
                    output += "{ \n" + "\"tableId\": " + "\"" + oldNoTable + "\"" + ", \n" + "\"tableName\": " + "\"" + "TABLE " + oldNoTable + "\"" + ", \n" + "\"tableTotalAmount\": " + masterAmount + ", \n" + "\"tableRemainingAmount\": " + masterAmount + " \n" + "} \n";
                }
            }

            // The header returned below leaves the root object open after statusDesc; this tail
            // either adds the data object with the tables array and closes everything, or just
            // closes the root when no table was produced.
            if (output != "")
            {
                output += "] \n" + "} \n" + "} \n";
                output = ",\"data\": { \n" + "\"tables\": \n[ \n" + output;                
            }
            else if (output == "")
            {
                output = "}";
            }


            // The configCode is a fixed literal and the timestamp is taken when the reply is
            // built, not from the pipe answer.
            return "{ \n" + "\"terminalId\": " + PayAtTable.JsonString(transaction.TerminalId) + ", \n" + "\"merchantId\": " + PayAtTable.JsonString(transaction.MerchantId) + ", \n" + "\"configCode\": " + "\"" + "C000466EMV" + "\", \n" + "\"requestId\": " + PayAtTable.JsonString(transaction.RequestId) + ", \n" + "\"responseTimestamp\": " + "\"" + EftProcessTools.DateAndTimeGeneric("-") + "\", \n" + "\"status\": " + "\"" + result + "\", \n" + "\"statusDesc\": " + "\"" + resultText + "\" \n" + output;
        }

        /// <summary>
        /// Builds a single-table reply from the pipe's checks: a master check carrying the table
        /// total, followed by one entry per check with a positive amount.
        /// </summary>
        private string ConvertGetChecksLanvaliaToCore(CorePayAtTableResponse transaction, string message)
        {
            string output = "";
            string result = "";
            string resultText = "";

            string noTable = "";
            long noCheck = 0;

            long amount;
            long totalTab = 0;

            int iResult = 0;
            int errorCodePayAtTable = 0;
            
            LanvaliaCoreAnswer answer = _download_serialized_json_data<LanvaliaCoreAnswer>(message, coreLogPath);

            long lTransactionId = Convert.ToInt64(answer.Id);
            int iTransType = Convert.ToInt32(answer.TransactionType);
            string strNoSerial = answer.NoSerial;
            string strNoServer = Convert.ToString(answer.NoServer);
            result = Convert.ToString(answer.Result);
            string strTrack2 = Convert.ToString(answer.Track2);

            iResult = Convert.ToInt32(result);

            resultText = GetResultTextFromLanvalia(iResult, out errorCodePayAtTable);
            result = Convert.ToString(errorCodePayAtTable);

            // A first pass sums all positive amounts so the master check, written before the
            // individual checks, already carries the full total; e.g. checks (101, 1000), (102,
            // 0), (103, 500) give 1500.
            if (answer.Checks != null)
            {
                for (int i = 0; i < answer.Checks.Count; i++)
                {
                    amount = Convert.ToInt32(answer.Checks[i].Amount);
                    if (amount > 0)
                    {
                        totalTab += Convert.ToInt32(answer.Checks[i].Amount);
                    }
                }

                for (int i = 0; i < answer.Checks.Count; i++)
                {
                    noTable = "";
                    noCheck = 0;

                    noTable = Convert.ToInt32(answer.Checks[i].NoTable).ToString();
                    string strTableName = answer.Checks[i].TableName;
                    noCheck = Convert.ToInt32(answer.Checks[i].NoCheck);
                    amount = Convert.ToInt32(answer.Checks[i].Amount);

                    // Only positive checks are listed; with the example above the array holds 101
                    // and 103 while 102 is skipped.
                    if (amount > 0) 
                    {
                        if (output != "")
                        {
                            output += ",";
                        }

                        // The master check takes the number of the first positive check as its id
                        // and name.
                        if (output == "")
                        {
                            output += "\"masterCheck\": { \n" + "\"receipt\": {}, \n" + "\"checkId\": " + "\"" + noCheck + "\", \n" +  "\"checkName\": " + "\"" + noCheck + "\", \n" + "\"totalAmount\": " + totalTab + ", \n" +  "\"remainingAmount\": " + totalTab + " \n" + " }, \n";
                            output += "\"checks\": [ \n";
                        }
                        output += "{ \n" + "\"receipt\": {}, \n" + "\"checkId\": " + "\"" + noCheck + "\", \n" +  "\"checkName\": " + "\"" + noCheck + "\", \n" +  "\"totalAmount\": " + amount + ", \n" + "\"remainingAmount\": " + amount + " \n" + " } \n";                        
                    }
                }
            }

            if (output != "")
            {
                output += "], \n";                
                // tableId comes from the last check in the list, including a skipped one, and
                // total and remaining both equal the summed amount.
                output += "\"tableId\": " + "\"" + noTable + "\"" + ", \n" + "\"tableName\": " + "\"" + "TABLE " + noTable + "\"" + ", \n" + "\"tableTotalAmount\": " + totalTab + ", \n" + "\"tableRemainingAmount\": " + totalTab + ", \n" + "\"splitMethod\": 3 \n";                
                                                
                // Pas de paiement symbolique sur 1 check = 2 (Sort par check)
                // Paiement symbolique = 3 (sort par total)
                
                output += "} \n" + "} \n" + "} \n";
                // The prefix opens data and table, and the three closing braces added above close
                // table, data and the root object; with no positive check only the root is closed.
                output = ",\"data\": { \n" + "\"table\": \n" + "{ \n" + output;
            }
            else if (output == "")
            {
                output = "} \n";
            }           
            
            return "{ \n" + "\"terminalId\": " + PayAtTable.JsonString(transaction.TerminalId) + ", \n" + "\"merchantId\": " + PayAtTable.JsonString(transaction.MerchantId) + ", \n" + "\"configCode\": " + "\"" + "C000466EMV" + "\", \n" + "\"apiVersion\": " + "\"1.0\", \n" + "\"requestId\": " + PayAtTable.JsonString(transaction.RequestId) + ", \n" + "\"responseTimestamp\": " + "\"" + EftProcessTools.DateAndTimeGeneric("-") + "\", \n" + "\"status\": " + "\"" + result + "\", \n" + "\"statusDesc\": " + "\"" + resultText + "\" \n" + output;
        }

        /// <summary>
        /// Only the Result field of the pipe answer is used, so the payment reply carries status
        /// and description but no data section.
        /// </summary>
        private string ConvertApplyPaymentLanvaliaToCore(CorePayAtTableResponse transaction, string message)
        {
            int errorCode = 0;
            int errorCodePayAtTable = 0;


            string result = "";
            string resultText = "";

            LanvaliaCoreAnswer answer = _download_serialized_json_data<LanvaliaCoreAnswer>(message, coreLogPath);
            result = Convert.ToString(answer.Result);
            errorCode = Convert.ToInt32(result);

            resultText = GetResultTextFromLanvalia(errorCode, out errorCodePayAtTable);
            result = Convert.ToString(errorCodePayAtTable);
            

            return "{ \n" + "\"terminalId\": " + PayAtTable.JsonString(transaction.TerminalId) + ", \n" + "\"merchantId\": " + PayAtTable.JsonString(transaction.MerchantId) + ", \n" + "\"configCode\": " + "\"" + "C000466EMV" + "\", \n" + "\"apiVersion\": " + "\"1.0\", \n" + "\"requestId\": " + PayAtTable.JsonString(transaction.RequestId) + ", \n" + "\"responseTimestamp\": " + "\"" + EftProcessTools.DateAndTimeGeneric("-") + "\", \n" + "\"status\": " + "\"" + result + "\", \n" + "\"statusDesc\": " + "\"" + resultText + "\" \n" + "} \n";            
        }


        /********************** OUTILS **********************/
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {                        
            // Nulls are skipped and unknown JSON fields are ignored, so messages with extra or
            // missing fields still parse into partly filled objects.
            var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
            };

            // Empty input and parse errors both return a default-constructed T, so callers get an
            // object with unset fields rather than an exception; only the error message is logged,
            // not the stack trace.
            if (string.IsNullOrEmpty(json_data))
            {
                return new T();
            }
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json_data, jsonSettings);

            }
            catch (Exception ex)
            {                
                LogToFile("***Erreur: " + ex.Message, logPath);
                return new T();
            }
        }

        private int GetCustomerCardTypeFromCore(string customerCardType, string logPath)
        {
            int convertedType;
            try
            {
                // Matching is exact and case-sensitive; INTERAC and FLASH share one code, and any
                // other value, including null, falls to the default unknown type.
                switch (customerCardType)
                {
                    case "INTERAC":
                    case "FLASH":
                        convertedType = 3;
                        break;
                    case "VISA":
                        convertedType = 1;
                        break;
                    case "MASTERCARD":
                        convertedType = 2;
                        break;
                    case "AMEX":
                        convertedType = 4;
                        break;
                    case "DISCOVER":
                        convertedType = 10;
                        break;
                    case "CASH":
                        convertedType = 99;
                        break;
                    default:
                        convertedType = (int)CardPaidType.CARD_UNKNOWN;
                        break;
                }
            }
            catch (Exception exception)
            {
                LogToFile("***Erreur avec " + customerCardType + ": " + exception.ToString(), logPath);
                convertedType = (int)CardPaidType.CARD_UNKNOWN;
            }

            return convertedType;
        }

        private string GetResultTextFromLanvalia(int errorCodeLanvalia, out int errorCodePayAtTable)
        {
            string resultText = "";
            int resultErrorCodeCore = 0;

            // Any code not listed gets the same status as code 3, so an unexpected pipe result
            // reaches the till as status 615.
            switch (errorCodeLanvalia)
            {
                case 1: // Pas d'erreur 
                    resultText = "OK";
                    resultErrorCodeCore = 200;
                    break;
                case 2: // Erreur prmvelpay NoServer > 255 ou < 0
                    resultText = "INVALID SERVER";
                    resultErrorCodeCore = 604;
                    break;
                case 3: // Erreur stp=0
                    resultText = "NO OPEN TABLES";
                    resultErrorCodeCore = 615;
                    break;
                case 7:
                    resultText = "TABLE IN USE";
                    resultErrorCodeCore = 621;
                    break;
                default:
                    resultText = "NO OPEN TABLES";
                    resultErrorCodeCore = 615;
                    break;
				}
			// The CORE status code goes out through the out parameter, while the return value is
			// the status text.
			errorCodePayAtTable = resultErrorCodeCore;
			return resultText;
		}
	}
}
