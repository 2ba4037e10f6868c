/*
 * Sends one request to a terminal over a socket or serial link and turns the terminal's reply into
 * the response object. SendTransactionP400Pospad builds the command, opens the link, checks the
 * terminal mode, optionally resets or reconfigures the terminal, writes the command and then polls
 * until a result code arrives, the timeout passes or host communication ends. ManageAnswerPospad
 * walks the reply's delimited fields and uses FindSpsiValueFromPosition to map each field's
 * ordinal position to a key in the shared mValues dictionary. Amounts, authorization number and
 * card data are then read back from that dictionary. ManageAnswer fills the same dictionary from
 * replies whose fields carry their own three-digit codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Diagnostics.Eventing.Reader;
using System.Security.AccessControl;
using System.Xml.Schema;




namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
        // The dispatcher swaps the POS language for Moneris: request.Language is English 0, French 1 here.
        private enum Language { English = LanvaliaEftsDisplayLanguagesType.English, French = LanvaliaEftsDisplayLanguagesType.French }

        /// <summary>
        /// Returns true only when the final outcome counts as success. Both exits call action(), so
        /// the response always receives the message, amounts and receipts computed here.
        /// response.Code is written directly during the exchange and is not part of that copy.
        /// </summary>
        public Boolean SendTransactionP400Pospad(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            bool returnValue = false;
            string returnMsg = "";
            uint timeout = 0;
            string noTransaction = "";
            int amount = 0;
            int surchargeAmount = 0;
            int cashBackAmount = 0;
            int totalAmount = 0;
            int tip = 0;
            int unitaryAmount = 0;
            int tipAmount = 0;
            int cardType = 0;
            string ticketMerchant = "";
            string ticketCustomer = "";
            string ticketShort = "";
            string command = "";
            string responseStr = "";
            string track2Code = "";
            Moneris_POSPAD_Mode terminalMode = Moneris_POSPAD_Mode.NONE;
            // The timeout is measured from the latest value of dtStart, which is restarted
            // wherever a new wait begins.
            DateTime dtStart = DateTime.Now;
            List<byte> bytes = new List<byte>();
            bool timeoutReached = false;
            bool cancelled = false;
            bool funcHostCom = false;
            SerialPort mySerialPort = null;
            TcpClient mySocket = null;
            // Counts retries after code 51; only one retry is allowed.
            int retryP400Transaction = 0;

            // Copies the locals into the response. It runs just before each return, so it must
            // come after every local has its final value. Result becomes 1 or 0 from returnValue,
            // and PrintHeader is always set to 1.
            Action action = () =>
            {
                response.Message = returnMsg;
                response.NoTransaction = noTransaction;

                response.Amount = amount;
                response.Amount2 = unitaryAmount;
                response.Tip = tip;
                response.Total = totalAmount;
                response.CardBrand = Convert.ToInt32(cardType);
                response.Result = Convert.ToInt32(returnValue);

                response.Acquirer = request.Acquirer;
                response.NoPort = request.NoPort;
                response.TransactionType = request.TransactionType;
                response.DeviceModel = request.DeviceModel;
                response.CustomerReceipt = ticketCustomer;
                response.MerchantReceipt = ticketMerchant;
                response.CustomerShortReceipt = ticketShort;
                response.PrintHeader = 1;
                response.Track2 = track2Code;
                return;
            };

            // Timeout
            timeout = request.Timeout;

            // If timeout est null, on met une valeur de 3 minutes
            if (timeout == 0)
            {
                // The timeout is compared with TotalMilliseconds below, so this default is in
                // milliseconds.
                timeout = 180000;
            }

            // Envoie requète sur le port
            command = "";

            // activeLogPath is the field that the parsing methods log to, so it is set before any
            // of them runs.
            activeLogPath = request.LogPath;
            command = GetRequestMessageP400Pospad(request);

            // Envoi de la commande
            if (command == "")
            {
                returnValue = false;
            }
            else
            {
                returnValue = true;
            }
            // Opening the link decides whether any exchange happens. On failure the code skips to
            // the cleanup and returns false with the message OpenPortP400Pospad supplied.
            returnValue = OpenPortP400Pospad(request, out mySocket, out mySerialPort, out returnMsg);
            if (returnValue)
            {
                returnValue = false;
                // TRANSACTION_UPDATE skips the mode query. terminalMode therefore stays NONE for
                // it, and the polling loop never takes the host-communication branch.
                if (request.TransactionType != (int)EftTransactionType.TRANSACTION_UPDATE)
                {
                    // Vérification terminal Mode
                    (string terminalStatus, Moneris_POSPAD_Mode mode) = GetTerminalModeP400Pospad(request, mySocket, mySerialPort);
                    terminalMode = mode;
                    // NONE means the terminal could not report a usable mode. The call reports
                    // code 162 and closes the link before returning, without writing any command.
                    if (terminalMode == Moneris_POSPAD_Mode.NONE)
                    {
                        // Any language value other than French gets the English text here.
                        bool francais = request.Language == (int)Language.French;
                        // Status 162 is reported as busy, and any other status without a usable
                        // mode gets the generic text. response.Code is 162 in both cases.
                        if (terminalStatus == "162")
                        {
                            returnMsg = (francais ? "LE TERMINAL EST OCCUPÉ" : "TERMINAL IS BUSY");
                        }
                        else
                        {
                            returnMsg = (francais ? "TRANSACTION NON COMPLETÉE" : "TRANSACTION NOT COMPLETED");
                        }
                        response.Code = 162;
                        returnValue = false;
                        mySocket?.Close();
                        mySerialPort?.Close();
                        action();
                        return false;
                    }
                }

                // Envoi d'un reset pour initialiser les transactions
                if ((request.TransactionType == 1) || (request.TransactionType == 2) || (request.TransactionType == 24) ||
                    (request.TransactionType == (int)EftTransactionType.TRANSACTION_CANCEL))
                {
                    // Types 1, 2, 24 and cancel get a terminal reset before the command is
                    // written. The timer restarts first so that the reset's own wait counts from
                    // here.
                    dtStart = DateTime.Now;
                    // The write below replaces this result, so the command is still sent after a
                    // failed reset.
                    returnValue = SendTerminalReset(request, mySocket, mySerialPort);
                }
                else if (request.TransactionType == (int)EftTransactionType.TRANSACTION_TIP_CONFIGURATION)
                {
                    // Tip configuration replaces the command built from the request with its own.
                    command = EFT_TipConfiguration(request);
                    returnValue = (command != "");
                }

                EftProcessTools.LogToFile("Terminal <- " + command, request.LogPath);

                // Reset du timer de transaction
                dtStart = DateTime.Now;
                // returnValue now holds only the write outcome. It keeps that value unless a final
                // result code or the timeout changes it.
                returnValue = WriteDataP400Pospad(request, command, mySocket, mySerialPort);

                responseStr = "";
                // Polls every 10 ms until a result code ends the exchange (cancelled), the timeout
                // passes, or host communication returns nothing. The timeout test sits at the top,
                // so one more read still happens in the iteration that detects it. A reply read
                // then can set cancelled, but the timeout handling after the loop overrides it for
                // most types.
                while (!cancelled && !timeoutReached && !funcHostCom)
                {
                    timeoutReached = ((DateTime.Now - dtStart).TotalMilliseconds > timeout);
                    if (timeoutReached)
                    {
                        EftProcessTools.LogToFile("Timeout", request.LogPath);
                    }

                    try
                    {
                        string respStr = "";

                        // Only in SPT mode with CommunicationType 0 is
                        // DoHostCommunicationP400Pospad polled instead of a plain read. Each
                        // non-empty result restarts the timer, so the timeout measures idle time
                        // rather than total duration. An empty result ends the loop without any
                        // result code.
                        if ((terminalMode == Moneris_POSPAD_Mode.SPT_MODE) && (request.CommunicationType == 0))
                        {
                            respStr = DoHostCommunicationP400Pospad(request, mySerialPort);
                            if (respStr.Length <= 0)
                            {
                                funcHostCom = true;
                            }
                            else
                            {
                                dtStart = DateTime.Now;
                            }
                        }
                        else
                        {
                            respStr = ReadDataP400Pospad(request, mySocket, mySerialPort);
                        }

                        responseStr += respStr;

                        if (respStr != string.Empty)
                        {
                            // bytes holds only the latest chunk, not the accumulated text.
                            // Everything parsed after the loop therefore comes from the chunk that
                            // carried the result code.
                            bytes.Clear();
                            bytes.AddRange(UTF8Encoding.UTF8.GetBytes(respStr));
                            if (bytes.Count > 0)
                            {
                                EftProcessTools.LogToFile("Terminal -> " + bytes.Count.ToString() + " bytes", request.LogPath);

                                // An empty respCode means this chunk held no result yet, so
                                // polling continues.
                                FormatFromPospadToMoneris(bytes, out string respCode);
                                if (respCode.Length > 0)
                                {
                                    response.Code = 0;
                                    // A non-numeric code leaves response.Code at 0.
                                    if (Int32.TryParse(respCode, out int code))
                                    {
                                        response.Code = code;
                                    }

                                    // Code 51 earns exactly one retry: the timer restarts and
                                    // polling continues. A second 51 falls through and ends the
                                    // exchange like any other code.
                                    if ((response.Code == 51) && (retryP400Transaction == 0))
                                    {
                                        dtStart = DateTime.Now;
                                        SendRetryTransaction(request, mySocket, mySerialPort);
                                        retryP400Transaction++;
                                    }
                                    else
                                    {
                                        // Every other code ends the loop after this iteration.
                                        cancelled = true;
                                        // For 52 the terminal is initialized and its BIN ranges
                                        // refreshed while the link is still open. The code is then
                                        // replaced with 99 before the success test.
                                        if (response.Code == 52)
                                        {
                                            dtStart = DateTime.Now;
                                            SendTerminalInitialization(request, mySocket, mySerialPort, terminalMode);
                                            response.Code = 99;
                                            RefreshBINRangeP400Pospad(request, mySocket, mySerialPort);
                                        }
                                        // Accepted codes are APPROVED, PRINT_ONLY and the plain
                                        // values 6, 7 and 98. For the default transaction types,
                                        // only APPROVED leads to parsing the reply after the loop.
                                        returnValue = ((response.Code == (int)SPSI_Response_Codes.APPROVED) ||
                                            (response.Code == 6) ||
                                            (response.Code == 7) || (response.Code == (int)SPSI_Response_Codes.PRINT_ONLY) || (response.Code == 98));
                                        if (returnValue)
                                        {
                                            // Types 78 and RELEVE take no receipt step below, so
                                            // their success message is set here as soon as the
                                            // code is accepted.
                                            if ((request.TransactionType == 78) ||
                                                (request.TransactionType == (int)EftTransactionType.TRANSACTION_RELEVE))
                                            {
                                                if (request.Language == (int)Language.English)
                                                {
                                                    returnMsg = "SUCCESS";
                                                }
                                                else if (request.Language == (int)Language.French)
                                                {
                                                    returnMsg = "SUCCES";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An I/O or parsing error is logged and polling goes on. Errors never end
                        // the loop by themselves, so only the timeout stops repeated failures.
                        EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                    }
                    Thread.Sleep(10);
                }

                // A result code was received. When the loop ended because host communication
                // returned nothing, this block is skipped and the not-completed message applies
                // instead.
                if (cancelled && !funcHostCom)
                {
                    switch (request.TransactionType)
                    {
                        case (int)EftTransactionType.TRANSACTION_CLOSE_BATCH:

                            if (request.PrintOnPOS == 1)
                            {
                                // The close-batch report is built from the last chunk read. An
                                // empty receipt leaves both the message and PrintReceipt
                                // unchanged.
                                CloseBatchToPrint(bytes, request.Language, out string receipt);
                                if (receipt != "")
                                {
                                    response.PrintReceipt = 1;
                                    response.ReportDetail = receipt;

                                    if (request.Language == (int)Language.English)
                                    {
                                        returnMsg = "SUCCESS";
                                    }
                                    else if (request.Language == (int)Language.French)
                                    {
                                        returnMsg = "SUCCES";
                                    }
                                }
                            }
                            break;

                        case (int)EftTransactionType.TRANSACTION_GET_LAST_RESPONSE:
                        case (int)EftTransactionType.TRANSACTION_BINRANGE_REFRESH:
                        case (int)EftTransactionType.TRANSACTION_RELEVE:
                        case (int)EftTransactionType.TRANSACTION_TIP_CONFIGURATION:

                            // returnValue here is the success test from the loop. On failure the
                            // message comes from the transaction-status table first and falls back
                            // to the response-code table when that yields an empty string.
                            if (returnValue)
                            {
                                if (request.Language == (int)Language.English)
                                {
                                    returnMsg = "SUCCESS";
                                }
                                else if (request.Language == (int)Language.French)
                                {
                                    returnMsg = "SUCCES";
                                }
                            }
                            else
                            {
                                returnMsg = GetMessageFromTxnStatusMonerisPospad(request.Language, response.Code);
                                if (returnMsg == "")
                                {
                                    returnMsg = GetMessageFromResponseCode(request.Language, response.Code);
                                }
                            }
                            break;

                        default:
                            // Only an approved code is parsed into mValues. Other codes go
                            // straight to the receipt step with response.Code as received.
                            if (response.Code == (int)SPSI_Response_Codes.APPROVED)
                            {
                                // mValues is a shared field that this file only adds to or
                                // overwrites and never clears. A key can therefore still hold a
                                // value from an earlier reply if this reply carries no field for
                                // it.
                                ManageAnswerPospad(bytes, request.TransactionType);
                                EftProcessTools.LogToFile("Answer managed", request.LogPath);


                                // Verification du result code    
                                if (mValues.ContainsKey(SPSI_Moneris.AUTHORIZATION_NUMBER))
                                {
                                    noTransaction = mValues[SPSI_Moneris.AUTHORIZATION_NUMBER];
                                }

                                if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_CODE))
                                {
                                    // The host code replaces the terminal's code, and success now
                                    // means only APPROVED or 10.
                                    response.Code = GetResponseCodeFromHostCode(mValues[SPSI_Moneris.HOST_RESPONSE_CODE]);
                                    returnValue = (response.Code == (int)SPSI_Response_Codes.APPROVED) || (response.Code == 10);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_TEXT))
                                {
                                    returnMsg = mValues[SPSI_Moneris.HOST_RESPONSE_TEXT];
                                }

                                if(mValues.ContainsKey(SPSI_Moneris.REFERENCE_NUMBER))
                                {
                                    _ = mValues[SPSI_Moneris.REFERENCE_NUMBER];
                                }


                                if (mValues.ContainsKey(SPSI_Moneris.CASHBACK_AMOUNT))
                                {
                                    // Each amount stays 0 when its key is missing or its text is
                                    // empty, so the sums below treat absent parts as zero.
                                    cashBackAmount = mValues[SPSI_Moneris.CASHBACK_AMOUNT].Length > 0 ? Convert.ToInt32(mValues[SPSI_Moneris.CASHBACK_AMOUNT]) : 0;
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.TIP_AMOUNT))
                                {
                                    tipAmount = mValues[SPSI_Moneris.TIP_AMOUNT].Length > 0 ? Convert.ToInt32(mValues[SPSI_Moneris.TIP_AMOUNT]) : 0;
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.SURCHARGE_AMOUNT))
                                {
                                    surchargeAmount = mValues[SPSI_Moneris.SURCHARGE_AMOUNT].Length > 0 ? Convert.ToInt32(mValues[SPSI_Moneris.SURCHARGE_AMOUNT]) : 0;
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.TOTAL_AMOUNT))
                                {
                                    totalAmount = mValues[SPSI_Moneris.TOTAL_AMOUNT].Length > 0 ? Convert.ToInt32(mValues[SPSI_Moneris.TOTAL_AMOUNT]) : 0;
                                }
                                // PARTIAL_AMOUNT replaces the total unless the mapped host code is
                                // PARTIAL_APPROVED, in which case TOTAL_AMOUNT stands.
                                if (mValues.ContainsKey(SPSI_Moneris.PARTIAL_AMOUNT) && response.Code != (int)SPSI_Response_Codes.PARTIAL_APPROVED)
                                {
                                    if (mValues[SPSI_Moneris.PARTIAL_AMOUNT].Length > 0)
                                        totalAmount = Convert.ToInt32(mValues[SPSI_Moneris.PARTIAL_AMOUNT]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_NAME))
                                {
                                    // The card name text is turned into the numeric brand that
                                    // action() copies to CardBrand.
                                    cardType = GetTypeFromCustomerCard(mValues[SPSI_Moneris.CUSTOMER_CARD_NAME]);
                                }

                                // Example: total 2500, tip 300, cashback 0 and surcharge 100 give
                                // unitaryAmount 400. The tip flag is 1 because 300 > 100, and
                                // amount is 2500 - 400 = 2100.
                                unitaryAmount = cashBackAmount + tipAmount + surchargeAmount;
                                // The tip flag is set only when the tip exceeds cashback and
                                // surcharge combined; with equal values it stays 0.
                                if (tipAmount > (cashBackAmount + surchargeAmount))
                                {
                                    tip = 1;
                                }

                                amount = totalAmount - unitaryAmount;

                                if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_TRACK2_DATA))
                                {
                                    track2Code = mValues[SPSI_Moneris.CUSTOMER_CARD_TRACK2_DATA];
                                }

                            }

                            // Gestion print on COM
                            if ((request.TransactionType != (int)EftTransactionType.TRANSACTION_CLOSE_BATCH) &&
                                (request.TransactionType != (int)EftTransactionType.TRANSACTION_GET_LAST_RESPONSE) &&
                                (request.TransactionType != (int)EftTransactionType.TRANSACTION_BINRANGE_REFRESH) &&
                                (request.TransactionType != 78) &&
                                (request.TransactionType != (int)EftTransactionType.TRANSACTION_RELEVE) &&
                                (request.TransactionType != (int)EftTransactionType.TRANSACTION_TIP_CONFIGURATION) &&
                                (request.PrintOnPOS == 1))
                            {
                                // Receipts are fetched for every other type when PrintOnPOS is 1,
                                // whether or not the code was approved. The call with true fills
                                // ticketCustomer and the call with false fills ticketMerchant.
                                GetReceiptFromPospad(request, mySocket, mySerialPort, true, out ticketCustomer);
                                GetReceiptFromPospad(request, mySocket, mySerialPort, false, out ticketMerchant);
                                if (ticketCustomer != "")
                                {
                                    int numLines = 0;
                                    // ConvertReceipt returns the lines and their count. The last
                                    // character is dropped and the rest is wrapped as a JSON
                                    // object, so three lines give LineCount 3 and a Lines array. A
                                    // result of one character or less is left unwrapped.
                                    ticketCustomer = ConvertReceipt(ticketCustomer, out numLines, request.LogPath);
                                    if (ticketCustomer.Length > 1)
                                    {
                                        ticketCustomer = ticketCustomer.Substring(0, ticketCustomer.Length - 1);
                                        ticketCustomer = "{ \"LineCount\": " + numLines.ToString() + ", \"Lines\": [" + ticketCustomer + "] }";
                                    }
                                }

                                if (ticketMerchant != "")
                                {
                                    // The merchant copy goes through the same conversion and
                                    // wrapping.
                                    int numLines = 0;
                                    ticketMerchant = ConvertReceipt(ticketMerchant, out numLines, request.LogPath);
                                    if (ticketMerchant.Length > 1)
                                    {
                                        ticketMerchant = ticketMerchant.Substring(0, ticketMerchant.Length - 1);
                                        ticketMerchant = "{ \"LineCount\": " + numLines.ToString() + ", \"Lines\": [" + ticketMerchant + "] }";
                                    }
                                }

                                EftProcessTools.LogToFile("Receipt formatted", request.LogPath);

                                if (ticketCustomer != "")
                                {
                                    // The message is filled only if it is still empty: first from
                                    // the transaction-status table, then from the response-code
                                    // table only for a failed result. An approved result can
                                    // therefore keep an empty message.
                                    response.PrintReceipt = 1;
                                    if (returnMsg == "")
                                    {
                                        returnMsg = GetMessageFromTxnStatusMonerisPospad(request.Language, response.Code);
                                    }
                                    if (returnMsg == "" && (!returnValue))
                                    {
                                        returnMsg = GetMessageFromResponseCode(request.Language, response.Code);
                                    }


                                }
                                else
                                {
                                    if (returnMsg == "")
                                    {
                                        if (request.Language == (int)Language.English)
                                        {
                                            returnMsg = "NO RECORDS FOUND";
                                        }
                                        else if (request.Language == (int)Language.French)
                                        {
                                            returnMsg = "AUCUN ENREGISTREMENT TROUVE";
                                        }
                                    }

                                    // Without a customer receipt the call is reported as failed
                                    // even after an approval. The message is NO RECORDS FOUND
                                    // unless one was already set.
                                    returnValue = false;
                                }
                            } // end receipt

                            break;
                    } // end switch
                } // end cancelled
                else
                {
                    // Reached when no result code arrived before the loop ended. A message set
                    // earlier is kept.
                    if (returnMsg == "")
                    {
                        if (request.Language == (int)Language.English)
                        {
                            returnMsg = "TRANSACTION NOT COMPLETED";
                        }
                        else if (request.Language == (int)Language.French)
                        {
                            returnMsg = "TRANSACTION NON COMPLETEE";
                        }
                    }
                }

                // Close batch, last response and BIN refresh keep their own outcome on timeout.
                // Every other type is forced to fail with a timeout message and response.Timeout
                // set, even if a reply arrived in the last iteration.
                if ((request.TransactionType != (int)EftTransactionType.TRANSACTION_CLOSE_BATCH) && (request.TransactionType != (int)EftTransactionType.TRANSACTION_GET_LAST_RESPONSE) &&
                    (request.TransactionType != (int)EftTransactionType.TRANSACTION_BINRANGE_REFRESH))
                {
                    if (timeoutReached)
                    {
                        returnValue = false;
                        response.Timeout = true;

                        if (request.Language == (int)Language.English)
                        {
                            returnMsg = "TIMEOUT";
                        }
                        else if (request.Language == (int)Language.French)
                        {
                            returnMsg = "DELAI D'ATTENTE DEPASSE";
                        }
                    }
                }




            }
            // End returnValue True
            
            if (request.TransactionType == (int)EftTransactionType.TRANSACTION_BINRANGE_REFRESH & returnValue)
            {
                // Must stay above the cleanup because it uses the same socket and port. It is a
                // second refresh if the terminal also answered 52.
                RefreshBINRangeP400Pospad(request, mySocket, mySerialPort);
            }


            // Close Socket and SerialPort if need be
            try
            {
                // The socket is closed only if it is still connected, and the serial port only if
                // it is open. A failure while closing is logged and does not change the result.
                if (mySocket != null)
                {
                    if (mySocket.Connected)
                    {
                        mySocket.Close();
                    }
                }

                if (mySerialPort != null)
                {
                    if (mySerialPort.IsOpen)
                    {
                        mySerialPort.Close();
                        mySerialPort.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
            }

            if (request.TransactionType == (int)EftTransactionType.TRANSACTION_RELEVE)
            {
                if (returnValue)
                {
                    // Runs only for a successful RELEVE, after the link has been closed.
                    PerformUSBUpdate(request);
                }
            }

            // Final copy into the response; response.Code was already set during the exchange.
            action();

            return returnValue;
        }
        /// <summary>
        /// Parses a reply whose fields each begin with a separator byte and a three-digit code. The
        /// two-character status goes under key 101, and each field goes under its own code in
        /// mValues. Example without framing: the bytes 0 0 FS 1 0 0 A B store 00 under 101 and AB
        /// under 100. A short or non-numeric reply throws inside the try; the error is logged and
        /// fields already stored stay.
        /// </summary>
        public void ManageAnswer(List<byte> ans, bool manageSTXETX)
        {
            string strVal;
            byte[] data = ans.ToArray();
            try
            {
                if (manageSTXETX)
                {
                    // With framing the status is read from bytes 1 and 2, one byte later than
                    // without.
                    strVal = Convert.ToChar(ans[1]).ToString() + Convert.ToChar(ans[2]).ToString();
                }
                else
                {
                    strVal = Convert.ToChar(ans[0]).ToString() + Convert.ToChar(ans[1]).ToString();
                }

                var key = 101;
                if (mValues.ContainsKey((SPSI_Moneris)key))
                {
                    mValues[(SPSI_Moneris)key] = strVal;
                }
                else
                {
                    mValues.Add((SPSI_Moneris)key, strVal);
                }

                // Both bounds start at the end of the usable data, which leaves out the last two
                // bytes when framing is on. startSep takes the index of the previously found
                // separator on each hit, so the last field runs to that end.
                int startSep = ans.Count - (manageSTXETX ? 2 : 0);
                int endSep = ans.Count - (manageSTXETX ? 2 : 0);
                // The scan runs backwards from the second-to-last byte down to index 1, so each
                // field ends where the separator found on the previous step begins. Index 0 and
                // the final byte are never tested as separators.
                for (int i = ans.Count - 2; i > 0; i--)
                {
                    if (ans[i] == (int)CanCommand.FieldSeparator)
                    {
                        startSep = endSep;
                        endSep = i;
                        // The three bytes after the separator must be digits, and the value starts
                        // at i + 4.
                        int valCode = Int32.Parse(Convert.ToChar(ans[i + 1]).ToString() + Convert.ToChar(ans[i + 2]).ToString() + Convert.ToChar(ans[i + 3]).ToString());

                        strVal = "";
                        List<byte> valBytes = new List<byte>();
                        for (int j = i + 4; j < startSep; j++)
                        {
                            strVal += Convert.ToChar(ans[j]).ToString();
                            valBytes.Add(ans[j]);
                        }

                        if (mValues.ContainsKey((SPSI_Moneris)valCode))
                        {
                            mValues[(SPSI_Moneris)valCode] = strVal;
                        }
                        else
                        {
                            mValues.Add((SPSI_Moneris)valCode, strVal);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
            }
        }
        /// <summary>
        /// Parses a positional reply. The first three characters become TRANSACTION_STATUS. Each
        /// field ended by a separator or EOT is then numbered from 1 and stored under the key
        /// FindSpsiValueFromPosition gives for that position. Text after the last separator or EOT
        /// is never stored. Example for a sale-type request: 0 0 0 FS X FS stores 00 under key 0
        /// (position 1 is unmapped) and X under key 100 (position 2).
        /// </summary>
        public void ManageAnswerPospad(List<byte> ans, int transactionType)
        {
            string strVal;

            byte[] data = ans.ToArray();
            int position = 0;

            try
            {
                int nextSep, endSep;
                // endSep starts at 0, so the first field's text begins at index 1 and the reply's
                // first character is never part of any field.
                nextSep = endSep = 0;

                // The status is read before the scan, so a reply shorter than three bytes throws
                // here and the error is only logged.
                strVal = Convert.ToChar(ans[0]).ToString() + Convert.ToChar(ans[1]).ToString() + Convert.ToChar(ans[2]).ToString();
                if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_STATUS))
                {
                    mValues[SPSI_Moneris.TRANSACTION_STATUS] = strVal;
                }
                else
                {
                    mValues.Add(SPSI_Moneris.TRANSACTION_STATUS, strVal);
                }

                for (int i = 0; i < ans.Count; i++)
                {
                    if ((ans[i] == (int)CanCommand.FieldSeparator) || (ans[i] == (int)CanCommand.EOT))
                    {
                        // nextSep holds the previous boundary and endSep the current one, so the
                        // field is the bytes strictly between them.
                        nextSep = endSep;
                        endSep = i;

                        position++;

                        // Unmapped positions return 0, so every such field overwrites the same key
                        // 0 entry.
                        int key = FindSpsiValueFromPosition(transactionType, position);

                        strVal = "";
                        List<byte> valBytes = new List<byte>();
                        for (int j = (nextSep + 1); j < endSep; j++)
                        {
                            strVal += Convert.ToChar(ans[j]).ToString();
                            valBytes.Add(ans[j]);
                        }
                        // Key 102 is split: characters 0 to 5 go under 102 and 6 to 11 under 103,
                        // so 123456789012 becomes 123456 and 789012. A value shorter than 12
                        // characters stores neither key, leaving any earlier entries.
                        if(key==102)
                        {
                            if(strVal.Length >= 12)
                            {
                                key = 102;
                                if (mValues.ContainsKey((SPSI_Moneris)key))
                                {
                                    mValues[(SPSI_Moneris)key] = strVal.Substring(0,6);
                                }
                                else
                                {
                                    mValues.Add((SPSI_Moneris)key, strVal.Substring(0, 6));
                                }

                                key = 103;
                                if (mValues.ContainsKey((SPSI_Moneris)key))
                                {
                                    mValues[(SPSI_Moneris)key] = strVal.Substring(6, 6);
                                }
                                else
                                {
                                    mValues.Add((SPSI_Moneris)key, strVal.Substring(6, 6));
                                }
                            }
                        }
                        else if(key==303)
                        {
                            // Values 3 and 6 become 0, and 4 and 5 become 1; any other text is
                            // stored as received.
                            if(strVal =="3" || strVal=="6")
                            {
                                strVal = Convert.ToString(0);
                            }
                            else if (strVal == "4" || strVal == "5")
                            {
                                strVal = Convert.ToString(1);
                            }
                            if (mValues.ContainsKey((SPSI_Moneris)key))
                            {
                                mValues[(SPSI_Moneris)key] = strVal;
                            }
                            else
                            {
                                mValues.Add((SPSI_Moneris)key, strVal);
                            }
                        }
                        else if (key == 304)
                        {
                            // Values 1 and 2 swap to 2 and 1. Value 4 is dropped through continue,
                            // so the key keeps its earlier value. The boundary indexes were
                            // already advanced, so later fields stay aligned.
                            if (strVal == "1")
                            {
                                strVal = Convert.ToString(2);
                            }
                            else if (strVal == "2")
                            {
                                strVal = Convert.ToString(1);
                            }
                            else if (strVal == "4")
                            {
                                continue;
                            }

                            if (mValues.ContainsKey((SPSI_Moneris)key))
                            {
                                mValues[(SPSI_Moneris)key] = strVal;
                            }
                            else
                            {
                                mValues.Add((SPSI_Moneris)key, strVal);
                            }
                        }
                        else if (key == 315)
                        {
                            // Letters become digits: M or N to 0, P to 1, S to 2 and B to 3. Any
                            // other text is stored unchanged.
                            if (strVal == "M" || strVal =="N")
                            {
                                strVal = Convert.ToString(0);
                            }
                            else if (strVal == "P")
                            {
                                strVal = Convert.ToString(1);
                            }
                            else if (strVal == "S")
                            {
                                strVal = Convert.ToString(2);
                            }
                            else if (strVal == "B")
                            {
                                strVal = Convert.ToString(3);

                            }
                            if (mValues.ContainsKey((SPSI_Moneris)key))
                            {
                                mValues[(SPSI_Moneris)key] = strVal;
                            }
                            else
                            {
                                mValues.Add((SPSI_Moneris)key, strVal);
                            }
                        }
                        else
                        {
                            if (mValues.ContainsKey((SPSI_Moneris)key))
                            {
                                mValues[(SPSI_Moneris)key] = strVal;
                            }
                            else
                            {
                                mValues.Add((SPSI_Moneris)key, strVal);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
            }

        }

        /// <summary>
        /// Maps a field's 1-based position in a reply to an SPSI key for the given transaction
        /// type, returning 0 for any position or type without an entry. The TRANSACTION_UPDATE
        /// table holds the same keys as the sale table two positions later, for example key 100 at
        /// 4 instead of 2. It lacks the sale table's position 46.
        /// </summary>
        private int FindSpsiValueFromPosition(int transactionType, int position)
        {
            int ret = 0;
            try
            {
                switch (transactionType)
                {
                    // Types 1, 2, 24 and cancel share one layout, the same group that gets a
                    // terminal reset before sending.
                    case 1:
                    case 2:
                    case 24:
                    case (int)EftTransactionType.TRANSACTION_CANCEL:


                        // Cas particulier : toutes les autres positions sont défaillantes ...

                        switch (position)
                        {
                            case 2:
                                ret = 100;
                                break;
                            case 5:
                                ret = 401;
                                break;
                            case 6:
                                ret = 403;
                                break;
                            case 7:
                                ret = 303;
                                break;
                            case 8:
                                ret = 102;
                                break;
                            case 9:
                                ret = 109;
                                break;
                            case 10:
                                ret = 1001;
                                break;
                            case 12:
                                ret = 105;
                                break;
                            case 13:
                                ret = 106;
                                break;
                            case 14:
                                ret = 107;
                                break;
                            case 19:
                                ret = 302;
                                break;
                            case 21:
                                ret = 301;
                                break;
                            case 22:
                                ret = 304;
                                break;
                            case 23:
                                ret = 305;
                                break;
                            case 24:
                                ret = 717;
                                break;
                            case 25:
                                ret = 315;
                                break;
                            case 28:
                                ret = 400;
                                break;
                            case 29:
                                ret = 112;
                                break;
                            case 34:
                                ret = 306;
                                break;
                            case 35:
                                ret = 311;
                                break;
                            case 36:
                                ret = 312;
                                break;
                            case 37:
                                ret = 313;
                                break;
                            case 38:
                                ret = 307;
                                break;
                            case 39:
                                ret = 314;
                                break;
                            case 40:
                                ret = 308;
                                break;
                            case 41:
                                ret = 309;
                                break;
                            case 46:
                                ret = 111;
                                break;

                        }

                        break;

                    case (int)EftTransactionType.TRANSACTION_UPDATE:

                        // Cas particulier : toutes les autres positions sont défaillantes ...

                        switch (position)
                        {
                            case 4:
                                ret = 100;
                                break;
                            case 7:
                                ret = 401;
                                break;
                            case 8:
                                ret = 403;
                                break;
                            case 9:
                                ret = 303;
                                break;
                            case 10:
                                ret = 102;
                                break;
                            case 11:
                                ret = 109;
                                break;
                            case 12:
                                ret = 1001;
                                break;
                            case 14:
                                ret = 105;
                                break;
                            case 15:
                                ret = 106;
                                break;
                            case 16:
                                ret = 107;
                                break;
                            case 21:
                                ret = 302;
                                break;
                            case 23:
                                ret = 301;
                                break;
                            case 24:
                                ret = 304;
                                break;
                            case 25:
                                ret = 305;
                                break;
                            case 26:
                                ret = 717;
                                break;
                            case 27:
                                ret = 315;
                                break;
                            case 30:
                                ret = 400;
                                break;
                            case 31:
                                ret = 112;
                                break;
                            case 36:
                                ret = 306;
                                break;
                            case 37:
                                ret = 311;
                                break;
                            case 38:
                                ret = 312;
                                break;
                            case 39:
                                ret = 313;
                                break;
                            case 40:
                                ret = 307;
                                break;
                            case 41:
                                ret = 314;
                                break;
                            case 42:
                                ret = 308;
                                break;
                            case 43:
                                ret = 309;
                                break;
                        }
                        break;

                    // Close batch has its own layout: positions 6 to 13, 19 and 20 carry key 601
                    // and keys in the 500 range.
                    case (int)EftTransactionType.TRANSACTION_CLOSE_BATCH:
                        switch (position)
                        {
                            case 2:
                                ret = 100;
                                break;
                            case 3:
                                ret = 102;
                                break;
                            case 4:
                                ret = 401;
                                break;
                            case 5:
                                ret = 303;
                                break;
                            case 6:
                                ret = 601;
                                break;
                            case 7:
                                ret = 500;
                                break;
                            case 8:
                                ret = 504;
                                break;
                            case 9:
                                ret = 505;
                                break;
                            case 10:
                                ret = 507;
                                break;
                            case 11:
                                ret = 508;
                                break;
                            case 12:
                                ret = 510;
                                break;
                            case 13:
                                ret = 511;
                                break;
                            case 19:
                                ret = 502;
                                break;

                            case 20:
                                ret = 503;
                                break;


                        }
                        break;

                    // Type 78 maps only positions 2, 3 and 5; every other field lands under key 0.
                    case 78:

                        switch (position)
                        {
                            case 2:
                                ret = 100;
                                break;
                            case 3:
                                ret = 306;
                                break;
                            case 5:
                                ret = 299;
                                break;

                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + transactionType.ToString() + ": " + ex.ToString(), activeLogPath);
                ret = 0;
            }

            return ret;
        }
    }
}
