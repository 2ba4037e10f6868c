/*
 * Sets up the Moneris terminal link and runs the iPP320 transaction path of the Moneris CAN
 * processor. OpenPort checks that the terminal can be reached, then stores the lane's link
 * settings in pipeValues. ClosePort releases the serial port kept for the lane, and
 * CreateSerialPort builds that port from the request. SendTransactionIpp320 opens its own link
 * through OpenPortP400Pospad, writes one command, and polls for replies every 10 ms until a final
 * status arrives, the timeout passes or the host relay ends; it then reads the parsed fields in
 * the shared mValues to fill the response. Both public entry points first store the request's log
 * path in the shared activeLogPath field.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
        /// <summary>
        /// Initialization: checks the terminal link and keeps the settings in pipeValues. Model 8
        /// is tested with a TCP connect to IpAddress:NoPort. The POSPAD models use the link
        /// CommunicationType names (1 TCP, 0 serial); for serial the port is made here from the
        /// request's port settings and kept in pipeValues.ComDetail, which the dispatcher copies
        /// into every later request. The link is closed again: each transaction opens its own.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // success is true only when the connect or the POSPAD open succeeds; an exception
            // leaves it false and the reason goes only to the log.
            bool success = false;
            string message = "";
            TcpClient client = null;
            SerialPort port = null;

            activeLogPath = request.LogPath;

            // For model 8 the connect only proves the terminal can be reached: either it succeeds
            // or it throws, and the client is closed below in both cases.
            if (request.DeviceModel == 8)
            {
                client = new TcpClient();
                try
                {
                    client.Connect(request.IpAddress, Convert.ToInt32(request.NoPort));
                    success = true;
                }
                catch (Exception ex)
                {
                    LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                }
            }
            else
            {
                try
                {
                    // Serial link: an open port kept from an earlier initialization is closed
                    // before a new port, built from this request's settings, replaces it in
                    // ComDetail.
                    if (request.CommunicationType == 0)
                    {
                        if (request.ComDetail != null && request.ComDetail.IsOpen)
                        {
                            request.ComDetail.Close();
                        }
                        request.ComDetail = CreateSerialPort(request);
                    }
                    // OpenPortP400Pospad returns the client or port it opened through its out
                    // parameters so they can be closed below, and any failure text it sets is kept
                    // in message.
                    success = OpenPortP400Pospad(request, out client, out port, out message);
                }
                catch (Exception ex)
                {
                    LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                }
            }

            // Close errors are only logged and do not change success.
            try
            {
                if (client != null) client.Close();
                if (port != null && port.IsOpen) port.Close();
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
            }

            if (success)
            {
                // Language 1 gives the French text, for example "OUVERTURE DU PORT OK"; any other
                // code gives English.
                message = (request.Language == 1) ? "OUVERTURE DU PORT OK" : "OPEN PORT OK";

                // pipeValues changes only on success, so a failed re-initialization keeps the
                // settings of the last one that worked.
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
                // The stored language is OriginalLanguage, not the Language this method uses for
                // its messages.
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.PrintOnPOS = request.PrintOnPOS;
                pipeValues.ComDetail = request.ComDetail;
            }
            else if (message == "")
            {
                message = (request.Language == 1) ? "OUVERTURE DU PORT IMPOSSIBLE" : "CANNOT OPEN PORT";
            }

            // Convert.ToInt32 on a bool gives 1 for true and 0 for false.
            response.Result = Convert.ToInt32(success);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return success;
        }

        /// <summary>
        /// Closes the serial port kept for the lane, if it is open. TCP links are never kept open
        /// between calls.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            // success starts true, so a lane with no open serial port (TCP, or nothing kept) still
            // reports a successful close.
            bool success = true;

            try
            {
                if (request.ComDetail != null && request.ComDetail.IsOpen)
                {
                    request.ComDetail.Close();
                }
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                success = false;
            }

            if (request.Language == 1)
            {
                response.Message = success ? "FERMETURE DU PORT OK" : "FERMETURE DU PORT IMPOSSIBLE";
            }
            else
            {
                response.Message = success ? "CLOSE PORT OK" : "CANNOT CLOSE PORT";
            }
            response.Result = Convert.ToInt32(success);
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return success;
        }

        /// <summary>
        /// The serial port for NoPort with the request's settings. The name is "COM" + NoPort; the
        /// optional setting SerialPortName gives another pattern, {0} standing for NoPort (for
        /// example /dev/ttyS{0}). Byte size 0 keeps 8 data bits, and baud rate 0 keeps 9600.
        /// </summary>
        private static SerialPort CreateSerialPort(IVelbeTecRequest request)
        {
            string pattern = ConfigurationManager.AppSettings["SerialPortName"];
            if (string.IsNullOrEmpty(pattern))
            {
                pattern = "COM{0}";
            }

            // With the default pattern, NoPort 3 gives "COM3"; with the pattern /dev/ttyS{0} it
            // gives "/dev/ttyS3".
            SerialPort port = new SerialPort(string.Format(pattern, request.NoPort));
            if (request.BaudRate != 0) port.BaudRate = (int)request.BaudRate;
            if (request.ByteSize != 0) port.DataBits = (int)request.ByteSize;
            // The value is cast directly to the .NET Parity order: 0 None, 1 Odd, 2 Even, 3 Mark,
            // 4 Space.
            port.Parity = (Parity)request.Parity;
            // 2 gives two stop bits and 3 gives one and a half; any other value, 0 and 1 included,
            // gives one.
            port.StopBits = (request.StopBits == 2) ? StopBits.Two : (request.StopBits == 3) ? StopBits.OnePointFive : StopBits.One;
            // Values 0 to 3 map in .NET Handshake order (None, XOnXOff, RequestToSend,
            // RequestToSendXOnXOff); larger values give None.
            port.Handshake = (request.FlowControl <= 3) ? (Handshake)request.FlowControl : Handshake.None;
            return port;
        }

        /// <summary>
        /// Ingenico iPP320 (model 9) over the POSPAD link: the model-9 command the request type
        /// names is written (TerminalConfig sends ExtConfig as an extended configuration 87), then
        /// replies are read until a frame with a final status arrives or the timeout passes. In SPT
        /// mode over serial the host traffic is relayed as on the P400. The reply is parsed by field
        /// position; an approval is read from the host code, and receipts and the batch report are
        /// built here when the POS prints. response.Code holds the final status (160 asks the
        /// dispatcher for a re-initialization).
        /// </summary>
        public bool SendTransactionIpp320(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            bool returnValue = false;
            string returnMsg = "";
            string noTransaction = "";
            int amount = 0;
            int extras = 0;
            int tip = 0;
            int totalAmount = 0;
            int cardType = 0;
            int cashBackAmount = 0;
            int tipAmount = 0;
            int surchargeAmount = 0;
            string ticketCustomer = "";
            string ticketMerchant = "";
            string ticketShort = "";
            string track2Code = "";
            bool timeoutReached = false;
            bool finalReceived = false;
            bool hostComEnded = false;
            List<byte> bytes = new List<byte>();
            TcpClient mySocket = null;
            SerialPort mySerialPort = null;
            Moneris_POSPAD_Mode terminalMode = Moneris_POSPAD_Mode.NONE;
            // Every language code except 1 (French) gets English text, including 0 and unknown
            // codes.
            bool english = request.Language != 1;

            // The timeout is in milliseconds because the loop compares it with TotalMilliseconds;
            // 0 means 180000 ms, three minutes.
            uint timeout = (request.Timeout == 0) ? 180000 : request.Timeout;
            activeLogPath = request.LogPath;
            // Reset first, so a call that never gets a final frame reports code 0.
            response.Code = 0;

            // The extended configuration has its own builder; every other type goes through the
            // POSPAD builder, and an empty result means the type is not supported.
            string command = (request.TransactionType == (int)LanvaliaEftTypeTransaction.EftExtendedConfiguration) ?
                EFT_ExtendedConfiguration(request) : GetRequestMessageP400Pospad(request);

            // Without a command no link is opened, and the response gets only the error text and
            // its zero defaults.
            if (command == "")
            {
                returnMsg = english ? GatewayConst.ERR_EN_OPERATION_NOT_SUPPORTED : GatewayConst.ERR_FR_OPERATION_NOT_SUPPORTED;
            }
            else if (OpenPortP400Pospad(request, out mySocket, out mySerialPort, out returnMsg))
            {
                // Item2 is the terminal mode, which decides whether the loop relays host traffic
                // or just reads.
                terminalMode = GetTerminalModeP400Pospad(request, mySocket, mySerialPort).Item2;

                LogToFile("Terminal <- " + command, request.LogPath);
                // dtStart is taken before the write, so the write time counts against the timeout.
                DateTime dtStart = DateTime.Now;
                WriteDataP400Pospad(request, command, mySocket, mySerialPort);

                while (!finalReceived && !timeoutReached && !hostComEnded)
                {
                    // The deadline is checked before the read, so one last read still happens
                    // after it passes, and a final frame found in that read is treated as final,
                    // not as a timeout.
                    timeoutReached = (DateTime.Now - dtStart).TotalMilliseconds > timeout;
                    try
                    {
                        string respStr;
                        // SPT mode over serial: the relay call's return is handled as a terminal
                        // frame, and an empty return ends the loop as hostComEnded.
                        if (terminalMode == Moneris_POSPAD_Mode.SPT_MODE && request.CommunicationType == 0)
                        {
                            respStr = DoHostCommunicationP400Pospad(request, mySerialPort);
                            hostComEnded = (respStr.Length == 0);
                        }
                        else
                        {
                            respStr = ReadDataP400Pospad(request, mySocket, mySerialPort);
                        }

                        if (respStr != string.Empty)
                        {
                            // Cleared only when a chunk arrives, so after the loop bytes holds the
                            // last chunk, the one with the final status, for ManageAnswerPospad.
                            bytes.Clear();
                            bytes.AddRange(Encoding.UTF8.GetBytes(respStr));
                            LogToFile("Terminal -> " + BytesConvertedToString(bytes), request.LogPath);

                            // Only the status is used here; the host message built from the frame
                            // is discarded, and a chunk with no status or no EOT leaves respCode
                            // empty so polling goes on.
                            FormatFromPospadToMoneris(bytes, out string respCode);
                            if (respCode.Length > 0)
                            {
                                finalReceived = true;
                                // The status is three ASCII digits, for example "000" gives Code
                                // 0; TryParse falls back to 0.
                                response.Code = Int32.TryParse(respCode, out int code) ? code : 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                    }
                    // A 10 ms pause between polls keeps the loop from spinning.
                    Thread.Sleep(10);
                }

                if (finalReceived)
                {
                    // The first verdict comes from the terminal status alone: APPROVED, PRINT_ONLY
                    // and the codes 6, 7 and 98 count as success.
                    returnValue = (response.Code == (int)SPSI_Response_Codes.APPROVED) || (response.Code == 6) || (response.Code == 7) ||
                        (response.Code == (int)SPSI_Response_Codes.PRINT_ONLY) || (response.Code == 98);

                    switch (request.TransactionType)
                    {
                        // For these types an APPROVED status is only provisional: the host
                        // response code, when present, replaces both response.Code and
                        // returnValue, so a host decline turns the result into a failure.
                        case 1:
                        case 2:
                        case 24:
                        case 29:
                        case 78:
                            if (response.Code == (int)SPSI_Response_Codes.APPROVED)
                            {
                                // ManageAnswerPospad fills mValues from the final frame; each
                                // field is read only if present, and empty amounts stay 0.
                                ManageAnswerPospad(bytes, request.TransactionType);

                                if (mValues.ContainsKey(SPSI_Moneris.AUTHORIZATION_NUMBER))
                                {
                                    noTransaction = mValues[SPSI_Moneris.AUTHORIZATION_NUMBER];
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_CODE))
                                {
                                    response.Code = GetResponseCodeFromHostCode(mValues[SPSI_Moneris.HOST_RESPONSE_CODE]);
                                    returnValue = GetApprovalFromHostCode(mValues[SPSI_Moneris.HOST_RESPONSE_CODE]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.HOST_RESPONSE_TEXT))
                                {
                                    returnMsg = mValues[SPSI_Moneris.HOST_RESPONSE_TEXT];
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.CASHBACK_AMOUNT) && mValues[SPSI_Moneris.CASHBACK_AMOUNT].Length > 0)
                                {
                                    cashBackAmount = Convert.ToInt32(mValues[SPSI_Moneris.CASHBACK_AMOUNT]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.TIP_AMOUNT) && mValues[SPSI_Moneris.TIP_AMOUNT].Length > 0)
                                {
                                    tipAmount = Convert.ToInt32(mValues[SPSI_Moneris.TIP_AMOUNT]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.SURCHARGE_AMOUNT) && mValues[SPSI_Moneris.SURCHARGE_AMOUNT].Length > 0)
                                {
                                    surchargeAmount = Convert.ToInt32(mValues[SPSI_Moneris.SURCHARGE_AMOUNT]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.TOTAL_AMOUNT) && mValues[SPSI_Moneris.TOTAL_AMOUNT].Length > 0)
                                {
                                    totalAmount = Convert.ToInt32(mValues[SPSI_Moneris.TOTAL_AMOUNT]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_NAME))
                                {
                                    cardType = GetTypeFromCustomerCard(mValues[SPSI_Moneris.CUSTOMER_CARD_NAME]);
                                }
                                if (mValues.ContainsKey(SPSI_Moneris.CUSTOMER_CARD_TRACK2_DATA))
                                {
                                    track2Code = mValues[SPSI_Moneris.CUSTOMER_CARD_TRACK2_DATA];
                                }

                                // Example: total 2500, tip 300, no cashback or surcharge gives
                                // extras 300, tip flag 1 and amount 2200; with cashback 500 and
                                // tip 300, extras is 800 and the flag stays 0 because 300 is not
                                // more than 500.
                                extras = cashBackAmount + tipAmount + surchargeAmount;
                                if (tipAmount > (cashBackAmount + surchargeAmount))
                                {
                                    tip = 1;
                                }
                                amount = totalAmount - extras;

                                // Type 78 never builds receipts; PrintReceipt is set only when the
                                // customer receipt comes out non-empty.
                                if (request.TransactionType != 78 && request.PrintOnPOS == 1)
                                {
                                    ReceiptToPrint(request.Language, request.NoCheck, false, request.DeviceModel, out ticketCustomer, out ticketMerchant, out ticketShort);
                                    if (ticketCustomer != "")
                                    {
                                        response.PrintReceipt = 1;
                                    }
                                }
                            }
                            break;

                        case 13:
                            // Type 13 parses the final frame whatever its status, and sets
                            // PrintReceipt only when the report text is non-empty.
                            ManageAnswerPospad(bytes, request.TransactionType);
                            if (request.PrintOnPOS == 1)
                            {
                                PrintBatchCloseIpp320(request.Language, out string report);
                                if (report != "")
                                {
                                    response.PrintReceipt = 1;
                                    response.ReportDetail = report;
                                }
                            }
                            break;
                    }

                    // Message order: host text first, then SUCCESS/SUCCES on approval, then the
                    // POSPAD status text, and finally the generic text for the response code.
                    if (returnMsg == "")
                    {
                        if (returnValue)
                        {
                            returnMsg = english ? "SUCCESS" : "SUCCES";
                        }
                        else
                        {
                            returnMsg = GetMessageFromTxnStatusMonerisPospad(request.Language, response.Code);
                            if (returnMsg == "")
                            {
                                returnMsg = GetMessageFromResponseCode(request.Language, response.Code);
                            }
                        }
                    }
                }
                else if (timeoutReached)
                {
                    // The loop ran out of time without a final frame; response.Timeout tells the
                    // POS apart from a decline.
                    response.Timeout = true;
                    returnMsg = english ? "TIMEOUT" : "DELAI D'ATTENTE DEPASSE";
                }
                else
                {
                    // Reached when the host relay ended before any final frame arrived.
                    returnMsg = english ? "TRANSACTION NOT COMPLETED" : "TRANSACTION NON COMPLETEE";
                }

                try
                {
                    // The link was opened by this call, so it is closed here; close errors are
                    // only logged.
                    if (mySocket != null && mySocket.Connected) mySocket.Close();
                    if (mySerialPort != null && mySerialPort.IsOpen) mySerialPort.Close();
                }
                catch (Exception ex)
                {
                    LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
                }
            }

            // The response is filled on every path, an unsupported command included; the amounts
            // stay 0 unless an approved financial reply was parsed.
            response.Message = returnMsg;
            response.NoTransaction = noTransaction;
            response.Amount = amount;
            response.Amount2 = extras;
            response.Tip = tip;
            response.Total = totalAmount;
            response.CardBrand = cardType;
            response.Result = Convert.ToInt32(returnValue);
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            response.CustomerReceipt = ticketCustomer;
            response.MerchantReceipt = ticketMerchant;
            response.CustomerShortReceipt = ticketShort;
            response.Track2 = track2Code;

            return returnValue;
        }

        /// <summary>
        /// Reads only what is already buffered and returns right away: the Elavon processor's
        /// reader.
        /// </summary>
        private static string ReadData(NetworkStream network, string LogPath)
        {
            // The Elavon reader does the work, so both processors read buffered network data the
            // same way.
            return EftElavonCANProcess.ReadData(network, LogPath);
        }

        /// <summary>
        /// Reads one POSPAD terminal frame, status&lt;FS&gt;data&lt;EOT&gt; (leading ACK/NAK link bytes are
        /// skipped). statusCode is the 3-digit status when the frame is complete, and "" for a
        /// chunk that does not start with a status or has no EOT yet. The returned bytes are the
        /// message for the Moneris host: the data after the status and its separator, without the
        /// EOT, preceded by its length on two bytes (high byte first). A frame with no data gives an
        /// empty list, meaning nothing to relay.
        /// </summary>
        private List<byte> FormatFromPospadToMoneris(List<byte> terminalBytes, out string statusCode)
        {
            List<byte> hostMessage = new List<byte>();
            statusCode = "";

            int start = 0;
            // Leading ACK/NACK bytes are skipped; for example ACK ACK "000"... gives start 2.
            while (start < terminalBytes.Count && (terminalBytes[start] == (byte)DATA.ACK || terminalBytes[start] == (byte)DATA.NACK))
            {
                start++;
            }

            // end is -1 when there is no EOT; end < start + 3 also catches a frame with fewer than
            // three bytes before its EOT, so no status is read.
            int end = terminalBytes.LastIndexOf((byte)DATA.EOT);
            if (end < start + 3)
            {
                return hostMessage;
            }
            // All three status bytes must be ASCII digits; otherwise the chunk is treated as
            // having no status.
            for (int i = start; i < start + 3; i++)
            {
                if (terminalBytes[i] < '0' || terminalBytes[i] > '9')
                {
                    return hostMessage;
                }
            }
            statusCode = Encoding.ASCII.GetString(terminalBytes.ToArray(), start, 3);

            int dataStart = start + 3;
            // The separator after the status is optional and is skipped only when present.
            if (dataStart < end && terminalBytes[dataStart] == (byte)CanCommand.FieldSeparator)
            {
                dataStart++;
            }
            // Example: ACK "000" FS "ABCDE" EOT gives start 1, end 10 and dataStart 5, so length
            // is 5 and the message is 0x00 0x05 followed by ABCDE.
            int length = end - dataStart;
            if (length > 0)
            {
                // The two-byte header, high byte first, can hold lengths up to 65535.
                hostMessage.Add((byte)(length >> 8));
                hostMessage.Add((byte)(length & 0xFF));
                hostMessage.AddRange(terminalBytes.GetRange(dataStart, length));
            }
            return hostMessage;
        }

        /// <summary>
        /// Wraps a Moneris host reply (already without its length header) for the terminal: the
        /// completion command 99 carrying the host data as its field, ended by EOT.
        /// </summary>
        private string FormatFromMonerisToPospad(string hostData)
        {
            // ToString("00") pads the command number to two digits; for example host data "XYZ"
            // becomes "99", FS, "XYZ", EOT.
            return ((int)Transaction_Type_Moneris_Pospad.COMPLETION).ToString("00")
                + Convert.ToChar((byte)CanCommand.FieldSeparator).ToString()
                + hostData
                + Convert.ToChar((byte)DATA.EOT).ToString();
        }
    }
}
