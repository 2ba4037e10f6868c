/*
 * Drives a payment terminal over TCP with a text protocol of '^'-separated key/value pairs behind
 * a 5-character length prefix. OpenPort and SendTransactionIp each first spin until more than 3
 * seconds have passed since pipeValues.TransactionTime, and both reset that stamp on exit, which
 * spaces out consecutive calls. SendTransactionIp picks a command builder from the transaction
 * type, sends the command, and waits for the answer while skipping "00003ACK" keep-alives.
 * ManageAnswer then fills the shared mValues dictionary, and ReceiptToPrint turns its receipt and
 * report fields into JSON line lists for the response.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Sockets;
using System.Threading;


namespace ZenmeTec
{
    /// <summary>
    /// 13. Fermeture de batch
    /// 14. Rapport Sommaire
    /// 19. Etat de connexion
    /// 24. Remboursement previously paid
    /// 31. Suppression d'une transaction (Reversal)
    /// 
    /// 30. Ping with Log
    /// </summary>
    public class EftFirstDataCANProcess : EftProcessTools
    {
        /// <summary>
        /// Holds the fields of the last parsed answer, keyed by the enum value that
        /// NumericValueForFieldName gives for each field name. ManageAnswer adds or overwrites
        /// entries and nothing in this class removes them, so a key from an earlier answer on the
        /// same instance stays present when a later answer lacks it. SendTransactionIp and
        /// ReceiptToPrint then read from it.
        /// </summary>
        private Dictionary<SPSI_FirstData, string> mValues = new Dictionary<SPSI_FirstData, string>();
        /// <summary>
        /// Log file for the error paths of ManageAnswer, ReceiptToPrint and the lookup helpers,
        /// which receive no request. SendTransactionIp sets it from request.LogPath before building
        /// the command, and it stays empty until the first such call.
        /// </summary>
        private string activeLogPath = "";

        /// <summary>
        /// Checks that the terminal is reachable: after the pacing wait it connects to
        /// request.IpAddress and request.NoPort, writes one short message and closes. Result is 1
        /// on success and 0 when the connect or write throws. Only on success are the connection
        /// and serial settings copied into pipeValues for later calls.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool retour = false;
            string message = "";
            int localNoPort = 0;
            string IpAddress = "";

            TcpClient client = new TcpClient();

            DateTime X;
            X = pipeValues.TransactionTime;
            // Busy-waits, without sleeping, until more than 3 seconds separate now from the
            // TransactionTime stored by the previous call. If the last call stamped time t, the
            // loop exits just after t + 3 s; a stamp already older than 3 seconds lets it pass at
            // once.
            bool waitDelay = false;
            while (waitDelay == false)
            {
                waitDelay = (DateTime.Now - X).TotalSeconds > 3;
            }

            retour = true;
            // Language 0 gives English text and 1 gives French; any other value leaves the message
            // empty. The success text is set before the connect so that the catch below can
            // replace it.
            if (request.Language == 0)
            {
                message = "OPEN PORT OK";
            }
            else if (request.Language == 1)
            {
                message = "OUVERTURE DU PORT OK";
            }

            // NoPort must parse as an integer; this conversion sits outside the try below.
            localNoPort = System.Convert.ToInt32(request.NoPort);
            IpAddress = request.IpAddress;

            try
            {
                // Each call opens a fresh connection using the address and port from the request,
                // not from pipeValues.
                client.Connect(IpAddress, localNoPort);
                NetworkStream stream = client.GetStream();
                Byte[] encodedString = System.Text.Encoding.UTF8.GetBytes(IpAddress);
                encodedString[0] = 0x06;
                stream.Write(encodedString, 0, encodedString.Length);
                client.Close();
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                retour = false;
                if (request.Language == 0)
                {
                    message = "CANNOT OPEN PORT";
                }
                else if (request.Language == 1)
                {
                    message = "OUVERTURE DU PORT IMPOSSIBLE";
                }
            }

            // Result carries the success flag as 1 or 0. The request's identifying fields are
            // echoed back whatever the outcome.
            response.Result = System.Convert.ToInt32(retour);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            // Settings are copied only when the connect succeeded, so a failed open leaves the
            // previous pipeValues settings in place. Language is taken from OriginalLanguage
            // rather than Language.
            if (retour)
            {
                pipeValues.Acquirer = request.Acquirer;
                pipeValues.NoDevice = request.NoDevice;
                pipeValues.NoMerchant = request.NoMerchant;
                pipeValues.Timeout = request.Timeout;
                pipeValues.BaudRate = request.BaudRate;
                pipeValues.ByteSize = request.ByteSize;
                pipeValues.Parity = request.Parity;
                pipeValues.StopBits = request.StopBits;
                pipeValues.FlowControl = request.FlowControl;
                pipeValues.NoPort = request.NoPort;
                pipeValues.CommunicationType = request.CommunicationType;
                pipeValues.IpAddress = request.IpAddress;
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.PrintOnPOS = request.PrintOnPOS;
            }
            // Stamped on success and failure alike, so the next OpenPort or SendTransactionIp
            // waits 3 seconds from this point.
            pipeValues.TransactionTime = DateTime.Now;
            return retour;
        }

        /// <summary>
        /// Touches no socket, since each transaction opens and closes its own connection. It always
        /// reports success and uses the same language rule as OpenPort for its message.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            bool retour = false;
            string message = "";

            retour = true;
            if (request.Language == 0)
            {
                message = "CLOSE PORT OK";
            }
            else if (request.Language == 1)
            {
                message = "FERMETURE DU PORT OK";
            }

            response.Result = System.Convert.ToInt32(retour);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            return retour;
        }

        /// <summary>
        /// Drains whatever the socket already holds, 1024 bytes at a time, decoding each chunk as
        /// UTF-8 and appending it. It does not block for data: with nothing pending it returns an
        /// empty string, which SendTransactionIp treats as nothing received yet. On a read error it
        /// logs and returns the text gathered so far.
        /// </summary>
        private static string ReadData(NetworkStream network, string LogPath)
        {
            String data = String.Empty;
            Byte[] bytes = new Byte[1024];
            int i = 0;
            try
            {
                while (network.DataAvailable)
                {
                    i = network.Read(bytes, 0, bytes.Length);
                    data += string.Format("{0}", System.Text.Encoding.UTF8.GetString(bytes, 0, i));
                }
                return data;
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), LogPath);
                return data;
            }
        }

        /// <summary>
        /// True when the answer holds at least the number of bytes given by its 5-character
        /// length prefix, or when that prefix cannot be read.
        /// </summary>
        private static bool AnswerComplete(string answer)
        {
            int longueur;
            if (answer.Length < 5 || !int.TryParse(answer.Substring(0, 5), out longueur))
            {
                return true;
            }
            // The byte count, not the character count, is compared with the prefix. Example:
            // "00023" followed by 23 bytes gives 28 - 5 = 23 >= 23, so the answer is complete.
            // With only 20 bytes after the prefix, 20 < 23 and reading continues.
            return System.Text.Encoding.UTF8.GetByteCount(answer) - 5 >= longueur;
        }

        /// <summary>
        /// Runs one terminal operation end to end: pacing wait, command build, connect, send, wait
        /// for a complete answer, parse, then fill the response. It returns true only when a
        /// complete answer arrived and its response code, if present, is "00" or "10". When
        /// receipts are requested, some customer, report or log text must also have been produced.
        /// A timeout always ends in false.
        /// </summary>
        public bool SendTransactionIp(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool retour = false;
            string message = "";

            // Variables de SendTransaction
            uint localTimeout = 0;
            string refNo = "";
            int montant = 0;
            int localTotal = 0;
            int localTip = 0;
            string strCustomerReceipt = "";
            string strMerchantReceipt = "";
            string strReportSettlement = "";

            int localNoPort = 0;
            string IpAddress = "";

            string reponse = "";
            string transactionIndicator = "";
            bool duplicate = false;
            // Stays Unknown unless ReceiptToPrint runs and finds a matching DEBIT or CREDIT line.
            LanvaliaEftCardBrand cardType = LanvaliaEftCardBrand.Unknown;


            // Variables du Code Autogen
            DateTime X;
            // Both stamps are taken here, before the 3-second pacing wait, so that wait counts
            // against both the 12-second keep-alive window and the overall timeout.
            DateTime connexionDelay = DateTime.Now;
            DateTime timeoutDelay = DateTime.Now;
            List<byte> line = new List<byte>();
            Byte[] encodedString;
            bool timeout = false;
            bool FIN = false;
            bool ACK = false;
            bool idle = false;

            TcpClient client = new TcpClient();

            X = pipeValues.TransactionTime;
            bool waitDelay = false;
            while (waitDelay == false)
            {
                waitDelay = (DateTime.Now - X).TotalSeconds > 3;
            }

            // Paramètres de SendTransaction
            localTimeout = request.Timeout;
            // A request timeout of 0 means the default of 180000 ms, three minutes. The read loop
            // compares this value with the elapsed milliseconds.
            if (localTimeout == 0)
            {
                localTimeout = 180000;
            };

            // Code Autogen EFT_Send_Transaction
            reponse = "";
            // Set before the builders run so that the parsing and receipt helpers log to this
            // request's file.
            activeLogPath = request.LogPath;
            // Only the eight listed types produce a command. Any other type leaves reponse empty,
            // which makes retour false, so nothing is sent; a connection is still attempted and
            // then closed. Types 2 and 24 both use the refund builder.
            switch (request.TransactionType)
            {
                case 1: //'TRANSACTION TYPE PURCHASE
                    reponse = EFT_Purchase(request);                    
                    break;
                case 2:// 'TRANSACTION TYPE VOID
                    reponse = EFT_Refund(request);
                    break;                    
                case 13:
                    reponse = EFT_Close_Batch(request);
                    break;
                case 24:// 'TRANSACTION TYPE REFUND
                    reponse = EFT_Refund(request);                    
                    break;
                case 19:// 'TRANSACTION TYPE PING IDLE REQUEST
                    reponse = EFT_State(request);
                    break;
                case 30:// 'TRANSACTION TYPE PING WITH LOG
                    reponse = EFT_Ping_With_Log(request);
                    break;
                case 31:// 'TRANSACTION TYPE REVERSAL
                    reponse = EFT_Reversal(request);                    
                    break;
                case 14:// 'TRANSACTION TYPE SUMMARY REPORT
                    reponse = EFT_Summary_Report(request);                    
                    break;
        }

        // An empty command is the only failure signal from the switch, and retour here gates the
        // send below.
        if (reponse == "")
        {
            retour = false;
        }
        else
        {
            retour = true;
        }

            localNoPort = System.Convert.ToInt32(request.NoPort);
            IpAddress = request.IpAddress;

            // A refused or unreachable connect is logged and sets the "cannot open port" text.
            // retour false then skips the whole exchange, and the response is still filled at the
            // end.
            try
            {
                client.Connect(IpAddress, localNoPort);

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                retour = false;
                if (request.Language == 0)
                {
                    message = "CANNOT OPEN PORT";
                }
                else if (request.Language == 1)
                {
                    message = "OUVERTURE DU PORT IMPOSSIBLE";
                }
            }


            if (retour)
            {
            // From here on, retour means a complete answer was received, and only AnswerComplete
            // below raises it. A loop that ends by timeout therefore leaves it false.
            retour = false;

                EftProcessTools.LogToFile("Terminal <- " + reponse, request.LogPath);
                encodedString = System.Text.Encoding.UTF8.GetBytes(reponse);
                NetworkStream stream = client.GetStream();
                stream.Write(encodedString, 0, encodedString.Length);
                StreamReader sr = new StreamReader(stream);

                string txt = "";

                // Polls every 10 ms until a complete answer is collected or either limit passes:
                // 12 seconds without a keep-alive, or localTimeout ms in total. The limit is
                // checked before the read, so one last read still happens after it is hit. An
                // answer that completes in that read leaves ACK and timeout both true, and the
                // timeout branch further down then overrides the result.
                while (ACK == false && timeout == false)
                {
                    // Example with the default timeout: a terminal that sends a keep-alive every 5
                    // seconds keeps the 12-second window open, and the loop then stops at 180000
                    // ms. A terminal that goes silent ends the loop after 12 seconds.
                    timeout = (DateTime.Now - connexionDelay).TotalSeconds > 12 || (DateTime.Now - timeoutDelay).TotalMilliseconds > localTimeout;
                    if (timeout)
                    {
                        EftProcessTools.LogToFile("Timeout", request.LogPath);
                    }

                    // ReadData returns at once with whatever is buffered, possibly a partial
                    // block, so one answer may arrive over several passes of this loop.
                    String data2 = ReadData(stream, request.LogPath);
                    if (data2 != String.Empty)
                    {
                        // The appended read is not checked for keep-alive blocks. An "00003ACK"
                        // that arrives after the answer has started becomes part of txt and counts
                        // toward its length.
                        if (txt != "")
                        {
                            txt += data2;
                            data2 = "";
                            ACK = AnswerComplete(txt);
                            retour = ACK;
                        }
                        // Any buffered data of 8 characters or more is scanned. Each leading
                        // "00003ACK" block is a keep-alive: it is removed and the 12-second window
                        // restarts. The first block that is not an ACK starts the answer, together
                        // with everything after it in this read; later reads are appended until
                        // its length prefix is reached. Data shorter than 8 characters before the
                        // answer is dropped and not carried over to the next read.
                        while (data2.Length >= 8 && !ACK)
                        {
                            // Example: the read "00003ACK00003ACK00021transactiontype^sale^" loses
                            // its two 8-character blocks, and the remaining 26 characters become
                            // txt, which AnswerComplete accepts since 26 - 5 = 21.
                            if (data2.Substring(0, 8).Equals("00003ACK"))
                            {
                                //recu ACK
                                if (data2.Length == 8)
                                {
                                    data2 = "";
                                }
                                else
                                {
                                    data2 = data2.Substring(8);
                                }
                                connexionDelay = DateTime.Now;
                            }
                            else
                            {
                                //fin
                                txt += data2;
                                data2 = "";
                                ACK = AnswerComplete(txt);
                                retour = ACK;
                            }
                        }
                    }
                    // The 10 ms pause keeps the polling from spinning between reads.
                    Thread.Sleep(10);
                }
                // Handles a complete answer: it is logged and parsed into mValues, then the
                // result, amounts, message and receipts are derived from those fields.
                if (ACK && !idle)
                {
                    EftProcessTools.LogToFile("Terminal -> " + txt, request.LogPath);

                    encodedString[0] = 0x06;
                    stream.Write(encodedString, 0, encodedString.Length);
                    EftProcessTools.LogToFile("Terminal <- ACK", request.LogPath);

                    // ManageAnswer receives the whole text, prefix included, and starts scanning
                    // after the five prefix characters.
                    ManageAnswer(txt);

                    EftProcessTools.LogToFile("Answer managed", request.LogPath);
                    // Codes "00" and "10" keep the result; any other code turns it false. With no
                    // responsecode key, transactionIndicator stays empty and the result stays true
                    // unless the receipt step below clears it.
                    if (mValues.ContainsKey(SPSI_FirstData.responsecode))
                    {
                        transactionIndicator = mValues[SPSI_FirstData.responsecode];
                        if (transactionIndicator != "00" && transactionIndicator != "10")
                        {
                            retour = false;
                        }
                    }
                    // The approval code serves both as the initial message and as the transaction
                    // number returned in NoTransaction; without it both stay empty.
                    if (mValues.ContainsKey(SPSI_FirstData.approvalcode))
                    {
                        message = mValues[SPSI_FirstData.approvalcode];
                    }
                    if (mValues.ContainsKey(SPSI_FirstData.approvalcode))
                    {
                        refNo = mValues[SPSI_FirstData.approvalcode];
                    }
                    if (mValues.ContainsKey(SPSI_FirstData.totalamount))
                    {
                        localTotal = Convert.ToInt32(mValues[SPSI_FirstData.totalamount]);
                    }

                    // The terminal total may exceed the requested amount, and the excess is
                    // reported as tip. Example: Amount 1000 with totalamount 1150 gives montant
                    // 1000 and tip 150, while totalamount 800 gives montant 800 and tip 0. With no
                    // totalamount key, localTotal stays 0, so for a non-negative Amount both are
                    // 0.
                    if (localTotal > request.Amount)
                    {
                        montant = request.Amount;
                        localTip = localTotal - montant;
                    }
                    else
                    {
                        montant = localTotal;
                        localTip = 0;
                    }

                    // Receipts are built only when the POS prints them and the type is neither 19
                    // nor 31. Otherwise the message stays the approval code or empty, and the
                    // result is left as set above. duplicate is false on every call here.
                    if (request.TransactionType != 19 && request.TransactionType != 31 && request.PrintOnPOS == 1)
                    {
                        ReceiptToPrint(request.Language, request.NoCheck, duplicate, out strCustomerReceipt, out strMerchantReceipt, out strReportSettlement, out cardType);
                        EftProcessTools.LogToFile("Receipt formatted", request.LogPath);

                        // Merchant text alone does not count; a customer receipt or a report or
                        // log text must exist. The message then falls back in order: the approval
                        // code, then the success text if the result is still true, then the status
                        // text for the response code, then, if still empty, a "not completed"
                        // text.
                        if (strCustomerReceipt != "" || strReportSettlement != "")
                        {
                            response.PrintReceipt = 1;

                            if (message == "" & retour)
                            {
                                if (request.Language == 0)
                                {
                                    message = "SUCCESS";
                                }
                                else if (request.Language == 1)
                                {
                                    message = "SUCCÈS";
                                }
                            }

                            if (message == "" & retour == false)
                            {
                                // transactionIndicator may be empty here when the answer had no
                                // response code, and GetDescTransactionStatusFromIsoCode then
                                // gives its default text.
                                message = GetDescTransactionStatusFromIsoCode(request.Language, transactionIndicator);
                            }

                            if (message == "")
                            {
                                if (request.Language == 0)
                                {
                                    message = "TRANSACTION NOT COMPLETED";
                                }
                                else if (request.Language == 1)
                                {
                                    message = "TRANSACTION NON COMPLETÉE";
                                }
                            }
                        }
                        else
                        {
                            // Without printable text the result is forced false, even when the
                            // response code was "00" or "10". The status text is used only for a
                            // code other than those two, and an empty code counts as other.
                            // Otherwise the message reports that no records were found.
                            if (message == "")
                            {
                                if (transactionIndicator != "00" && transactionIndicator != "10")
                                {
                                    message = GetDescTransactionStatusFromIsoCode(request.Language, transactionIndicator);
                                }
                                if (message == "")
                                {
                                    if (request.Language == 0)
                                    {
                                        message = "NO RECORDS FOUND";
                                    }
                                    else if (request.Language == 1)
                                    {
                                        message = "AUCUN ENREGISTREMENT TROUVÉ";
                                    }
                                }
                            }                            
                            retour = false;
                        }
                    }



                }
                // Checked after the answer branch, so a timeout overrides any result and message
                // set there. It also flags response.Timeout for the caller.
                if (timeout)
                {
                    retour = false;
                    response.Timeout = true;

                    if (request.Language == 0)
                    {
                        message = "TIMEOUT";
                    }
                    else if (request.Language == 1)
                    {
                        message = "DÉLAI D'ATTENTE DÉPASSÉ";
                    }
                }
            }

            // Reached on every path, including when the connect failed.
            client.Close();
            // The response is filled from whatever the steps reached; when no answer was parsed,
            // the amounts stay 0 and the receipt strings stay empty. Tip is always set to 1, and
            // CardBrand is the enum value found on a receipt, or Unknown when none was built.
            response.Message = message;
            response.NoTransaction = refNo;
            response.Amount = montant;
            response.Amount2 = localTip;
            response.Tip = 1;
            response.Total = localTotal;
            response.CardBrand = System.Convert.ToInt32(cardType);
            response.Result = System.Convert.ToInt32(retour);
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            response.CustomerReceipt = strCustomerReceipt;
            response.MerchantReceipt = strMerchantReceipt;
            response.ReportDetail = strReportSettlement;
            // Restarts the 3-second pacing for the next call, whatever the outcome.
            pipeValues.TransactionTime = DateTime.Now;
            return retour;
        }

        /// <summary>
        /// Splits an answer of the form prefix + name^value^name^value^... into mValues. Scanning
        /// starts at index 5, past the length prefix, and each '^' or the last character closes a
        /// segment that begins just after the previous one. Segments alternate between field name
        /// and value. Example: "00021transactiontype^sale^" gives the name "transactiontype"
        /// (indices 5 to 19) and the value "sale" (21 to 24).
        /// </summary>
        public void ManageAnswer(string lecture)
        {
            int localDebut = 0;
            int localFin = 4;
            int tag = 0;
            string keyStr = "";
            string valueStr = "";

            try
            {
                for (int i = 5; i < lecture.Length; i++)
                {
                    // When the last character is not '^', the final segment stops one short of the
                    // end, so that character is not taken.
                    if (lecture[i] == '^' || i == lecture.Length - 1)
                    {
                        localDebut = localFin + 1;
                        localFin = i;
                        // Two adjacent '^' give an empty segment, where localFin equals
                        // localDebut. Read as a name, it leaves keyStr empty, so the next segment
                        // is read as a name instead of a value; read as a value, it stores an
                        // empty string.
                        if (localFin >= localDebut)
                        {
                            if (keyStr == "")
                            {
                                keyStr = lecture.Substring(localDebut, localFin - localDebut);
                                // Names that NumericValueForFieldName does not know map to 0, so
                                // their values all share the (SPSI_FirstData)0 entry, each
                                // overwriting the last.
                                tag = NumericValueForFieldName(keyStr);
                            }
                            else
                            {
                                valueStr = lecture.Substring(localDebut, localFin - localDebut);
                                // A field repeated in one answer, or left over from an earlier
                                // one, is overwritten, so the last value wins.
                                if (mValues.ContainsKey((SPSI_FirstData)tag))
                                {
                                    mValues[(SPSI_FirstData)tag] = valueStr;
                                }
                                else
                                {
                                    mValues.Add((SPSI_FirstData)tag, valueStr);
                                }
                                keyStr = "";
                                tag = 0;
                                valueStr = "";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends parsing early and keeps the fields already stored.
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
            }
        }

        /// <summary>
        /// Turns the receipt and report fields of mValues into JSON text of the form { "LineCount":
        /// n, "Lines": [...] }. The customer receipt goes to receiptCustomer and the merchant
        /// receipt to receiptMerchant. The settlement report, or else the summary report, goes to
        /// receiptSettlement, and a terminal log, when present, replaces it. Each section runs in
        /// its own try, so a failure in one keeps the others, and a missing field yields an empty
        /// string. cardType comes from the last matching DEBIT or CREDIT line in either receipt.
        /// </summary>
        private void ReceiptToPrint(int languageMerch, int noCheck, bool duplicate, out string receiptCustomer,
            out string receiptMerchant, out string receiptSettlement, out LanvaliaEftCardBrand cardType)

        {
            // Target width for report and log lines; overflow lines are padded to one more.
            const int widthLine = 39;

            int dupLines = 0;
            string recPrint = "";
            string toBePrint = "";
            string toBePrintMerchant = "";
            string strReportSettlement = "";
            string strV2Log = "";

            int nbrLineCustomer = 0;
            int nbrLineMerchant = 0;
            int nbrLineReportSettlement = 0;
            int nbrLineV2Log = 0;

            bool isOverflow = false;
            bool isUnderline = false;
            int cntTerminalReport = 0;
            LanvaliaEftCardBrand cardTypeLocal = LanvaliaEftCardBrand.Unknown;


            receiptCustomer = "";
            receiptMerchant = "";
            receiptSettlement = "";
            strV2Log = "";

            int indDebut = 0;
            int indEnd = 0;
            string ligne = "";

            try
            {
                if (mValues.ContainsKey(SPSI_FirstData.customerreceipt))
                {
                    recPrint = mValues[SPSI_FirstData.customerreceipt];

                    // A line ends at any of the character codes 23, 27, 26 or 34, at '\n', or at
                    // the last index. Each line starts one past the previous end, so the separator
                    // is dropped. Because indEnd starts at 0, the first line starts at index 1,
                    // and the character at the last index is excluded.
                    for (int inc = 0; inc < recPrint.Length; inc++)
                    {
                        if ((recPrint[inc] == Convert.ToChar(23)) || (recPrint[inc] == '\n') ||
                            (recPrint[inc] == Convert.ToChar(27)) || recPrint[inc] == Convert.ToChar(26) ||
                            recPrint[inc] == Convert.ToChar(34) || inc == recPrint.Length - 1)
                        {
                            indDebut = indEnd + 1;
                            indEnd = inc;
                            // Adjacent separators give indEnd equal to indDebut and so no line.
                            // This also keeps every extracted line at least one character long.
                            if (indEnd > indDebut)
                            {
                                ligne = recPrint.Substring(indDebut, indEnd - indDebut);
                                // The length test keeps Substring(0, 6) in range. The line's last
                                // character is cut and trailing spaces are trimmed before the
                                // lookup, so only text that then exactly matches a case of
                                // GetCustomerCardType, such as "CREDIT/VISA", sets the brand.
                                if (ligne.Length >= 6)
                                {
                                    if (ligne.Substring(0, 5) == "DEBIT" || ligne.Substring(0, 6) == "CREDIT")
                                    {
                                        cardTypeLocal = GetCustomerCardType(ligne.Substring(0, ligne.Length - 1).TrimEnd());
                                    }
                                }
                                // Customer lines go to the base-class AddLineToTicket as
                                // extracted, without the padding and width handling that the
                                // report and log sections apply.
                                AddLineToTicket(ref toBePrint, ref nbrLineCustomer, ref dupLines, ref ligne);
                                isOverflow = false;
                            }
                        }
                    }

                    // The accumulated text loses its final character before it is wrapped with the
                    // line count. A text of one character or less is returned as it stands.
                    if (toBePrint.Length > 1)
                    {
                        toBePrint = toBePrint.Substring(0, toBePrint.Length - 1);
                        toBePrint = "{ \"LineCount\": " + nbrLineCustomer.ToString() + ", \"Lines\": [" + toBePrint + "] }";
                    }
                    receiptCustomer = toBePrint;
                }
            }
            catch (Exception ex)
            {
                // On an error, the lines gathered so far are still wrapped and returned, so a
                // partial receipt can reach the POS.
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                if (toBePrint != "")
                {
                    toBePrint = toBePrint.Substring(0, toBePrint.Length - 1);
                    toBePrint = "{ \"LineCount\": " + nbrLineCustomer.ToString() + ", \"Lines\": [" + toBePrint + "] }";
                }

                receiptCustomer = toBePrint;
            }

            ////////////////////////////////////////////////////////////////////////////////////

            indDebut = 0;
            // The cursor and flags restart for the next field; cardTypeLocal and dupLines carry
            // over from the previous section.
            indEnd = 0;
            isOverflow = false;
            cntTerminalReport = 0;

            ////////////////////////////////////////////////////////////////////////////////////

            try
            {
                // Same splitting as the customer receipt; a brand line found here replaces the one
                // taken from the customer receipt.
                if (mValues.ContainsKey(SPSI_FirstData.merchantreceipt))
                {
                    recPrint = mValues[SPSI_FirstData.merchantreceipt];
                    for (int inc = 0; inc < recPrint.Length; inc++)
                    {
                        if ((recPrint[inc] == Convert.ToChar(23)) || (recPrint[inc] == '\n') ||
                            (recPrint[inc] == Convert.ToChar(27)) || recPrint[inc] == Convert.ToChar(26) ||
                            recPrint[inc] == Convert.ToChar(34) || inc == recPrint.Length - 1)
                        {
                            indDebut = indEnd + 1;
                            indEnd = inc;
                            if (indEnd > indDebut)
                            {
                                ligne = recPrint.Substring(indDebut, indEnd - indDebut);
                                if (ligne.Length >= 6)
                                {
                                    if (ligne.Substring(0, 5) == "DEBIT" || ligne.Substring(0, 6) == "CREDIT")
                                    {
                                        cardTypeLocal = GetCustomerCardType(ligne.Substring(0, ligne.Length - 1).TrimEnd());
                                    }
                                }

                                AddLineToTicket(ref toBePrintMerchant, ref nbrLineMerchant, ref dupLines, ref ligne);
                                isOverflow = false;
                            }
                        }
                    }

                    if (toBePrintMerchant.Length > 1)
                    {
                        toBePrintMerchant = toBePrintMerchant.Substring(0, toBePrintMerchant.Length - 1);
                        toBePrintMerchant = "{ \"LineCount\": " + nbrLineMerchant.ToString() + ", \"Lines\": [" + toBePrintMerchant + "] }";
                    }
                    receiptMerchant = toBePrintMerchant;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                if (toBePrintMerchant != "")
                {
                    toBePrintMerchant = toBePrintMerchant.Substring(0, toBePrintMerchant.Length - 1);
                    toBePrintMerchant = "{ \"LineCount\": " + nbrLineMerchant.ToString() + ", \"Lines\": [" + toBePrintMerchant + "] }";
                }

                receiptMerchant = toBePrintMerchant;
            }

            ////////////////////////////////////////////////////////////////////////////////////

            indDebut = 0;
            indEnd = 0;
            isOverflow = false;
            cntTerminalReport = 0;

            ////////////////////////////////////////////////////////////////////////////////////

            try
            {
                // When both report fields are present, the settlement report takes precedence.
                if (mValues.ContainsKey(SPSI_FirstData.settlementreport) ||
                    mValues.ContainsKey(SPSI_FirstData.summaryreport))
                {
                    if (mValues.ContainsKey(SPSI_FirstData.settlementreport))
                    {
                        recPrint = mValues[SPSI_FirstData.settlementreport];
                    }
                    else
                    {
                        recPrint = mValues[SPSI_FirstData.summaryreport];
                    }
                    for (int inc = 0; inc < recPrint.Length; inc++)
                    {
                        if ((recPrint[inc] == Convert.ToChar(23)) || (recPrint[inc] == '\n') ||
                            (recPrint[inc] == Convert.ToChar(27)) || recPrint[inc] == Convert.ToChar(26) ||
                            recPrint[inc] == Convert.ToChar(34) || inc == recPrint.Length - 1)
                        {
                            indDebut = indEnd + 1;
                            indEnd = inc;

                            // A separator of code 26 marks the line it closes as an overflow line,
                            // which is padded to 40 rather than 39 and passed with dupLines 3. The
                            // flag is cleared after each added line; when code 26 closes an empty
                            // segment, the flag stays set and applies to the next line.
                            if (recPrint[inc] == 26)
                            {
                                isOverflow = true;
                            }

                            if (indEnd > indDebut)
                            {
                                isUnderline = false;
                                ligne = recPrint.Substring(indDebut, indEnd - indDebut);
                                // Lines are underlined until the first line starting with '_' has
                                // been handled, that line included, since cntTerminalReport is
                                // raised only after isUnderline is chosen.
                                if (cntTerminalReport == 0)
                                {
                                    isUnderline = true;
                                }
                                else
                                {
                                    isUnderline = false;
                                }
                                // A line starting with '_' has its trailing spaces trimmed and 14
                                // underscores (42 - 28) appended.
                                if (ligne.Substring(0, 1) == "_")
                                {
                                    ligne = ligne.TrimEnd();
                                    ligne += new string('_', (42 - 28));
                                    cntTerminalReport += 1;
                                }

                                if (isOverflow == false)
                                {
                                    // For a non-underlined line, the last space is widened to fill
                                    // the line. If the line is shorter than 39 characters, that
                                    // space is replaced by TextWithSpaceAtTheEnd output for the
                                    // missing width, for example 9 for a 30-character line, which
                                    // pushes the text after it to the right. A line of 39 or more
                                    // is cut to 39, and a line with no space is left as is.
                                    if (isUnderline == false)
                                    {
                                        for (int CharPos = ligne.Length - 1; CharPos >= 0; CharPos--)
                                        {
                                            if (ligne.Substring(CharPos, 1) == " ")
                                            {
                                                if (ligne.Length < widthLine)
                                                {
                                                    ligne = ligne.Substring(0, CharPos) +
                                                            EftProcessTools.TextWithSpaceAtTheEnd("",
                                                                widthLine - ligne.Length) + ligne.Substring(CharPos + 1);
                                                    break;
                                                }
                                                else
                                                {
                                                    ligne = ligne.Substring(0, widthLine);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    // Ordinary lines reset dupLines to 0 and are then passed to
                                    // TextWithSpaceAtTheEnd with width 39 and the underline flag.
                                    dupLines = 0;
                                    ligne = EftProcessTools.TextWithSpaceAtTheEnd(ligne, widthLine, isUnderline);
                                }
                                else
                                {
                                    dupLines = 3;
                                    ligne = EftProcessTools.TextWithSpaceAtTheEnd(ligne, widthLine + 1, isUnderline);
                                }

                                AddLineToTicket(ref strReportSettlement, ref nbrLineReportSettlement, ref dupLines,
                                    ref ligne);
                                isOverflow = false;
                            }
                        }
                    }

                    // Unlike the receipts, no length check precedes this trim. When no line was
                    // added, Substring gets a length of -1 and throws, and the catch below returns
                    // the empty text.
                    strReportSettlement = strReportSettlement.Substring(0, strReportSettlement.Length - 1);
                    strReportSettlement = "{ \"LineCount\": " + nbrLineReportSettlement.ToString() + ", \"Lines\": [" +
                                          strReportSettlement + "] }";
                    receiptSettlement = strReportSettlement;
                }
            }
            catch (Exception ex)
            {
                // As with the receipts, a partially built report is still wrapped and returned.
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                if (strReportSettlement != "")
                {
                    strReportSettlement = strReportSettlement.Substring(0, strReportSettlement.Length - 1);
                    strReportSettlement = "{ \"LineCount\": " + nbrLineMerchant.ToString() + ", \"Lines\": [" +
                                          strReportSettlement + "] }";
                }

                receiptSettlement = strReportSettlement;
            }
         
            ////////////////////////////////////////////////////////////////////////////////////

            indDebut = 0;
            indEnd = 0;
            isOverflow = false;
            cntTerminalReport = 0;

            ////////////////////////////////////////////////////////////////////////////////////

            try
            {
                // The terminal log, which the ping-with-log command requests, goes through the
                // report formatting. It is written to receiptSettlement last, so it replaces any
                // settlement or summary text.
                if (mValues.ContainsKey(SPSI_FirstData.terminallog))
                {
                    recPrint = mValues[SPSI_FirstData.terminallog];
                    for (int inc = 0; inc < recPrint.Length; inc++)
                    {
                        if ((recPrint[inc] == Convert.ToChar(23)) || (recPrint[inc] == '\n') ||
                            (recPrint[inc] == Convert.ToChar(27)) || recPrint[inc] == Convert.ToChar(26) ||
                            recPrint[inc] == Convert.ToChar(34) || inc == recPrint.Length - 1)
                        {
                            indDebut = indEnd + 1;
                            indEnd = inc;

                            if (recPrint[inc] == 26)
                            {
                                isOverflow = true;
                            }

                            if (indEnd > indDebut)
                            {
                                // Only in the log section, a first line that would start at index
                                // 1 is moved back to index 0, which keeps the text's first
                                // character.
                                if (indDebut == 1)
                                {
                                    indDebut = 0;
                                }
                                // isUnderline is never raised in this section, so every
                                // non-overflow log line goes through the space-widening step.
                                isUnderline = false;
                                ligne = recPrint.Substring(indDebut, indEnd - indDebut);                                
                                if (ligne.Substring(0, 1) == "_")
                                {
                                    ligne = ligne.TrimEnd();
                                    ligne += new string('_', (42 - 28));
                                    cntTerminalReport += 1;
                                }

                                if (isOverflow == false)
                                {
                                    if (isUnderline == false)
                                    {
                                        for (int CharPos = ligne.Length - 1; CharPos >= 0; CharPos--)
                                        {
                                            if (ligne.Substring(CharPos, 1) == " ")
                                            {
                                                if (ligne.Length < widthLine)
                                                {
                                                    ligne = ligne.Substring(0, CharPos) +
                                                            EftProcessTools.TextWithSpaceAtTheEnd("",
                                                                widthLine - ligne.Length) + ligne.Substring(CharPos + 1);
                                                    break;
                                                }
                                                else
                                                {
                                                    ligne = ligne.Substring(0, widthLine);
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    dupLines = 0;
                                    ligne = EftProcessTools.TextWithSpaceAtTheEnd(ligne, widthLine, isUnderline);
                                }
                                else
                                {
                                    dupLines = 3;
                                    ligne = EftProcessTools.TextWithSpaceAtTheEnd(ligne, widthLine + 1, isUnderline);
                                }

                                AddLineToTicket(ref strV2Log, ref nbrLineV2Log, ref dupLines,
                                    ref ligne);
                                isOverflow = false;
                            }
                        }
                    }

                    // Here the empty case is checked, so a log field that yields no lines sets
                    // receiptSettlement to an empty string.
                    if (strV2Log != "")
                    {
                        strV2Log = strV2Log.Substring(0, strV2Log.Length - 1);
                        strV2Log = "{ \"LineCount\": " + nbrLineV2Log.ToString() + ", \"Lines\": [" +
                                              strV2Log + "] }";
                    }
                    receiptSettlement = strV2Log;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                if (strV2Log != "")
                {
                    strV2Log = strV2Log.Substring(0, strV2Log.Length - 1);
                    strV2Log = "{ \"LineCount\": " + nbrLineMerchant.ToString() + ", \"Lines\": [" +
                               strV2Log + "] }";
                }

                receiptSettlement = strV2Log;
            }

            ////////////////////////////////////////////////////////////////////////////////////

            cardType = cardTypeLocal;
        }

        /// <summary>
        /// Turns a response code into display text. Language 0 gives English and 1 gives French;
        /// any other language gives the English not-approved text whatever the code. Codes not
        /// listed, including an empty one, give "TRANSACTION NOT APPROVED" in English and
        /// "OPERATION REFUSEE" in French. "00" and "10" are the same two approval codes that
        /// SendTransactionIp accepts.
        /// </summary>
        private string GetDescTransactionStatusFromIsoCode(int language, string transactionStatus)
        {
            string status = "";

            try
            {
                switch (language)
                {
                    case 0:
                        switch (transactionStatus)
                        {
                            case "00":
                            case "10":
                                status = "TRANSACTION APPROVED";
                                break;
                            case "01":
                            case "02":
                                status = "REFERRED TO CARD ISSUER";
                                break;
                            case "12":
                                status = "INVALID MESSAGE TYPE";
                                break;
                            case "13":
                                status = "INVALID AMOUNT";
                                break;
                            case "14":
                                status = "INVALID CARD NUMBER";
                                break;
                            case "19":
                                status = "MISCELLANEOUS DATA ERROR";
                                break;
                            case "25":
                            case "89":
                                status = "INVALID TERMINAL ID";
                                break;
                            case "30":
                                status = "MISCELLANEOUS FORMAT ERROR";
                                break;
                            case "51":
                            case "57":
                                status = "DECLINED";
                                break;
                            case "54":
                                status = "EXPIRED CARD";
                                break;
                            case "55":
                                status = "INCORRECT PIN";
                                break;
                            case "58":
                                status = "INVALID TRANSACTION";
                                break;
                            case "76":
                                status = "INVALID PRODUCT CODE";
                                break;
                            case "77":
                            case "95":
                                status = "RECONCILE ERROR";
                                break;
                            case "91":
                                status = "TIME-OUT";
                                break;
                            case "93":
                                status = "INITIALIZATION REQUIRED";
                                break;
                            case "94":
                                status = "DUPLICATE TRANSMISSION";
                                break;
                            case "96":
                                status = "MISCELLANEOUS PROCESSING ERROR";
                                break;
                            case "97":
                                status = "NO TRANSACTION TO RELOAD";
                                break;
                            case "555":
                                status = "TRANSACTION CANCELLED";
                                break;
                            case "ME":
                                status = "MAC FAILURE";
                                break;
                            default:
                                status = "TRANSACTION NOT APPROVED";
                                break;
                        }
                        break;
                    case 1:
                        switch (transactionStatus)
                        {
                            case "00":
                            case "10":
                                status = "OPERATION APPROUVEE";
                                break;
                            case "01":
                            case "02":
                                status = "REFERE A L'EMETTEUR DE LA CARTE";
                                break;
                            case "12":
                                status = "MESSAGE INVALIDE";
                                break;
                            case "13":
                                status = "MONTANT INVALIDE";
                                break;
                            case "14":
                                status = "NUMERO DE CARTE INVALIDE";
                                break;
                            case "19":
                                status = "ERREUR DE DONNEES";
                                break;
                            case "25":
                            case "89":
                                status = "NUMERO DE TERMINAL INVALIDE";
                                break;
                            case "30":
                                status = "ERREUR DE FORMAT";
                                break;
                            case "51":
                            case "57":
                                status = "OPERATION REFUSEE";
                                break;
                            case "54":
                                status = "CARTE EXPIREE";
                                break;
                            case "55":
                                status = "NIP INCORRECT";
                                break;
                            case "58":
                                status = "OPERATION INVALIDE";
                                break;
                            case "76":
                                status = "CODE DE PRODUIT INVALIDE";
                                break;
                            case "77":
                            case "95":
                                status = "ERREUR DE RECONCILIATION";
                                break;
                            case "91":
                                status = "DELAI DEPASSE";
                                break;
                            case "93":
                                status = "INITIALISATION REQUISE";
                                break;
                            case "94":
                                status = "TRANSMISSION DUPLIQUEE";
                                break;
                            case "96":
                                status = "ERREUR DE TRAITEMENT";
                                break;
                            case "97":
                                status = "AUCUNE TRANSACTION A RECHARGER";
                                break;
                            case "555":
                                status = "OPERATION ANNULEE";
                                break;
                            case "ME":
                                status = "ECHEC MAC";
                                break;
                            default:
                                status = "OPERATION REFUSEE";
                                break;
                        }
                        break;

                    default:
                        status = "TRANSACTION NOT APPROVED";
                        break;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + transactionStatus + ": " + ex.ToString(), activeLogPath);
                status = "TRANSACTION NOT APPROVED";
            }

            return status;
        }

        /// <summary>
        /// Maps the exact text of a receipt's card line to a brand. The four DEBIT forms all give
        /// Debit, and anything else, including a different spelling or letter case, gives Unknown.
        /// </summary>
        private LanvaliaEftCardBrand GetCustomerCardType(string customerCardType)
        {
            LanvaliaEftCardBrand eftCardBrand;

            try
            {
                switch (customerCardType)
                {
                    case "DEBIT":
                    case "DEBIT/CHQ":
                    case "DEBIT/EPG":
                    case "DEBIT/SAV":
                        eftCardBrand = LanvaliaEftCardBrand.Debit;
                        break;
                    case "CREDIT/VISA":
                        eftCardBrand = LanvaliaEftCardBrand.Visa;
                        break;
                    case "CREDIT/MASTERCARD":
                        eftCardBrand = LanvaliaEftCardBrand.Mastercard;
                        break;
                    case "CREDIT/AMEX":
                        eftCardBrand = LanvaliaEftCardBrand.Amex;
                        break;
                    case "CREDIT/DINERS":
                        eftCardBrand = LanvaliaEftCardBrand.Diners;
                        break;
                    case "CREDIT/DSCVR":
                        eftCardBrand = LanvaliaEftCardBrand.Discover;
                        break;
                    case "CREDIT/JCB":
                        eftCardBrand = LanvaliaEftCardBrand.Jcb;
                        break;
                    default:
                        eftCardBrand = LanvaliaEftCardBrand.Unknown;
                        break;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + customerCardType + ": " + ex.ToString(), activeLogPath);
                eftCardBrand = LanvaliaEftCardBrand.Unknown;
            }
            return eftCardBrand;
        }


        /// <summary>
        /// Translates an answer's field name into the SPSI_FirstData value used as the mValues key.
        /// Matching is exact and case-sensitive, and unknown names give 0, which ManageAnswer still
        /// stores under the enum value 0.
        /// </summary>
        private int NumericValueForFieldName(string fieldName)
        {
            int tag = 0;
            try
            {
                switch (fieldName)
                {
                    case "transactiontype":
                        tag = (int)SPSI_FirstData.transactiontype;
                        break;
                    case "baseamount":
                        tag = (int)SPSI_FirstData.baseamount;
                        break;
                    case "invoicenumber":
                        tag = (int)SPSI_FirstData.invoicenumber;
                        break;
                    case "clerkid":
                        tag = (int)SPSI_FirstData.clerkid;
                        break;
                    case "merchantid":
                        tag = (int)SPSI_FirstData.merchantid;
                        break;
                    case "taxamount":
                        tag = (int)SPSI_FirstData.taxamount;
                        break;
                    case "tipamount":
                        tag = (int)SPSI_FirstData.tipamount;
                        break;
                    case "transactiondate":
                        tag = (int)SPSI_FirstData.transactiondate;
                        break;
                    case "transactiontime":
                        tag = (int)SPSI_FirstData.transactiontime;
                        break;
                    case "terminallog":
                        tag = (int)SPSI_FirstData.terminallog;
                        break;
                    case "totalamount":
                        tag = (int)SPSI_FirstData.totalamount;
                        break;
                    case "responsecode":
                        tag = (int)SPSI_FirstData.responsecode;
                        break;
                    case "cardaccount":
                        tag = (int)SPSI_FirstData.cardaccount;
                        break;
                    case "cardissuercode":
                        tag = (int)SPSI_FirstData.cardissuercode;
                        break;
                    case "approvalcode":
                        tag = (int)SPSI_FirstData.approvalcode;
                        break;
                    case "customerreceipt":
                        tag = (int)SPSI_FirstData.customerreceipt;
                        break;
                    case "merchantreceipt":
                        tag = (int)SPSI_FirstData.merchantreceipt;
                        break;
                    case "terminalid":
                        tag = (int)SPSI_FirstData.terminalid;
                        break;
                    case "terminalserialnumber":
                        tag = (int)SPSI_FirstData.terminalserialnumber;
                        break;
                    case "settlementreport":
                        tag = (int)SPSI_FirstData.settlementreport;
                        break;
                    case "summaryreport":
                        tag = (int)SPSI_FirstData.summaryreport;
                        break;

                    default:
                        tag = 0;
                        break;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + fieldName + ": " + ex.ToString(), activeLogPath);
                tag = 0;
            }

            return tag;
        }

        #region "COMMANDS"


        /// <summary>
        /// Builds the purchase command from alternating names and values, each followed by
        /// character 94, the '^' that ManageAnswer splits on, so the text ends with '^'. The amount
        /// is written as the plain integer request.Amount. ConcateneLongueurChaine is called with
        /// 5, the width of the length prefix that AnswerComplete reads and ManageAnswer skips on
        /// answers.
        /// </summary>
        private string EFT_Purchase(IVelbeTecRequest request)
        {
            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString()
                               + "sale" + Convert.ToChar(94).ToString()
                               + "baseamount" + Convert.ToChar(94).ToString()
                               + request.Amount.ToString() + Convert.ToChar(94).ToString()
                               + "invoicenumber" + Convert.ToChar(94).ToString()
                               + request.NoCheck.ToString() + Convert.ToChar(94).ToString()
                               + "clerkid" + Convert.ToChar(94).ToString()
                               + request.NoEmployee.ToString() + Convert.ToChar(94).ToString()
                               + "merchantid" + Convert.ToChar(94).ToString()
                               + request.NoMerchant + Convert.ToChar(94).ToString();

            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }

        /// <summary>
        /// Carries the same fields as the purchase, with transactiontype "refund";
        /// SendTransactionIp uses it for types 2 and 24 alike.
        /// </summary>
        private string EFT_Refund(IVelbeTecRequest request)
        {
            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString()
                               + "refund" + Convert.ToChar(94).ToString()
                               + "baseamount" + Convert.ToChar(94).ToString()
                               + request.Amount.ToString() + Convert.ToChar(94).ToString()
                               + "invoicenumber" + Convert.ToChar(94).ToString()
                               + request.NoCheck.ToString() + Convert.ToChar(94).ToString()
                               + "clerkid" + Convert.ToChar(94).ToString()
                               + request.NoEmployee.ToString() + Convert.ToChar(94).ToString()
                               + "merchantid" + Convert.ToChar(94).ToString()
                               + request.NoMerchant + Convert.ToChar(94).ToString();

            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }

        /// <summary>
        /// The void command names the invoice to cancel through NoCheckToReverse and carries no
        /// amount or clerk. SendTransactionIp skips receipts for this type.
        /// </summary>
        private string EFT_Reversal(IVelbeTecRequest request)
        {
            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString()
                               + "void" + Convert.ToChar(94).ToString()
                               + "invoicenumber" + Convert.ToChar(94).ToString()
                               + request.NoCheckToReverse.ToString() + Convert.ToChar(94).ToString()
                               + "merchantid" + Convert.ToChar(94).ToString()
                               + request.NoMerchant + Convert.ToChar(94).ToString();
            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }


        /// <summary>
        /// The settlement command sends only the clerk and merchant. ReceiptToPrint formats a
        /// settlementreport field of its answer as the report text.
        /// </summary>
        private string EFT_Close_Batch(IVelbeTecRequest request)
        {
            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString()
                               + "settlement" + Convert.ToChar(94).ToString()
                               + "clerkid" + Convert.ToChar(94).ToString()
                               + request.NoEmployee.ToString() + Convert.ToChar(94).ToString()
                               + "merchantid" + Convert.ToChar(94).ToString()
                               + request.NoMerchant + Convert.ToChar(94).ToString();
            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }

        /// <summary>
        /// The plain ping carries only the merchant id. Type 19 skips receipts, so its result
        /// depends only on receiving an answer and on its response code.
        /// </summary>
        private string EFT_State(IVelbeTecRequest request)
        {

            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString() + "ping" + Convert.ToChar(94).ToString()
               + "merchantid" + Convert.ToChar(94).ToString() + request.NoMerchant + Convert.ToChar(94).ToString();
            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }
        /// <summary>
        /// Matches the settlement command except for its transactiontype value "summary"; a
        /// summaryreport field in the answer is used only when no settlementreport is present.
        /// </summary>
        private string EFT_Summary_Report(IVelbeTecRequest request)
        {
            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString() + "summary" + Convert.ToChar(94).ToString()
                + "clerkid" + Convert.ToChar(94).ToString() + request.NoEmployee.ToString() + Convert.ToChar(94).ToString()
                + "merchantid" + Convert.ToChar(94).ToString() + request.NoMerchant + Convert.ToChar(94).ToString();
            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }

        /// <summary>
        /// Same as the plain ping plus a terminallog field set to 1. A terminallog field in the
        /// answer is formatted by ReceiptToPrint and replaces any report text.
        /// </summary>
        private string EFT_Ping_With_Log(IVelbeTecRequest request)
        {
            string retour;
            retour = "transactiontype" + Convert.ToChar(94).ToString()
                + "ping" + Convert.ToChar(94).ToString()
                + "merchantid" + Convert.ToChar(94).ToString() + request.NoMerchant + Convert.ToChar(94).ToString()
                + "terminallog" + Convert.ToChar(94).ToString() +"1" + Convert.ToChar(94).ToString();
            retour = ConcateneLongueurChaine(retour, 5);
            return retour;
        }




        #endregion
    }
}
