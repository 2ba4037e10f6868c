/*
 * Runs one card-terminal exchange per call: a request message is built from an IVelbeTecRequest,
 * sent to the terminal, the terminal's reply is collected, and the parsed fields are copied into
 * an IVelbeTecResponse. SendTransactionIp does the whole round trip over TCP. It chooses the
 * message by transaction type, writes it, sends "990" once the first reply bytes arrive, and then
 * reads the rest. After ManageAnswer it reads the parsed fields from mValues and derives the
 * result flag, the message, the amounts and the formatted receipts. The private helpers serve a
 * second path: building the message for more transaction types, opening either a TCP client or the
 * request's serial port, relaying framed terminal messages to a configured host over TLS and back,
 * and querying the terminal for its mode. Shared state lives on the instance, chiefly mValues and
 * activeLogPath. SendTransactionIp sets activeLogPath, and GetTerminalModeP400Pospad logs its
 * first line through it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO.Ports;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenmeTec;

namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
        /// <summary>
        /// Returns true only if a message was built, the connection opened, and the reply's
        /// TRANSACTION_STATUS (when present) is "00" or "01". A timeout, an empty formatted receipt
        /// when PrintOnPOS is 1, or an unreachable terminal makes it false. The same value goes to
        /// response.Result as 1 or 0.
        /// </summary>
        public bool SendTransactionIp(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            bool result = false;
            string leMessage = "";
            uint leTimeout = 0;
            string leNoTransaction = "";
            int amount = 0;
            int amount2 = 0;
            int surcharge = 0;
            int total = 0;
            int tip = 0;
            int amountTotal2 = 0;
            int tip1 = 0;
            // Receives the card brand from GetTypeFromCustomerCard and is copied to
            // response.CardBrand.
            int jours = 0;
            string leRecuPullClient = "";
            string leReceipt = "";
            string Mydatas = "";
            string reportDetail = "";
            bool printHost = false;
            // Start of the 15-second window. It is reset each time a 0x11 byte arrives, so the
            // window restarts on that byte.
            DateTime debutTransaction = DateTime.Now;
            // Never reset, so it measures the whole wait against leTimeout.
            DateTime debutDelai = DateTime.Now;
            // Collects the terminal's reply bytes, which are later handed to ManageAnswer or
            // CloseBatchToPrint.
            List<byte> enrBytes = new List<byte>();
            bool stop = false;
            bool isDataTooLong = false;
            bool FinRecue = false;
            bool data_receipt = false;
            // Created before the port is known and closed at the end on every path that returns
            // normally, including a failed connect.
            TcpClient client = new TcpClient();
            int port;
            string ip;
            string receipt;

            leTimeout = request.Timeout;
            // A Timeout of 0 means the 180000 ms default, i.e. three minutes. The 15-second check
            // in the loop can end the wait first.
            if (leTimeout == 0)
            {
                leTimeout = 180000;
            }

            receipt = "";
            // Stored on the instance so that helpers logging through activeLogPath, such as the
            // ReadData call below, write to this request's log.
            activeLogPath = request.LogPath;

            // Maps the numeric type to its builder. Type 4 also sets printHost, which is passed to
            // ReceiptToPrint. Any other type gives an empty message, so result stays false and
            // nothing is sent.
            switch (request.TransactionType)
            {
                case 1: //Purchase
                    receipt = EFT_Purchase(request);
                    break;
                case 2: //Refund
                    receipt = EFT_Refund(request);
                    break;
                case 13: //Close Batch
                    receipt = EFT_Close_Batch(request);
                    break;
                case 24: //Purchase Correction
                    receipt = EFT_Purchase_Correction(request);
                    break;
                case 29: //Refund Correction
                    receipt = EFT_Refund_Correction(request);
                    break;
                case 4: //Reprint
                    receipt = EFT_Reprint_Receipt(request);
                    printHost = true;
                    break;
                case 19: // Rapport
                    receipt = EFT_State(request);
                    break;
                default:
                    receipt = "";
                    break;
            }

            // At this point result only records whether a message was built; it is recomputed
            // after the reply is read.
            if (receipt == "")
            {
                result = false;
            }
            else
            {
                result = true;
            }

            // This conversion runs outside any try block, so a NoPort that is not a number throws
            // out of the method before a connection is attempted.
            port = Convert.ToInt32(request.NoPort);
            ip = request.IpAddress;

            // Connect to server
            try
            {
                // On failure result becomes false, so nothing is sent. The message is set only for
                // Language 0 or 1; other values leave it empty.
                client.Connect(ip, port);
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                result = false;
                if (request.Language == 0)
                {
                    leMessage = "CANNOT OPEN PORT";
                }
                else if (request.Language == 1)
                {
                    leMessage = "OUVERTURE DU PORT IMPOSSIBLE";
                }
            }

            if (result)
            {
                // Reset so that only the reply handling below can turn the result back to true.
                result = false;

                LogToFile("Terminal <- " + receipt, request.LogPath);
                // The message goes out as UTF-8 in a single write on the client's stream.
                byte[] bytesToSend = System.Text.Encoding.UTF8.GetBytes(receipt);
                NetworkStream stream = client.GetStream();
                stream.Write(bytesToSend, 0, bytesToSend.Length);

                StreamReader sr;
                string dataReceipt = "";
                bool dataOK = false;
                // Polls every 10 ms until the full reply is read or a time limit is reached.
                while (!FinRecue && !stop)
                {
                    // Example with Timeout 0: if nothing arrives, the 15-second test fires long
                    // before 180000 ms. The body still runs once more in the pass where stop
                    // became true.
                    stop = (DateTime.Now - debutTransaction).TotalSeconds > 15 || (DateTime.Now - debutDelai).TotalMilliseconds > leTimeout;
                    if (stop)
                    {
                        LogToFile("Timeout", request.LogPath);
                    }
                    // Every type except Close Batch (13) reads in two phases. First it reads until
                    // some bytes have come and then sends "990". Then it reads the remainder to
                    // the end of the stream.
                    if (request.TransactionType != 13)
                    {
                        if (!dataOK)
                        {
                            try
                            {
                                // Each chunk is appended to enrBytes up to the first 0x11. That
                                // byte restarts the 15-second window, and the rest of the chunk is
                                // dropped.
                                string str = ReadData(stream, activeLogPath);
                                dataReceipt = dataReceipt + str;
                                if (str != string.Empty)
                                {
                                    for (int i = 0; i < str.Length; i++)
                                    {
                                        // Convert.ToByte throws on a char above 255. The catch
                                        // below logs it, and the bytes added so far are kept.
                                        if (Convert.ToByte(str[i]) != 0x11)
                                        {
                                            enrBytes.Add(Convert.ToByte(str[i]));
                                        }
                                        else
                                        {
                                            debutTransaction = DateTime.Now;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception exc)
                            {
                                LogToFile("***Erreur: " + exc.ToString(), request.LogPath);
                            }
                        }
                        else
                        {
                            // The first-phase bytes are set aside so that the second-phase bytes
                            // can be placed in front of them.
                            var saveEnrBytes = enrBytes.ToArray();
                            enrBytes.Clear();
                            int trueCount = 0;
                            sr = new StreamReader(stream);
                            try
                            {
                                // ReadToEnd returns only when the terminal closes the stream;
                                // again the scan stops at the first 0x11.
                                var data = sr.ReadToEnd();
                                for (int i = 0; i < data.Length; i++)
                                {
                                    if (Convert.ToByte(data[i]) == 0x11)
                                    {
                                        break;
                                    }
                                    enrBytes.Add(Convert.ToByte(data[i]));
                                    trueCount++;
                                }
                            }
                            catch (Exception exc)
                            {
                                LogToFile("***Erreur: " + exc.ToString(), request.LogPath);
                            }
                            // Order of the final buffer, for example with first phase "AB" and
                            // second phase "CD": C, D, 0x1C, A, B. If the second phase yields
                            // nothing, no separator is added and the buffer is just A, B.
                            if (trueCount != 0)
                                enrBytes.Add(0x1C);
                            for (int i = 0; i < saveEnrBytes.Length; i++)
                            {
                                enrBytes.Add(saveEnrBytes[i]);
                            }
                            // Marked finished even when ReadToEnd threw, so a partial buffer is
                            // still parsed.
                            FinRecue = true;
                        }
                        // Sends "990" once, after a 200 ms pause, as soon as the first-phase bytes
                        // exist. Setting dataOK switches the next pass to the second phase.
                        if (enrBytes.Count > 0 && !dataOK)
                        {
                            Thread.Sleep(200);
                            receipt = "990";
                            data_receipt = true;
                            bytesToSend = System.Text.Encoding.UTF8.GetBytes(receipt);
                            stream.Write(bytesToSend, 0, bytesToSend.Length);
                            if (request.TransactionType != 13)
                                dataOK = true;
                        }
                    }
                    else
                    {
                        // Close Batch path: one char is read per pass with a fresh StreamReader.
                        // Read returns -1 when the stream has ended.
                        sr = new StreamReader(stream);
                        var data = sr.Read();
                        if (data != -1)
                        {
                            try
                            {
                                // A 0x11 char is not stored. If the buffer is still empty, the
                                // pass does nothing more and the loop tries again.
                                if (Convert.ToByte(data) != 0x11)
                                {
                                    enrBytes.Add(Convert.ToByte(data));
                                }

                                // On the first stored byte, "990" is sent after 200 ms and the
                                // rest is read to the end of the stream, stopping at 0x11.
                                if (enrBytes.Count >= 1)
                                {
                                    Thread.Sleep(200);
                                    receipt = "990";
                                    data_receipt = true;
                                    bytesToSend = System.Text.Encoding.UTF8.GetBytes(receipt);
                                    stream.Write(bytesToSend, 0, bytesToSend.Length);
                                    var data2 = sr.ReadToEnd();
                                    for (int i = 0; i < data2.Length; i++)
                                    {
                                        if (Convert.ToByte(data2[i]) == 0x11)
                                        {
                                            break;
                                        }
                                        enrBytes.Add(Convert.ToByte(data2[i]));
                                    }
                                    FinRecue = true;
                                }
                            }
                            catch (Exception exc)
                            {
                                LogToFile("***Erreur: " + exc.ToString(), request.LogPath);
                            }
                        }
                        else
                        {
                            // End of stream before any data: whatever was gathered is parsed and
                            // the loop ends. The status check below can still set result again.
                            result = false;
                            LogToFile("Terminal -> " + BytesConvertedToString(enrBytes), request.LogPath);
                            ManageAnswer(enrBytes, false);
                            FinRecue = true;
                        }
                    }
                    Thread.Sleep(10);
                }

                // FinRecue stays false only when the loop ended on a time limit; that case goes to
                // the "not completed" branch below.
                if (FinRecue && !isDataTooLong)
                {
                    // Transaction replies go to ManageAnswer; the fields are then read back from
                    // mValues.
                    if (request.TransactionType != 13 && request.TransactionType != 19)
                    {
                        LogToFile("Terminal -> " + BytesConvertedToString(enrBytes), request.LogPath);
                        if (data_receipt)
                        {
                            LogToFile("Terminal <- 990", request.LogPath);
                        }
                        ManageAnswer(enrBytes, false);
                        LogToFile("Answer managed", request.LogPath);
                    }
                    else if (request.PrintOnPOS == 1 && request.TransactionType != 19)
                    {
                        LogToFile("Terminal -> " + BytesConvertedToString(enrBytes), request.LogPath);
                        if (data_receipt)
                        {
                            LogToFile("Terminal <- 990", request.LogPath);
                        }
                        CloseBatchToPrint(enrBytes, request.Language, out reportDetail);
                        if (reportDetail != "")
                        {
                            response.PrintReceipt = 1;
                            response.ReportDetail = reportDetail;
                            if (request.Language == 0)
                            {
                                leMessage = "SUCCESS";
                            }
                            else if (request.Language == 1)
                            {
                                leMessage = "SUCCES";
                            }
                        }
                    }
                    else if (request.TransactionType == 19)
                    {
                        // The terminal answered the state request: that is its success.
                        result = true;
                        if (request.Language == 0)
                        {
                            leMessage = "SUCCESS";
                        }
                        else if (request.Language == 1)
                        {
                            leMessage = "SUCCES";
                        }
                    }

                    // A success status without an authorization number is turned into a failure.
                    // For example, status "00" with no AUTHORIZATION_NUMBER becomes "18" with
                    // empty host codes, so result ends false and the message reads "not
                    // completed".
                    if (!mValues.ContainsKey(SPSI_Moneris.AUTHORIZATION_NUMBER) && mValues.ContainsKey(SPSI_Moneris.TRANSACTION_STATUS))
                    {
                        if (mValues[SPSI_Moneris.TRANSACTION_STATUS] == "00" || mValues[SPSI_Moneris.TRANSACTION_STATUS] == "01")
                        {
                            mValues[SPSI_Moneris.TRANSACTION_STATUS] = "18";
                            mValues[SPSI_Moneris.HOST_RESPONSE_ISO_CODE] = "";
                            mValues[SPSI_Moneris.HOST_RESPONSE_CODE] = "";
                            if (request.Language == 0)
                            {
                                mValues[SPSI_Moneris.HOST_RESPONSE_TEXT] = "TRANSACTION NOT COMPLETED";
                            }
                            else if (request.Language == 1)
                            {
                                mValues[SPSI_Moneris.HOST_RESPONSE_TEXT] = "TRANSACTION NON COMPLETEE";
                            }
                            // The approval-related keys are removed so that receipt formatting
                            // does not print them for the downgraded transaction.
                            mValues.Remove(SPSI_Moneris.AUTHORIZATION_NUMBER);
                            mValues.Remove(SPSI_Moneris.CVM_INDICATOR);
                            mValues.Remove(SPSI_Moneris.AGREEMENT1);
                            mValues.Remove(SPSI_Moneris.AGREEMENT2);
                            mValues.Remove(SPSI_Moneris.AGREEMENT3);
                            mValues.Remove(SPSI_Moneris.AGREEMENT4);
                        }
                    }

                    // When a status is present, it alone decides result, even for type 19 which
                    // was set true above. Without a status, result keeps its earlier value.
                    string transactionStatus = "";
                    if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_STATUS))
                    {
                        transactionStatus = mValues[SPSI_Moneris.TRANSACTION_STATUS];
                        if (transactionStatus == "00" || transactionStatus == "01")
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                    }

                    // The host's text replaces any success message set above.
                    if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_TEXT))
                    {
                        leMessage = mValues[SPSI_Moneris.HOST_RESPONSE_TEXT];
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.REFERENCE_NUMBER))
                    {
                        leNoTransaction = mValues[SPSI_Moneris.REFERENCE_NUMBER];
                    }
                    // The amounts are parsed with Convert.ToInt32 outside any try, so a
                    // non-numeric field throws out of the method.
                    if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_AMOUNT))
                    {
                        amount = Convert.ToInt32(mValues[SPSI_Moneris.TRANSACTION_AMOUNT]);
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.CASHBACK_AMOUNT))
                    {
                        amount2 = Convert.ToInt32(mValues[SPSI_Moneris.CASHBACK_AMOUNT]);
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.TIP_AMOUNT))
                    {
                        tip1 = Convert.ToInt32(mValues[SPSI_Moneris.TIP_AMOUNT]);
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.SURCHARGE_AMOUNT))
                    {
                        surcharge = Convert.ToInt32(mValues[SPSI_Moneris.SURCHARGE_AMOUNT]);
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.TOTAL_AMOUNT))
                    {
                        total = Convert.ToInt32(mValues[SPSI_Moneris.TOTAL_AMOUNT]);
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_NAME))
                    {
                        jours = GetTypeFromCustomerCard(mValues[SPSI_Moneris.CUSTOMER_CARD_NAME]);
                    }

                    // Ajustement Pourboire
                    amountTotal2 = amount2 + tip1 + surcharge;
                    if (tip1 > amount2 + surcharge)
                        tip = 1;

                    // Receipts are formatted only for transaction types when the POS prints them;
                    // Close Batch and Report never produce them here.
                    if (request.TransactionType != 13 && request.TransactionType != 19 && request.PrintOnPOS == 1)
                    {
                        ReceiptToPrint(request.Language, request.NoCheck, printHost, request.DeviceModel, out leReceipt, out leRecuPullClient, out Mydatas);
                        LogToFile("Receipt formatted", request.LogPath);
                        if (leReceipt != "")
                        {
                            // A reprint always reports success once a receipt exists, overriding
                            // the host text.
                            if (request.TransactionType == 4)
                            {
                                if (request.Language == 0)
                                {
                                    leMessage = "SUCCESS";
                                }
                                else if (request.Language == 1)
                                {
                                    leMessage = "SUCCES";
                                }
                            }
                            response.PrintReceipt = 1;
                            // The single & evaluates both sides, which gives the same outcome as
                            // && here.
                            if (leMessage == "" & result)
                            {
                                if (request.Language == 0)
                                {
                                    leMessage = "SUCCESS";
                                }
                                else if (request.Language == 1)
                                {
                                    leMessage = "SUCCES";
                                }
                            }
                            if (leMessage == "" && !result)
                            {
                                if (request.Language == 0)
                                {
                                    leMessage = "TRANSACTION NOT COMPLETED";
                                }
                                else if (request.Language == 1)
                                {
                                    leMessage = "TRANSACTION NON COMPLETEE";
                                }
                            }
                            // Statuses "11", "19" and "22" replace any message with "not
                            // completed", even one taken from the host text.
                            if (leMessage != "" && (transactionStatus == "11" || transactionStatus == "19" || transactionStatus == "22"))
                            {
                                if (request.Language == 0)
                                {
                                    leMessage = "TRANSACTION NOT COMPLETED";
                                }
                                else if (request.Language == 1)
                                {
                                    leMessage = "TRANSACTION NON COMPLETEE";
                                }
                            }
                        }
                        else
                        {
                            // An empty formatted receipt makes the call fail. The message comes
                            // from GetMessageFromTransactionStatus for a non-success status
                            // outside reprints, and "no records found" is the fallback.
                            if (leMessage == "")
                            {
                                if (transactionStatus != "00" && transactionStatus != "01" && request.TransactionType != 4)
                                {
                                    leMessage = GetMessageFromTransactionStatus(request.Language, transactionStatus);
                                }
                                if (leMessage == "")
                                {
                                    if (request.Language == 0)
                                    {
                                        leMessage = "NO RECORDS FOUND";
                                    }
                                    else if (request.Language == 1)
                                    {
                                        leMessage = "AUCUN ENREGISTREMENT TROUVE";
                                    }
                                }
                            }
                            result = false;
                        }
                    }
                }
                else if (leMessage == "")
                {
                    if (request.Language == 0)
                    {
                        leMessage = "TRANSACTION NOT COMPLETED";
                    }
                    else if (request.Language == 1)
                    {
                        leMessage = "TRANSACTION NON COMPLETEE";
                    }
                }

                if (request.TransactionType != 13 && request.TransactionType != 19)
                {
                    // For transaction types a timeout overrides the message and result and sets
                    // response.Timeout. Close Batch and Report keep what was derived above.
                    if (stop)
                    {
                        result = false;
                        response.Timeout = true;
                        if (request.Language == 0)
                        {
                            leMessage = "TIMEOUT";
                        }
                        else if (request.Language == 1)
                        {
                            leMessage = "DELAI D'ATTENTE DEPASSE";
                        }
                    }
                }
            }

            // Runs even after a failed connect, since the client object always exists.
            client.Close();

            response.Message = leMessage;
            response.NoTransaction = leNoTransaction;
            response.Amount = amount;
            // Amount2 carries the cashback + tip + surcharge sum, not the cashback alone.
            response.Amount2 = amountTotal2;
            response.Tip = tip;
            response.Total = total;
            response.CardBrand = Convert.ToInt32(jours);
            response.Result = Convert.ToInt32(result);
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            // Ajout
            response.CustomerReceipt = leReceipt;
            // The merchant copy comes from the leRecuPullClient output of ReceiptToPrint, and the
            // short receipt from Mydatas.
            response.MerchantReceipt = leRecuPullClient;
            response.CustomerShortReceipt = Mydatas;

            return result;
        }

        /// <summary>
        /// Builds the outgoing message for more types than SendTransactionIp accepts:
        /// Initialization (18 and the BIN-range refresh type share one builder), card-data
        /// retrieval (78) and code download (16). Unknown types return an empty string, which
        /// callers can treat as "nothing to send".
        /// </summary>
        private string GetRequestMessageP400Pospad(IVelbeTecRequest request)
        {
            string request_message = "";

            switch (request.TransactionType)
            {
                case 1: //Purchase
                    request_message = EFT_Purchase(request);
                    break;
                case 2: //Refund
                    request_message = EFT_Refund(request);
                    break;
                case 13: //Close Batch
                    request_message = EFT_Close_Batch(request);
                    break;
                case 24: //Purchase Correction
                    request_message = EFT_Purchase_Correction(request);
                    break;
                case 29: //Refund Correction
                    request_message = EFT_Refund_Correction(request);
                    break;
                case 4: //Reprint
                    request_message = EFT_Reprint_Receipt(request);
                    break;

                // Settings transactions
                case 19: // Rapport
                    request_message = EFT_State(request);
                    break;
                case 18: // Initialization
                case (int)EftTransactionType.TRANSACTION_BINRANGE_REFRESH: // Initialization, then the BIN ranges are refreshed
                    request_message = EFT_Initialization(request);
                    break;
                case 78: // Tokenize
                    request_message = EFT_RetrieveCardData(request);
                    break;
                case 16: // Admin update and Kernel update
                    // CommunicationType 0 selects the local code-download builder; every other
                    // value selects the remote one.
                    if (request.CommunicationType == 0)
                    {
                        // Local Devices
                        request_message = Admin_LocalCodeDownload(request);
                    }
                    else
                    {
                        // P400 Cloud
                        request_message = Admin_RemoteCodeDownload(request);
                    }
                    break;
                default:
                    request_message = "";
                    break;
            }

            return request_message;
        }

        /// <summary>
        /// Opens the link chosen by CommunicationType: 1 connects a new TcpClient, and 0 opens the
        /// SerialPort carried in request.ComDetail. Only one out parameter is non-null on return.
        /// Any other CommunicationType returns false with both null and an empty message.
        /// </summary>
        private bool OpenPortP400Pospad(IVelbeTecRequest request, out TcpClient client, out SerialPort port, out string returnMsg)
        {
            bool result = false;
            client = null;
            port = null;
            returnMsg = "";

            if (request.CommunicationType == 1)
            {
                int TCPport = Convert.ToInt32(request.NoPort);
                string ip = request.IpAddress;

                client = new TcpClient();
                try
                {
                    // Success requires Connected after Connect. On an exception the out client is
                    // still the unconnected instance, so the caller owns closing it.
                    client.Connect(ip, TCPport);
                    if (client.Connected)
                    {
                        result = true;
                    }
                }
                catch (Exception ex)
                {
                    LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                    result = false;
                    if (request.Language == 0)
                    {
                        returnMsg = "CANNOT OPEN PORT";
                    }
                    else if (request.Language == 1)
                    {
                        returnMsg = "OUVERTURE DU PORT IMPOSSIBLE";
                    }
                }
            }
            else if (request.CommunicationType == 0)
            {
                port = request.ComDetail;

                // An already open port counts as success, and returnMsg stays empty.
                if (port.IsOpen) return true;

                try
                {
                    port.Open();
                    result = true;
                }
                catch (Exception ex)
                {
                    LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                    result = false;
                    if (request.Language == 0)
                    {
                        returnMsg = "CANNOT OPEN PORT";
                    }
                    else if (request.Language == 1)
                    {
                        returnMsg = "OUVERTURE DU PORT IMPOSSIBLE";
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Decides whether a terminal status must be forwarded to the configured host. Request,
        /// continuation, initialization-complete, first-part-batch-close and EMV reversal statuses
        /// always qualify. The other five reversal statuses qualify only when reversalMsg is true,
        /// which the caller passes as "there are bytes to forward". All other statuses return
        /// false.
        /// </summary>
        private bool CanSendHostReversalMessage(Transaction_Status_Moneris_Pospad responseCode, bool reversalMsg)
        {
            switch (responseCode)
            {
                case Transaction_Status_Moneris_Pospad.MONERIS_HOST_REQUEST:
                case Transaction_Status_Moneris_Pospad.MONERIS_HOST_CONTINUATION_REQ:
                case Transaction_Status_Moneris_Pospad.INITIALIZATION_COMPLETE:
                case Transaction_Status_Moneris_Pospad.BATCH_CLOSE_PART1_COMPLETE:
                case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_EMV:
                    return true;
                case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_MAC:
                case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_UNSOLICITED:
                case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_INVALID_DATETIME:
                case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_CORRUPT_DATA:
                case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_TIMEOUT:
                    return reversalMsg;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Relays framed messages between the terminal on the serial port and the host at
        /// CfgAddressA:CfgPortA until the terminal sends a final status. It returns that frame's
        /// payload as text. It returns the last saved terminal frame after a timeout reversal, and
        /// an empty string on a closed port, an exception or a time limit.
        /// </summary>
        private string DoHostCommunicationP400Pospad(IVelbeTecRequest request, SerialPort port)
        {
            string returnToResolve = "";
            bool badHost = false;
            string toSend = "";
            DateTime dateExceptionResponse = DateTime.Now;
            List<byte> dataReceipt = new List<byte>();
            bool dataOK = false;
            bool timeout = false;
            bool CanStopLooping = false;
            bool responseOK = false;
            bool response_received = false;
            bool exceptionOccurred = false;
            int nb_retries = 0;
            uint timeout_delay = 0;
            DateTime idleStart = DateTime.Now;
            bool idle = false;

            // A Timeout of 0 falls back to 180000 ms. The value is used both as the idle limit and
            // as the TLS read timeout.
            timeout_delay = request.Timeout;
            if (timeout_delay == 0)
            {
                timeout_delay = 180000;
            }
            List<byte> responseBytes = new List<byte>();
            List<byte> host_moneris_responseBytes = new List<byte>();
            string hostData = "";
            string dataToHostMoneris = "";
            string stringResponseBytes = "";
            string stringHostMonerisResponse = "";
            string lastTerminalResponse = "";
            string dataFromHostMoneris = "";

            // This method does not open the port, so OpenPortP400Pospad must run first; a closed
            // port yields an empty result.
            if (!port.IsOpen) return "";

            try
            {
                // Each outer pass waits for one final terminal response. The inner loop reads
                // single bytes and handles each complete frame as it ends.
                while (!response_received && (!CanStopLooping && !timeout))
                {
                    dataReceipt.Clear();
                    dataOK = false;
                    responseOK = false;

                    while (!timeout && (!responseOK && !CanStopLooping))
                    {
                        if (port.BytesToRead > 0)
                        {
                            idle = false;
                            // ReadByte runs only when BytesToRead is positive; a timeout or I/O
                            // exception falls to the outer catch and the method returns "".
                            port.ReadTimeout = 2000;
                            byte ret = (byte)port.ReadByte();
                            responseBytes.Add(ret);
                            // Until an ACK (0x06) is seen, dataOK is false and bytes go only to
                            // responseBytes. After it, frame bytes also go to dataReceipt until
                            // the 0x04 that ends the frame.
                            if (dataOK) dataReceipt.Add(ret);

                            // Check for the EOT at the end of the response
                            if (dataOK && !timeout && ret == 0x04)
                            {
                                dataOK = false;
                                stringResponseBytes = BytesConvertedToString(responseBytes);
                                LogToFile("Terminal -> " + stringResponseBytes, request.LogPath);

                                #region Terminal Communication

                                //Send ack
                                port.Write(Convert.ToChar(0x06).ToString());
                                LogToFile("Terminal <- " + Convert.ToChar(0x06).ToString(), request.LogPath);
                                // A failed host exchange left a prepared reply in hostData. It is
                                // sent instead of parsing this frame, the frame text is saved for
                                // a later timeout reversal, and dataOK stays false so the next
                                // frame again waits for an ACK.
                                if (exceptionOccurred)
                                {
                                    port.Write(hostData);
                                    LogToFile("Terminal <- " + hostData, request.LogPath);
                                    lastTerminalResponse = stringResponseBytes;
                                    stringResponseBytes = "";
                                    stringHostMonerisResponse = "";
                                    responseBytes.Clear();
                                    dataReceipt.Clear();
                                    exceptionOccurred = false;
                                    continue;
                                }
                                responseBytes.Clear();

                                // Convert moneris data to map fields
                                responseBytes = FormatFromPospadToMoneris(dataReceipt, out dataToHostMoneris);
                                // FormatFromPospadToMoneris returns the bytes to forward and the
                                // status as text. A non-numeric status throws to the outer catch,
                                // which makes the result "".
                                Transaction_Status_Moneris_Pospad result = (Transaction_Status_Moneris_Pospad)Convert.ToInt32(dataToHostMoneris);

                                // Reversal Message Monerris
                                if (CanSendHostReversalMessage(result, responseBytes.Count > 0))
                                {
                                    string ip = "";
                                    ip = request.CfgAddressA;
                                    badHost = false;
                                    // This first instance is closed at once and replaced when the
                                    // connection succeeds. On a failed connect it is left unused
                                    // because badHost skips the TLS block.
                                    TcpClient client = new TcpClient();
                                    client.Close();
                                    try
                                    {
                                        client = new TcpClient(ip, request.CfgPortA);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                                        badHost = true;
                                        exceptionOccurred = true;
                                        stringHostMonerisResponse = BytesConvertedToString(responseBytes);
                                    }
                                    if (badHost)
                                    {
                                        LogToFile("Bad host", request.LogPath);
                                    }

                                    // Sets the process-wide ServicePointManager protocol to TLS
                                    // 1.2 before the handshake; the setting affects the whole
                                    // process, not just this stream.
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    try
                                    {
                                        if (!badHost)
                                        {
                                            // The server certificate is judged by
                                            // ValidateServerCertificate, and the host name passed
                                            // to AuthenticateAsClient is the configured address.
                                            using (SslStream sslStream = new SslStream(client.GetStream(), false, ValidateServerCertificate))
                                            {
                                                sslStream.AuthenticateAsClient(ip);
                                                sslStream.ReadTimeout = Convert.ToInt32(timeout_delay);
                                                stringHostMonerisResponse = BytesConvertedToString(responseBytes);
                                                if (stringHostMonerisResponse.Length > 0)
                                                {
                                                    byte[] messageBytes = responseBytes.ToArray();

                                                    LogToFile("Moneris <- " + stringHostMonerisResponse, request.LogPath);
                                                    // The forwarded bytes are written in one call; an
                                                    // empty conversion instead sets dataOK so the next
                                                    // bytes are read as frame data.
                                                    sslStream.Write(messageBytes, 0, messageBytes.Length);

                                                    // Only request-type statuses wait for a host reply.
                                                    // HOST_REVERSAL_TIMEOUT ends the exchange with the
                                                    // previously saved terminal frame. Other reversal
                                                    // statuses only set dataOK, so the next frame is
                                                    // read without waiting for an ACK.
                                                    switch (result)
                                                    {
                                                        case Transaction_Status_Moneris_Pospad.MONERIS_HOST_REQUEST:
                                                        case Transaction_Status_Moneris_Pospad.MONERIS_HOST_CONTINUATION_REQ:
                                                        case Transaction_Status_Moneris_Pospad.INITIALIZATION_COMPLETE:
                                                        case Transaction_Status_Moneris_Pospad.BATCH_CLOSE_PART1_COMPLETE:
                                                            messageBytes = new byte[65536];
                                                            int bytes = 0;
                                                            try
                                                            {
                                                                // A single Read of up to 65536 bytes is made, and
                                                                // only what that call returns is relayed.
                                                                bytes = sslStream.Read(messageBytes, 0, messageBytes.Length);
                                                                host_moneris_responseBytes.Clear();
                                                                // The first two received bytes are skipped.
                                                                for (int i = 2; i < bytes; i++)
                                                                { host_moneris_responseBytes.Add(messageBytes[i]); }

                                                                // List.Remove deletes only the first 0x03 and the
                                                                // first 0x04 in the list, not every occurrence.
                                                                host_moneris_responseBytes.Remove(0x3);
                                                                host_moneris_responseBytes.Remove(0x4);

                                                                stringHostMonerisResponse = BytesConvertedToString(host_moneris_responseBytes);
                                                                LogToFile("Moneris -> " + stringHostMonerisResponse, request.LogPath);

                                                                dataFromHostMoneris = BytesConvertedToString(host_moneris_responseBytes);
                                                                // The host reply is converted to the terminal's
                                                                // framing and written to the serial port as a
                                                                // string.
                                                                toSend = FormatFromMonerisToPospad(dataFromHostMoneris);
                                                                LogToFile("Terminal <- " + toSend, request.LogPath);
                                                                port.Write(toSend);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                                                                exceptionOccurred = true;
                                                            }
                                                            break;
                                                        case Transaction_Status_Moneris_Pospad.HOST_REVERSAL_TIMEOUT:
                                                            dataOK = true;
                                                            responseOK = true;
                                                            response_received = true;
                                                            returnToResolve = lastTerminalResponse;
                                                            break;
                                                        default:
                                                            dataOK = true;
                                                            break;
                                                    }
                                                }
                                                else
                                                {
                                                    dataOK = true;
                                                }
                                            }
                                            client.Close();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                                        exceptionOccurred = true;
                                    }
                                    if (exceptionOccurred)
                                    {
                                        hostData = FormatFromMonerisToPospad(stringHostMonerisResponse.Substring(2));
                                        dataOK = true;
                                    }

                                    // Buffers are cleared and the inner loop continues, because a
                                    // relayed exchange is never the final response.
                                    stringResponseBytes = "";
                                    stringHostMonerisResponse = "";
                                    responseBytes.Clear();
                                    dataReceipt.Clear();
                                    continue;
                                }

                                // Continue manage response
                                switch (result)
                                {
                                    case Transaction_Status_Moneris_Pospad.WAITING_FOR_COMPLETION:
                                    case Transaction_Status_Moneris_Pospad.TRANSACTION_PARTIALLY_APPROVED:
                                    case Transaction_Status_Moneris_Pospad.CARDHOLDER_CONFIRMATION_NEEDED:
                                        toSend = "99" + Convert.ToChar(0x04);
                                        port.Write(toSend);
                                        LogToFile("Terminal <- " + toSend, request.LogPath);
                                        break;
                                    default:
                                        responseOK = true;
                                        response_received = true;
                                        returnToResolve = BytesConvertedToString(dataReceipt);
                                        break;
                                }
                                #endregion
                                stringResponseBytes = "";
                                stringHostMonerisResponse = "";
                                responseBytes.Clear();
                                dataReceipt.Clear();
                            }
                            else if (!dataOK)
                            {
                                // Before an ACK, 0x06 opens the frame and resets the retry count,
                                // and 0x15 counts a retry. Nothing is resent here; only
                                // dateExceptionResponse is refreshed. Example: two NAKs give
                                // counts 1 and 2 and reading continues, and the third gives 3,
                                // which stops the loop with an empty result.
                                if (ret == 0x06)
                                {
                                    dataOK = true;
                                    nb_retries = 0;
                                }
                                else if (ret == 0x15)
                                {
                                    nb_retries++;
                                    LogToFile(string.Format("Terminal -> NAK Retry {0}", nb_retries), request.LogPath);
                                    if (nb_retries < 3)
                                    {
                                        dateExceptionResponse = DateTime.Now;
                                    }
                                    else
                                    {
                                        LogToFile("Max Retries", request.LogPath);
                                        CanStopLooping = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // While no byte is waiting, the idle time is measured against the
                            // request timeout.
                            if (!idle)
                            {
                                // The idle clock starts at the first empty poll and restarts after
                                // any byte arrives. Example: with the 180000 ms default, three
                                // minutes of silence set timeout.
                                idleStart = DateTime.Now;
                                idle = true;
                            }
                            timeout = (DateTime.Now - idleStart).TotalMilliseconds > timeout_delay;
                        }
                    }

                    // The 5 second check runs only after a final response; while frames are
                    // pending only the idle limit in the inner loop applies.
                    if (responseOK && !CanStopLooping)
                    {
                        // dateExceptionResponse holds the method start or the time of the last NAK
                        // below the retry limit.
                        timeout = ((DateTime.Now - dateExceptionResponse).TotalSeconds > 5);
                    }

                    // Pause between outer passes; the inner loop itself polls without sleeping.
                    Thread.Sleep(10);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the exchange, including a parse error or a serial fault,
                // discards the result.
                LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                returnToResolve = "";
            }

            return returnToResolve;
        }


        /// <summary>
        /// Asks the terminal for its mode and returns the status text from
        /// FormatFromPospadToMoneris with the detected mode. The query is sent through
        /// WriteDataP400Pospad over whichever of client or port is set. Only the status "099" leads
        /// to parsing the mode from the fourth field; otherwise the mode stays NONE.
        /// </summary>
        private Tuple<string, Moneris_POSPAD_Mode> GetTerminalModeP400Pospad(IVelbeTecRequest request, TcpClient client, SerialPort port)
        {
            Moneris_POSPAD_Mode terminal_mode = Moneris_POSPAD_Mode.NONE;
            string msgToSend_Z9 = "";
            List<byte> localByteList = new List<byte>();
            string dataToHostMoneris = "";
            int index1 = 0;
            int index2 = 0;
            int count = 0;

            // 44.ToString("00") gives "44"; the message is that text followed by 0x04.
            msgToSend_Z9 = 44.ToString("00") + Convert.ToChar(0x04);
            // Logs through activeLogPath, which SendTransactionIp sets from the request; the later
            // lines log to request.LogPath directly.
            LogToFile("Terminal <- " + msgToSend_Z9, activeLogPath);
            WriteDataP400Pospad(request, msgToSend_Z9, client, port);

            string stringReceipt = "";
            bool responseOK = false;
            DateTime modeStart = DateTime.Now;
            uint modeTimeout = request.Timeout;
            if (modeTimeout == 0)
            {
                modeTimeout = 180000;
            }

            // This loop exits once some bytes have arrived or the request timeout has passed.
            while (!responseOK && (DateTime.Now - modeStart).TotalMilliseconds <= modeTimeout)
            {
                try
                {
                    string temp = ReadDataP400Pospad(request, client, port);
                    stringReceipt += temp;
                    if (temp != string.Empty)
                    {
                        // The received text is turned back into bytes as UTF-8 before parsing.
                        localByteList.AddRange(System.Text.Encoding.UTF8.GetBytes(temp));
                    }
                }
                catch (Exception ex)
                {
                    LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                }

                // The first non-empty read ends the loop; later chunks of the same reply are not
                // read here.
                if (localByteList.Count > 0)
                {
                    LogToFile("Terminal -> " + stringReceipt, request.LogPath);
                    responseOK = true;
                    FormatFromPospadToMoneris(localByteList, out dataToHostMoneris);

                    System.Threading.Thread.Sleep(100);

                    if (dataToHostMoneris == "099")
                    {
                        try
                        {
                            // Splits fields at 0x1C or 0x04. Each field runs from just after the
                            // previous separator to just before the current one, and index1 starts
                            // at 0, so the first byte is never part of field one. Example: X Y
                            // 0x1C Z 0x1C W 0x1C F 3 D 0x04 gives fields "Y", "Z", "W", "F3D"; the
                            // fourth ends in D, which selects DHC_MODE.
                            for (int i = 0; i < localByteList.Count; i++)
                            {
                                if (localByteList[i] == 0x1C || localByteList[i] == 0x04)
                                {
                                    index2 = index1; // save the index of the last separator char
                                    index1 = i;   // index of the current separator char
                                    count++;
                                    string temp = "";
                                    List<byte> byteList = new List<byte>();
                                    for (int j = index2 + 1; j < index1; j++)
                                    {
                                        temp += Convert.ToChar(localByteList[j]);
                                        byteList.Add(localByteList[j]);
                                    }

                                    // Found 4th data -> F3D or F3C or F3S
                                    if (count == 4)
                                    {
                                        // Only the last char of the fourth field is checked: S, D
                                        // or C set the mode, and anything else leaves NONE. An
                                        // empty field throws on temp[-1], which is caught and
                                        // logged with the mode unchanged.
                                        if (temp[temp.Length - 1] == 'S')
                                        {
                                            terminal_mode = Moneris_POSPAD_Mode.SPT_MODE;
                                            break;
                                        }
                                        else if (temp[temp.Length - 1] == 'D')
                                        {
                                            terminal_mode = Moneris_POSPAD_Mode.DHC_MODE;
                                            break;
                                        }
                                        else if (temp[temp.Length - 1] == 'C')
                                        {
                                            terminal_mode = Moneris_POSPAD_Mode.SPT_CLOUD_MODE;
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                        }
                    }
                }
            }

            // If nothing arrived before the time limit, the tuple holds an empty status and NONE.
            return new Tuple<string, Moneris_POSPAD_Mode>(dataToHostMoneris, terminal_mode);
        }
    }
}
