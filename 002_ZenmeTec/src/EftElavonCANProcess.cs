/*
 * Drives a payment terminal over TCP and turns its replies into response fields and printable JSON
 * receipts. OpenPort and ClosePort only probe or acknowledge the link. SendTransactionIp encodes
 * one request with an EFT_ builder, opens a fresh connection, writes the request and polls
 * ReadData until the reply settles or a timer expires. The reply bytes are split into numbered
 * fields in mValues by ManageAnswer, or by CloseBatchToPrint for a batch close, and the receipt
 * and report builders read only that dictionary. SendTransactionIp resets mValues and
 * activeLogPath first, so every helper must run after that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;

namespace ZenmeTec
{
    /// <summary>
    /// Keeps per-transaction state in mValues and activeLogPath. An instance therefore carries the
    /// fields of its latest reply until the next SendTransactionIp call clears them, and every
    /// receipt or report built in between reads those fields.
    /// </summary>
    public class EftElavonCANProcess : EftProcessTools
    {
        /// <summary>
        /// Checks that the terminal's TCP endpoint accepts a connection, for transaction types 20
        /// and 19, by connecting and closing at once without sending any bytes. Result is 1 on
        /// success and 0 after a failed connect. Only a success copies the link, serial and timeout
        /// settings into pipeValues. Any other transaction type skips the probe and still reports
        /// success with an empty message, because success starts as true.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool success = false;
            // message stays empty whenever Language is neither 0 nor 1, because every text in this
            // method is picked by an if/else-if on those two values only.
            string message = "";
            int portNumber = 0;
            string ipAddress = "";
            // The client is created even for types that run no probe; for types 19 and 20 it is
            // closed right after a successful Connect.
            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();

            // Success is assumed from here on, so only a caught connection exception can clear it.
            success = true;

            // Types 20 and 19 run the same probe. They differ only in the success text (OPEN PORT
            // OK versus SUCCESS) and in whether the stored language is updated further down.
            if (request.TransactionType == 20)
            {
                if (request.Language == 0)
                {
                    message = "OPEN PORT OK";
                }
                else if (request.Language == 1)
                {
                    message = "OUVERTURE DU PORT OK";
                }

                // NoPort passes through Convert.ToInt32 outside the try. A value that method
                // cannot convert throws out of OpenPort instead of producing the CANNOT OPEN PORT
                // message.
                portNumber = Convert.ToInt32(request.NoPort);
                ipAddress = request.IpAddress;
                try
                {
                    // Connect blocks until the endpoint accepts or refuses. The socket is closed
                    // straight away because the probe only needs to know that a connection can be
                    // made; SendTransactionIp opens its own connection later.
                    client.Connect(ipAddress, portNumber);

                    client.Close();

                }
                catch (Exception e)
                {
                    // Any exception, such as a refused connection or an address that cannot be
                    // resolved, is logged with its full text. It then turns the result into a
                    // failure with a port-error message in the request's language.
                    LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                    success = false;

                    if (request.Language == 0)
                    {
                        message = "CANNOT OPEN PORT";
                    }
                    else if (request.Language == 1)
                    {
                        message = "OUVERTURE DU PORT IMPOSSIBLE";
                    }
                }
            }
            else if (request.TransactionType == 19)
            {
                // Type 19 repeats the connect-and-close probe of type 20. Its success text is
                // SUCCESS or SUCCÈS, and its failure text is the same port error.
                if (request.Language == 0)
                {
                    message = "SUCCESS";
                }
                else if (request.Language == 1)
                {
                    message = "SUCCÈS";
                }

                portNumber = Convert.ToInt32(request.NoPort);
                ipAddress = request.IpAddress;
                try
                {
                    client.Connect(ipAddress, portNumber);

                    client.Close();

                }
                catch (Exception e)
                {
                    LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                    success = false;

                    if (request.Language == 0)
                    {
                        message = "CANNOT OPEN PORT";
                    }
                    else if (request.Language == 1)
                    {
                        message = "OUVERTURE DU PORT IMPOSSIBLE";
                    }
                }
            }

            // Convert.ToInt32 on a bool gives 1 for true and 0 for false, which is the Result code
            // written to the response.
            response.Result = Convert.ToInt32(success);

            response.Message = message;

            // The identifying fields are echoed whether or not the probe succeeded, so the caller
            // can match the response to its request even after a failure.
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            // Only a successful probe records the settings in pipeValues. After a failed probe,
            // the values from an earlier good call stay in place.
            if (success)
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
                // Only the Initialization carries the POS's language; a state test (19) has none.
                if (request.TransactionType == 20)
                    pipeValues.Language = request.OriginalLanguage;
                pipeValues.PrintOnPOS = request.PrintOnPOS;
            }

            return success;
        }

        /// <summary>
        /// Does no network work. It always reports success with a close message in language 0 or 1
        /// and echoes the acquirer, transaction type and device model; unlike OpenPort, it does not
        /// echo NoPort.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            bool success = false;
            string message = "";

            success = true;

            if (request.Language == 0)
            {
                message = "CLOSE PORT OK";
            }
            else if (request.Language == 1)
            {
                message = "FERMETURE DU PORT OK";
            }

            response.Result = Convert.ToInt32(success);
            response.Message = message;

            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return success;
        }



        /// <summary>
        /// Drains whatever the socket already holds without waiting. It loops only while
        /// DataAvailable is true, decodes each chunk as UTF-8 and appends it to the result. An
        /// empty string means nothing was waiting at that instant, which is what SendTransactionIp
        /// treats as the end of a reply once some bytes have arrived.
        /// </summary>
        internal static string ReadData(NetworkStream network, string LogPath)
        {
            String responseData = String.Empty;
            // The 10000-byte buffer limits one Read call, not the reply. The loop keeps reading
            // while more data is waiting, so longer replies arrive over several chunks.
            Byte[] data = new Byte[10000];
            Int32 bytes = 0;

            try
            {
                /* Read Cycle! */
                while (network.DataAvailable)
                {
                    // Read returns how many bytes it placed in the buffer, and only that many are
                    // decoded. Bytes left over from an earlier, longer read are therefore never
                    // appended again.
                    bytes = network.Read(data, 0, data.Length);
                    responseData += String.Format("{0}", Encoding.UTF8.GetString(data, 0, bytes));
                }

                return responseData;
            }
            catch (Exception e)
            {
                // The text decoded before the exception is still returned, so a failure in the
                // middle of a reply looks to the caller like a shorter reply.
                LogToFile("***Erreur: " + e.ToString(), LogPath);
                return responseData;
            }
        }

        /// <summary>
        /// Runs one terminal transaction from start to finish: it builds the request text for the
        /// type, connects to IpAddress and NoPort, sends the text, collects the reply, parses it
        /// and fills response. Types 1, 2, 4, 13, 24 and 29 have builders. Any other type leaves
        /// the request empty and ends with TRANSACTION NOT COMPLETED after the connect attempt.
        /// True is returned only when the reply's status is 00 or 01, no timer forced the exit,
        /// and, when printing on the POS, a customer receipt was built.
        /// </summary>
        public bool SendTransactionIp(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            bool success = false;
            string message = "";
            uint timeout = 0;
            string noTransaction = "";
            int amount = 0;
            int cashBackAmount = 0;
            int SurchargeAmount = 0;
            int TipAmount = 0;
            int TotalAmount = 0;
            int TotalAmount2 = 0;
            int tip = 0;
            string transResultCode = "";
            LanvaliaEftCardBrand cardType = LanvaliaEftCardBrand.Unknown;
            string customerReceipt = "";
            string merchantReceipt = "";
            string batchReport = "";
            bool deviceRetry = false;
            bool askedCancel = false;
            bool finished = false;
            bool timeout2 = false;
            DateTime dt = DateTime.Now;
            DateTime start = DateTime.Now;
            // answer gathers the reply as bytes across all polls, and parsing works on it rather
            // than on the decoded text. Its Count decides when a non-batch reply is complete and
            // whether a reply arrived at all.
            List<byte> answer = new List<byte>();
            bool isReprint = false;
            System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient();
            int portNumber = 0;
            string ipAddress = "";
            bool hasSentAck = false;

            //*** Timeout ***
            timeout = request.Timeout;

            // A zero Timeout selects the default. The value is compared with elapsed milliseconds
            // below, so 180000 means three minutes after the request is written.
            if (timeout == 0)
                timeout = 180000;

            //*** Return values ***
            merchantReceipt = "";
            customerReceipt = "";
            transResultCode = "";
            noTransaction = "";
            cardType = LanvaliaEftCardBrand.Unknown;
            amount = 0;
            TipAmount = 0;
            TotalAmount = 0;
            tip = 0;
            string pipe_ans = "";

            // Stored in the field so that ManageAnswer, the receipt builders and the code-mapping
            // helpers log to this request's file; those methods take no log path of their own.
            activeLogPath = request.LogPath;

            // Clearing here keeps fields from a previous reply out of this transaction's status
            // check, amounts and receipts. It must happen before any reply is parsed, because the
            // parsers add to the dictionary without clearing it.
            mValues.Clear();

            // Each EFT_ builder returns the text sent to the terminal. Types 24 and 29 both send a
            // void. Type 4 also sets isReprint, which later becomes the duplicate flag for the
            // receipts.
            switch (request.TransactionType)
            {
                case 1:
                    {
                        pipe_ans = EFT_Sale(request);

                        break;
                    }
                case 2:
                    {
                        pipe_ans = EFT_Refund(request);

                        break;
                    }
                case 13:
                    {
                        //fait une transaction close batch
                        pipe_ans = EFT_Close_Batch(request);

                        break;
                    }
                case 24:
                    {
                        pipe_ans = EFT_Void(request);

                        break;
                    }
                case 29:
                    {
                        pipe_ans = EFT_Void(request);

                        break;
                    }
                case 4:
                    {
                        pipe_ans = EFT_Reprint_Receipt(request);
                        isReprint = true;

                        break;
                    }
            }

            // An empty request text means no case matched the transaction type. success stays
            // false, so the connect below still runs but nothing is written to the terminal.
            if (pipe_ans == "")
            {
                success = false;
            }
            else
            {
                success = true;
            }

            // A new connection is opened for every transaction. When Connect fails, success is
            // cleared and the port-error message is set; the final else branch keeps that message
            // because it is no longer empty.
            portNumber = Convert.ToInt32(request.NoPort);
            ipAddress = request.IpAddress;
            try
            {
                client.Connect(ipAddress, portNumber);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                success = false;

                if (request.Language == 0)
                {
                    message = "CANNOT OPEN PORT";
                }
                else if (request.Language == 1)
                {
                    message = "OUVERTURE DU PORT IMPOSSIBLE";
                }
            }

            // Reached only with a non-empty request and an open connection. success is then
            // recomputed from the reply: it drops to false and only a status of 00 or 01 sets it
            // back.
            if (success)
            {
                success = false;

                // The outgoing text is logged before the write, so the log shows the request even
                // if the write fails.
                LogToFile("Terminal <- " + pipe_ans, request.LogPath);

                // Translate the passed message to UTF-8 bytes
                Byte[] sendBytes = Encoding.UTF8.GetBytes(pipe_ans);

                // Get a client stream for reading and writing 
                NetworkStream stream = client.GetStream();

                // Send the message to the connected TcpServer 
                stream.Write(sendBytes, 0, sendBytes.Length);

                // start marks the send time for the overall timeout. dt, set when the method
                // began, drives a separate 15-second window that only a byte of value 17 in the
                // reply can push forward.
                start = DateTime.Now;

                StreamReader sr = new StreamReader(stream);

                string res = "";

                // Polls about every 10 ms until the reply is judged complete or a timer fires. For
                // close batch nothing sets finished, so this loop ends only through askedCancel.
                while (!finished && !askedCancel)
                {
                    // The check runs at the top of each pass, and the pass that sets it still
                    // reads and processes waiting data. Example: with Timeout 0 and no byte of
                    // value 17 arriving, the 15-second window ends the loop long before the 180000
                    // ms limit.
                    askedCancel = ((DateTime.Now - dt).TotalSeconds > 15) || (DateTime.Now - start).TotalMilliseconds > timeout;

                    if (askedCancel) LogToFile("Timeout", request.LogPath);

                    // Each pass fetches whatever arrived since the last one; res_n is empty when
                    // nothing was waiting at that moment.
                    string res_n = ReadData(stream, request.LogPath);

                    res += res_n;

                    if (res_n != String.Empty)
                    {
                        // Characters of this chunk are copied into answer up to the first one of
                        // value 17. That character and the rest of the chunk are skipped, and dt
                        // is reset, so the 15-second window starts again from this pass.
                        for (int i = 0; i < res_n.Length; i++)
                        {
                            if (res_n[i] != 17)
                            {
                                // A character above 255 cannot be held in one byte and is stored
                                // as '?', so answer always holds exactly one byte per decoded
                                // character.
                                answer.Add(res_n[i] <= 255 ? Convert.ToByte(res_n[i]) : (byte)'?');
                            }
                            else
                            {
                                dt = DateTime.Now;
                                break;
                            }
                        }

                        // Once any reply bytes are held, the fixed text 990 is written back after
                        // a 200 ms pause, and timeout2 records this so the log shows it. For every
                        // type except close batch, deviceRetry then blocks further writes. For
                        // close batch the text is written again after every later non-empty read.
                        if (answer.Count > 0)
                        {
                            if (!deviceRetry)
                            {
                                // The pause comes before the write. Polling then resumes, so later
                                // bytes from the terminal keep accumulating in answer.
                                Thread.Sleep(200);

                                pipe_ans = "990";
                                timeout2 = true;

                                sendBytes = Encoding.UTF8.GetBytes(pipe_ans);

                                stream.Write(sendBytes, 0, sendBytes.Length);

                                if (request.TransactionType != 13)
                                {
                                    //on s'assure de bien fermer le devive
                                    deviceRetry = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // After some bytes have arrived, a poll that finds nothing waiting ends a
                        // non-batch reply. Close batch ignores this test and keeps reading until a
                        // timer stops the loop.
                        if ((answer.Count > 0) && request.TransactionType != 13)
                            finished = true;
                    }

                    // The short sleep keeps the loop from spinning. Together with the empty-read
                    // test above, a gap of about one poll interval after data has arrived is
                    // enough to end a non-batch reply.
                    Thread.Sleep(10);
                }

                // A timed-out loop is treated as finished, so a partial reply is still parsed.
                // askedCancel itself is kept and later replaces the message with TIMEOUT, except
                // where the close-batch branch clears it.
                if (askedCancel) finished = true;

                // With no reply bytes nothing is parsed. The status, amounts, brand and receipts
                // keep their initial values.
                if (answer.Count > 0)
                {
                    // finished is true here on every path, because the loop stops only on finished
                    // or askedCancel and the latter was folded into it just above.
                    if (finished && !hasSentAck)
                    {
                        if (request.TransactionType != 13)
                        {
                            // The received reply is logged before parsing, followed by the written
                            // 990 text when one was sent.
                            LogToFile("Terminal -> " + BytesConvertedToString(answer), request.LogPath);                          

                            if (timeout2)
                            {
                                LogToFile("Terminal <- 990", request.LogPath);
                            }

                            // ManageAnswer runs without frame handling, so the status comes from
                            // the first two bytes. Everything after this point reads the reply
                            // only through mValues.
                            ManageAnswer(answer, false);

                            LogToFile("Answer managed", request.LogPath);
                        }
                        else
                        {
                            // The batch report is parsed and formatted only when PrintOnPOS is 1.
                            // The reply's status is stored first so the status check below reads
                            // this reply. For close-batch the loop can only exit through
                            // askedCancel; clearing it keeps a settled batch from being reported
                            // as TIMEOUT further down.
                            mValues[SPSI_Elavon.TRANSACTION_STATUS] = new string(answer.Take(2).Select(b => (char)b).ToArray());
                            askedCancel = false;

                            // Without PrintOnPOS set to 1, the close-batch path only logs nothing
                            // further; the status stored just above then decides success and
                            // message by itself.
                            if (request.PrintOnPOS == 1)
                            {
                                LogToFile("Terminal -> " + BytesConvertedToString(answer), request.LogPath);
                                
                                if (timeout2)
                                {
                                    LogToFile("Terminal <- 990", request.LogPath);
                                }

                                // CloseBatchToPrint both adds the remaining reply fields to
                                // mValues and formats the report. batchReport comes back empty
                                // when nothing printable was found or when the parse or layout
                                // threw.
                                CloseBatchToPrint(answer, request.Language, out batchReport);

                                // A report sets PrintReceipt, hands the JSON to ReportDetail and
                                // sets a success text. An empty report yields NO RECORDS FOUND
                                // when no message was set yet. The status and host-text checks
                                // below can still replace either text.
                                if (batchReport != "")
                                {
                                    response.PrintReceipt = 1;
                                    response.ReportDetail = batchReport;

                                    if (request.Language == 0)
                                    {
                                        message = "SUCCESS";
                                    }
                                    else if (request.Language == 1)
                                    {
                                        message = "SUCCÈS";
                                    }
                                }
                                else if ((batchReport == "") && (message == ""))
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
                        }

                        // The status decides the result: 00 and 01 succeed, and anything else
                        // fails with text from GetMessageFromTransactionStatus. Example: status 12
                        // gives CANCELLED BY USER in language 0. With no status entry in mValues,
                        // success stays false and message is left as it is.
                        if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_STATUS))
                        {
                            transResultCode = mValues[SPSI_Elavon.TRANSACTION_STATUS];

                            if (transResultCode == "00" || transResultCode == "01")
                            {
                                success = true;
                            }
                            else
                            {
                                success = false;
                                message = GetMessageFromTransactionStatus(request.Language, transResultCode);
                            }
                        }

                        // Host response text, whenever the reply carries it, replaces the status
                        // message, including on an approved reply.
                        if (mValues.ContainsKey(SPSI_Elavon.HOST_RESPONSE_TEXT))
                        {
                            message = mValues[SPSI_Elavon.HOST_RESPONSE_TEXT];
                        }

                        if (mValues.ContainsKey(SPSI_Elavon.REFERENCE_NUMBER))
                        {
                            noTransaction = mValues[SPSI_Elavon.REFERENCE_NUMBER];
                        }

                        // Amounts are read as whole numbers in the same units the reply uses.
                        // ReceiptToPrint prints these fields divided by 100, so 1500 is reported
                        // here as 1500 and printed as $15.00. These fields must be numeric, since
                        // Convert.ToInt32 throws otherwise and nothing in this method catches it.
                        if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_AMOUNT))
                        {
                            amount = Convert.ToInt32(mValues[SPSI_Elavon.TRANSACTION_AMOUNT]);
                        }

                        if (mValues.ContainsKey(SPSI_Elavon.CASHBACK_AMOUNT))
                        {
                            cashBackAmount = Convert.ToInt32(mValues[SPSI_Elavon.CASHBACK_AMOUNT]);
                        }

                        if (mValues.ContainsKey(SPSI_Elavon.TIP_AMOUNT))
                        {
                            TipAmount = Convert.ToInt32(mValues[SPSI_Elavon.TIP_AMOUNT]);
                        }

                        if (mValues.ContainsKey(SPSI_Elavon.SURCHARGE_AMOUNT))
                        {
                            SurchargeAmount = Convert.ToInt32(mValues[SPSI_Elavon.SURCHARGE_AMOUNT]);
                        }

                        if (mValues.ContainsKey(SPSI_Elavon.TOTAL_AMOUNT))
                        {
                            TotalAmount = Convert.ToInt32(mValues[SPSI_Elavon.TOTAL_AMOUNT]);
                        }

                        // Amount2 is the sum of the extras, and Tip is a flag set when the tip
                        // alone exceeds cashback plus surcharge. Example: tip 200, cashback 0,
                        // surcharge 50 give Amount2 250 and Tip 1. Tip 100 with cashback 100 gives
                        // Amount2 200 and Tip 0.
                        TotalAmount2 = TipAmount + cashBackAmount + SurchargeAmount;

                        if (TipAmount > cashBackAmount + SurchargeAmount)
                        {
                            tip = 1;
                        }

                        // The reply's card code is mapped to the brand enum; cardType stays
                        // Unknown when the reply has no card type.
                        if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_CARD_TYPE))
                        {
                            cardType = GetCustomerCardType(mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE]);
                        }

                        // Receipts are built only for non-batch types that print on the POS.
                        // ReceiptToPrint reads everything from mValues, so it must come after
                        // ManageAnswer.
                        if (request.TransactionType != 13)
                        {
                            if (request.PrintOnPOS == 1)
                            {
                                // request.Language serves as the merchant language, and
                                // ReceiptToPrint takes the customer language from the reply.
                                // isReprint becomes the duplicate flag, which adds the DUPLICATE
                                // banner and also decides whether the two tickets are swapped.
                                ReceiptToPrint(request, request.Language, request.NoCheck, isReprint, out customerReceipt, out merchantReceipt);

                                LogToFile("Receipt formatted", request.LogPath);

                                // When a customer receipt exists, a reprint always reports success
                                // text. Any other type fills an empty message with SUCCESS or
                                // TRANSACTION NOT COMPLETED according to success.
                                if (customerReceipt != "")
                                {
                                    if (request.TransactionType == 4)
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

                                    // PrintReceipt is set only when a customer receipt exists; a
                                    // merchant receipt alone does not set it.
                                    response.PrintReceipt = 1;

                                    if ((message == "") && (success))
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

                                    if ((message == "") && (!success))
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
                                    // When no customer receipt was built and the message is still
                                    // empty, the status table is tried for non-approved,
                                    // non-reprint replies. NO RECORDS FOUND is the last fallback.
                                    if (message == "")
                                    {
                                        if (transResultCode != "00" && transResultCode != "01" && request.TransactionType != 4)
                                        {
                                            message = GetMessageFromTransactionStatus(request.Language, transResultCode);
                                        }

                                        if (message == "") //pas de message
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

                                    // Without a customer receipt the transaction is reported as
                                    // failed even after an approved status, because printing on
                                    // the POS was requested.
                                    success = false;
                                }
                            }
                        }
                    }
                }

                // A timer exit overrides every earlier message with TIMEOUT and fails the
                // transaction, even if a partial reply was parsed. Close batch avoids this only
                // when a reply arrived, since its branch cleared askedCancel.
                if (askedCancel)
                {
                    success = false;
                    // response.Timeout is set only here, and only to true. On other paths it keeps
                    // whatever value the caller's response object already held.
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
                else if (answer.Count == 0)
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
            else if (message == "")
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


            // Runs on every path that returns normally, including after a failed Connect.
            client.Close();

            // Every output field is written whether or not the transaction succeeded. The receipts
            // stay empty unless ReceiptToPrint ran and produced them.
            response.Message = message;
            // NoTransaction is the reply's reference number, or empty when the reply has none. A
            // later void request sends request.NoTransaction as its reference field.
            response.NoTransaction = noTransaction;
            response.Amount = amount;
            response.Amount2 = TotalAmount2;
            response.Tip = tip;
            response.Total = TotalAmount;
            // The brand enum is passed on as its integer value.
            response.CardBrand = Convert.ToInt32(cardType);

            response.Result = Convert.ToInt32(success);


            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            // The receipt strings are the JSON tickets from ReceiptToPrint. Which ticket lands in
            // which field depends on the duplicate swap inside that method.
            response.CustomerReceipt = customerReceipt;
            response.MerchantReceipt = merchantReceipt;

            return success;
        }

        /// <summary>
        /// Parses a reply into mValues. The first two characters are the status, stored under key
        /// 101. Each later field starts with a byte of value 28, followed by a three-digit key, and
        /// runs to the next such byte or to the end. With manageSTXETX true, the status is read
        /// after one leading byte and the last two bytes are left out of the final field. Any
        /// exception is logged and stops parsing, keeping the fields already stored.
        /// </summary>
        public void ManageAnswer(List<byte> ans, bool manageSTXETX)
        {
            // An empty reply leaves mValues untouched.
            if (ans.Count != 0)
            {
                string value = "";
                try
                {
                    byte[] ans_array = ans.ToArray();

                    int begin = 0;
                    int end = ans.Count - (manageSTXETX ? 2 : 0);

                    if (manageSTXETX)
                    {
                        // With framing, the status sits at positions 1 and 2; otherwise at 0 and
                        // 1. A reply too short for those positions throws here and is caught,
                        // leaving mValues unchanged.
                        value = Convert.ToChar(ans[1]).ToString() + Convert.ToChar(ans[2]).ToString();
                    }
                    else
                    {
                        value = Convert.ToChar(ans[0]).ToString() + Convert.ToChar(ans[1]).ToString();
                    }

                    //on met la valeur de retour
                    int key = 101;

                    // Key 101 is cast to the enum, so it shares a slot with whatever SPSI_Elavon
                    // member has that number, and it overwrites any earlier value there.
                    if (mValues.ContainsKey((SPSI_Elavon)key))
                    {
                        mValues[(SPSI_Elavon)key] = value;
                    }
                    else
                    {
                        mValues.Add((SPSI_Elavon)key, value);
                    }

                    // Both markers start at the end of the usable data. The backward scan below
                    // then ends each field where the separator found before it began.
                    end = ans.Count - (manageSTXETX ? 2 : 0);
                    begin = ans.Count - (manageSTXETX ? 2 : 0);

                    // Example: '0','0',<28>,'0','0','1','1','5','0','0',<28>,'0','0','2','1' is 15
                    // bytes. The scan meets index 10 first and stores key 2 = "1", then meets
                    // index 2 and stores key 1 = "1500". Starting at Count-2 means a separator in
                    // the last byte is never examined, and index 0 belongs to the status.
                    for (int i = ans.Count - 2; i > 0; i--)
                    {
                        if (ans[i] == 28)
                        {
                            end = begin;
                            begin = i;

                            // The three bytes after a separator must be digit characters;
                            // otherwise int.Parse throws and the catch ends parsing. A separator
                            // with fewer than three bytes after it indexes past the list and also
                            // ends parsing.
                            int key2 = int.Parse(Convert.ToChar(ans[i + 1]).ToString() + Convert.ToChar(ans[i + 2]).ToString() + Convert.ToChar(ans[i + 3]).ToString());
                            string value2 = "";

                            List<byte> val2 = new List<byte>();

                            // Each value byte becomes the character with the same code through
                            // Convert.ToChar, with no UTF-8 decoding. A byte of 233 therefore
                            // becomes é in the stored value.
                            for (int j = i + 4; j < end; j++)
                            {
                                value2 += Convert.ToChar(ans[j]).ToString();
                                val2.Add(ans[j]);
                            }

                            // mValues is a class field cleared at the start of each transaction,
                            // so a field missing from this reply stays absent.
                            if (mValues.ContainsKey((SPSI_Elavon)key2))
                            {
                                // Because the scan runs backward, a key repeated within one reply
                                // ends up holding the value of its first occurrence in the
                                // message.
                                mValues[(SPSI_Elavon)key2] = value2;
                            }
                            else
                            {
                                mValues.Add((SPSI_Elavon)key2, value2);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Errors go to activeLogPath, the path set by the current SendTransactionIp
                    // call.
                    LogToFile("***Erreur: " + e.ToString(), activeLogPath);
                }
            }
        }

        /// <summary>
        /// Builds two JSON tickets from mValues and the request. strTicketJsonCustomer is written
        /// in the merchant language and gets the MERCHANT COPY label. strTicketJsonMerchant uses
        /// the customer language and gets CUSTOMER COPY. Any exception, such as a missing status
        /// entry or a field too short to slice, is logged and leaves both receipts empty. At the
        /// end the tickets are assigned to the outputs, swapped unless duplicate is true.
        /// </summary>
        private void ReceiptToPrint(IVelbeTecRequest request, int languageMerch, int noCheck, bool duplicate, out string receiptCustomer, out string receiptMerchant)
        {
            // nbrLine is the style passed by reference to AddLineToTicket and is set again before
            // each line. nbrLineCustomer and nbrLineMerchant are the counters that become each
            // ticket's LineCount.
            int nbrLine = 0;
            string str = "";
            string strTicketJsonCustomer = "";
            string strTicketJsonMerchant = "";

            int nbrLineCustomer = 0;
            int nbrLineMerchant = 0;

            string strCart = "";
            int nbrChar = 0;

            string transactionTime = "";

            // hasContent turns true once any reply field is printed. If it stays false, both
            // tickets are returned empty, even though blank lines were already added.
            bool hasContent = false;

            // hasContentMerchant gates the status block. It is set by a positive transaction
            // amount, or directly when the status is outside 00, 01 and 99.
            bool hasContentMerchant = false;

            string strCardType = "";

            string acctType = "";
            string acctType2 = "";
            string entryMode = "";
            string entryMode2 = "";

            int languageCustomer = 0;

            // hasHeader records that a tip, cashback or surcharge above zero was printed, which is
            // the condition for the TOTAL line.
            bool hasHeader = false;

            string validation_temp = "";
            try
            {

                // The raw card-type string is kept. The value "00" later selects the unmasked
                // account line and lets a failed reply keep its copy labels and its MERCHANT COPY
                // ticket.
                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_CARD_TYPE))
                {
                    strCardType = mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE];
                }
                // The customer language comes from the reply when present and otherwise falls back
                // to the merchant language. A non-numeric value throws and empties both receipts.
                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_LANGUAGE))//customer language
                {
                    languageCustomer = Convert.ToInt32(mValues[SPSI_Elavon.CUSTOMER_LANGUAGE]);
                }
                else //par défaut on affiche le languageMerch
                {
                    languageCustomer = languageMerch;
                }

                //*** reçu - headers ***
                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER1))
                {
                    // Each present header field is fitted to width 38 and added to both tickets in
                    // style 0. Header fields are the only lines here that are identical on both
                    // tickets apart from the footers and the date line.
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER1];
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER2))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER2];
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER3))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER3];
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER4))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER4];

                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER5))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER5];
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER6))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER6];
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER7))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER7];
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                //on laisse une ligne après le header
                BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                //*** reçu 1 - transaction type ***
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_TYPE))
                {
                    // The transaction-type line also reads CUSTOMER_CARD_TYPE without checking for
                    // it. A reply with a type but no card type therefore ends in the catch with
                    // both receipts empty. Type codes other than 0, 3 and 5 produce an empty
                    // title.
                    nbrLine = 3; //double largeur/hauteur
                    if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_TYPE))
                    {
                        str = GetTransactionDescriptionFromCode(languageMerch, mValues[SPSI_Elavon.TRANSACTION_TYPE], mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE]);
                        str = TextWithSpaceAtTheEnd(str, 42, true);
                        AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                        str = GetTransactionDescriptionFromCode(languageCustomer, mValues[SPSI_Elavon.TRANSACTION_TYPE], mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE]);
                        str = TextWithSpaceAtTheEnd(str, 42, true);
                        AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                        hasContent = true;
                    }
                }
                // duplicate is true for reprints. The DUPLICATE or DUPLICATA banner goes on both
                // tickets, each in its own language, right below the type line.
                if (duplicate)
                {
                    nbrLine = 3; //double largeur/hauteur

                    if (languageMerch == 0)
                    {
                        str = "DUPLICATE";
                    }
                    else if (languageMerch == 1)
                    {
                        str = "DUPLICATA";
                    }
                    str = TextWithSpaceAtTheEnd(str, 42, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "DUPLICATE";
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "DUPLICATA";
                    }
                    str = TextWithSpaceAtTheEnd(str, 42, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                }

                //*** reçu 1 - deom mode ***
                if (mValues.ContainsKey(SPSI_Elavon.DEMO_INDICATOR))
                {
                    // Only the presence of DEMO_INDICATOR is tested, so any value, even an empty
                    // one, adds the demo banner in style 3.
                    nbrLine = 3; //double largeur/hauteur

                    if (languageMerch == 0)
                    {
                        str = "DEMO MODE";
                    }
                    else if (languageMerch == 1)
                    {
                        str = "MODE DEMO";
                    }
                    str = TextWithSpaceAtTheEnd(str, 42, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "DEMO MODE";
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "MODE DEMO";
                    }
                    str = TextWithSpaceAtTheEnd(str, 42, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                //*** reçu - long ***
                BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                // A blank line always follows the banners, even when no header or type line was
                // printed.
                BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                // Identifier lines choose their prefix per ticket: MID or IDM for the merchant
                // number, TID or IDT for the terminal, each fitted to width 40.
                if (mValues.ContainsKey(SPSI_Elavon.MERCH_ID))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "MID: " + mValues[SPSI_Elavon.MERCH_ID];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "IDM: " + mValues[SPSI_Elavon.MERCH_ID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "MID: " + mValues[SPSI_Elavon.MERCH_ID];
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "IDM: " + mValues[SPSI_Elavon.MERCH_ID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.TERMINAL_ID))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "TID: " + mValues[SPSI_Elavon.TERMINAL_ID];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "IDT: " + mValues[SPSI_Elavon.TERMINAL_ID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "TID: " + mValues[SPSI_Elavon.TERMINAL_ID];
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "IDT: " + mValues[SPSI_Elavon.TERMINAL_ID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                // Reference and batch numbers print only for statuses 00, 01 and 99.
                // TRANSACTION_STATUS is indexed directly here and in later checks, so a reply
                // without a status ends in the catch. REF# is zero-padded to eight digits (1234
                // becomes 00001234) and BATCH # to six (12 becomes 000012). Non-numeric values
                // throw.
                if (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "99")
                {
                    if (mValues.ContainsKey(SPSI_Elavon.REFERENCE_NUMBER))
                    {
                        nbrLine = 0;

                        if (languageMerch == 0)
                        {
                            str = "REF#: " + Convert.ToInt32(mValues[SPSI_Elavon.REFERENCE_NUMBER]).ToString("00000000");
                        }
                        else if (languageMerch == 1)
                        {
                            str = "NO REF: " + Convert.ToInt32(mValues[SPSI_Elavon.REFERENCE_NUMBER]).ToString("00000000");
                        }

                        str = TextWithSpaceAtTheEnd(str, 40);
                        AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                        if (languageCustomer == 0)
                        {
                            str = "REF#: " + Convert.ToInt32(mValues[SPSI_Elavon.REFERENCE_NUMBER]).ToString("00000000");
                        }
                        else if (languageCustomer == 1)
                        {
                            str = "NO REF: " + Convert.ToInt32(mValues[SPSI_Elavon.REFERENCE_NUMBER]).ToString("00000000");
                        }

                        str = TextWithSpaceAtTheEnd(str, 40);
                        AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                        hasContent = true;
                    }

                    if (mValues.ContainsKey(SPSI_Elavon.BATCH_NUMBER))
                    {
                        nbrLine = 0;

                        if (languageMerch == 0)
                        {
                            str = "BATCH #: " + Convert.ToInt32(mValues[SPSI_Elavon.BATCH_NUMBER]).ToString("000000");
                        }
                        else if (languageMerch == 1)
                        {
                            str = "NO LOT: " + Convert.ToInt32(mValues[SPSI_Elavon.BATCH_NUMBER]).ToString("000000");
                        }

                        str = TextWithSpaceAtTheEnd(str, 40);
                        AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                        if (languageCustomer == 0)
                        {
                            str = "BATCH #: " + Convert.ToInt32(mValues[SPSI_Elavon.BATCH_NUMBER]).ToString("000000");
                        }
                        else if (languageCustomer == 1)
                        {
                            str = "NO LOT: " + Convert.ToInt32(mValues[SPSI_Elavon.BATCH_NUMBER]).ToString("000000");
                        }

                        str = TextWithSpaceAtTheEnd(str, 40);
                        AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                        hasContent = true;
                    }
                }

                // The retrieval reference prints for every status, padded to eight digits like the
                // reference number. A value that does not fit an Int32 throws and empties both
                // receipts.
                if (mValues.ContainsKey(SPSI_Elavon.RETRIEVAL_REFERENCE_NUMBER))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "RRN: " + Convert.ToInt32(mValues[SPSI_Elavon.RETRIEVAL_REFERENCE_NUMBER]).ToString("00000000");
                    }
                    else if (languageMerch == 1)
                    {
                        str = "NRE: " + Convert.ToInt32(mValues[SPSI_Elavon.RETRIEVAL_REFERENCE_NUMBER]).ToString("00000000");
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "RRN: " + Convert.ToInt32(mValues[SPSI_Elavon.RETRIEVAL_REFERENCE_NUMBER]).ToString("00000000");
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "NRE: " + Convert.ToInt32(mValues[SPSI_Elavon.RETRIEVAL_REFERENCE_NUMBER]).ToString("00000000");
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }
                // The six-character time hhmmss becomes hh:mm:ss followed by two spaces. It is
                // held for the date line and prints only if a date is also present. Fewer than six
                // characters make Substring throw.
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_TIME))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.TRANSACTION_TIME] ?? "";
                    transactionTime = str.Substring(0, 2) + ":" + str.Substring(2, 2) + ":" + str.Substring(4, 2)+ "  ";
                }
                // The six date characters abcdef are rearranged as cd/ef/ab, fitted to width 30
                // and followed by the held time. The result is one line shared by both tickets.
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_DATE))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.TRANSACTION_DATE] ?? "";
                    str = str.Substring(2, 2) + "/" + str.Substring(4, 2) + "/" + str.Substring(0, 2);
                    str = TextWithSpaceAtTheEnd(str, 30); //8letters-9 spaces
                    str = str + transactionTime;

                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                // The approval code is printed exactly as received, with no padding or numeric
                // conversion.
                if (mValues.ContainsKey(SPSI_Elavon.AUTHORIZATION_NUMBER))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "APPR CODE: " + mValues[SPSI_Elavon.AUTHORIZATION_NUMBER];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "CODE APPR: " + mValues[SPSI_Elavon.AUTHORIZATION_NUMBER];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "APPR CODE: " + mValues[SPSI_Elavon.AUTHORIZATION_NUMBER];
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "CODE APPR: " + mValues[SPSI_Elavon.AUTHORIZATION_NUMBER];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                //Trace Number
                if (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "99")
                {
                    // The trace line uses the same label in both languages. Like the reference
                    // number, it appears only for statuses 00, 01 and 99.
                    if (mValues.ContainsKey(SPSI_Elavon.TRACE_NUMBER))
                    {
                        nbrLine = 0;

                        if (languageMerch == 0)
                        {
                            str = "TRACE: " + mValues[SPSI_Elavon.TRACE_NUMBER];
                        }
                        else if (languageMerch == 1)
                        {
                            str = "TRACE: " + mValues[SPSI_Elavon.TRACE_NUMBER];
                        }

                        str = TextWithSpaceAtTheEnd(str, 40);
                        AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                        if (languageCustomer == 0)
                        {
                            str = "TRACE: " + mValues[SPSI_Elavon.TRACE_NUMBER];
                        }
                        else if (languageCustomer == 1)
                        {
                            str = "TRACE: " + mValues[SPSI_Elavon.TRACE_NUMBER];
                        }

                        str = TextWithSpaceAtTheEnd(str, 40);
                        AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                        hasContent = true;
                    }
                }

                //Employee Id
                if (request.NoEmployee != 0)
                {
                    // The employee number comes from the request, not the reply, and is skipped
                    // when it is zero.
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "EMPLOYEE ID: " + request.NoEmployee.ToString();
                    }
                    else if (languageMerch == 1)
                    {
                        str = "NO COMMIS: " + request.NoEmployee.ToString();
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "EMPLOYEE ID: " + request.NoEmployee.ToString();
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "NO COMMIS: " + request.NoEmployee.ToString();
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }


                //*** reçu 2 - détail de la transaction ***
                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ACCOUNT_TYPE))
                {
                    // Account type and entry mode are only computed here. They print as part of
                    // the card line below, so without a card type neither of them appears.
                    nbrLine = 0;

                    acctType = "/" + GetAccountTypeFromCode(languageMerch, mValues[SPSI_Elavon.CUSTOMER_ACCOUNT_TYPE]);
                    acctType2 = "/" + GetAccountTypeFromCode(languageCustomer, mValues[SPSI_Elavon.CUSTOMER_ACCOUNT_TYPE]);
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_CARD_ENTRY_MODE))
                {
                    nbrLine = 0;
                    //Card acquisition 0-Swiped 1-Chip 2-Proximity 3-Manual CP 4-Chip/Swiped 5-Chip/Manual 6-Manual CNP
                    entryMode = GetEntryModeShortDescriptionFromCode(languageMerch, mValues[SPSI_Elavon.CUSTOMER_CARD_ENTRY_MODE]);
                    entryMode2 = GetEntryModeShortDescriptionFromCode(languageCustomer, mValues[SPSI_Elavon.CUSTOMER_CARD_ENTRY_MODE]);
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_CARD_TYPE))
                {
                    // The card line joins brand and account type, then places the entry mode at
                    // the right: the text is fitted to 38 minus the mode's length, then the mode
                    // and two spaces are added. For Chip (4 characters) the width is 34, giving 40
                    // characters when that helper fills to the width.
                    nbrLine = 0;
                    validation_temp = mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE];
                    str= GetCustomerCardFromCode(languageMerch, mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE]) + acctType;
                    str = TextWithSpaceAtTheEnd(str, 38 - entryMode.Length);
                    str = str + entryMode + "  ";
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    str = GetCustomerCardFromCode(languageCustomer, mValues[SPSI_Elavon.CUSTOMER_CARD_TYPE]) + acctType2;
                    str = TextWithSpaceAtTheEnd(str, 38 - entryMode2.Length);
                    str = str + entryMode2 + "  ";
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ACCOUNT_NUMBER))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.CUSTOMER_ACCOUNT_NUMBER] ?? "";

                    if (validation_temp != "00")
                    {
                        str = TextWithSpaceAtTheEnd(str, 33);
                        str = str + "**/**  ";
                    }
                    else
                    {
                         str = TextWithSpaceAtTheEnd(str, 40);
                    }

                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    str = mValues[SPSI_Elavon.CUSTOMER_ACCOUNT_NUMBER] ?? "";
                    if (validation_temp != "00")
                    {
                        str = TextWithSpaceAtTheEnd(str, 33);
                        str = str + "**/**  ";
                    }
                    else
                    {
                        str = TextWithSpaceAtTheEnd(str, 40);
                    }

                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);

                    hasContent = true;
                }

                // Amount lines print only for statuses 00, 01 and 99. Any other status sets
                // hasContentMerchant directly, so the status block still prints.
                if (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "99")
                {
                    //on laisse une ligne avant les montants
                    BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                    BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                    if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_AMOUNT))
                    {
                        nbrLine = 3; //double largeur/hauteur
                        // Amounts arrive in hundredths, are parsed with the invariant culture and
                        // are divided by 100, so 1500 prints as $15.00. The label is fitted to 32
                        // minus the amount text's length; $15.00 is six characters, leaving 26. A
                        // zero amount prints nothing and leaves hasContentMerchant false.
                        decimal amount = Convert.ToDecimal(mValues[SPSI_Elavon.TRANSACTION_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                        if (amount > 0)
                        {
                            hasContentMerchant = true;

                            if (languageMerch == 0)
                            {
                                strCart = "$" + amount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " AMOUNT";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageMerch == 1)
                            {
                                strCart = "$" + amount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " MONTANT";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                            if (languageCustomer == 0)
                            {
                                strCart = "$" + amount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " AMOUNT";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageCustomer == 1)
                            {
                                strCart = "$" + amount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " MONTANT";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                            hasContent = true;
                        }
                    }

                    if (mValues.ContainsKey(SPSI_Elavon.TIP_AMOUNT))
                    {
                        nbrLine = 3; //double largeur/hauteur
                        // Tip, cashback and surcharge use the same layout as the amount line. Each
                        // sets hasHeader when above zero but leaves hasContentMerchant alone.
                        decimal tipAmount = Convert.ToDecimal(mValues[SPSI_Elavon.TIP_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                        if (tipAmount > 0)
                        {
                            hasHeader = true;

                            if (languageMerch == 0)
                            {
                                strCart = "$" + tipAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " TIP";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageMerch == 1)
                            {
                                strCart = "$" + tipAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " POURB";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                            if (languageCustomer == 0)
                            {
                                strCart = "$" + tipAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " TIP";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageCustomer == 1)
                            {
                                strCart = "$" + tipAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " POURB";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                            hasContent = true;
                        }
                    }

                    if (mValues.ContainsKey(SPSI_Elavon.CASHBACK_AMOUNT))
                    {
                        nbrLine = 3; //double largeur/hauteur
                        decimal cashbackAmount = Convert.ToDecimal(mValues[SPSI_Elavon.CASHBACK_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                        if (cashbackAmount > 0)
                        {
                            hasHeader = true;

                            if (languageMerch == 0)
                            {
                                strCart = "$" + cashbackAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " CASHBACK";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageMerch == 1)
                            {
                                strCart = "$" + cashbackAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " RETRAIT";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                            if (languageCustomer == 0)
                            {
                                strCart = "$" + cashbackAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " CASHBACK";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageCustomer == 1)
                            {
                                strCart = "$" + cashbackAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " RETRAIT";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);

                            hasContent = true;
                        }
                    }

                    if (mValues.ContainsKey(SPSI_Elavon.SURCHARGE_AMOUNT))
                    {
                        nbrLine = 3; //double largeur/hauteur
                        decimal surchargeAmount = Convert.ToDecimal(mValues[SPSI_Elavon.SURCHARGE_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                        if (surchargeAmount > 0)
                        {
                            hasHeader = true;

                            if (languageMerch == 0)
                            {
                                strCart = "$" + surchargeAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " SURCHARGE";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageMerch == 1)
                            {
                                strCart = "$" + surchargeAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " FRAIS SUPP.";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                            if (languageCustomer == 0)
                            {
                                strCart = "$" + surchargeAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " SURCHARGE";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }
                            else if (languageCustomer == 1)
                            {
                                strCart = "$" + surchargeAmount.ToString("0.00");
                                nbrChar = strCart.Length;
                                str = " FRAIS SUPP.";
                                str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                                str += strCart;
                            }

                            AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);

                            hasContent = true;
                        }
                    }

                    // TOTAL prints only after at least one extra was printed, so a plain sale
                    // shows its amount line alone. The single & evaluates both operands.
                    if ((mValues.ContainsKey(SPSI_Elavon.TOTAL_AMOUNT))&(hasHeader))
                    {
                        nbrLine = 3; //double largeur/hauteur
                        decimal totalAmount = Convert.ToDecimal(mValues[SPSI_Elavon.TOTAL_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                        if (languageMerch == 0)
                        {
                            strCart = "$" + totalAmount.ToString("0.00");

                            nbrChar = strCart.Length;
                            str = " TOTAL";
                            str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                            str += strCart;
                        }
                        else if (languageMerch == 1)
                        {
                            strCart = "$" + totalAmount.ToString("0.00");

                            nbrChar = strCart.Length;
                            str = " TOTAL";
                            str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                            str += strCart;
                        }

                        AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                        if (languageCustomer == 0)
                        {
                            strCart = "$" + totalAmount.ToString("0.00");

                            nbrChar = strCart.Length;
                            str = " TOTAL";
                            str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                            str += strCart;
                        }
                        else if (languageCustomer == 1)
                        {
                            strCart = "$" + totalAmount.ToString("0.00");

                            nbrChar = strCart.Length;
                            str = " TOTAL";
                            str = TextWithSpaceAtTheEnd(str, 32 - nbrChar);
                            str += strCart;
                        }

                        AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);

                        hasContent = true;
                    }

                }
                else
                {
                    hasContentMerchant = true;
                }

                // The status block needs a status entry and hasContentMerchant. An approved reply
                // with a zero amount therefore prints no status text. Approved codes use style 0,
                // all others style 2.
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_STATUS) & hasContentMerchant)
                {
                    //on laisse une ligne avant le message de transaction status
                    BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                    BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                    if (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "99")
                    {
                        nbrLine = 0; //normal
                    }
                    else
                    {
                        nbrLine = 2; //largeur/hauteur double
                    }

                    //on met le message du statut si approuvé, sinon le message de l'hôte ou le statut
                    str = "";

                    // Text choice: 00 and 01 use the approved description. Otherwise the host text
                    // is used when present, otherwise the status description, except that 99
                    // borrows the description of 00. Example: status 10 with no host text prints
                    // DECLINED or REFUSEE.
                    if ((mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00") || (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01"))
                    {
                        str = GetDescTransactionStatusFromCode(languageMerch,mValues[SPSI_Elavon.TRANSACTION_STATUS]);
                    }
                    else if (mValues.ContainsKey(SPSI_Elavon.HOST_RESPONSE_TEXT))
                    {
                        str = mValues[SPSI_Elavon.HOST_RESPONSE_TEXT];
                    }
                    else if (mValues[SPSI_Elavon.TRANSACTION_STATUS] != "99")
                    {
                        str = GetDescTransactionStatusFromCode(languageMerch, mValues[SPSI_Elavon.TRANSACTION_STATUS]);
                    }
                    else
                    {
                        str = GetDescTransactionStatusFromCode(languageMerch, "00");
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true); ;
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    str = "";

                    // The same choice is repeated for strTicketJsonMerchant in the customer
                    // language.
                    if ((mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00") || (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01"))
                    {
                        str = GetDescTransactionStatusFromCode(languageCustomer, mValues[SPSI_Elavon.TRANSACTION_STATUS]);
                    }
                    else if (mValues.ContainsKey(SPSI_Elavon.HOST_RESPONSE_TEXT))
                    {
                        str = mValues[SPSI_Elavon.HOST_RESPONSE_TEXT];
                    }
                    else if (mValues[SPSI_Elavon.TRANSACTION_STATUS] != "99")
                    {
                        str = GetDescTransactionStatusFromCode(languageCustomer, mValues[SPSI_Elavon.TRANSACTION_STATUS]);
                    }
                    else
                    {
                        str = GetDescTransactionStatusFromCode(languageCustomer, "00");
                    }


                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                }

                // Verification text goes only onto strTicketJsonCustomer. Values 0 and 1 give the
                // not-required text; 2 and 3 add a second blank line and a signature rule.
                if (mValues.ContainsKey(SPSI_Elavon.CVM_RESULT))
                {
                    BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                    nbrLine = 0;//normal

                    if (mValues[SPSI_Elavon.CVM_RESULT] == "0" || mValues[SPSI_Elavon.CVM_RESULT] == "1" ) //no
                    {
                        if (languageMerch == 0)
                        {
                            str = "SIGNATURE NOT REQUIRED";
                        }
                        else if (languageMerch == 1)
                        {
                            str = "SIGNATURE NON REQUISE";
                        }
                    }
                    else if (mValues[SPSI_Elavon.CVM_RESULT] == "2" || mValues[SPSI_Elavon.CVM_RESULT] == "3") //yes
                    {
                        BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                        str = "X_____________________________________ ";
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true); ;
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }


                //EMV infos
                if (mValues.ContainsKey(SPSI_Elavon.EMV_APPLICATION_LABEL))
                {
                    // EMV lines print the label, AID, TVR and TSI unchanged on both tickets. The
                    // one blank line before them depends on the label being present.
                    BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                    BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                    nbrLine = 0; //normal

                    if (languageMerch == 0)
                    {
                        str = mValues[SPSI_Elavon.EMV_APPLICATION_LABEL] ?? "";
                    }
                    else if (languageMerch == 1)
                    {
                        str = mValues[SPSI_Elavon.EMV_APPLICATION_LABEL] ?? "";
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = mValues[SPSI_Elavon.EMV_APPLICATION_LABEL] ?? "";
                    }
                    else if (languageCustomer == 1)
                    {
                        str = mValues[SPSI_Elavon.EMV_APPLICATION_LABEL] ?? "";
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.EMV_AID))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "AID: " + mValues[SPSI_Elavon.EMV_AID];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "AID: " + mValues[SPSI_Elavon.EMV_AID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "AID: " + mValues[SPSI_Elavon.EMV_AID];
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "AID: " + mValues[SPSI_Elavon.EMV_AID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.EMV_TVR))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "TVR: " + mValues[SPSI_Elavon.EMV_TVR];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "TVR: " + mValues[SPSI_Elavon.EMV_TVR];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "TVR: " + mValues[SPSI_Elavon.EMV_TVR];
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "TVR: " + mValues[SPSI_Elavon.EMV_TVR];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.EMV_TSI))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "TSI: " + mValues[SPSI_Elavon.EMV_TSI];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "TSI: " + mValues[SPSI_Elavon.EMV_TSI];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);

                    if (languageCustomer == 0)
                    {
                        str = "TSI: " + mValues[SPSI_Elavon.EMV_TSI];
                    }
                    else if (languageCustomer == 1)
                    {
                        str = "TSI: " + mValues[SPSI_Elavon.EMV_TSI];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }
                //end EMV infos

                //Endorsement Lines

                if (mValues.ContainsKey(SPSI_Elavon.ENDORSEMENT_LINE1))
                {
                    BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.ENDORSEMENT_LINE1] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.ENDORSEMENT_LINE2))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.ENDORSEMENT_LINE2] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.ENDORSEMENT_LINE3))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.ENDORSEMENT_LINE3] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.ENDORSEMENT_LINE4))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.ENDORSEMENT_LINE4] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.ENDORSEMENT_LINE5))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.ENDORSEMENT_LINE5] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.ENDORSEMENT_LINE6))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.ENDORSEMENT_LINE6] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    hasContent = true;
                }

                //Endorsement Lines - Customer
                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE1))
                {
                    BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE1] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE2))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE2] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE3))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE3] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE4))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE4] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE5))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE5] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE6))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.CUSTOMER_ENDORSEMENT_LINE6] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }
                // END Endorsement Lines - Customer

                //Receipt Footers
                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER1))
                {
                    // Footers go on both tickets with the same trailing-000 trim, after one blank
                    // line that depends on footer 1 being present.
                    BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                    BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER1] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER2))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER2] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER3))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER3] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER4))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER4] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER5))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER5] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER6))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER6] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_FOOTER7))
                {
                    nbrLine = 0;

                    str = mValues[SPSI_Elavon.RECEIPT_FOOTER7] ?? "";
                    if ((str.Substring(str.Length - 3, 3)) == "000")
                    {
                        str = str.Substring(0, (str.Length - 3));
                    }

                    str = TextWithSpaceAtTheEnd(str, 40, true);
                    AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                    AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    hasContent = true;
                }

                // Without any printable field both tickets become empty strings, which
                // SendTransactionIp reads as no receipt.
                if (hasContent)
                {

                    // The long condition reduces to: status 00, 01 or 99, or card type "00". Only
                    // then are the invoice number and the copy labels added.
                    if (mValues[SPSI_Elavon.TRANSACTION_STATUS] == "00" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "01" || mValues[SPSI_Elavon.TRANSACTION_STATUS] == "99"
                        || (mValues[SPSI_Elavon.TRANSACTION_STATUS] != "00" && mValues[SPSI_Elavon.TRANSACTION_STATUS] != "01" && mValues[SPSI_Elavon.TRANSACTION_STATUS] != "99" && strCardType == "00"))
                    {
                        //print invoice #
                        if (noCheck != 0)
                        {
                            // The invoice number comes from noCheck and is skipped when it is
                            // zero.
                            BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                            BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                            nbrLine = 0; //largeur
                            if (languageCustomer == 0)
                            {
                                str = "INVOICE#: " + noCheck.ToString();
                            }
                            else if (languageCustomer == 1)
                            {
                                str = "FACTURE#: " + noCheck.ToString();
                            }
                            str = TextWithSpaceAtTheEnd(str, 40);
                            AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);

                            if (languageMerch == 0)
                            {
                                str = "INVOICE#: " + noCheck.ToString();
                            }
                            else if (languageMerch == 1)
                            {
                                str = "FACTURE#: " + noCheck.ToString();
                            }
                            str = TextWithSpaceAtTheEnd(str, 40);
                            AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);
                        }
                        //print 2 copies txt

                        BlankLine(ref strTicketJsonCustomer, ref nbrLineCustomer);
                        BlankLine(ref strTicketJsonMerchant, ref nbrLineMerchant);

                        nbrLine = 0; //largeur

                        // Copy labels name the tickets: MERCHANT COPY on strTicketJsonCustomer in
                        // the merchant language, and CUSTOMER COPY on strTicketJsonMerchant in the
                        // customer language.
                        if (languageMerch == 0)
                        {
                            str = "MERCHANT COPY";
                        }
                        else if (languageMerch == 1)
                        {
                            str = "COPIE MARCHAND";
                        }
                        str = TextWithSpaceAtTheEnd(str, 40, true);
                        AddLineToTicket(ref strTicketJsonCustomer, ref nbrLineCustomer, ref nbrLine, ref str);


                        nbrLine = 0; //largeur

                        if (languageCustomer == 0)
                        {
                            str = "CUSTOMER COPY";
                        }
                        else if (languageCustomer == 1)
                        {
                            str = "COPIE CLIENT";
                        }
                        str = TextWithSpaceAtTheEnd(str, 40, true);
                        AddLineToTicket(ref strTicketJsonMerchant, ref nbrLineMerchant, ref nbrLine, ref str);
                    }

                    // The last character of the accumulated lines is cut, then the lines are
                    // wrapped as { "LineCount": n, "Lines": [ ... ] }, where n is that ticket's
                    // own counter.
                    strTicketJsonCustomer = strTicketJsonCustomer.Substring(0, strTicketJsonCustomer.Length - 1);
                    strTicketJsonCustomer = "{ \"LineCount\": " + nbrLineCustomer.ToString() + ", \"Lines\": [" + strTicketJsonCustomer + "] }";

                    strTicketJsonMerchant = strTicketJsonMerchant.Substring(0, strTicketJsonMerchant.Length - 1);
                    strTicketJsonMerchant = "{ \"LineCount\": " + nbrLineMerchant.ToString() + ", \"Lines\": [" + strTicketJsonMerchant + "] }";
                }
                else
                {
                    strTicketJsonMerchant = "";
               
                    strTicketJsonCustomer = "";
                }

                // For a status outside 00, 01 and 99 on a card type other than "00",
                // strTicketJsonCustomer is emptied after wrapping, leaving only
                // strTicketJsonMerchant.
                if (mValues[SPSI_Elavon.TRANSACTION_STATUS] != "00" && mValues[SPSI_Elavon.TRANSACTION_STATUS] != "01" && mValues[SPSI_Elavon.TRANSACTION_STATUS] != "99" && strCardType != "00")
                {
                    strTicketJsonCustomer = "";
                }
            }
            catch (Exception e)
            {
                LogToFile("Erreur: " + e.ToString(), activeLogPath);
                strTicketJsonMerchant = "";
                strTicketJsonCustomer = "";
            }

            // Without duplicate, receiptCustomer gets the CUSTOMER COPY ticket and receiptMerchant
            // the MERCHANT COPY ticket. With duplicate the assignment is direct, so
            // receiptCustomer gets the ticket labelled MERCHANT COPY.
            if (!duplicate)
            {
                receiptCustomer = strTicketJsonMerchant;
                receiptMerchant = strTicketJsonCustomer;
            }
            else
            {
                receiptCustomer = strTicketJsonCustomer;
                receiptMerchant = strTicketJsonMerchant;
            }
        }

        /// <summary>
        /// Builds the settlement report JSON from a close-batch reply. The fields are merged into
        /// the same mValues used for sale receipts, which is cleared at the start of each
        /// transaction.
        /// </summary>
        private void CloseBatchToPrint(List<byte> ans, int languageMerch, out string report)
        {
            int nbrLine = 0;
            string str = "";
            string strTicketJson = "";
            string strTicketText = "";
            // nbrLine2 becomes the report's LineCount, and nbSaleCount collects the count shown on
            // the TOTAL line.
            int nbrLine2 = 0;
            string strCart = "";
            int nbrChar = 0;
            int nbrCount = 0;

            string transactionTime = "";

            int nbSaleCount = 0;

            bool hasContent = false;

            string transactionStatus = "";

            byte[] Answer = ans.ToArray();

            try
            {

                // The status is the first two reply bytes; a one-byte reply throws and the report
                // comes back empty. Fields are parsed only for statuses 00, 01 and 99, but the
                // report below is built from mValues in every case.
                transactionStatus = Convert.ToChar(ans[0]).ToString() + Convert.ToChar(ans[1]).ToString();
                if (transactionStatus == "00" || transactionStatus == "01" || transactionStatus == "99")
                {
                    int begin = 0;
                    int end = 0;
                    // Fields are scanned forward and split on bytes 28 or 29, and a field is
                    // stored when the next separator is met. Example:
                    // '0','0',<28>,'0','0','1','X',<28>,'0','0','2','Y' stores key 1 = X at the
                    // second separator, while key 2 = Y has no separator after it and is not
                    // stored.
                    for (int i = 1; i <= ans.Count - 1; i++)
                    {
                        if ((ans[i] == 28) || (ans[i] == 29))
                        {
                            begin = end;
                            end = i;

                            // begin is 0 only at the first separator, which just marks where the
                            // first field starts.
                            if (begin > 0)
                            {
                                int key = int.Parse(Convert.ToChar(ans[begin + 1]).ToString() + Convert.ToChar(ans[begin + 2]).ToString() + Convert.ToChar(ans[begin + 3]).ToString());
                                string value = "";

                                List<byte> val = new List<byte>();

                                for (int j = begin + 4; j < end; j++)
                                {
                                    value += Convert.ToChar(ans[j]).ToString();
                                    val.Add(ans[j]);
                                }

                                // The scan runs forward, unlike ManageAnswer's, so a key repeated
                                // in the reply keeps its last value.
                                if (mValues.ContainsKey((SPSI_Elavon)key))
                                {
                                    mValues[(SPSI_Elavon)key] = value;
                                }
                                else
                                {
                                    mValues.Add((SPSI_Elavon)key, value);
                                }
                            }
                        }
                    }
                }

                //*** reçu - headers ***
                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER1))
                {
                    // Header lines go onto the single report ticket with the width-38 layout used
                    // on receipts.
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER1] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER2))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER2] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER3))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER3] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER4))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER4] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER5))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER5] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER6))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER6] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.RECEIPT_HEADER7))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.RECEIPT_HEADER7] ?? "";
                    str = TextWithSpaceAtTheEnd(str, 38, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                //*** reçu - Date/Time ***
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_TIME))
                {
                    // Date and time use the receipt layout: abcdef becomes cd/ef/ab, followed by
                    // hh:mm:ss.
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.TRANSACTION_TIME] ?? "";
                    transactionTime = str.Substring(0, 2) + ":" + str.Substring(2, 2) + ":" + str.Substring(4, 2) + "  ";
                }
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_DATE))
                {
                    nbrLine = 0;
                    str = mValues[SPSI_Elavon.TRANSACTION_DATE] ?? "";
                    str = str.Substring(2, 2) + "/" + str.Substring(4, 2) + "/" + str.Substring(0, 2);
                    str = TextWithSpaceAtTheEnd(str, 30); //8letters-9 spaces
                    str = str + transactionTime;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.TERMINAL_ID))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "TID: " + mValues[SPSI_Elavon.TERMINAL_ID];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "IDT: " + mValues[SPSI_Elavon.TERMINAL_ID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                //Batch Number
                if (mValues.ContainsKey(SPSI_Elavon.BATCH_NUMBER))
                {
                    // The batch number pads to three digits here: 7 prints as 007, while 1234
                    // keeps all four digits.
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "BATCH #: " + Convert.ToInt32(mValues[SPSI_Elavon.BATCH_NUMBER]).ToString("000");
                    }
                    else if (languageMerch == 1)
                    {
                        str = "NO LOT: " + Convert.ToInt32(mValues[SPSI_Elavon.BATCH_NUMBER]).ToString("000");
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.MERCH_ID))
                {
                    nbrLine = 0;

                    if (languageMerch == 0)
                    {
                        str = "MID: " + mValues[SPSI_Elavon.MERCH_ID];
                    }
                    else if (languageMerch == 1)
                    {
                        str = "IDM: " + mValues[SPSI_Elavon.MERCH_ID];
                    }

                    str = TextWithSpaceAtTheEnd(str, 40);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                //*** reçu - Titre du rapport ***
                BlankLine(ref strTicketJson, ref nbrLine2);

                // The report title prints whenever TRANSACTION_TYPE exists, whatever its value.
                if (mValues.ContainsKey(SPSI_Elavon.TRANSACTION_TYPE))
                {
                    nbrLine = 3; //double largeur/hauteur
                    if (languageMerch == 0)
                    {
                        str = "SETTLEMENT RPT";
                    }
                    else if (languageMerch == 1)
                    {
                        str = "RAP REGLEMENT";
                    }
                    str = TextWithSpaceAtTheEnd(str, 42, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.DEMO_INDICATOR))
                {
                    nbrLine = 3; //double largeur/hauteur

                    if (languageMerch == 0)
                    {
                        str = "DEMO MODE";
                    }
                    else if (languageMerch == 1)
                    {
                        str = "MODE DEMO";
                    }
                    str = TextWithSpaceAtTheEnd(str, 42, true);
                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref str);
                    hasContent = true;
                }

                BlankLine(ref strTicketJson, ref nbrLine2);

                //*** reçu 2 - montants ***
                if (mValues.ContainsKey(SPSI_Elavon.BATCH_SALE_AMOUNT))
                {
                    nbrLine = 0; //normal

                    // Sales line: the label is fitted to 20 minus the count's length, then the
                    // count is added, then the text is fitted to 38 minus the amount's length,
                    // then the amount is added. With 12 sales and $150.00 the widths are 18 and
                    // 31. BATCH_SALE_COUNT is read without a check, so a missing count empties the
                    // report.
                    decimal SaleAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_SALE_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                    strCart = "$" + SaleAmount.ToString("0.00");
                    nbrChar = strCart.Length;

                    int SaleCount = Convert.ToInt32(mValues[SPSI_Elavon.BATCH_SALE_COUNT]);
                    // nbSaleCount adds the sale, refund and void counts for the TOTAL line; a
                    // missing section adds nothing.
                    nbSaleCount += SaleCount;

                    str = SaleCount.ToString();
                    nbrCount = str.Length;

                    if (languageMerch == 0)
                    {
                        strTicketText = "SALES";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "VENTES";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 20 - nbrCount);
                    strTicketText += str;
                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.BATCH_TIP_AMOUNT))
                {
                    // Tip and cashback subtotals have no count column. Their label is indented two
                    // spaces and fitted to 38 minus the amount's length.
                    nbrLine = 0; //normal

                    decimal TipAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_TIP_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                    strCart = "$" + TipAmount.ToString("0.00");
                    nbrChar = strCart.Length;

                    if (languageMerch == 0)
                    {
                        strTicketText = "  TIPS";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "  POURB";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.BATCH_CASHBACK_AMOUNT))
                {
                    nbrLine = 0; //normal

                    decimal CashBackAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_CASHBACK_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                    strCart = "$" + CashBackAmount.ToString("0.00");
                    nbrChar = strCart.Length;
                    if (languageMerch == 0)
                    {
                        strTicketText = "  CASH BACK";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "  REMISE D'ARGENT";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.BATCH_REFUND_AMOUNT))
                {
                    nbrLine = 0; //normal

                    // Refunds print with a leading minus unless zero, so 2500 prints as -$25.00
                    // and 0 prints as $0.00. The refund count also needs its own field and is
                    // added to nbSaleCount.
                    decimal RefundAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_REFUND_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                    if(RefundAmount == 0)
                    {
                        strCart = "$" + RefundAmount.ToString("0.00");
                    }
                    else
                    {
                        strCart = "-$" + RefundAmount.ToString("0.00");
                    }
                    nbrChar = strCart.Length;

                    int RefundCount = Convert.ToInt32(mValues[SPSI_Elavon.BATCH_REFUND_COUNT]);
                    nbSaleCount += RefundCount;

                    str = RefundCount.ToString();
                    nbrCount = str.Length;

                    if (languageMerch == 0)
                    {
                        strTicketText = "RETURNS";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "RETOURS";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 20 - nbrCount);
                    strTicketText += str;
                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.BATCH_VOID_AMOUNT))
                {
                    nbrLine = 0; //normal

                    // Voids mirror refunds: a minus sign unless the amount is zero, and a count
                    // that joins nbSaleCount.
                    decimal VoidAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_VOID_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                    if (VoidAmount == 0)
                    {
                        strCart = "$" + VoidAmount.ToString("0.00");
                    }
                    else
                    {
                        strCart = "-$" + VoidAmount.ToString("0.00");
                    }
                    nbrChar = strCart.Length;

                    int VoidCount = Convert.ToInt32(mValues[SPSI_Elavon.BATCH_VOID_COUNT]);
                    nbSaleCount += VoidCount;

                    str = VoidCount.ToString();
                    nbrCount = str.Length;

                    if (languageMerch == 0)
                    {
                        strTicketText = "VOIDS";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "ANNULATIONS";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 20 - nbrCount);
                    strTicketText += str;
                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.BATCH_VOID_TIP_AMOUNT))
                {
                    nbrLine = 0; //normal

                    // Voided tips and cashback reuse the tip and cashback labels. They are told
                    // apart from the sales subtotals only by following the VOIDS line and carrying
                    // the minus sign.
                    decimal VoidTipAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_VOID_TIP_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                    if (VoidTipAmount == 0)
                    {
                        strCart = "$" + VoidTipAmount.ToString("0.00");
                    }
                    else
                    {
                        strCart = "-$" + VoidTipAmount.ToString("0.00");
                    }
                    nbrChar = strCart.Length;

                    if (languageMerch == 0)
                    {
                        strTicketText = "  TIPS";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "  POURB";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                if (mValues.ContainsKey(SPSI_Elavon.BATCH_VOID_CASHBACK_AMOUNT))
                {
                    nbrLine = 0; //normal

                    decimal VoidCashBackAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_VOID_CASHBACK_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                    if (VoidCashBackAmount == 0)
                    {
                        strCart = "$" + VoidCashBackAmount.ToString("0.00");
                    }
                    else
                    {
                        strCart = "-$" + VoidCashBackAmount.ToString("0.00");
                    }
                    nbrChar = strCart.Length;
                    if (languageMerch == 0)
                    {
                        strTicketText = "  CASH BACK";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "  REMISE D'ARGENT";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                //*** reçu 3 - montant total ***
                if (mValues.ContainsKey(SPSI_Elavon.BATCH_TOTAL_AMOUNT))
                {
                    nbrLine = 0; //normal

                    // The total's sign is written as text. Above zero prints $; zero or below
                    // prints the absolute value after -$, so -1000 prints -$10.00 and 0 prints
                    // -$0.00.
                    decimal TotalAmount = Convert.ToDecimal(mValues[SPSI_Elavon.BATCH_TOTAL_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;

                    if (TotalAmount > 0)
                    {
                        strCart = "$" + TotalAmount.ToString("0.00");
                    }
                    else
                    {
                        TotalAmount = Math.Abs(TotalAmount);
                        strCart = "-$" + TotalAmount.ToString("0.00");
                    }

                    nbrChar = strCart.Length;

                    // The count column shows nbSaleCount, the sum of the counts printed above it.
                    str = nbSaleCount.ToString();
                    nbrCount = str.Length;

                    if (languageMerch == 0)
                    {
                        strTicketText = "TOTAL";
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "TOTAL";
                    }

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 20 - nbrCount);
                    strTicketText += str;

                    strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38 - nbrChar);
                    strTicketText += strCart;

                    AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    hasContent = true;
                }

                BlankLine(ref strTicketJson, ref nbrLine2);

                //*** reçu 4 - statut de la transaction ***
                if (transactionStatus == "00")
                {
                    // Closing lines appear only for status 00: a success line, the host text or a
                    // default acceptance line, a blank line, and an end banner in style 3.
                    // Statuses 01 and 99 end after the blank line.
                    nbrLine = 0; //normal

                    if (languageMerch == 0)
                    {
                        strTicketText = "SETTLEMENT SUCCESSFUL";
                        strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38, true);
                        AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);

                        // When the reply carries host text, it replaces the default acceptance
                        // line.
                        if (mValues.ContainsKey(SPSI_Elavon.HOST_RESPONSE_TEXT))
                        {
                            strTicketText = mValues[SPSI_Elavon.HOST_RESPONSE_TEXT];
                        }
                        else
                        {
                            strTicketText = "000 ACCEPTED";
                        }
                        strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38, true);
                        AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                        BlankLine(ref strTicketJson, ref nbrLine2);

                        nbrLine = 3; //double largeur/hauteur
                        strTicketText = "END OF REPORT";
                        strTicketText = TextWithSpaceAtTheEnd(strTicketText, 42, true);
                        AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    }
                    else if (languageMerch == 1)
                    {
                        strTicketText = "REGLEMENT ACCOMPLI";
                        strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38, true);
                        AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);

                        if (mValues.ContainsKey(SPSI_Elavon.HOST_RESPONSE_TEXT))
                        {
                            strTicketText = mValues[SPSI_Elavon.HOST_RESPONSE_TEXT] ;
                        }
                        else
                        {
                            strTicketText = "000 ACCEPTE";
                        }

                        strTicketText = TextWithSpaceAtTheEnd(strTicketText, 38, true);
                        AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                        BlankLine(ref strTicketJson, ref nbrLine2);

                        nbrLine = 3; //double largeur/hauteur
                        strTicketText = "FIN DE RAPPORT";
                        strTicketText = TextWithSpaceAtTheEnd(strTicketText, 42, true);
                        AddLineToTicket(ref strTicketJson, ref nbrLine2, ref nbrLine, ref strTicketText);
                    }
                    hasContent = true;
                }

                if (hasContent)
                {

                    // Same wrapping as the receipts. When hasContent is false the report is empty,
                    // and SendTransactionIp turns that into NO RECORDS FOUND.
                    strTicketJson = strTicketJson.Substring(0, strTicketJson.Length - 1);
                    strTicketJson = "{ \"LineCount\": " + nbrLine2.ToString() + ", \"Lines\": [" + strTicketJson + "] }";
                }
                else
                {
                    strTicketJson = "";
                }

            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.ToString(), activeLogPath);
                strTicketJson = "";
            }

            // report is assigned on every path and is empty after any exception.
            report = strTicketJson;
        }

        #region Function

        /// <summary>
        /// Maps the reply's numeric card code to the brand enum. Codes 0 to 7 and 10 have their own
        /// values; 8, 9, 11, 12 and any other code give Unknown.
        /// </summary>
        private LanvaliaEftCardBrand GetCustomerCardType(string customerCardType)
        {
            LanvaliaEftCardBrand result;

            // The conversion runs before the try, so a non-numeric code throws to the caller
            // instead of returning Unknown.
            int ccType = Convert.ToInt32(customerCardType);

            try
            {
                switch (ccType)
                {
                    case 0:
                        result = LanvaliaEftCardBrand.Debit;
                        break;

                    case 1:
                        result = LanvaliaEftCardBrand.Visa;
                        break;

                    case 2:
                        result = LanvaliaEftCardBrand.Mastercard;
                        break;

                    case 3:
                        result = LanvaliaEftCardBrand.Amex;
                        break;

                    case 4:
                        result = LanvaliaEftCardBrand.Diners;
                        break;

                    case 5:
                        result = LanvaliaEftCardBrand.Discover;
                        break;

                    case 6:
                        result = LanvaliaEftCardBrand.Jcb;
                        break;

                    case 7:
                        result = LanvaliaEftCardBrand.ChinaUnionPay;
                        break;

                    case 8:
                        result = LanvaliaEftCardBrand.Unknown;
                        break;

                    case 9:
                        result = LanvaliaEftCardBrand.Unknown;
                        break;

                    case 10:
                        result = LanvaliaEftCardBrand.Cash;
                        break;

                    case 11:
                        result = LanvaliaEftCardBrand.Unknown;
                        break;

                    case 12:
                        result = LanvaliaEftCardBrand.Unknown;
                        break;

                    default:
                        result = LanvaliaEftCardBrand.Unknown;
                        break;
                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + customerCardType + ": " + e.ToString(), activeLogPath);
                result = LanvaliaEftCardBrand.Unknown;
            }

            return result;
        }

        /// <summary>
        /// Returns the title printed under the header, with debit wording when the card code is 0.
        /// Only codes 0, 3 and 5 have text, matching the first two characters sent by EFT_Sale,
        /// EFT_Refund and EFT_Void. Other codes give an empty string in languages 0 and 1, and any
        /// other language gives the generic sale text. Both codes are converted before the try, so
        /// non-numeric input throws to the caller.
        /// </summary>
        private string GetTransactionDescriptionFromCode(int language, string transactionCode, string cardType)
        {
            String transactionDescription = "";
            int tc = Convert.ToInt32(transactionCode);
            int ct = Convert.ToInt32(cardType);

            try
            {
                if (ct == 0)
                {
                    switch (language)
                    {
                        // < 42                             < 42
                        case 0:
                            switch (tc)
                            {
                                case 0:
                                    transactionDescription = "DEBIT SALE";
                                    break;

                                case 3:
                                    transactionDescription = "DEBIT RETURN";
                                    break;

                                case 5:
                                    transactionDescription = "DEBIT VOID";
                                    break;
                            }
                            break;

                        case 1:
                            switch (tc)
                            {
                                case 0:
                                    transactionDescription = "VENTE DEBIT";
                                    break;

                                case 3:
                                    transactionDescription = "RETOUR DEBIT";
                                    break;

                                case 5:
                                    transactionDescription = "ANNULER DEBIT";
                                    break;
                            }
                            break;

                        default:
                            transactionDescription = "DEBIT SALE";
                            break;
                    }
                }
                else
                {

                    switch (language)
                    {
                        // < 42                             < 42
                        case 0:
                            switch (tc)
                            {
                                case 0:
                                    transactionDescription = "SALE";
                                    break;

                                case 3:
                                    transactionDescription = "RETURN";
                                    break;

                                case 5:
                                    transactionDescription = "VOID SALE";
                                    break;
                            }
                            break;

                        case 1:
                            switch (tc)
                            {
                                case 0:
                                    transactionDescription = "VENTE";
                                    break;

                                case 3:
                                    transactionDescription = "RETOUR";
                                    break;

                                case 5:
                                    transactionDescription = "ANNULER VENTE";
                                    break;
                            }
                            break;

                        default:
                            transactionDescription = "SALE";
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + transactionCode + ": " + e.ToString(), activeLogPath);
                transactionDescription = "SALE";
            }

            return transactionDescription;
        }

        /// <summary>
        /// Gives the printed card name for codes 0 to 12 on the card line. French text differs only
        /// for some names, and unknown codes give UNKNOWN or INCONNU. A non-numeric code throws
        /// before the try.
        /// </summary>
        private string GetCustomerCardFromCode(int language, string transactionCode)
        {
            String transactionDescription = "";
            int tc = Convert.ToInt32(transactionCode);

            try
            {

                switch (language)
                {
                    case 0:
                        switch (tc)
                        {
                            case 0:
                                transactionDescription = "DEBIT";
                                break;

                            case 1:
                                transactionDescription = "VISA";
                                break;

                            case 2:
                                transactionDescription = "MASTERCARD";
                                break;

                            case 3:
                                transactionDescription = "AMEX";
                                break;

                            case 4:
                                transactionDescription = "DINERS CLUB";
                                break;

                            case 5:
                                transactionDescription = "DISCOVER";
                                break;

                            case 6:
                                transactionDescription = "JCB";
                                break;

                            case 7:
                                transactionDescription = "UNION PAY CARD";
                                break;

                            case 8:
                                transactionDescription = "CREDIT CARD";
                                break;

                            case 9:
                                transactionDescription = "GIFT CARD";
                                break;

                            case 10:
                                transactionDescription = "CASH";
                                break;

                            case 11:
                                transactionDescription = "EBT FOOD STAMP";
                                break;

                            case 12:
                                transactionDescription = "EBT CASH BENEFIT";
                                break;
                            default:
                                transactionDescription = "UNKNOWN";
                                break;

                        }
                        break;

                    case 1:
                        switch (tc)
                        {
                            case 0:
                                transactionDescription = "DEBIT";
                                break;

                            case 1:
                                transactionDescription = "VISA";
                                break;

                            case 2:
                                transactionDescription = "MASTERCARD";
                                break;

                            case 3:
                                transactionDescription = "AMEX";
                                break;

                            case 4:
                                transactionDescription = "DINERS CLUB";
                                break;

                            case 5:
                                transactionDescription = "DISCOVER";
                                break;

                            case 6:
                                transactionDescription = "JCB";
                                break;

                            case 7:
                                transactionDescription = "CARTE UNION PAY";
                                break;

                            case 8:
                                transactionDescription = "CARTE DE CREDIT";
                                break;

                            case 9:
                                transactionDescription = "CARTE CADEAU";
                                break;

                            case 10:
                                transactionDescription = "COMPTANT";
                                break;

                            case 11:
                                transactionDescription = "EBT FOOD STAMP";
                                break;

                            case 12:
                                transactionDescription = "EBT CASH BENEFIT";
                                break;

                            default:
                                transactionDescription = "INCONNU";
                                break;

                        }
                        break;

                    default:
                        transactionDescription = "UNKNOWN";
                        break;

                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + transactionCode + ": " + e.ToString(), activeLogPath);
                transactionDescription = "UNKNOWN";
            }

            return transactionDescription;
        }

        /// <summary>
        /// Supplies the response message for a failed status. Codes 10 to 18, 30 and 31 have text,
        /// and any other code gives UNKNOWN STATUS or STATUT INCONNU. The string is converted to an
        /// int, so "12" and "012" match the same case.
        /// </summary>
        private string GetMessageFromTransactionStatus(int language, string transactionStatus)
        {
            String transactionStatusMessage = "";
            int ts = Convert.ToInt32(transactionStatus);

            try
            {

                switch (language)
                {
                    case 0:
                        switch (ts)
                        {
                            case 10:
                                transactionStatusMessage = "DECLINED BY HOST";
                                break;

                            case 12:
                                transactionStatusMessage = "CANCELLED BY USER";
                                break;

                            case 15:
                                transactionStatusMessage = "BATCH EMPTY";
                                break;

                            case 16:
                                transactionStatusMessage = "DECLINED BY MERCHANT";
                                break;

                            case 17:
                                transactionStatusMessage = "RECORD NOT FOUND";
                                break;

                            case 11:
                                transactionStatusMessage = "COMMUNICATION ERROR";
                                break;

                            case 18:
                                transactionStatusMessage = "TRANSACTION ALREADY VOIDED";
                                break;

                            case 31:
                                transactionStatusMessage = "BATTERY LOW";
                                break;

                            case 30:
                                transactionStatusMessage = "INVALID ECR PARAMETER";
                                break;

                            case 13:
                                transactionStatusMessage = "TIMED OUT ON USER INPUT";
                                break;

                            case 14:
                                transactionStatusMessage = "TRANSACTION NOT COMPLETED";
                                break;

                            default:
                                transactionStatusMessage = "UNKNOWN STATUS";
                                break;
                        }
                        break;

                    case 1:
                        switch (ts)
                        {
                            case 10:
                                transactionStatusMessage = "REFUSEE PAR L'HOTE";
                                break;

                            case 12:
                                transactionStatusMessage = "ANNULEE PAR L'USAGER";
                                break;

                            case 15:
                                transactionStatusMessage = "LOT VIDE";
                                break;

                            case 16:
                                transactionStatusMessage = "REFUSEE PAR LE MARCHAND";
                                break;

                            case 17:
                                transactionStatusMessage = "ENREGISTREMENT NON TROUVE";
                                break;

                            case 11:
                                transactionStatusMessage = "ERREUR DE COMMUNICATION";
                                break;

                            case 18:
                                transactionStatusMessage = "TRANSACTION DEJA ANNULEE";
                                break;

                            case 31:
                                transactionStatusMessage = "BATTERIE FAIBLE";
                                break;

                            case 30:
                                transactionStatusMessage = "MAUVAIS PARAMETRE ECR";
                                break;

                            case 13:
                                transactionStatusMessage = "DELAI DE TEMPS DEPASSE SUR LA SAISIE PAR L'UTILISATEUR";
                                break;

                            case 14:
                                transactionStatusMessage = "TRANSACTION NON COMPLETEE";
                                break;

                            default:
                                transactionStatusMessage = "STATUT INCONNU";
                                break;
                        }
                        break;

                    default:
                        transactionStatusMessage = "UNKNOWN STATUS";
                        break;

                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + transactionStatus + ": " + e.ToString(), activeLogPath);
                transactionStatusMessage = "UNKNOWN STATUS";
            }

            return transactionStatusMessage;
        }

        /// <summary>
        /// Short status wording for the receipt: 00 and 01 approved, 10 and 11 declined, 12
        /// cancelled, and anything else not completed. Because the string is converted first, "0"
        /// and "00" reach the same case.
        /// </summary>
        private string GetDescTransactionStatusFromCode(int language, string transactionStatus)
        {
            String transactionStatusDescription = "";
            int ts = Convert.ToInt32(transactionStatus);

            try
            {

                switch (language)
                {
                    case 0:
                        switch (ts)
                        {
                            case 00:
                            case 01:
                                transactionStatusDescription = "APPROVED";
                                break;

                            case 10:
                            case 11:
                                transactionStatusDescription = "DECLINED";
                                break;

                            case 12:
                                transactionStatusDescription = "TRANSACTION CANCELLED";
                                break;

                            default:
                                transactionStatusDescription = "NOT COMPLETED";
                                break;
                        }
                        break;

                    case 1:
                        switch (ts)
                        {
                            case 00:
                            case 01:
                                transactionStatusDescription = "APPROUVEE";
                                break;

                            case 10:
                            case 11:
                                transactionStatusDescription = "REFUSEE";
                                break;

                            case 12:
                                transactionStatusDescription = "OPERATION ANNULEE";
                                break;

                            default:
                                transactionStatusDescription = "NON COMPLETEE";
                                break;
                        }
                        break;

                    default:
                        transactionStatusDescription = "NOT COMPLETED";
                        break;

                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + transactionStatus + ": " + e.ToString(), activeLogPath);
                transactionStatusDescription = "NOT COMPLETED";
            }

            return transactionStatusDescription;
        }

        /// <summary>
        /// Entry-mode text placed at the right of the card line. Unmatched codes and unknown
        /// languages fall back to the chip wording.
        /// </summary>
        private string GetEntryModeShortDescriptionFromCode(int language, string entryCode)
        {
            String entryShortDescription = "";
            int ec = Convert.ToInt32(entryCode);

            try
            {
                switch (language)
                {
                    case 0:
                        switch (ec)
                        {
                            case 0:
                                entryShortDescription = "Swiped";
                                break;

                            case 1:
                                entryShortDescription = "Chip";
                                break;

                            case 2:
                                entryShortDescription = "Proximity";
                                break;

                            case 3:
                                entryShortDescription = "Manual CP";
                                break;

                            case 4:
                                entryShortDescription = "Chip/Swiped";
                                break;

                            case 5:
                                entryShortDescription = "Chip/Manual";
                                break;

                            case 6:
                                entryShortDescription = "Manual CNP";
                                break;

                            default:
                                entryShortDescription = "Chip";
                                break;

                        }
                        break;

                    case 1:
                        switch (ec)
                        {
                            case 0:
                                entryShortDescription = "Glissee";
                                break;

                            case 1:
                                entryShortDescription = "Puce";
                                break;

                            case 2:
                                entryShortDescription = "Proximite";
                                break;

                            case 3:
                                entryShortDescription = "Manuelle CP";
                                break;

                            case 4:
                                entryShortDescription = "Puce/Glissee";
                                break;

                            case 5:
                                entryShortDescription = "Puce/Manuelle";
                                break;

                            case 6:
                                entryShortDescription = "Manuelle CNP";
                                break;

                            default:
                                entryShortDescription = "Puce";
                                break;

                        }
                        break;

                    default:
                        entryShortDescription = "Chip";
                        break;

                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + entryCode + ": " + e.ToString(), activeLogPath);
                entryShortDescription = "Chip";
            }

            return entryShortDescription;
        }

        /// <summary>
        /// Account wording appended after a slash on the card line. Codes other than 1 and 2 print
        /// the default wording.
        /// </summary>
        private string GetAccountTypeFromCode(int language, string accountType)
        {
            String accountDescription = "";
            int at = Convert.ToInt32(accountType);

            try
            {
                switch (language)
                {
                    case 0:
                        switch (at)
                        {
                            case 0:
                                accountDescription = "DEFAULT";
                                break;

                            case 1:
                                accountDescription = "SAVINGS";
                                break;

                            case 2:
                                accountDescription = "CHEQUING";
                                break;

                            default:
                                accountDescription = "DEFAULT";
                                break;
                        }
                        break;

                    case 1:
                        switch (at)
                        {
                            case 0:
                                accountDescription = "PAR DEFAUT";
                                break;

                            case 1:
                                accountDescription = "EPARGNE";
                                break;

                            case 2:
                                accountDescription = "CHEQUES";
                                break;

                            default:
                                accountDescription = "PAR DEFAUT";
                                break;
                        }
                        break;

                    default:
                        accountDescription = "DEFAULT";
                        break;

                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + accountType + ": " + e.ToString(), activeLogPath);
                accountDescription = "DEFAULT";
            }

            return accountDescription;
        }

        /// <summary>
        /// Builds the sale request: code 00, a byte of value 28, field 001 holding the amount,
        /// another byte 28, and field 002 set to 0. For Amount 1500 the text is 00, byte 28,
        /// 0011500, byte 28, 0020. The amount is written as its ToString text with no padding.
        /// </summary>
        private string EFT_Sale(IVelbeTecRequest request)
        {
            string ans = "";

            //*** Sale
            ans = "00" + System.Convert.ToChar((byte)28).ToString() + "001" + request.Amount.ToString() + System.Convert.ToChar((byte)28).ToString() + "002" + "0";

            return ans;
        }
        
        /// <summary>
        /// The refund request has the same layout as the sale, under code 03.
        /// </summary>
        private string EFT_Refund(IVelbeTecRequest request)
        {
            string ans = "";

            //*** Refund
            ans = "03" + System.Convert.ToChar((byte)28).ToString() + "001" + request.Amount.ToString() + System.Convert.ToChar((byte)28).ToString() + "002" + "0";

            return ans;
        }

        /// <summary>
        /// Void request: code 05 and field 011 carrying request.NoTransaction as given, with no
        /// amount field.
        /// </summary>
        private string EFT_Void(IVelbeTecRequest request)
        {
            string ans = "";

            //*** Void
            ans = "05" + System.Convert.ToChar((byte)28).ToString() + "011" + request.NoTransaction;

            return ans;
        }

        /// <summary>
        /// The close-batch request is the bare code 21 with no fields, and its reply is read until
        /// a timer ends the loop.
        /// </summary>
        private string EFT_Close_Batch(IVelbeTecRequest request)
        {
            string ans = "";

            //*** Close batch
            ans = "21";

            return ans;
        }

        /// <summary>
        /// Reprint request: code 22 with field 050 set to 0. SendTransactionIp marks the resulting
        /// receipts as duplicates.
        /// </summary>
        private string EFT_Reprint_Receipt(IVelbeTecRequest request)
        {
            string ans = "";

            //*** Reprint Receipt
            ans = "22" + System.Convert.ToChar((byte)28).ToString() + "050" + "0";

            return ans;
        }

        /// <summary>
        /// Shared between ManageAnswer, CloseBatchToPrint and the receipt builders, and cleared at
        /// the start of each SendTransactionIp call, so fields do not carry over between replies.
        /// </summary>
        private Dictionary<SPSI_Elavon, string> mValues = new Dictionary<SPSI_Elavon, string>();
        /// <summary>
        /// Set at the start of each SendTransactionIp call. Helper logging that runs before the
        /// first call goes to an empty path.
        /// </summary>
        private string activeLogPath = "";
        #endregion
    }
}
