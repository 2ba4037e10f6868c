/*
 * Sends balance, redemption and reversal requests for a card number to a remote host over TLS, and
 * turns the host's reply into response fields and a receipt string. OpenPort copies connection
 * settings from the request into the pipe values. SendTransaction reads everything it needs
 * straight from the request: it frames a message with Reversal, Forced_Redemption or
 * Secure_Balance, writes it to the primary host and splits the reply on STX, FS and ETX bytes into
 * positional fields. When the primary read times out or returns no fields, a reversal is sent to
 * that same host; when the request is still not approved and a secondary host is set, the original
 * message is resent there. BuildReceipt maps the fields by position into a dictionary, builds the
 * receipt as JSON-style lines, and hands back approval, the amount in cents and a message through
 * out parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using ZenmeTec;

namespace ZenmeTec
{
    /// <summary>
    /// Keeps no fields of its own, so every call works only on the request, response and pipe-value
    /// objects passed in. The padding and date helpers it calls, such as TextWithSpaceAtTheEnd and
    /// DateCourante, are inherited through EftProcessTools.
    /// </summary>
    public class EftGivexProcess : EftProcessTools
    {
        #region "function tools"

        /// <summary>
        /// Set the communication parameters
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecPipeValues pipeValues)
        {
            // Never changes after this point, so OpenPort always reports success with Result 1 and
            // always copies the settings below.
            var operationResult = true;
            var outputMessage = "";

            // A message is set only for transaction type 20 and only for English or French; any
            // other type or language leaves Message as an empty string.
            if (request.TransactionType == 20)
            {
                if (request.Language == (int)EnumLanguage.English)
                {
                    outputMessage = "SUCCESS";
                }
                else if (request.Language == (int)EnumLanguage.French)
                {
                    outputMessage = "SUCCES";
                }
            }
            
            // Convert.ToInt32 on a bool gives 1 for true and 0 for false, the same encoding
            // SendTransaction uses for its Result.
            response.Result = Convert.ToInt32(operationResult);
            response.Message = outputMessage;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            // Copies the timeout, both ports, both hosts, the language and the user credentials
            // into the pipe values. request.Timeout is the same value SendTransaction later
            // applies as the stream read timeout in milliseconds.
            if (operationResult)
            {
                pipeValues.TimeoutPipe = request.Timeout;
                pipeValues.NoPort = request.NoPort;
                pipeValues.Language = request.Language;
                pipeValues.PrimaryHost = request.PrimaryHost;
                pipeValues.SecondaryHost = request.SecondaryHost;
                pipeValues.NoPort2 = request.NoPort2;
                pipeValues.UserId = request.UserId;
                pipeValues.UserPw = request.UserPw;
            }
            return operationResult;
        }

        /// <summary>
        /// Returns true only when BuildReceipt found a result field of "0" in a parsed reply, from
        /// the primary host or, after a failure there, the secondary host; a reversal's reply never
        /// sets it. All settings come from request, not from the pipe values filled by OpenPort,
        /// and the response fields are written at the end on every path that reaches it.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecPipeValues pipeValues)
        {
            // Starts false and is assigned only by BuildReceipt, so any connect, handshake,
            // timeout or empty-reply failure on the primary leaves it false and lets the
            // secondary-host block run.
            var operationResult = false;
            var outputMessage = "";
            var givexTransactionResponse = "";
            var amount = 0;
            // hotError marks a failed TCP connect and skips that host entirely; isHostError marks
            // a read failure or a reply with no fields and, on the primary, triggers the reversal
            // below.
            var hotError = false;
            var isHostError = false;
            var response1Code = "";
            
            // response1Code is built once and reused for both hosts; a transaction type outside
            // these three cases leaves it empty, so zero bytes are written and only the reply, if
            // any, is parsed.
            switch (request.TransactionType)
            {
                case (int)EnumTransactionType.Cancellation:
                    response1Code = Reversal(request);
                    break;
                case (int)EnumTransactionType.ForcedRedemption:
                    response1Code = Forced_Redemption(request);
                    break;
                case (int)EnumTransactionType.SecureBalance:
                    response1Code = Secure_Balance(request);
                    break;
            }

            // The host name is also passed to AuthenticateAsClient, so the server certificate must
            // match it; a mismatch is a policy error that ValidateServerCertificate rejects.
            string URI = request.PrimaryHost;

            TcpClient client = new TcpClient();
            client.Close();

            try
            {
                // The constructor both resolves the name and connects; any failure here sets
                // hotError and skips the whole primary exchange, the reversal included.
                client = new TcpClient(URI, (int)request.NoPort);
            }
            //Unknown host
            catch
            {
                hotError = true;
            }

            // tableauReponse receives reply fields in order, at most 50 of them, with later fields
            // dropped; chaineData collects the current field's characters and totalComma counts
            // the stored fields.
            var tableauReponse = new string[50];
            var chaineData = "";
            var totalComma = 0;

            if (hotError == false)
            {
                try
                {
                // leaveInnerStreamOpen is false, so disposing the SslStream also closes the
                // network stream; the callback decides during the handshake whether the server
                // certificate is accepted.
                using (SslStream stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null))
                {
                    stream.AuthenticateAsClient(URI);
                    // Set only after the handshake, so the timeout applies to the single Read
                    // below and not to AuthenticateAsClient.
                    stream.ReadTimeout = (int)request.Timeout;

                    // ASCII encoding replaces any character above code 127 in the request fields
                    // with a question mark before sending.
                    byte[] bToSend = Encoding.ASCII.GetBytes(response1Code);
                    stream.Write(bToSend, 0, bToSend.Length);
                    // The same variable is reused as a 2000-byte reply buffer; only one Read is
                    // made, so only the bytes that call returns are parsed.
                    bToSend = new byte[2000];
                    string toReturn = string.Empty;
                    var bytesRetour = 0;
                    try
                    {
                        // Read returns 0 when the server has closed the stream; that yields no
                        // fields and ends in the CONNECTION FAILED branch below.
                        bytesRetour = stream.Read(bToSend, 0, bToSend.Length);
                    }
                    catch (Exception)
                    {
                        // Any read exception, a timeout included, is reported as TIMEOUT ERROR and
                        // marks a host error, which sends the reversal once this stream is closed.
                        isHostError = true;
                        if (request.Language == (int)EnumLanguage.English)
                        {
                            outputMessage = "TIMEOUT ERROR";
                        }
                        else if (request.Language == (int)EnumLanguage.French)
                        {
                            outputMessage = "ERREUR DE DELAI";
                        }
                    }

                    if (isHostError == false)
                    {
                        // Each STX, FS or ETX byte ends the current field, and an empty field is
                        // not stored, so adjacent delimiters never create blank entries and the
                        // later fields move up one place. Example:
                        // STX,'9','9','4',FS,'0',FS,'1','0','.','0','0',ETX stores "994", "0" and
                        // "10.00" and leaves totalComma at 3. Bytes after the last delimiter are
                        // never stored.
                        for (var i = 0; i < bytesRetour; i++)
                        {
                            //If character STX SE or ETX
                            if (bToSend[i] == 0x02 || bToSend[i] == 0x1C || bToSend[i] == 0x03)
                            {
                                if (chaineData != "")
                                {
                                    if (totalComma < tableauReponse.Length)
                                    {
                                        tableauReponse[totalComma] = chaineData;
                                        totalComma = totalComma + 1;
                                    }
                                    chaineData = "";
                                }
                            }
                            else
                            {
                                // Convert.ToChar on a byte gives the character with the same code,
                                // so each reply byte becomes exactly one character of the field.
                                chaineData += Convert.ToChar(bToSend[i]);
                            }
                        }

                        if (totalComma != 0)
                        {
                            // totalComma now holds the index of the last stored field, 2 in the
                            // example above, and BuildReceipt uses it as the highest index it may
                            // read.
                            totalComma -= 1;

                        }
                        else
                        {
                            // A reply without a single delimited field counts as a failed
                            // connection and also leads to the reversal.
                            chaineData = "";
                            isHostError = true;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                outputMessage = "CONNECTION FAILED";
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                outputMessage = "LA CONNEXION A ECHOUE";
                            }
                        }
                    }
                    
                    // Skipped after a timeout or an empty reply, so outputMessage keeps the error
                    // text set above.
                    if (isHostError == false)
                    {
                        // BuildReceipt's out values replace operationResult, amount and
                        // outputMessage, so the host's error text or success word overrides any
                        // earlier message.
                        givexTransactionResponse = BuildReceipt(tableauReponse, totalComma, request, out operationResult, out amount, out outputMessage);
                        
                    }   
                }

                }
                catch (Exception ex)
                {
                    // Only handshake failures and I/O errors are turned into CONNECTION FAILED;
                    // any other exception is rethrown to the caller. These cases do not set
                    // isHostError, so no reversal follows them.
                    if (!(ex is AuthenticationException) && !(ex is IOException))
                    {
                        throw;
                    }
                    if (request.Language == (int)EnumLanguage.English)
                    {
                        outputMessage = "CONNECTION FAILED";
                    }
                    else if (request.Language == (int)EnumLanguage.French)
                    {
                        outputMessage = "LA CONNEXION A ECHOUE";
                    }
                }

                // The SslStream has already been disposed by its using block; this closes the
                // TcpClient itself before a reversal opens a new one.
                client.Close();

                //Sending a reversal to the primary host when there is a host error
                if (isHostError == true)
                {
                    // Parsing state is reset so the reversal's reply is split into an empty table.
                    Array.Clear(tableauReponse, 0, 50);
                    chaineData = "";
                    totalComma = 0;
                    isHostError = false;

                    // Reversal builds a 918 frame from the same request fields, amount included.
                    // Its reply is parsed but never passed to BuildReceipt, so operationResult
                    // stays false and amount stays 0; only a new timeout or an empty reply changes
                    // outputMessage.
                    var response2 = Reversal(request);
                    // If the primary host cannot be reached again, the reversal is skipped and the
                    // earlier message stands.
                    try
                    {
                    // Opens a fresh connection to the same primary host and port, since the first
                    // client was closed above.
                    client = new TcpClient(URI, (int)request.NoPort);

                    using (SslStream stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null))
                    {
                        stream.AuthenticateAsClient(URI);
                        stream.ReadTimeout = (int)request.Timeout;

                        byte[] bToSend = Encoding.ASCII.GetBytes(response2);
                        stream.Write(bToSend, 0, bToSend.Length);
                        bToSend = new byte[2000];
                        string toReturn = string.Empty;
                        var bytesRetour = 0;
                        try
                        {
                            bytesRetour = stream.Read(bToSend, 0, bToSend.Length);
                        }
                        catch (Exception)
                        {
                            isHostError = true;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                outputMessage = "TIMEOUT ERROR";
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                outputMessage = "ERREUR DE DELAI";
                            }
                        }

                        // The reversal's fields are counted only to tell whether the reply was
                        // empty; tableauReponse is cleared again before the secondary host is
                        // tried.
                        if (isHostError == false)
                        {
                            for (var i = 0; i < bytesRetour; i++)
                            {
                                //Si caractère STX SE ou ETX
                                if (bToSend[i] == 0x02 || bToSend[i] == 0x1C || bToSend[i] == 0x03)
                                {
                                    if (chaineData != "")
                                    {
                                        if (totalComma < tableauReponse.Length)
                                        {
                                            tableauReponse[totalComma] = chaineData;
                                            totalComma = totalComma + 1;
                                        }
                                        chaineData = "";
                                    }
                                }
                                else
                                {
                                    chaineData += Convert.ToChar(bToSend[i]);
                                }
                            }

                            if (totalComma != 0)
                            {
                                totalComma -= 1;
                            }

                            else
                            {
                                chaineData = "";
                                isHostError = true;
                                if (request.Language == (int)EnumLanguage.English)
                                {
                                    outputMessage = "CONNECTION FAILED";
                                }
                                else if (request.Language == (int)EnumLanguage.French)
                                {
                                    outputMessage = "LA CONNEXION A ECHOUE";
                                }
                            }
                        }
                    }

                    }
                    catch (Exception)
                    {
                        // Any connect, handshake or write failure during the reversal only sets
                        // isHostError, so outputMessage keeps the message from the primary
                        // attempt.
                        isHostError = true;
                    }

                    client.Close();
                } //END IF BAD HOST
            }

            // The secondary host is tried when SecondaryHost is non-empty and the primary did not
            // approve the request. It resends the original request, not a reversal, and a successful
            // reply replaces the receipt, amount and result.
            hotError = false;

            //Calling to secondary host
            if (request.SecondaryHost != "" && operationResult == false)
            {
                // Clearing outputMessage lets the UNKNOWN HOST check below tell whether this
                // attempt produced a message of its own.
                outputMessage = "";
                Array.Clear(tableauReponse, 0, 50);
                chaineData = "";
                totalComma = 0;
                isHostError = false;

                URI = request.SecondaryHost;

                try
                {
                    // The secondary host uses NoPort2 rather than NoPort, with the same timeout
                    // and credentials.
                    client = new TcpClient(URI, (int)request.NoPort2);
                }
                //Unknown host
                catch
                {
                    hotError = true;
                }


                if (hotError == false)
                {
                    // Unlike the primary exchange, this handshake and write are not inside a try,
                    // so an AuthenticationException or IOException here leaves SendTransaction
                    // before the response fields are set.
                    using (SslStream stream = new SslStream(client.GetStream(), false, new RemoteCertificateValidationCallback(ValidateServerCertificate), null))
                    {

                        stream.AuthenticateAsClient(URI);
                        stream.ReadTimeout = (int)request.Timeout;

                        // Sends response1Code, the original request, not a reversal.
                        byte[] bToSend = Encoding.ASCII.GetBytes(response1Code);
                        stream.Write(bToSend, 0, bToSend.Length);
                        bToSend = new byte[2000];
                        string toReturn = string.Empty;
                        int bytesRetour = 0;
                        try
                        {
                            bytesRetour = stream.Read(bToSend, 0, bToSend.Length);
                        }
                        catch (Exception)
                        {
                            isHostError = true;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                outputMessage = "TIMEOUT ERROR";
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                outputMessage = "ERREUR DE DELAI";
                            }
                        }

                        if (isHostError == false)
                        {
                            for (var i = 0; i < bytesRetour; i++)
                            {
                                //Si caractère STX SE ou ETX
                                if (bToSend[i] == 0x02 || bToSend[i] == 0x1C || bToSend[i] == 0x03)
                                {
                                    if (chaineData != "")
                                    {
                                        if (totalComma < tableauReponse.Length)
                                        {
                                            tableauReponse[totalComma] = chaineData;
                                            totalComma = totalComma + 1;
                                        }
                                        chaineData = "";
                                    }
                                }
                                else
                                {
                                    chaineData += Convert.ToChar(bToSend[i]);
                                }
                            }

                            if (totalComma != 0)
                            {
                                totalComma -= 1;

                            }

                            else
                            {
                                chaineData = "";
                                isHostError = true;
                                if (request.Language == (int)EnumLanguage.English)
                                {
                                    outputMessage = "CONNECTION FAILED";
                                }
                                else if (request.Language == (int)EnumLanguage.French)
                                {
                                    outputMessage = "LA CONNEXION A ECHOUE";
                                }
                            }
                        }

                        if (isHostError == false)
                        {
                            // A parsed secondary reply replaces the receipt, amount, result and
                            // message left by the primary attempt.
                            givexTransactionResponse = BuildReceipt(tableauReponse, totalComma, request, out operationResult, out amount, out outputMessage);
                        }
                    }
                    client.Close();
                } //END IF BAD HOST


                // UNKNOWN HOST appears only when the secondary connect failed; a secondary timeout
                // or empty reply keeps its own message.
                if (hotError && outputMessage == "")
                {
                    if (request.Language == (int)EnumLanguage.English)
                    {
                        outputMessage = "UNKNOWN HOST";
                    }
                    else if (request.Language == (int)EnumLanguage.French)
                    {
                        outputMessage = "HOTE INCONNU";
                    }
                }
            }

            // These fields are set on every path that reaches here; PrintReceipt is 1 even when
            // CustomerReceipt is empty.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            response.PrintReceipt = 1;

            response.Result = Convert.ToInt32(operationResult);
            response.Message = outputMessage;
            // Amount and Total both carry the cents value from BuildReceipt: the balance for type
            // 33, the redeemed amount for type 32, and 0 when no reply reached BuildReceipt.
            response.Amount = amount;
            response.Total = amount;

            // Empty unless the host returned a result of "0"; otherwise the JSON-style text built
            // by BuildReceipt.
            response.CustomerReceipt = givexTransactionResponse;
            return operationResult;
        }

        /// <summary>
        /// Create the receipt and populate the properties
        /// </summary>
        private string BuildReceipt(string[] resultData, int nbInfo, IVelbeTecRequest request, out bool returnValue, out int amount, out string messageRetour)
        {
            // Fields are read by position starting at index 1, so resultData[0], the first field
            // of the reply, is never used. An index is stored only when its slot is not null and
            // nbInfo, the last stored index, is at least that index. Type 33 reads 1 transaction
            // code, 2 result, 3 balance or error text, 4 points balance, 5 expiry, 6 currency, 7
            // member name, 8 receipt message; type 32 reads 1 transaction code, 2 result, 3
            // reference or error text, 4 amount redeemed, 5 balance, 6 expiry, 7 receipt message.
            Dictionary<SPSI_Givex, string> DICO_Givex = new Dictionary<SPSI_Givex, string>();

            var lineType = 0;
            var description = "";
            var ticketCustomer = "";

            var nbLignesCust = 0;

            var numLigne = 1;
            var montant = 0;
            var success = false;
            var erreur = "";
            string temp;

            // Any other transaction type stores nothing, so no receipt is built, success stays
            // false, amount is 0 and the message becomes the success word.
            switch (request.TransactionType)
            {               
                case 33://SECURE BALANCE
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.TRANSACTION_CODE] = resultData[numLigne];//transactionCode
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.RESULT] = resultData[numLigne];//resultatValeur                    
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                    {
                        // Fields are stored contiguously from index 0, so reaching index 3 means
                        // index 2 was stored and RESULT exists for this lookup. A result of "0"
                        // makes field 3 the balance; any other value makes it the error text that
                        // becomes the returned message.
                        if (DICO_Givex[SPSI_Givex.RESULT] == "0")
                        {
                            DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE] = resultData[numLigne];//certificateBalance;
                            // The balance text is converted to cents. For example, "25.50" becomes
                            // 2550. Convert.ToDecimal uses the invariant culture, so the decimal
                            // separator is always a dot.
                            montant = Convert.ToInt32(Convert.ToDecimal(DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE], CultureInfo.InvariantCulture) * 100);
                            // success is set only here, on result "0" with field 3 present, even
                            // if the later fields are missing.
                            success = true;
                        }
                        else
                        {
                            DICO_Givex[SPSI_Givex.ERROR_MESSAGE] = resultData[numLigne];//errorMessage
                            erreur = DICO_Givex[SPSI_Givex.ERROR_MESSAGE];
                        }
                    }
                    numLigne += 1;
                    // Later indexes use the same guard, so a short reply just leaves those keys
                    // out; the receipt code checks ContainsKey before reading them.
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.POINTS_BALANCE] = resultData[numLigne];//pointsBalance
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] = resultData[numLigne];//certificateExpirationDate                    
                    numLigne += 1;                    
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.CURRENCY_CODE] = resultData[numLigne];// currencyCode
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.MEMBER_NAME] = resultData[numLigne];// memberName
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.RECEIPT_MESSAGE] = resultData[numLigne];// receiptMessage
                    numLigne += 1;
                    break;

                case 32://FORCED REDEMPTION
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.TRANSACTION_CODE] = resultData[numLigne];//transactionCode
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.RESULT] = resultData[numLigne];//resultatValeur                    
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                    {
                        // Same rule as for type 33, except that on a result of "0" field 3 is the
                        // host's transaction reference, later printed as the transaction number.
                        if (DICO_Givex[SPSI_Givex.RESULT] == "0")
                        {
                            DICO_Givex[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE] = resultData[numLigne];//transReference
                            success = true;
                        }
                        else
                        {
                            DICO_Givex[SPSI_Givex.ERROR_MESSAGE] = resultData[numLigne];//errorMessage
                            erreur = DICO_Givex[SPSI_Givex.ERROR_MESSAGE];
                        }
                            
                    }
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                    {
                        DICO_Givex[SPSI_Givex.AMOUNT_REDEEMED] = resultData[numLigne];//amountRedeem                                                
                        // The redeemed amount is converted to cents as above and is taken whether
                        // or not the result was "0". Convert.ToInt32 rounds a decimal to the
                        // nearest integer with halves going to even, so "12.345" gives 1234.
                        montant = Convert.ToInt32(Convert.ToDecimal(DICO_Givex[SPSI_Givex.AMOUNT_REDEEMED], CultureInfo.InvariantCulture) * 100);
                    }
                        
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE] = resultData[numLigne];//certificateBalance;
                    numLigne += 1;
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] = resultData[numLigne];//certificateExpirationDate                    
                    numLigne += 1;                    
                    if (resultData[numLigne] != null && nbInfo >= numLigne)
                        DICO_Givex[SPSI_Givex.RECEIPT_MESSAGE] = resultData[numLigne];// receiptMessage
                    numLigne += 1;
                    break;
            }

            // generateTicketTop appends the common header to the captured ticketCustomer and
            // nbLignesCust, so it must run before the type-specific lines. Each line is an object
            // string with a Font number and a Text value, followed by a comma that the final step
            // trims.
            Action generateTicketTop = () => {

                if (request.Header1 != "")
                {
                    lineType = 0;
                    description = TextWithSpaceAtTheEnd(request.Header1, 40, true);
                    ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                    nbLignesCust++;
                }

                if (request.Header2 != "")
                {
                    lineType = 0;
                    description = TextWithSpaceAtTheEnd(request.Header2, 40, true);
                    ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                    nbLignesCust++;
                }

                if (request.Header3 != "")
                {
                    lineType = 0;
                    description = TextWithSpaceAtTheEnd(request.Header3, 40, true);
                    ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                    nbLignesCust++;
                }

                if (request.Header4 != "")
                {
                    lineType = 0;
                    description = TextWithSpaceAtTheEnd(request.Header4, 40, true);
                    ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                    nbLignesCust++;
                }

                // A blank separator line follows the headers only when at least one header is
                // non-empty.
                if (request.Header1 != "" || request.Header2 != "" || request.Header3 != "" || request.Header4 != "")
                {
                    lineType = 0;
                    description = TextWithSpaceAtTheEnd("", 40, true);
                    ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                    nbLignesCust++;
                }

                // The date and time line, the user line and the blank line after them are always
                // added, so the header part has at least three lines.
                lineType = 0;
                if (request.Language == (int)EnumLanguage.English)
                {
                    description = "DATE/TIME: " + DateCourante() + " " + HeureCourante();
                }
                else if (request.Language == (int)EnumLanguage.French)
                {
                    description = "DATE/HEURE: " + DateCourante() + " " + HeureCourante();
                }

                description = TextWithSpaceAtTheEnd(description, 40);
                ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                nbLignesCust++;

                lineType = 0;
                if (request.Language == (int)EnumLanguage.English)
                {
                    description = "USER ID: " + request.UserId;
                }
                else if (request.Language == (int)EnumLanguage.French)
                {
                    description = "NO UTILISATEUR: " + request.UserId;
                }

                description = TextWithSpaceAtTheEnd(description, 40);
                ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                nbLignesCust++;

                lineType = 0;
                description = TextWithSpaceAtTheEnd("", 40, true);
                ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                nbLignesCust++;
            };


            // The receipt is built only when RESULT was stored and equals "0"; ContainsKey covers
            // replies that ended before index 2.
            if (DICO_Givex.ContainsKey(SPSI_Givex.RESULT) && DICO_Givex[SPSI_Givex.RESULT] == "0")
            {
                generateTicketTop();
                switch (request.TransactionType)
                {
                    case 32:

                        //Transaction Type
                        lineType = 5;
                        // The title line uses lineType 5, set just above; every other line in the
                        // receipt uses 0.
                        if (request.Language == (int)EnumLanguage.English)
                        {
                            description = "REDEMPTION";
                        }
                        else if (request.Language == (int)EnumLanguage.French)
                        {
                            description = "UTILISATION";
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        lineType = 0;
                        description = TextWithSpaceAtTheEnd("", 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        //No Trans :
                        if (DICO_Givex.ContainsKey(SPSI_Givex.GIVEX_TRANSACTION_REFERENCE))
                        {
                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = "TRANS. NO: " + DICO_Givex[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "NO TRANS.: " + DICO_Givex[SPSI_Givex.GIVEX_TRANSACTION_REFERENCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                            lineType = 0;
                            description = TextWithSpaceAtTheEnd("", 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        //Serial number
                        lineType = 0;
                        // The serial line always prints request.NoCard as sent in the request,
                        // whether or not the host echoed it.
                        if (request.Language == (int)EnumLanguage.English)
                        {
                            description = "GIVEX SERIAL #: " + request.NoCard;
                        }
                        else if (request.Language == (int)EnumLanguage.French)
                        {
                            description = "# SERIE GIVEX: " + request.NoCard;
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        lineType = 0;
                        description = TextWithSpaceAtTheEnd("", 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        //EXPIRY
                        if (DICO_Givex.ContainsKey(SPSI_Givex.CERTIFICATE_EXPIRATION_DATE) && DICO_Givex[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] != "None")
                        {
                            // Skipped when the host sent the text "None" instead of a date.
                            temp = DICO_Givex[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE];
                            // Reformats by fixed positions, turning YYYY-MM-DD into MM/DD/YYYY; a
                            // value shorter than 10 characters makes Substring throw
                            // ArgumentOutOfRangeException.
                            temp = temp.Substring(5, 2) + "/" + temp.Substring(8, 2) + "/" + temp.Substring(0, 4);

                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = "EXPIRY: " + temp;
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "EXPIRATION: " + temp;
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        //BALANCE                        
                        if (DICO_Givex.ContainsKey(SPSI_Givex.CERTIFICATE_BALANCE))
                        {
                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                // The balance is printed exactly as received, without the cents
                                // conversion applied to amount.
                                description = "BALANCE: " + DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE];
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "SOLDE: " + DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        //MONTANT UTILISE
                        if (DICO_Givex.ContainsKey(SPSI_Givex.AMOUNT_REDEEMED))
                        {
                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = "REDEEM AMOUNT: " + DICO_Givex[SPSI_Givex.AMOUNT_REDEEMED];
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "MONTANT UTILISE: " + DICO_Givex[SPSI_Givex.AMOUNT_REDEEMED];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        lineType = 0;
                        description = TextWithSpaceAtTheEnd("", 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        //MESSAGE                        
                        if (DICO_Givex.ContainsKey(SPSI_Givex.RECEIPT_MESSAGE))
                        {
                            // The APPROVED line, a blank line and the thank-you line appear only
                            // when the host sent a receipt message.
                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = DICO_Givex[SPSI_Givex.RECEIPT_MESSAGE] + " APPROVED";
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = DICO_Givex[SPSI_Givex.RECEIPT_MESSAGE] + " APPROUVEE";
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                            lineType = 0;
                            description = TextWithSpaceAtTheEnd("", 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;

                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = "THANK YOU!";
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "MERCI!";
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        break;

                    // Type 33 prints only the title, serial number, expiry and balance; points
                    // balance, currency and member name are stored but not printed.
                    case 33:
                        //Type de transaction
                        lineType = 5;
                        if (request.Language == (int)EnumLanguage.English)
                        {
                            description = "BALANCE";
                        }
                        else if (request.Language == (int)EnumLanguage.French)
                        {
                            description = "SOLDE";
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        lineType = 0;
                        description = TextWithSpaceAtTheEnd("", 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        //No. certificat
                        lineType = 0;
                        if (request.Language == (int)EnumLanguage.English)
                        {
                            description = "GIVEX SERIAL #: " + request.NoCard;
                        }
                        else if (request.Language == (int)EnumLanguage.French)
                        {
                            description = "# SERIE GIVEX: " + request.NoCard;
                        }

                        description = TextWithSpaceAtTheEnd(description, 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        //EXPIRITY                        
                        if (DICO_Givex.ContainsKey(SPSI_Givex.CERTIFICATE_EXPIRATION_DATE) && DICO_Givex[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE] != "None")
                        {
                            temp = DICO_Givex[SPSI_Givex.CERTIFICATE_EXPIRATION_DATE];
                            temp = temp.Substring(5, 2) + "/" + temp.Substring(8, 2) + "/" + temp.Substring(0, 4);

                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = "EXPIRY: " + temp;
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "EXPIRATION: " + temp;
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }

                        lineType = 0;
                        description = TextWithSpaceAtTheEnd("", 40, true);
                        ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                        nbLignesCust++;

                        //Solde
                        if (DICO_Givex.ContainsKey(SPSI_Givex.CERTIFICATE_BALANCE))
                        {
                            lineType = 0;
                            if (request.Language == (int)EnumLanguage.English)
                            {
                                description = "BALANCE: " + DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE];
                            }
                            else if (request.Language == (int)EnumLanguage.French)
                            {
                                description = "SOLDE: " + DICO_Givex[SPSI_Givex.CERTIFICATE_BALANCE];
                            }

                            description = TextWithSpaceAtTheEnd(description, 40, true);
                            ticketCustomer += "{ \"Font\": " + lineType + ", \"Text\": \"" + description + "\" },";
                            nbLignesCust++;
                        }
                        break;
                        
                }

                // Trims the trailing comma and wraps the lines with their count; for two lines A
                // and B this gives { "NbLines": 2, "Lines": [A,B] }. ticketCustomer is never empty
                // here because the header always adds lines.
                temp = ticketCustomer.Substring(0, ticketCustomer.Length - 1);
                ticketCustomer = "{ \"NbLines\": " + nbLignesCust + ", \"Lines\": [" + temp + "] }";
            }

            // erreur stays empty whenever no error field was stored and is then replaced by the
            // success word for English or French; any other language leaves the message empty.
            if (erreur == "")
            {
                if (request.Language == (int)EnumLanguage.English)
                {
                    erreur = "SUCCESS";

                }
                if (request.Language == (int)EnumLanguage.French)
                {
                    erreur = "SUCCES";
                 }
            }

            // returnValue is true only on a result of "0" with field 3 present, amount is in
            // cents, and messageRetour is the host's error text or the success word.
            returnValue = success;
            amount = montant;
            messageRetour = erreur;
            return ticketCustomer;
        }


        
        /// <summary>
        /// ValidateServerCertificate, see http://msdn.microsoft.com/en-us/library/system.net.servicepointmanager.servercertificatevalidationcallback.aspx
        /// </summary>
        private static Boolean ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            //REAL CERTIFICAT
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                // Accepts the server certificate only when there are no policy errors; an
                // untrusted chain, a name mismatch with the host passed to AuthenticateAsClient,
                // or a missing certificate returns false, and the handshake then throws
                // AuthenticationException.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks the digits right to left while skipping the last one; each is added once and every
        /// second one, starting with the second processed, is added again. The sum modulo 10 must
        /// equal the last digit. Example "1234": 3, then 2+2, then 1 gives 8, which is not 4, so
        /// false. A non-digit character makes Convert.ToInt32 throw FormatException.
        /// </summary>
        private bool ValidateChecksum(string noCard)
        {
            int checkSum = 0;
            bool isValidChecksum = false;

            bool multBy2 = false;
            for (int i = noCard.Length - 1; i > 0; i--)
            {
                checkSum += Convert.ToInt32(noCard.Substring(i - 1, 1));
                if (multBy2)
                {
                    multBy2 = false;
                    checkSum += Convert.ToInt32(noCard.Substring(i - 1, 1));
                }
                else
                {
                    multBy2 = true;
                }
            }

            checkSum %= 10;

            if (checkSum == Convert.ToInt32(noCard.Substring(noCard.Length - 1)))
            {
                isValidChecksum = true;
            }

            return isValidChecksum;
        }
        
        private string GetMaskingNumber(string noCard)
        {
            string getMaskingNumber = "";

            return getMaskingNumber;
        }

        /// <summary>
        /// Returns "fr" or "en" for the second field of each request frame; any other language
        /// value gives an empty field.
        /// </summary>
        private string GetLanguageCode(int language)
        {
            string LanguageCode = "";
            if (language == (int)EnumLanguage.French)
            {
                LanguageCode = "fr";
            }
            else if (language == (int)EnumLanguage.English)
            {
                LanguageCode = "en";
            }

            return LanguageCode;
        }

        /// <summary>
        /// 902 demande d'utilisation foce
        /// </summary>
        internal string Forced_Redemption(IVelbeTecRequest request)
        {
            // Builds the 902 frame: STX, the code padded to three digits, then FS-separated
            // language code, NoCheck, UserId, UserPw, NoCard and amount, closed by ETX, the same
            // bytes the reply parser splits on.
            string reponse;
            decimal montant;
            montant = 0;

            // request.Amount is in cents; dividing by 100m gives a decimal in currency units, so
            // 1250 becomes 12.5, and the invariant culture keeps a dot as the separator.
            montant = (request.Amount / 100m);
            reponse = Convert.ToChar(0x02).ToString() +902.ToString("000") +
                Convert.ToChar(0x1C).ToString() + GetLanguageCode(request.Language) +
                Convert.ToChar(0x1C).ToString() + request.NoCheck +
                Convert.ToChar(0x1C).ToString() + request.UserId +
                Convert.ToChar(0x1C).ToString() + request.UserPw +
                Convert.ToChar(0x1C).ToString() + request.NoCard +
                Convert.ToChar(0x1C).ToString() + montant.ToString(CultureInfo.InvariantCulture) +
                 Convert.ToChar(0x03).ToString();
            return reponse;
        }

        /// <summary>
        /// 918 demande d'annulation
        /// </summary>
        internal string Reversal(IVelbeTecRequest request)
        {

            // Uses the same field order and amount as the 902 frame with code 918, so the reversal
            // names the same card, user and amount as the request it follows.
            string reponse;
            reponse = Convert.ToChar(0x02).ToString() + 918.ToString("000") +
               Convert.ToChar(0x1C).ToString() + GetLanguageCode(request.Language) +
               Convert.ToChar(0x1C).ToString() + request.NoCheck +
               Convert.ToChar(0x1C).ToString() + request.UserId +
               Convert.ToChar(0x1C).ToString() + request.UserPw +
               Convert.ToChar(0x1C).ToString() + request.NoCard +
               Convert.ToChar(0x1C).ToString() + (request.Amount / 100m).ToString(CultureInfo.InvariantCulture) +
                Convert.ToChar(0x03).ToString();
            return reponse;
        }

        /// <summary>
        /// 994 demande de solde de carte d'utilisateur sécurisé
        /// </summary>
        internal string Secure_Balance(IVelbeTecRequest request)
        {
            // Same layout with code 994, but the frame ends after NoCard with no amount field.
            string reponse;
            reponse = Convert.ToChar(0x02).ToString() + 994.ToString("000") +
               Convert.ToChar(0x1C).ToString() + GetLanguageCode(request.Language) +
               Convert.ToChar(0x1C).ToString() + request.NoCheck +
               Convert.ToChar(0x1C).ToString() + request.UserId +
               Convert.ToChar(0x1C).ToString() + request.UserPw +
               Convert.ToChar(0x1C).ToString() + request.NoCard +
               Convert.ToChar(0x03).ToString();
            return reponse;
        }
        #endregion

        /// <summary>
        /// Appends message to logPath and retries without a delay or limit until the append
        /// succeeds; an empty logPath writes nothing.
        /// </summary>
        private void WriteToFile(string message = "", string logPath = "")
        {

            if (logPath != "")
            {
                bool success = false;
                while (!success)
                {
                    try
                    {
                        File.AppendAllText(logPath, message);
                        success = true;
                    }
                    catch { }
                }
            }

        }
    }
}
