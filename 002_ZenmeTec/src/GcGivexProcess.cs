/*
 * Sends gift card requests over TLS to one or two hosts and turns each reply into a response and a
 * JSON receipt. RedemptionConfig fills a response from the request and copies host, port, timeout,
 * log path and user credentials into pipeValues. SendTransaction strips 'M' from the card number
 * and builds one framed message with Secure_Balance, Forced_Redemption, Cancel, Reversal or State.
 * It writes that message to GC_Host1, reads one reply and splits it on the STX, FS and ETX control
 * bytes into a field array. When the first host yields no field and GC_Host2 is set, the same
 * message goes to the second host, and a forced redemption that reaches a host but gets no usable
 * reply is followed by a reversal on that host. BuildReceipt reads the fields by position for the
 * transaction type, sets the result, amount, message and transaction number, and lays out the
 * receipt lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;


namespace ZenmeTec
{
    public partial class GcGivexProcess : EftProcessTools
    {
        /// <summary>
        /// Fills response from request and copies the gift card connection settings into
        /// pipeValues. The message is set only for a redemption in English or French and stays
        /// empty in every other case, including a redemption in any other language.
        /// </summary>
        public bool RedemptionConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues )
        {
            // returnValue starts true and is never changed afterwards, so Result is 1, the copy
            // into pipeValues runs on every call, and the method returns true.
            bool returnValue = true;
            string message = "";

            if (request.TransactionType == (int)TransactionType.TransactionType_Redemption )
            {
                if (request.Language == (int)VelLanguage.VelLanguage_English)
                {
                    message = "SUCCESS";
                }
                else if (request.Language == (int)VelLanguage.VelLanguage_French)
                {
                    message = "SUCCÈS";
                }

            }

            // Convert.ToInt32 of a bool gives 1 for true and 0 for false; SendTransaction sets
            // Result the same way.
            response.Result = Convert.ToInt32(returnValue);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            if ( returnValue )
            {
                pipeValues.AcquirerGC = request.Acquirer;
                pipeValues.GC_Timeout = request.GC_Timeout;
                pipeValues.GC_Host1 = request.GC_Host1;
                pipeValues.GC_Port1 = request.GC_Port1;
                pipeValues.GC_Host2 = request.GC_Host2;
                pipeValues.GC_Port2 = request.GC_Port2;
                // pipeValues takes the request's OriginalLanguage here, not its Language.
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.LogPath = request.LogPath;
                // The user id and password are copied as they arrive; neither EncryptPassword nor
                // DecryptPassword is applied on this path.
                pipeValues.GC_UserId = request.GC_UserId;
                pipeValues.GC_UserPw = request.GC_UserPw;
            }

            return returnValue;
        }

        /// <summary>
        /// Runs one gift card exchange and fills response; the return value and Result come only
        /// from the last BuildReceipt call, so they stay false when no host returns a field. The
        /// message is built once and reused for the second host, while a reversal is built fresh
        /// each time a forced redemption reaches a host but gets no usable reply. Message holds
        /// either the text from BuildReceipt or a localized timeout, connection or unknown host
        /// text.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool result = false;
            string message = "";
            string responseMessage = "";
            string json = "";
            string messageForLog = "";
            int amount = 0;
            // transmissionError marks a failed read or a reply without fields on the current
            // connection; hostError marks a connect that threw.
            bool transmissionError = false;
            bool hostError = false;
            int timeOut = 0;
            string rawResult = "";
            string noTransaction = "";
            // secondHostUsed is set once the first host's reply yields a field, and from then on
            // it keeps the second host from being tried.
            bool secondHostUsed = false;

            // A GC_Timeout of zero falls back to 15000; the value becomes the SslStream
            // ReadTimeout, which is in milliseconds, so the fallback is 15 seconds.
            timeOut = request.GC_Timeout;
            if ( timeOut == 0 )
            {
                timeOut = 15000;
            }

            // Every 'M' is removed from the card number in the request itself, so the messages,
            // the reversal and the masked number on the receipt all see the stripped value.
            request.NoCard = request.NoCard.Replace("M", "");

            // Each builder returns the framed message to send and, through messageForLog, a copy
            // with password and card number masked for the log. Any other transaction type leaves
            // message empty, and the empty string is then sent as zero bytes.
            switch (request.TransactionType)
            {
                case (int)TransactionType.TransactionType_SecureBalance:
                    message = Secure_Balance(request, out messageForLog);
                    break;
                case (int)TransactionType.TransactionType_ForcedRedemption:
                    message = Forced_Redemption(request, out messageForLog);
                    break;
                case (int)TransactionType.TransactionType_Cancel:
                    message = Cancel(request, out messageForLog);
                    break;
                case (int)TransactionType.TransactionType_Void:
                    message = Reversal(request, out messageForLog);
                    break;
                case (int)TransactionType.TransactionType_State:
                    message = State(request, out messageForLog);
                    break;

            }

            string host = request.GC_Host1;
            // The placeholder gives client a definite value before the try, where the real
            // constructor may throw; it is closed at once and replaced when the connect succeeds.
            TcpClient client = new TcpClient();
            client.Close();

            try
            {
                // This constructor resolves the host name and connects before returning; any
                // exception it throws, such as an unknown host or a refused connection, is logged
                // and only sets hostError.
                client = new TcpClient(host, request.GC_Port1);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                hostError = true;
            }

            // Parsed fields land here in arrival order, at most 50; cumulString holds the field
            // being gathered and nbInfo counts the fields stored so far.
            string[] resultData = new string[50];
            string cumulString = "";
            int nbInfo = 0;

            // The generic exception text was logged above; this line labels which host failed.
            if ( hostError )
            {
                LogToFile("Bad host H1", request.LogPath);
            }

            if (!hostError)
            {
                // leaveInnerStreamOpen is false, so disposing the SslStream at the end of the
                // using also closes the client's network stream. ValidateServerCertificate decides
                // whether the server certificate is accepted.
                using (SslStream ssl = new SslStream(client.GetStream(), false,
                    new RemoteCertificateValidationCallback(ValidateServerCertificate),
                         null))
                {
                    // The host name passed here is the one matched against the server certificate;
                    // a certificate that ValidateServerCertificate rejects makes this call throw
                    // an AuthenticationException.
                    ssl.AuthenticateAsClient(host);
                    // Only reads get a timeout; the write below runs with the stream's default.
                    ssl.ReadTimeout = timeOut;

                    // ASCII encoding sends any character above 127 as '?', so the message fields
                    // are expected to be plain ASCII.
                    byte[] sendingData = Encoding.ASCII.GetBytes(message);

                    ssl.Write(sendingData, 0, sendingData.Length);
                    LogToFile("H1 <- " + messageForLog, request.LogPath);

                    // The buffer is reused for the reply; one Read returns at most 2000 bytes, and
                    // only the bytes delivered by that single call are parsed.
                    sendingData = new byte[2000];
                    Int32 bytes = new Int32();

                    try
                    {
                        // Any exception from Read, a timeout included, is logged and turned into
                        // transmissionError with the localized timeout text; bytes then stays 0.
                        bytes = ssl.Read(sendingData, 0, sendingData.Length);
                    }
                    catch (Exception e)
                    {
                        LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                        transmissionError = true;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            responseMessage = "TIMEOUT ERROR";
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            responseMessage = "ERREUR DE DELAI";
                        }
                    }

                    if ( !transmissionError )
                    {
                        // Splits the reply on STX (0x02), FS (0x1C) and ETX (0x03); each delimiter
                        // stores the text gathered since the previous one. For the bytes 02 'A' 1C
                        // 'B' 1C 'C' 03, resultData becomes A, B, C, nbInfo becomes 3, and
                        // rawResult is ABC with no delimiters.
                        for (int i = 0; i < bytes; i++)
                        {
                            if (sendingData[i] == 0x2 || sendingData[i] == 0x1C || sendingData[i] == 0x3)
                            {
                                // Two delimiters in a row store nothing, so an empty field takes
                                // no slot and every later field moves down one index; text after
                                // the last delimiter is never stored.
                                if (cumulString != "")
                                {
                                    // Fields beyond the 50th are dropped from resultData but still
                                    // appear in rawResult and in the log.
                                    if (nbInfo < resultData.Length)
                                    {
                                        resultData[nbInfo] = cumulString;
                                        nbInfo++;
                                    }
                                    cumulString = "";
                                    // One stored field from the first host is enough to mark it as
                                    // answered and skip the second host, whatever BuildReceipt
                                    // later decides.
                                    secondHostUsed = true;
                                }
                            }
                            else
                            {
                                // Convert.ToChar maps each byte to the character with the same
                                // code, 0 to 255, so a reply byte above 127 becomes a Latin-1
                                // character rather than '?'.
                                cumulString += Convert.ToChar(sendingData[i]).ToString();
                                rawResult += Convert.ToChar(sendingData[i]).ToString();
                            }
                        }
                        // The logged reply has the delimiters removed, so adjacent fields run
                        // together in the log.
                        LogToFile("H1 -> " + rawResult, request.LogPath);

                        // nbInfo becomes the index of the last field, the upper bound BuildReceipt
                        // checks against; with three fields it goes from 3 to 2.
                        if ( nbInfo != 0 )
                        {
                            nbInfo--;
                        }
                        else
                        {
                            // A reply with no field at all, including a read that returned zero
                            // bytes, counts as a failed connection.
                            cumulString = "";
                            transmissionError = true;
                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                responseMessage = "CONNECTION FAILED";
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                responseMessage = "LA CONNEXION A ECHOUE";
                            }

                        }

                        
                    }

                    if (!transmissionError)
                    {
                        // BuildReceipt skips field 0 and reads the rest by position; its outputs
                        // overwrite result, amount, responseMessage and noTransaction.
                        json = BuildReceipt(resultData, nbInfo, request, out result, out amount, out responseMessage, out noTransaction);
                        LogToFile("Receipt formatted H1", request.LogPath);
                        
                    }

                }

                // Closing here ends the first connection before a reversal or the second host
                // opens a new one.
                client.Close();

                if (transmissionError)  // cnx failed on the first host
                {
                    // Only a forced redemption gets a reversal, and only when the host was reached
                    // but the read failed or gave no field; the parse state is reset first so the
                    // reversal reply starts from an empty array.
                    if (request.TransactionType == (int)TransactionType.TransactionType_ForcedRedemption )
                    {
                        // reversal
                        Array.Clear(resultData, 0, 50);
                        cumulString = "";
                        nbInfo = 0;
                        transmissionError = false;

                        // The reversal is built from the same request, so it carries the same
                        // check number, user, card and amount as the redemption just sent.
                        string messageReversal = Reversal(request, out messageForLog);
                        rawResult = "";
                        // The reversal goes to the first host and port again, over a new TCP and
                        // TLS connection.
                        client = new TcpClient(host, request.GC_Port1);

                        using (SslStream ssl = new SslStream(client.GetStream(), false,
                            new RemoteCertificateValidationCallback(ValidateServerCertificate),
                                 null))
                        {
                            ssl.AuthenticateAsClient(host);
                            ssl.ReadTimeout = timeOut;

                            byte[] sendingData = Encoding.ASCII.GetBytes(messageReversal);

                            ssl.Write(sendingData, 0, sendingData.Length);
                            // The R1 prefix separates reversal traffic from the H1 redemption
                            // traffic in the log.
                            LogToFile("R1 <- " + messageForLog, request.LogPath);

                            sendingData = new byte[2000];

                            Int32 bytes = new Int32();

                            try
                            {
                                bytes = ssl.Read(sendingData, 0, sendingData.Length);
                            }
                            catch (Exception e)
                            {
                                LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                                transmissionError = true;

                                if (request.Language == (int)VelLanguage.VelLanguage_English)
                                {
                                    responseMessage = "TIMEOUT ERROR";
                                }
                                else if (request.Language == (int)VelLanguage.VelLanguage_French)
                                {
                                    responseMessage = "ERREUR DE DELAI";
                                }
                            }

                            if (!transmissionError)
                            {
                                // The reversal reply is split the same way but never passed to
                                // BuildReceipt, so result stays false and the reply shows only in
                                // the log. These fields do not set secondHostUsed, so the second
                                // host can still be tried afterwards.
                                for (int i = 0; i < bytes; i++)
                                {
                                    if (sendingData[i] == 0x2 || sendingData[i] == 0x1C || sendingData[i] == 0x3)
                                    {
                                        if (cumulString != "")
                                        {
                                            if (nbInfo < resultData.Length)
                                            {
                                                resultData[nbInfo] = cumulString;
                                                nbInfo++;
                                            }
                                            cumulString = "";
                                        }
                                    }
                                    else
                                    {
                                        cumulString += Convert.ToChar(sendingData[i]).ToString();
                                        rawResult += Convert.ToChar(sendingData[i]).ToString();
                                    }
                                }
                                LogToFile("R1 -> " + rawResult, request.LogPath);

                                // As for the first reply, nbInfo drops to the last index, or a
                                // reply without fields sets the connection failure text.
                                if (nbInfo != 0)
                                {
                                    nbInfo--;
                                }
                                else
                                {
                                    cumulString = "";
                                    transmissionError = true;
                                    if (request.Language == (int)VelLanguage.VelLanguage_English)
                                    {
                                        responseMessage = "CONNECTION FAILED";
                                    }
                                    else if (request.Language == (int)VelLanguage.VelLanguage_French)
                                    {
                                        responseMessage = "LA CONNEXION A ECHOUE";
                                    }

                                }
                            }

                        }

                        // The reversal connection is closed before the second host check below.
                        client.Close();

                    }


                }
            }

            // The second host is tried when it is configured and the first host gave no field,
            // which covers a failed connect, a failed read and a reply without fields. All parse
            // state and responseMessage are reset, so any message left by the first host gives way
            // to the second host's outcome.
            if (request.GC_Host2 != "" && !secondHostUsed)
            {
                hostError = false;
                responseMessage = "";
                Array.Clear(resultData, 0, 50);
                cumulString = "";
                nbInfo = 0;
                transmissionError = false;
                rawResult = "";

                // host now names the second host, so the TLS name check and any reversal below use
                // it.
                host = request.GC_Host2;
                try
                {
                    // A failed connect to the second host sets hostError again, which the UNKNOWN
                    // HOST check at the end reads.
                    client = new TcpClient(host, request.GC_Port2);
                }
                catch (Exception e)
                {
                    LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                    hostError = true;
                }

                if ( hostError )
                {
                    LogToFile("Bad host H2", request.LogPath);
                }

                if ( !hostError )
                {

                    using (SslStream ssl = new SslStream(client.GetStream(), false,
                        new RemoteCertificateValidationCallback(ValidateServerCertificate),
                             null))
                    {
                        ssl.AuthenticateAsClient(host);
                        ssl.ReadTimeout = timeOut;

                        // The message built before the first attempt is sent unchanged; it is not
                        // rebuilt for the second host.
                        byte[] sendingData = Encoding.ASCII.GetBytes(message);

                        ssl.Write(sendingData, 0, sendingData.Length);
                        // H2 in the log marks traffic to the second host, next to H1 and the R1
                        // and R2 reversal lines.
                        LogToFile("H2 <- " + messageForLog, request.LogPath);

                        sendingData = new byte[2000];

                        Int32 bytes = new Int32();

                        try
                        {
                            bytes = ssl.Read(sendingData, 0, sendingData.Length);
                        }
                        catch (Exception e)
                        {
                            LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                            transmissionError = true;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                responseMessage = "TIMEOUT ERROR";
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                responseMessage = "ERREUR DE DELAI";
                            }
                        }

                        if (!transmissionError)
                        {
                            // Same split as for the first host; secondHostUsed is not touched
                            // because no further host follows.
                            for (int i = 0; i < bytes; i++)
                            {
                                if (sendingData[i] == 0x2 || sendingData[i] == 0x1C || sendingData[i] == 0x3)
                                {
                                    if (cumulString != "")
                                    {
                                        if (nbInfo < resultData.Length)
                                        {
                                            resultData[nbInfo] = cumulString;
                                            nbInfo++;
                                        }
                                        cumulString = "";
                                    }
                                }
                                else
                                {
                                    cumulString += Convert.ToChar(sendingData[i]).ToString();
                                    rawResult += Convert.ToChar(sendingData[i]).ToString();
                                }
                            }
                            LogToFile("H2 -> " + rawResult, request.LogPath);

                            if (nbInfo != 0)
                            {
                                nbInfo--;
                            }
                            else
                            {
                                cumulString = "";
                                transmissionError = true;
                                if (request.Language == (int)VelLanguage.VelLanguage_English)
                                {
                                    responseMessage = "CONNECTION FAILED";
                                }
                                else if (request.Language == (int)VelLanguage.VelLanguage_French)
                                {
                                    responseMessage = "LA CONNEXION A ECHOUE";
                                }

                            }
                        }

                        if (!transmissionError)
                        {
                            // When this runs, the first host produced no field, so this receipt is
                            // the only one built during the call.
                            json = BuildReceipt(resultData, nbInfo, request, out result, out amount, out responseMessage, out noTransaction);
                            LogToFile("Receipt formatted H2", request.LogPath);

                        }

                    }

                    // The second host connection is closed whether or not a receipt was built.
                    client.Close();

                    if (transmissionError)  // cnx failed on the second host
                    {
                        // Same reversal rule as for the first host, sent to GC_Host2 on GC_Port2.
                        if (request.TransactionType == (int)TransactionType.TransactionType_ForcedRedemption)
                        {
                            // reversal
                            Array.Clear(resultData, 0, 50);
                            cumulString = "";
                            nbInfo = 0;
                            transmissionError = false;

                            string messageReversal = Reversal(request, out messageForLog);
                            rawResult = "";
                            // The reversal opens a new connection to the second host rather than
                            // reusing the closed one.
                            client = new TcpClient(host, request.GC_Port2);

                            using (SslStream ssl = new SslStream(client.GetStream(), false,
                                new RemoteCertificateValidationCallback(ValidateServerCertificate),
                                     null))
                            {
                                ssl.AuthenticateAsClient(host);
                                ssl.ReadTimeout = timeOut;

                                byte[] sendingData = Encoding.ASCII.GetBytes(messageReversal);

                                ssl.Write(sendingData, 0, sendingData.Length);
                                LogToFile("R2 <- " + messageForLog, request.LogPath);

                                sendingData = new byte[2000];

                                Int32 bytes = new Int32();

                                try
                                {
                                    bytes = ssl.Read(sendingData, 0, sendingData.Length);
                                }
                                catch (Exception e)
                                {
                                    LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                                    transmissionError = true;

                                    if (request.Language == (int)VelLanguage.VelLanguage_English)
                                    {
                                        responseMessage = "TIMEOUT ERROR";
                                    }
                                    else if (request.Language == (int)VelLanguage.VelLanguage_French)
                                    {
                                        responseMessage = "ERREUR DE DELAI";
                                    }
                                }

                                if (!transmissionError)
                                {
                                    for (int i = 0; i < bytes; i++)
                                    {
                                        if (sendingData[i] == 0x2 || sendingData[i] == 0x1C || sendingData[i] == 0x3)
                                        {
                                            if (cumulString != "")
                                            {
                                                if (nbInfo < resultData.Length)
                                                {
                                                    resultData[nbInfo] = cumulString;
                                                    nbInfo++;
                                                }
                                                cumulString = "";
                                            }
                                        }
                                        else
                                        {
                                            cumulString += Convert.ToChar(sendingData[i]).ToString();
                                            rawResult += Convert.ToChar(sendingData[i]).ToString();
                                        }
                                    }
                                    LogToFile("R2 -> " + rawResult, request.LogPath);

                                    if (nbInfo != 0)
                                    {
                                        nbInfo--;
                                    }
                                    else
                                    {
                                        cumulString = "";
                                        transmissionError = true;
                                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                                        {
                                            responseMessage = "CONNECTION FAILED";
                                        }
                                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                                        {
                                            responseMessage = "LA CONNEXION A ECHOUE";
                                        }

                                    }
                                }

                            }

                            client.Close();

                        }
                    }

                }

            }

            // UNKNOWN HOST is reported only when the last connect attempt failed and no other text
            // was set; with a second host configured, hostError reflects that host's connect, not
            // the first.
            if (hostError && responseMessage == "")
            {
                if (request.Language == (int)VelLanguage.VelLanguage_English)
                {
                    responseMessage = "UNKNOWN HOST";
                }
                else if (request.Language == (int)VelLanguage.VelLanguage_French)
                {
                    responseMessage = "HOTE INCONNU";
                }
            }


            // These fields echo the request; NoTransaction is the host reference from BuildReceipt
            // and stays empty when none was read.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = noTransaction;
            response.DeviceModel = request.DeviceModel;

            // PrintReceipt and PrintHeader are set to 1 whatever the outcome, while
            // CustomerReceipt stays empty unless a receipt was built.
            response.PrintReceipt = 1;
            response.Result = Convert.ToInt32(result);
            response.Message = responseMessage;
            // Amount is in cents as produced by BuildReceipt: the parsed balance for a balance
            // query, the redeemed amount for a forced redemption, the request amount for a cancel,
            // and 0 otherwise.
            response.Amount = amount;
            response.Total = amount;    // same as amount for Givex
            response.CustomerReceipt = json;
            response.PrintHeader = 1;

            return result;
        }

        /// <summary>
        /// Reads the host fields by position for the request's transaction type into dataSrc and
        /// sets the out values. When the host result field is "0" it also lays out the customer
        /// receipt as a JSON object with LineCount and Lines. Field 0 is never read, and nbInfo is
        /// the last valid index; since fields are stored with no gaps, every index up to nbInfo
        /// holds a value.
        /// </summary>
        private string BuildReceipt(string[] resultData, int nbInfo, IVelbeTecRequest request , out bool returnValue, out int amount, out string messageRetour, out string noTransaction)
        {
            // dataSrc maps each recognised field to its raw text; the receipt code checks keys
            // with ContainsKey, so a field the host left out just drops its line.
            Dictionary<SPSI_Givex, string> dataSrc = new Dictionary<SPSI_Givex, string>();
            string json = "";
            int lineType = 0;
            string description = "";
            // ticketCustomer collects one JSON object per receipt line, each followed by a comma,
            // and nbLignesCust counts them for LineCount.
            string ticketCustomer = "";
            int nbLignesCust = 0;

            // printHeader is a local function that appends the date and time line, the user id
            // line and a blank line. It shares lineType, description, ticketCustomer and
            // nbLignesCust with the enclosing method, so it must run before the type-specific
            // lines.
            void printHeader()
            {
                lineType = (int)ReceiptLineType.Normal;

                if (request.Language == (int)VelLanguage.VelLanguage_English)
                {
                    description = "DATE/TIME: " + DateCourante() + ' ' + HeureCourante();
                }
                else if (request.Language == (int)VelLanguage.VelLanguage_French)
                {
                    description = "DATE/HEURE: " + DateCourante() + ' ' + HeureCourante();
                }

                // Every line's text goes through TextWithSpaceAtTheEnd with width 40 before it is
                // wrapped as an object with Font and Text. When the language is neither English
                // nor French, description is not reassigned and keeps its previous text.
                description = TextWithSpaceAtTheEnd(description, 40, true);
                ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                nbLignesCust++;

                lineType = (int)ReceiptLineType.Normal;
                if (request.Language == (int)VelLanguage.VelLanguage_English)
                {
                    description = "USER ID: " + request.GC_UserId;
                }
                else if (request.Language == (int)VelLanguage.VelLanguage_French)
                {
                    description = "NO UTILISATEUR: " + request.GC_UserId;
                }

                description = TextWithSpaceAtTheEnd(description, 40, true);
                ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                nbLignesCust++;

                // BlankLine takes ticketCustomer and the counter by reference, so its lines count
                // toward LineCount like the others.
                BlankLine(ref ticketCustomer, ref nbLignesCust);
            }


            // i starts at 1, so reply field 0 is skipped; each step advances i whether or not the
            // field was present, which keeps every field tied to a fixed position.
            int i = 1;
            int amountInt = 0;
            string messageRet = "";
            bool returnValu = false;
            string noTrans = "";

            switch (request.TransactionType)
            {
                case (int)TransactionType.TransactionType_SecureBalance:

                    // Balance query fields in order: 1 transaction code, 2 result, 3 balance or
                    // error text, 4 points balance, 5 expiration date, 6 currency code, 7 member
                    // name, 8 receipt message.
                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.TRANSACTION_CODE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.RESULT] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        // RESULT is present here because field 3 can only exist when field 2 was
                        // stored. A result of "0" makes field 3 the balance and marks success; any
                        // other result makes it the error text returned as the message.
                        if (dataSrc[SPSI_Givex.RESULT] == "0")
                        {
                            dataSrc[SPSI_Givex.CERTIFICATE_BALANCE] = resultData[i];
                            // The balance text is parsed with invariant culture and scaled to
                            // cents, so "12.50" gives 1250. Convert.ToInt32 on a decimal rounds
                            // halves to even, so "0.125" gives 12.
                            amountInt = Convert.ToInt32(Convert.ToDecimal(dataSrc[SPSI_Givex.CERTIFICATE_BALANCE], System.Globalization.CultureInfo.InvariantCulture) * 100);
                            returnValu = true;
                        }
                        else
                        {
                            dataSrc[SPSI_Givex.ERROR_MESSAGE] = resultData[i];
                            messageRet = dataSrc[SPSI_Givex.ERROR_MESSAGE];
                        }
                        
                    }
                    i++;

                    // Points balance, currency code and member name are stored but not printed on
                    // any receipt.
                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.POINTS_BALANCE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.CURRENCY_CODE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.MEMBER_NAME] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.RECEIPT_MESSAGE] = resultData[i];
                    }
                    i++;

                    break;

                case (int)TransactionType.TransactionType_ForcedRedemption:

                    // Forced redemption fields: 1 transaction code, 2 result, 3 transaction
                    // reference or error text, 4 amount redeemed, 5 balance, 6 expiration date, 7
                    // receipt message.
                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.TRANSACTION_CODE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.RESULT] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        // On a result of "0" the reference becomes the transaction number passed
                        // back to SendTransaction and set on the response.
                        if (dataSrc[SPSI_Givex.RESULT] == "0")
                        {
                            dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE] = resultData[i];
                            noTrans = dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            returnValu = true;
                        }
                        else
                        {
                            dataSrc[SPSI_Givex.ERROR_MESSAGE] = resultData[i];
                            messageRet = dataSrc[SPSI_Givex.ERROR_MESSAGE];
                        }

                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.AMOUNT_REDEEMED] = resultData[i];
                        // The redeemed amount goes to cents the same way as the balance, and it is
                        // set even when the result is not "0".
                        amountInt = Convert.ToInt32(Convert.ToDecimal(dataSrc[SPSI_Givex.AMOUNT_REDEEMED], System.Globalization.CultureInfo.InvariantCulture) * 100);
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.CERTIFICATE_BALANCE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.RECEIPT_MESSAGE] = resultData[i];
                    }
                    i++;

                    break;

                case (int)TransactionType.TransactionType_Cancel:

                    // Cancel fields: 1 transaction code, 2 result, 3 transaction reference or
                    // error text, 4 balance, 5 expiration date, 6 receipt message.
                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.TRANSACTION_CODE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.RESULT] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        if (dataSrc[SPSI_Givex.RESULT] == "0")
                        {
                            dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE] = resultData[i];
                            noTrans = dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            returnValu = true;
                        }
                        else
                        {
                            dataSrc[SPSI_Givex.ERROR_MESSAGE] = resultData[i];
                            messageRet = dataSrc[SPSI_Givex.ERROR_MESSAGE];
                        }

                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.CERTIFICATE_BALANCE] = resultData[i];
                        // For a cancel the returned amount is the request's own amount in cents,
                        // taken once the balance field is present; the balance text itself is not
                        // converted.
                        amountInt = request.Amount;
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] = resultData[i];
                    }
                    i++;

                    if (resultData[i] != null && nbInfo >= i)
                    {
                        dataSrc[SPSI_Givex.RECEIPT_MESSAGE] = resultData[i];
                    }
                    i++;

                    break;

                case (int)TransactionType.TransactionType_State:

                    // A state request succeeds whenever this method runs, which SendTransaction
                    // allows only after a reply with at least one field; no field is read, so
                    // RESULT is never set and no receipt is built.
                    returnValu = true;

                    break;

                case (int)TransactionType.TransactionType_Void:

                    // A void reads no field, so it returns false with an empty receipt and the
                    // default message set below.
                    break;

            }

            // The receipt is built only for a host result of exactly "0"; only the balance, forced
            // redemption and cancel cases store RESULT, and each of them has a layout below.
            if (dataSrc.ContainsKey(SPSI_Givex.RESULT) && dataSrc[SPSI_Givex.RESULT] == "0")
            {
                printHeader();

                // Shared by the three layouts below; it is assigned only when an expiry line is
                // printed.
                string dateExpiration;

                switch (request.TransactionType)
                {
                    case (int)TransactionType.TransactionType_ForcedRedemption:

                        lineType = (int)ReceiptLineType.Normal;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            description = "FORCED REDEMPTION";
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            description = "ENCAISSEMENT FORCE";
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;
                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        // The reference line and its blank line appear only when the result was
                        // "0" and field 3 was present.
                        if ( dataSrc.ContainsKey(SPSI_Givex.GIVEX_TRANSACTION_REFERENCE) )
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "TRANS. NO: " + dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "NO TRANS.: " + dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                            BlankLine(ref ticketCustomer, ref nbLignesCust);


                        }

                        lineType = (int)ReceiptLineType.Normal;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            // GetMaskedNumber hides parts of the card number and returns an empty
                            // string for lengths outside 7 to 22, leaving only the label on this
                            // line.
                            description = "GIVEX SERIAL #: " + GetMaskedNumber(request.NoCard);
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            description = "# SERIE GIVEX: " + GetMaskedNumber(request.NoCard);
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;
                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        // An expiry of "None" prints no line. Otherwise the text is taken as
                        // YYYY-MM-DD and reordered to MM/DD/YYYY from the characters at 5 and 6, 8
                        // and 9, and 0 to 3.
                        if (dataSrc.ContainsKey(SPSI_Givex.CERTIFICATE_EXPIRATION_DATE) && dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] != "None")
                        {
                            dateExpiration = dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE];
                            dateExpiration = dateExpiration.Substring(5, 2) + '/' + dateExpiration.Substring(8, 2) + '/' + dateExpiration.Substring(0, 4);
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "EXPIRY: " + dateExpiration;
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "EXPIRATION: " + dateExpiration;
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                        }

                        // The balance and the redeemed amount are printed as the host sent them
                        // after a dollar sign, not from the cent values.
                        if (dataSrc.ContainsKey(SPSI_Givex.CERTIFICATE_BALANCE))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "BALANCE: $" + dataSrc[SPSI_Givex.CERTIFICATE_BALANCE];
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "SOLDE: $" + dataSrc[SPSI_Givex.CERTIFICATE_BALANCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                            
                        }

                        if (dataSrc.ContainsKey(SPSI_Givex.AMOUNT_REDEEMED))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "REDEEM AMOUNT: $" + dataSrc[SPSI_Givex.AMOUNT_REDEEMED];
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "MONTANT ENCAISSE: $" + dataSrc[SPSI_Givex.AMOUNT_REDEEMED];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                        }

                        // This blank line separates the amounts from the approval lines and is
                        // added even when no receipt message follows.
                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        // The approval line and the thank-you line appear only when the host sent
                        // a receipt message; the approval word follows the host's text.
                        if (dataSrc.ContainsKey(SPSI_Givex.RECEIPT_MESSAGE))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = dataSrc[SPSI_Givex.RECEIPT_MESSAGE] + " APPROVED";
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = dataSrc[SPSI_Givex.RECEIPT_MESSAGE] + " APPROUVEE";
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                            BlankLine(ref ticketCustomer, ref nbLignesCust);

                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "THANK YOU!";
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "MERCI!";
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        break;

                    // The balance receipt has no reference line and no approval lines, even when
                    // the host sends a receipt message.
                    case (int)TransactionType.TransactionType_SecureBalance:

                        lineType = (int)ReceiptLineType.Normal;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            description = "SECURE BALANCE";
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            description = "SOLDE SECURISE";
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;
                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        // Unlike the other two layouts, no blank line follows the serial number
                        // here; the blank line comes after the expiry and before the balance.
                        lineType = (int)ReceiptLineType.Normal;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            description = "GIVEX SERIAL #: " + GetMaskedNumber(request.NoCard);
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            description = "# SERIE GIVEX: " + GetMaskedNumber(request.NoCard);
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        if (dataSrc.ContainsKey(SPSI_Givex.CERTIFICATE_EXPIRATION_DATE) && dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] != "None")
                        {
                            dateExpiration = dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE];
                            dateExpiration = dateExpiration.Substring(5, 2) + '/' + dateExpiration.Substring(8, 2) + '/' + dateExpiration.Substring(0, 4);
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "EXPIRY: " + dateExpiration;
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "EXPIRATION: " + dateExpiration;
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        if (dataSrc.ContainsKey(SPSI_Givex.CERTIFICATE_BALANCE))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "BALANCE: $" + dataSrc[SPSI_Givex.CERTIFICATE_BALANCE];
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "SOLDE: $" + dataSrc[SPSI_Givex.CERTIFICATE_BALANCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                        }

                        break;

                    // The cancel receipt follows the forced redemption layout but has no redeemed
                    // amount line, and a blank line follows the serial number.
                    case (int)TransactionType.TransactionType_Cancel:

                        lineType = (int)ReceiptLineType.Normal;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            description = "CANCEL";
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            description = "ANNULATION";
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;
                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        if (dataSrc.ContainsKey(SPSI_Givex.GIVEX_TRANSACTION_REFERENCE))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "TRANS. NO: " + dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "NO TRANS.: " + dataSrc[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                            BlankLine(ref ticketCustomer, ref nbLignesCust);


                        }

                        lineType = (int)ReceiptLineType.Normal;

                        if (request.Language == (int)VelLanguage.VelLanguage_English)
                        {
                            description = "GIVEX SERIAL #: " + GetMaskedNumber(request.NoCard);
                        }
                        else if (request.Language == (int)VelLanguage.VelLanguage_French)
                        {
                            description = "# SERIE GIVEX: " + GetMaskedNumber(request.NoCard);
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;
                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        if (dataSrc.ContainsKey(SPSI_Givex.CERTIFICATE_EXPIRATION_DATE) && dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] != "None")
                        {
                            dateExpiration = dataSrc[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE];
                            dateExpiration = dateExpiration.Substring(5, 2) + '/' + dateExpiration.Substring(8, 2) + '/' + dateExpiration.Substring(0, 4);
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "EXPIRY: " + dateExpiration;
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "EXPIRATION: " + dateExpiration;
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        if (dataSrc.ContainsKey(SPSI_Givex.CERTIFICATE_BALANCE))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "BALANCE: $" + dataSrc[SPSI_Givex.CERTIFICATE_BALANCE];
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "SOLDE: $" + dataSrc[SPSI_Givex.CERTIFICATE_BALANCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                        }

                        BlankLine(ref ticketCustomer, ref nbLignesCust);

                        if (dataSrc.ContainsKey(SPSI_Givex.RECEIPT_MESSAGE))
                        {
                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = dataSrc[SPSI_Givex.RECEIPT_MESSAGE] + " APPROVED";
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = dataSrc[SPSI_Givex.RECEIPT_MESSAGE] + " APPROUVEE";
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                            BlankLine(ref ticketCustomer, ref nbLignesCust);

                            lineType = (int)ReceiptLineType.Normal;

                            if (request.Language == (int)VelLanguage.VelLanguage_English)
                            {
                                description = "THANK YOU!";
                            }
                            else if (request.Language == (int)VelLanguage.VelLanguage_French)
                            {
                                description = "MERCI!";
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType.ToString() + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        break;


                }

                // The trailing comma is dropped before the lines are wrapped; printHeader has
                // already added lines, so ticketCustomer is never empty here. With lines a, b and
                // c the result is { "LineCount": 3, "Lines": [a,b,c] }.
                json = ticketCustomer.Substring(0, ticketCustomer.Length - 1);
                json = "{ \"LineCount\": " + nbLignesCust.ToString() + ", \"Lines\": [" + json + "] }";

            }

            // The default text applies whenever no error text was read, including state and void
            // requests and failed results without field 3; a language other than English or French
            // leaves it empty.
            if (messageRet == "")
            {
                if (request.Language == (int)VelLanguage.VelLanguage_English)
                {
                    messageRet = "SUCCESS";
                }
                if (request.Language == (int)VelLanguage.VelLanguage_French)
                {
                    messageRet = "SUCCES";
                }
            }

            // The out values are assigned together at the end, so each one has a value on every
            // path through the method.
            returnValue = returnValu;
            amount = amountInt;
            messageRetour = messageRet;
            noTransaction = noTrans;

            return json;
        }

        /// <summary>
        /// Serves as the RemoteCertificateValidationCallback for every SslStream in
        /// SendTransaction. A certificate is accepted only when SslPolicyErrors is None, so a name
        /// mismatch, a missing certificate or a chain error all refuse the connection.
        /// </summary>
        private static bool ValidateServerCertificate(
              object sender,
              X509Certificate certificate,
              X509Chain chain,
              SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            // Do not allow this client to communicate with unauthenticated servers.
            return false;
        }

        /// <summary>
        /// Walks the digits from the second-to-last back to the first, adding each digit once and
        /// every second one of them a second time, then compares the sum modulo 10 with the last
        /// digit. For "1234": 3, then 2 twice, then 1 gives 8, which differs from 4, so the result
        /// is false. A character that is not a digit makes Convert.ToInt32 throw a FormatException.
        /// </summary>
        private bool ValidateChecksum(string noCard)
        {
            int checksum = 0;
            bool returnValue = false;

            bool multiply = false;

            // i points one past the digit being read, so the last digit is never summed and the
            // first digit is read when i is 1.
            for (int i = noCard.Length - 1; i > 0; i--)
            {
                checksum += Convert.ToInt32(noCard.Substring(i - 1, 1));

                if (multiply)
                {
                    multiply = false;
                    checksum += Convert.ToInt32(noCard.Substring(i - 1, 1));
                }
                else
                {
                    multiply = true;
                }


            }

            // The sum is reduced to one digit, 0 to 9, so it can be compared with the single last
            // character.
            checksum = checksum % 10;

            if (checksum == Convert.ToInt32(noCard.Substring(noCard.Length - 1)))
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Removes ';' and '?' and then masks by length, keeping the length of the cleaned text.
        /// Any length outside 7 to 22 gives an empty string.
        /// </summary>
        private string GetMaskedNumber(string noCard)
        {
            string maskedNoCard = string.Empty;
            int nbDigits = 0;

            noCard = noCard.Replace(";", "");
            noCard = noCard.Replace("?", "");

            nbDigits = noCard.Length;

            if (nbDigits >= 16 && nbDigits <= 22)
            {
                // Keeps the first six and the middle characters from index 11, and hides five
                // after the first six and the final one; "1234567890123456" becomes
                // "123456XXXXX2345X".
                maskedNoCard = noCard.Substring(0, 6) + "XXXXX" + noCard.Substring(11, noCard.Length - 12) + "X";
            }
            else if (nbDigits >= 7 && nbDigits <= 15)
            {
                // Hides the first five and the final character; "1234567890" becomes "XXXXX6789X".
                maskedNoCard = "XXXXX" + noCard.Substring(5, noCard.Length - 6) + "X";
            }

            return maskedNoCard;

        }

        /// <summary>
        /// Encodes the text as Base64 of its UTF-16 little-endian bytes, so "ab" becomes
        /// "YQBiAA=="; DecryptPassword turns that back into the original string.
        /// </summary>
        public string EncryptPassword( string textPassword)
        {
            string encodedString = null;

            encodedString = Convert.ToBase64String(Encoding.Unicode.GetBytes(textPassword));

            return encodedString;
        }

        /// <summary>
        /// Reverses EncryptPassword; input that is not valid Base64 makes Convert.FromBase64String
        /// throw a FormatException.
        /// </summary>
        public string DecryptPassword(string encryptedPassword)
        {
            string decodedString = null;
            byte[] decodedByte = Convert.FromBase64String(encryptedPassword);
            decodedString = Encoding.Unicode.GetString(decodedByte);

            return decodedString;
        }
        /// <summary>
        /// Maps the language enum to the two-letter code placed in the second field of every
        /// request message; any value not listed falls back to "en".
        /// </summary>
        private string GetLanguageCode(int language)
        {
            string languageStr = "";

            switch (language)
            {
                case (int)VelLanguage.VelLanguage_English:
                    languageStr = "en";
                    break;
                case (int)VelLanguage.VelLanguage_French:
                    languageStr = "fr";
                    break;
                case (int)VelLanguage.VelLanguage_Spanish:
                    languageStr = "es";
                    break;
                case (int)VelLanguage.VelLanguage_Portuguese:
                    languageStr = "pt";
                    break;
                case (int)VelLanguage.VelLanguage_Chinois:
                    languageStr = "zh";
                    break;
                case (int)VelLanguage.VelLanguage_Suedois:
                    languageStr = "se";
                    break;
                case (int)VelLanguage.VelLanguage_Allemand:
                    languageStr = "de";
                    break;
                case (int)VelLanguage.VelLanguage_Italien:
                    languageStr = "it";
                    break;
                default:
                    languageStr = "en";
                    break;

            }

            return languageStr;
        }

        /// <summary>
        /// Builds STX, then code 902, the language code, check number, user id, password, card
        /// number and amount, separated by FS and closed by ETX. The log copy has the same fields
        /// without the STX, with GetMaskedPassword and GetMaskedNumber applied to the password and
        /// card.
        /// </summary>
        private string Forced_Redemption(IVelbeTecRequest request, out string messageForLog)
        {
            string message;
            double amount = 0;
            string passwordForLog = "";

            // The amount arrives in cents and is sent in dollars. For example, 1250 becomes 12.5.
            // It is written with invariant culture, so the separator is a dot, and trailing zeros are dropped.
            amount = request.Amount / 100D;

            // (char)2, (char)28 and (char)3 are STX, FS and ETX, the same bytes SendTransaction
            // splits replies on; the "000" format pads the code to three digits.
            message = (char)2 +
                902.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                request.GC_UserPw + ((char)28).ToString() +
                request.NoCard + ((char)28).ToString() +
                amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ((char)3).ToString();

            // The log copy starts at the code, without the STX byte, and is only logged, never
            // sent.
            passwordForLog =
                902.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                GetMaskedPassword(request.GC_UserPw) + ((char)28).ToString() +
                GetMaskedNumber(request.NoCard) + ((char)28).ToString() +
                amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ((char)3).ToString();

            messageForLog = passwordForLog;

            return message;
        }

        /// <summary>
        /// Same layout as the forced redemption under code 907, with one more field after the
        /// amount: request.NoTransaction.
        /// </summary>
        private string Cancel(IVelbeTecRequest request, out string messageForLog)
        {
            string message;
            double amount = 0;
            string passwordForLog = "";

            amount = request.Amount / 100D;

            // The amount goes from cents to dollars as in Forced_Redemption, so 999 is sent as
            // 9.99.
            message = (char)2 +
                907.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                request.GC_UserPw + ((char)28).ToString() +
                request.NoCard + ((char)28).ToString() +
                amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ((char)28).ToString() +
                request.NoTransaction +
                ((char)3).ToString();

            passwordForLog =
                907.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                GetMaskedPassword(request.GC_UserPw) + ((char)28).ToString() +
                GetMaskedNumber(request.NoCard) + ((char)28).ToString() +
                amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ((char)28).ToString() +
                request.NoTransaction +
                ((char)3).ToString();

            messageForLog = passwordForLog;

            return message;
        }

        /// <summary>
        /// The reversal repeats the forced redemption's fields, the amount in dollars as there.
        /// </summary>
        private string Reversal(IVelbeTecRequest request, out string messageForLog)
        {
            // Code 918 leads this message; SendTransaction sends it for a void request and after a
            // forced redemption that reached a host but got no usable reply.
            string message;
            double amount = request.Amount / 100D;
            string passwordForLog = "";

            message = (char)2 +
                918.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                request.GC_UserPw + ((char)28).ToString() +
                request.NoCard + ((char)28).ToString() +
                amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ((char)3).ToString();

            passwordForLog =
                918.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                GetMaskedPassword(request.GC_UserPw) + ((char)28).ToString() +
                GetMaskedNumber(request.NoCard) + ((char)28).ToString() +
                amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + ((char)3).ToString();

            messageForLog = passwordForLog;

            return message;
        }

        /// <summary>
        /// Code 994 followed by the language, check number, user id, password and card number, with
        /// no amount; the card number is the last field before ETX.
        /// </summary>
        private string Secure_Balance(IVelbeTecRequest request, out string messageForLog)
        {
            string message;
            string passwordForLog = "";

            message = (char)2 +
                994.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                request.GC_UserPw + ((char)28).ToString() +
                request.NoCard + ((char)3).ToString();

            passwordForLog =
                994.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                request.NoCheck.ToString() + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                GetMaskedPassword(request.GC_UserPw) + ((char)28).ToString() +
                GetMaskedNumber(request.NoCard) + ((char)3).ToString();

            messageForLog = passwordForLog;

            return message;
        }

        /// <summary>
        /// Uses code 994 like the balance query but sends "0" in place of the check number and the
        /// card number, so only the language, user id and password come from the request.
        /// </summary>
        private string State(IVelbeTecRequest request, out string messageForLog)
        {
            string message;
            string passwordForLog = "";

            message = (char)2 +
                994.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                "0" + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                request.GC_UserPw + ((char)28).ToString() +
                "0" + ((char)3).ToString();

            passwordForLog =
                994.ToString("000") + ((char)28).ToString() +
                GetLanguageCode(request.Language) + ((char)28).ToString() +
                "0" + ((char)28).ToString() +
                request.GC_UserId + ((char)28).ToString() +
                GetMaskedPassword(request.GC_UserPw) + ((char)28).ToString() +
                "0" + ((char)3).ToString();

            messageForLog = passwordForLog;

            return message;
        }

        /// <summary>
        /// Appends message to the file at logPath and does nothing for an empty path.
        /// </summary>
        private void WriteToFile(string message = "", string logPath = "")
        {
            if (logPath != "")
            {
                bool resultOk = false;

                // Every exception is swallowed and the append is retried at once, with no delay or
                // limit, so the call returns only after a write succeeds.
                while (!resultOk)
                {
                    try
                    {
                        File.AppendAllText(logPath, message);
                        resultOk = true;
                    }
                    catch
                    {
                    }

                }
            }
        }


    }



}
