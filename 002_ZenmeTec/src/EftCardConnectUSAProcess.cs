/*
 * Drives a card terminal and its payment gateway over HTTP, turning one request object into one
 * filled-in response. SendTransaction first opens a terminal session through OpenPort and Connect,
 * which put a session key in request.Token; it then runs the transaction type chosen by
 * request.TransactionType. Terminal calls go out as POSTs carrying the authorization value and
 * that token. Gateway calls go out as PUTs or GETs with Username and Password. Every reply passes
 * through a text clean-up and Newtonsoft.Json into one Response type, which MakeReceipt or
 * MakeCloseBatch turn into JSON line lists for printing. OpenPort copies the request's settings
 * into pipeValues only when the session opens, and ClosePort clears the stored token after a
 * successful disconnect.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

namespace ZenmeTec
{
    /// <summary>
    /// Each public entry point writes its outcome into the response object as well as returning a
    /// flag. Helpers called without qualification here, such as AddLineToTicket, BlankLine,
    /// TextWithSpaceAtTheEnd, DateCourante and LogToFile, are inherited from EftProcessTools.
    /// </summary>
    public class EftCardConnectUSAProcess : EftProcessTools
    {

        /// <summary>
        /// Result is 1 when Connect succeeds and 0 otherwise, with Message either "OPEN PORT OK" or
        /// "CANNOT OPEN PORT". The same string is both Connect's default message and the target of
        /// its out value, so a success keeps the starting text.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool open_result = true;
            string ligne_result = "OPEN PORT OK";

            open_result = Connect(request, ligne_result, out ligne_result);

            response.Result = Convert.ToInt32(open_result);
            response.Message = ligne_result;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            //Pipe Return

            if (open_result == true)
            {
                // Only a successful open copies the settings into pipeValues, so a failed open
                // leaves whatever an earlier call stored there. Token copied here is the session
                // key Connect has just written into request.
                pipeValues.Acquirer = request.Acquirer;
                pipeValues.NoDevice = request.NoDevice;
                pipeValues.Timeout = request.Timeout;
                pipeValues.NoPort = request.NoPort;
                pipeValues.CommunicationType = request.CommunicationType;
                pipeValues.IpAddress = request.IpAddress;
                // Language is carried over only for an Initialization request; every other type
                // leaves pipeValues.Language as it was.
                if (request.TransactionType == (int)LanvaliaEftTypeTransaction.Initialization) pipeValues.Language = request.OriginalLanguage;
                pipeValues.PrintOnPOS = request.PrintOnPOS;
                pipeValues.Authorization = request.Authorization;
                pipeValues.NoMerchant = request.NoMerchant;
                pipeValues.Token = request.Token;
                pipeValues.CfgAddressA = request.CfgAddressA;
                pipeValues.CfgAddressB = request.CfgAddressB;
                pipeValues.CfgPortA = request.CfgPortA;
                pipeValues.CfgPortB = request.CfgPortB;
                pipeValues.CurrencyCode = request.CurrencyCode;
                pipeValues.Username = request.Username;
                pipeValues.Password = request.Password;
                // Marks the moment the session opened; SendTransaction overwrites it again when a
                // transaction reply is accepted.
                pipeValues.TransactionTime = DateTime.Now;
            }

            return open_result;
        }

        /// <summary>
        /// With an empty token there is no session to end, so no request is sent and the call
        /// reports "CLOSE PORT OK". On success pipeValues.Token is cleared so the next open starts
        /// a fresh session, while a failed disconnect leaves the stored token in place.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool close_result = true;
            string ligne_result = "CLOSE PORT OK";
            if (request.Token != "")
            {
                close_result = Disconnect(request, ligne_result, out ligne_result);
            }
            if (close_result == true)
            {
                pipeValues.Token = "";
            }

            response.Result = Convert.ToInt32(close_result);
            response.Message = ligne_result;
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return close_result;
        }

        /// <summary>
        /// This opens a terminal session and stores the returned session key in request.Token. It
        /// returns false with "CANNOT OPEN PORT" when there is no authorization, no reply, or an
        /// empty or missing key.
        /// </summary>
        public bool Connect(IVelbeTecRequest request, string message, out string messageRetour)
        {
            bool connect_result = true;
            string ligne_result = message;
            //Retrieve Authentication Key  
            CardConnectUSA.Utils.Json.Response transaction = null;

            if (request.Authorization != "")
            {
                // The type is switched to 20 only for the duration of the POST, because
                // PostRequest rewrites reply text when the type is 1 or 5. The caller's value is
                // put back right after, whatever the reply was.
                int transactionType = request.TransactionType;
                request.TransactionType = 20;
                // PostRequest catches its own exceptions, so a network failure shows up here as a
                // null reply rather than an exception. An empty reply body still comes back as a
                // blank object, which then fails on the missing key.
                transaction = PostRequest(Connect_Transaction(request), Build_Connect_Query(request), request);
                request.TransactionType = transactionType;
                if (transaction != null)
                {
                    // PostRequest fills SessionKey from a response header. A reply without it
                    // fails the connect like an empty key.
                    if (!string.IsNullOrEmpty(transaction.SessionKey))
                    {
                        request.Token = transaction.SessionKey;
                    }
                    else
                    {
                        connect_result = false;
                        ligne_result = "CANNOT OPEN PORT";
                    }
                }
                else
                {
                    connect_result = false;
                    ligne_result = "CANNOT OPEN PORT";
                }
            }
            else
            {
                connect_result = false;
                ligne_result = "CANNOT OPEN PORT";
            }

            messageRetour = ligne_result;
            return connect_result;
        }

        /// <summary>
        /// Only a null reply counts as failure. Any parsed reply, even one carrying an error code,
        /// reports success and passes the given message back unchanged.
        /// </summary>
        public bool Disconnect(IVelbeTecRequest request, string message, out string messageRetour)
        {
            bool disconnect_result = true;
            string ligne_result = message;

            CardConnectUSA.Utils.Json.Response transaction = null;
            transaction = PostRequest(Disconnect_Transaction(request), Build_Disconnect_Query(request), request);
            if (transaction == null)
            {
                disconnect_result = false;
                ligne_result = "CANNOT CLOSE PORT";
            }

            messageRetour = ligne_result;
            return disconnect_result;

        }

        /// <summary>
        /// Returns connect_result, which nothing here changes from true, so the outcome is in
        /// response.Result (1 approved, 0 otherwise) and response.Message. The resp* locals start
        /// at zero or empty and are copied into the response at the end on every path, including a
        /// failed open.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            int respAmount = 0;
            int respAmount2 = 0;
            int respTotal = 0;
            int respResult = 0;
            int respCardBrand = 0;
            string cardName = "";
            int respBatch = 0;
            string respMessage = "";
            string respSeqNo = "";
            string customerReceipt = "";
            string merchantReceipt = "";

            string respExpiry = "";
            string respToken = "";

            bool connect_result = true;          

            CardConnectUSA.Utils.Json.Response transaction = null;
            CardConnectUSA.Utils.Json.Response tipTransaction = null;
            // OpenPort also writes Result, Message and other response fields; the block at the end
            // overwrites most of them, leaving NoPort as OpenPort set it.
            if (OpenPort(request, response, pipeValues) == false)
            {
                respResult = 0;
                respMessage = "COMMUNICATION ERROR";
            }
            else
            {
                respMessage = "SUCCESS";

                switch (request.TransactionType)
                {
                    #region Authorization / Purchase
                    // Type 1 captures in the same call and type 5 only authorizes; capture_setting
                    // becomes the "capture" flag of the auth body.
                    case 1:
                    case 5:
                        {
                            //Capture/Sale mode: Auto Capture
                            //Authonly mode: Manual Capture later

                            bool capture_setting = true;
                            if (request.TransactionType == 5)
                            {
                                capture_setting = false;
                            }

                            // The tip prompt runs before the auth so the captured amount already
                            // includes the tip. Example: request.Amount 1000 with the terminal
                            // returning Total "1150" and Tip "150" makes the auth ask for 1150 and
                            // sets Amount2 to 150. A null or errored tip reply leaves the amount
                            // unchanged and the sale goes ahead without a tip.
                            if (request.TransactionType == 1 && request.AskForTip != 0)  //AskForTip == 1 and Sale
                            {
                                //Tip - must be done before AuthCard where auto-capture occurs...must know tip first!
                                string tip_query = Tip_Transaction(request);
                                tipTransaction = PostRequest(tip_query, Build_Tip_Query(request), request);

                                if (tipTransaction != null && tipTransaction.ErrorCode == null)
                                {
                                    request.Amount = Convert.ToInt32(tipTransaction.Total);     //update requested amount to total - input amount + tip added by terminal
                                    respAmount2 = Convert.ToInt32(tipTransaction.Tip);
                                }
                            }

                            string authCard_query = "";
                            // ManualEntry picks the endpoint: 0 reads the card on the terminal, 1
                            // uses keyed entry.
                            if (request.ManualEntry == 0)  //ManualEntry == 0
                            {
                                authCard_query = AuthCard_Transaction(request);
                            }
                            else if (request.ManualEntry == 1)   //ManualEntry == 1
                            {
                                authCard_query = AuthCardManual_Transaction(request);
                            }

                            transaction = PostRequest(authCard_query, Build_AuthCard_Query(request, capture_setting), request);

                            if (transaction != null)
                            {
                                // A null ErrorCode means the request was accepted, and RetRef
                                // marks a completed transaction. With an ErrorCode the upper-cased
                                // ErrorMessage goes back with result 0.
                                if (transaction.ErrorCode == null)
                                {
                                    respResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                    if (transaction.RetRef != null)
                                    {
                                        respMessage = transaction.RespText.ToUpper();
                                        respSeqNo = transaction.RetRef;
                                        // The reply amount is dollars as text: "11.50" times 100
                                        // gives 1150 cents. The invariant culture keeps a
                                        // comma-decimal system locale from misreading the point.
                                        decimal respAmount_temp = Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) * 100;
                                        respAmount = Convert.ToInt32(respAmount_temp);
                                        respTotal = respAmount;
                                        // The brand is read from the reply's card token, and
                                        // cardName receives the printable brand text used on the
                                        // receipt.
                                        respCardBrand = (int)GetCustomerCardType(transaction.Token, request.LogPath, out cardName);
                                        respBatch = Convert.ToInt32(transaction.BatchId);
                                        pipeValues.TransactionTime = DateTime.Now;

                                        // With a tip, respAmount becomes the pre-tip figure from
                                        // the tip reply while respTotal stays the captured amount.
                                        // For the example above that gives respAmount 1000,
                                        // respTotal 1150 and Amount2 150. The tip reply's fields
                                        // are copied onto the auth reply so MakeReceipt prints the
                                        // split.
                                        if (request.TransactionType == 1 && request.AskForTip != 0 && (tipTransaction != null && tipTransaction.ErrorCode == null))
                                        {
                                            transaction.Amount = tipTransaction.Amount; 
                                            // The tip reply's Amount, Tip and Total are cents,
                                            // as Total and Tip are read above and MakeReceipt reads them.
                                            respAmount = Convert.ToInt32(Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture));
                                            transaction.Tip = tipTransaction.Tip;
                                            transaction.Total = tipTransaction.Total;
                                        }

                                        MakeReceipt(transaction, request, cardName, out customerReceipt, out merchantReceipt);
                                    }
                                    else
                                    {
                                        respResult = 0;
                                        respMessage = "COMMUNICATION ERROR";
                                    }
                                }
                                else
                                {
                                    respResult = 0;
                                    respMessage = transaction.ErrorMessage.ToUpper();
                                }
                            }
                            else
                            {
                                respResult = 0;
                                respMessage = "COMMUNICATION ERROR";
                            }
                            break;
                        }

                        #endregion

                        #region ReadCard(Capture)

                        //RefundAuth
                    case 2: 
                        {
                            //Authonly mode - requires true capture at end of transaction
                            string readCard_query = "";
                            // Same choice as for the sale: 0 reads the card on the terminal, 1
                            // takes keyed entry.
                            if (request.ManualEntry == 0)  //ManualEntry == 0
                            {
                                readCard_query = ReadCard_Transaction(request);
                            }
                            else if (request.ManualEntry == 1)   //ManualEntry == 1
                            {
                                readCard_query = ReadCardManual_Transaction(request);
                            }

                            // A failed read gives no token, and the refund is not sent.
                            transaction = PostRequest(readCard_query, Build_ReadCard_Query(request), request);

                            // Expiry is not required; when the read reply lacks it, an empty
                            // expiry is still put into the refund body.
                            if (transaction != null && transaction.Expiry != null)
                            {
                                respExpiry = transaction.Expiry;
                            }

                            if (transaction != null && transaction.Token != null)
                            {
                                respToken = transaction.Token;
                            }

                            if (respToken != "")  //verify valid token exists
                            {
                                //PUT Auth operation Manual RefundAuth!
                                string auth_query = Refund_Transaction(request);

                                // The refund is a PUT to the gateway auth endpoint with the read
                                // token as account and a negated amount (see Build_Refund_Query).
                                // PutRequest cleans the reply text only for type 2, which is this
                                // case.
                                transaction = PutRequest(auth_query, Build_Refund_Query(request, respExpiry, respToken), request);
                                if (transaction != null)
                                {
                                    if (transaction.ErrorCode == null)
                                    {
                                        respResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                        if (transaction.RetRef != null)
                                        {
                                            respMessage = transaction.RespText.ToUpper();
                                            respSeqNo = transaction.RetRef;
                                            // Multiplying by -100 flips the sign as well as
                                            // scaling: a reply amount of "-12.34" gives 1234,
                                            // while "12.34" gives -1234.
                                            decimal respAmount_temp = Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) * -100;
                                            respAmount = Convert.ToInt32(respAmount_temp);
                                            respTotal = respAmount;
                                            respCardBrand = (int)GetCustomerCardType(transaction.Token, request.LogPath, out cardName);
                                            respBatch = Convert.ToInt32(transaction.BatchId);
                                            pipeValues.TransactionTime = DateTime.Now;

                                            MakeReceipt(transaction, request, cardName, out customerReceipt, out merchantReceipt);
                                        }
                                        else
                                        {
                                            respResult = 0;
                                            respMessage = "COMMUNICATION ERROR";
                                        }
                                    }
                                    else
                                    {
                                        respResult = 0;
                                        respMessage = transaction.ErrorMessage.ToUpper();
                                    }
                                }
                                else
                                {
                                    respResult = 0;
                                    respMessage = "COMMUNICATION ERROR";
                                }
                            }
                            else  //no token returned
                            {
                                respResult = 0;
                                respMessage = "COMMUNICATION ERROR";
                            }
                            break;
                        }



                        #endregion

                        #region Capture

                    case 6:   //Manual Capture
                        {
                            string capture_query = Capture_Transaction(request);

                            // The capture names the earlier transaction by request.NoTransaction
                            // and captures request.Amount. Unlike the sale and refund, this path
                            // does not check RetRef before reading the reply.
                            transaction = PutRequest(capture_query, Build_Capture_Query(request), request);
                            if (transaction != null)
                            {
                                if (transaction.ErrorCode == null)
                                {
                                    respResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                    respMessage = transaction.RespText.ToUpper();
                                    respSeqNo = transaction.RetRef;
                                    decimal respAmount_temp = Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) * 100;
                                    respAmount = Convert.ToInt32(respAmount_temp);
                                    respTotal = respAmount;
                                    respCardBrand = (int)GetCustomerCardType(transaction.Token, request.LogPath, out cardName);
                                    respBatch = Convert.ToInt32(transaction.BatchId);
                                    pipeValues.TransactionTime = DateTime.Now;

                                    MakeReceipt(transaction, request, cardName, out customerReceipt, out merchantReceipt);
                                    customerReceipt = ""; //prevent customer receipt from needlessly printing
                                }
                                else
                                {
                                    respResult = 0;
                                    respMessage = transaction.ErrorMessage.ToUpper();
                                }

                            }
                            else
                            {
                                respResult = 0;
                                respMessage = "COMMUNICATION ERROR";
                            }

                            break;
                        }
                        #endregion

                        #region VOID - same-day refund

                    case 24:   //Void
                        {
                            string void_query = Void_Transaction(request);

                            transaction = PutRequest(void_query, Build_Void_Query(request), request);
                            if (transaction != null)
                            {
                                if (transaction.ErrorCode == null)
                                {
                                    respResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                    respMessage = transaction.RespText.ToUpper();
                                    respSeqNo = transaction.RetRef;
                                    // Void reports request.Amount, already in cents, instead of a
                                    // reply amount, so nothing is scaled here.
                                    decimal respAmount_temp = request.Amount;
                                    respAmount = Convert.ToInt32(respAmount_temp);
                                    respTotal = respAmount;
                                    respCardBrand = (int)GetCustomerCardType(transaction.Token, request.LogPath, out cardName);
                                    respBatch = Convert.ToInt32(transaction.BatchId);
                                    pipeValues.TransactionTime = DateTime.Now;

                                    MakeReceipt(transaction, request, cardName, out customerReceipt, out merchantReceipt);
                                }
                                else
                                {
                                    respResult = 0;
                                    respMessage = transaction.ErrorMessage.ToUpper();
                                }
                            }
                            else
                            {
                                respResult = 0;
                                respMessage = "COMMUNICATION ERROR";
                            }

                            break;
                        }
                        #endregion

                        #region CloseBatch

                    case 13: //Close Batch
                        {

                            // The merchant number goes into the path, and the GET is sent with an
                            // empty query string.
                            string closeBatch_query = CloseBatch_Transaction(request);

                            transaction = GetRequest(closeBatch_query, "", request);

                            // GetRequest returns null on an exception or an empty reply.
                            if (transaction == null)
                            {
                                respMessage = "COMMUNICATION ERROR";
                            }
                            else if (transaction.BatchId != null)
                            {
                                respBatch = Convert.ToInt32(transaction.BatchId);

                                // The close counts as a success only when a batch id came back and
                                // RespCode is exactly "success".
                                if (transaction.RespCode == "success")
                                {
                                    respResult = 1;
                                    respMessage =  "SUCCESS";
                                }
                            }
                            else
                            {
                                respResult = 0;
                                // A reply without a batch id and RespCode "noBatch" is reported as
                                // an already closed batch with result 0.
                                if (transaction.RespCode != null && transaction.RespCode == "noBatch")
                                {
                                   respMessage = "BATCH ALREADY CLOSED";
                                }
                            }

                            // Settlement status is fetched only after a successful close.
                            // request.NoBatch is set first because Build_Settlement_Query reads it
                            // for the batchid parameter.
                            if (respResult == 1)
                            {
                                request.NoBatch = respBatch;
                                //End Batch

                                string settlement_query = Settlement_Transaction(request);

                                //shows batch total and that batch CLOSE was a success and batch is closed
                                transaction = GetRequest(settlement_query, Build_Settlement_Query(request), request);

                                if (transaction != null && transaction.BatchId != null)
                                {
                                    // MakeCloseBatch fills only merchantReceipt, so a batch close
                                    // returns an empty customer receipt.
                                    MakeCloseBatch(transaction, request, out merchantReceipt);
                                }
                            }
                            break;
                        }
                        #endregion

                        #region Ping 
                    case 19:      //Ping (connect)
                        {
                            string ping_query = Ping_Transaction(request);
                            transaction = PostRequest(ping_query, Build_Ping_Query(request), request);

                            if (transaction != null)
                            {
                                // A ping succeeds only when the reply's Connected value converts
                                // to true; a null reply or a false value both report "CANNOT OPEN
                                // PORT".
                                if (Convert.ToBoolean(transaction.Connected) == true)
                                {
                                    respResult = 1;
                                    pipeValues.TransactionTime = DateTime.Now;
                                }
                                else
                                {
                                    respResult = 0;
                                    respMessage = "CANNOT OPEN PORT";
                                }
                            }
                            else
                            {
                                respResult = 0;
                                respMessage = "CANNOT OPEN PORT";
                            }
                            break;
                        }
                        #endregion
                }
            }
            // PrintReceipt, Tip and PrintHeader are fixed at 1, and ReportDetail repeats the
            // merchant receipt.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = respSeqNo;
            response.DeviceModel = request.DeviceModel;
            response.PrintReceipt = 1;
            response.Result = respResult;
            response.Message = respMessage;
            response.Amount = respAmount;
            response.Amount2 = respAmount2;
            response.Tip = 1;
            response.Total = respTotal;
            response.CustomerReceipt = customerReceipt;
            response.MerchantReceipt = merchantReceipt;
            response.ReportDetail = merchantReceipt;
            response.CardBrand = respCardBrand;
            response.PrintHeader = 1;

            return connect_result;
        }

        #region CCUSA Operation Info

        //Http Operation        

        private string Connect_Transaction(IVelbeTecRequest request){
            // Session, ping, card-read, auth and tip paths use CfgAddressA/CfgPortA. The batch,
            // settlement, capture, void and refund paths below use CfgAddressB/CfgPortB, and the
            // result is handed to the Http calls as their URL.
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v2/connect", request.CfgAddressA, request.CfgPortA); 
        }

        private string Disconnect_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v2/disconnect" , request.CfgAddressA, request.CfgPortA);
        }

        private string Ping_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v2/ping", request.CfgAddressA, request.CfgPortA);
        }

        private string AuthCard_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v3/authCard" , request.CfgAddressA, request.CfgPortA);
        }

        private string AuthCardManual_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v3/authManual" , request.CfgAddressA, request.CfgPortA);
        }

        private string ReadCard_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v2/readCard" , request.CfgAddressA, request.CfgPortA);
        }

        private string ReadCardManual_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v2/readManual" , request.CfgAddressA, request.CfgPortA);
        }

        private string Tip_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/api/v3/tip" , request.CfgAddressA, request.CfgPortA);
        }

        private string CloseBatch_Transaction(IVelbeTecRequest request){
            // The merchant number is appended to the closebatch path, so NoMerchant "123" ends the
            // path in /closebatch/123.
            return NuveiCAN.Utils.Http.Client.CreateRequest("/cardconnect/rest/closebatch/" + request.NoMerchant, request.CfgAddressB, request.CfgPortB);
        }

        private string Settlement_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/cardconnect/rest/settlestat", request.CfgAddressB, request.CfgPortB);
        }

        private string Capture_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/cardconnect/rest/capture", request.CfgAddressB, request.CfgPortB);
        }

        private string Void_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/cardconnect/rest/void", request.CfgAddressB, request.CfgPortB);
        }

        private string Refund_Transaction(IVelbeTecRequest request){
            return NuveiCAN.Utils.Http.Client.CreateRequest("/cardconnect/rest/auth", request.CfgAddressB, request.CfgPortB);
        }

        /// <summary>
        /// Turns reply text into T. Null values and unknown members are ignored, so extra or empty
        /// fields in a reply do not fail the parse.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {

            Newtonsoft.Json.JsonSerializerSettings __settings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore
            };
            // Empty or null text gives a freshly constructed T instead of null, so callers see an
            // object whose fields are unset.
            if (string.IsNullOrEmpty(json_data))
            {
                return new T();
            }
            
            try
            {

                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json_data, __settings);

            }
            catch(Exception ex)
            {
                // A parse error is logged and also yields a new T, so callers cannot tell bad text
                // from an empty reply.
                LogToFile("***Erreur: " + ex.Message, logPath);
                return new T();
            }
        }

        //Json Operation

        public static string Build_Connect_Query(IVelbeTecRequest request){
            // The JSON bodies are assembled as plain text. Here hsn carries request.NoDevice, and
            // force is sent as the string "true", not a JSON boolean.
            return "{" +
                    "\"merchantId\": \"" + request.NoMerchant + "\", " +
                    "\"hsn\": \"" +  request.NoDevice + "\", " +
                    "\"force\": \"true\"" +
                "}";

        }

        public static string Build_Disconnect_Query(IVelbeTecRequest request)
        {
            return "{" +
                    "\"merchantId\": \"" + request.NoMerchant + "\", " +
                    "\"hsn\": \"" + request.NoDevice + "\"" +
                "}";

        }

        public static string Build_Ping_Query(IVelbeTecRequest request)
        {
            return "{" +
                    "\"merchantId\": \"" + request.NoMerchant + "\", " +
                    "\"hsn\": \"" + request.NoDevice + "\"" +
                "}";

        }

        //original for auth/sale
        public static string Build_AuthCard_Query(IVelbeTecRequest request, bool capture)
        {

            // The bool becomes the text "true" or "false" placed in the "capture" field.
            string capture_setting = "true";
            if (capture == false)
            {
                capture_setting = "false";
            }
            // The amount is the integer cents value as text, e.g. 1150 for a request of 1150.
            return "{" +
                    "\"merchantId\": \"" + request.NoMerchant + "\", " +
                    "\"hsn\": \"" + request.NoDevice + "\", " +
                    "\"amount\": \"" + request.Amount.ToString() + "\", " +
                    "\"includeSignature\": \"true\", " +
                    "\"includeAmountDisplay\": \"true\", " +
                    "\"includePIN\": \"false\", " +
                    "\"beep\": \"false\", " +
                    "\"aid\": \"credit\", " +                       //dog tag designation
                    "\"includeAVS\": \"false\", " +                 //new default false
                    "\"capture\": \"" + capture_setting + "\"" +    //for auth/sale
                "}";

        }

        public static string Build_Capture_Query(IVelbeTecRequest request)
        {

            // Gateway bodies name the merchant as merchid and the earlier transaction as retref,
            // not merchantId and hsn.
            return "{" +
                    "\"merchid\": \"" + request.NoMerchant + "\", " +
                    "\"retref\": \"" + request.NoTransaction + "\", " +
                    "\"amount\": \"" + request.Amount.ToString() + "\"" +
                "}";

        }

        public static string Build_Void_Query(IVelbeTecRequest request)
        {
            return "{" +
                    "\"merchid\": \"" + request.NoMerchant + "\", " +
                    "\"retref\": \"" + request.NoTransaction + "\"" +
                "}";

        }

        public static string Build_Refund_Query(IVelbeTecRequest request, string expiry, string token)
        {
            // Amount 1500 becomes "-1500"; the minus sign is what makes the auth call a refund.
            string negative_amount = "-" + System.Convert.ToString(request.Amount);

            return "{" +
                    "\"merchid\": \"" + request.NoMerchant + "\", " +
                    "\"amount\": \"" + negative_amount + "\", " +     //add '-' so that Refund occurs
                    "\"currency\": \"USD\", " +
                    "\"expiry\": \"" + expiry + "\", " +   //expiry taken from Authorization Card Read
                    "\"account\": \"" + token + "\"" +          //token taken from Authorization Card Read
                "}";

        }


        public static string Build_ReadCard_Query(IVelbeTecRequest request)
        {
            return "{" +
                    "\"merchantId\": \"" + request.NoMerchant + "\", " +
                    "\"hsn\": \"" + request.NoDevice + "\", " +
                    "\"amount\": \"" + request.Amount.ToString() + "\", " +
                    "\"includeSignature\": \"true\", " +
                    "\"includeAmountDisplay\": \"true\", " +
                    "\"includePIN\": \"false\", " +
                    "\"beep\": \"false\", " +
                    "\"aid\": \"credit\"" +                     //dog tag designation
                "}";

        }

        public static string Build_Tip_Query(IVelbeTecRequest request)
        {
            
            // The terminal shows the prompt with preset tip percentages of 15, 18 and 20.
            return "{" +
                    "\"merchantId\": \"" + request.NoMerchant + "\", " +
                    "\"hsn\": \"" + request.NoDevice + "\", " +
                    "\"amount\": \"" + request.Amount.ToString() + "\" , " +
                   "\"prompt\": \"Would you like to leave a tip?\", " +
                   "\"tipPercentPresets\": [15,18,20]" +
                "}";

        }

        public static string Build_Settlement_Query(IVelbeTecRequest request)
        {

            // NoMerchant "123" with NoBatch 42 gives ?merchid=123&batchid=42, which GetRequest
            // sends as the query.
            return "?merchid=" + request.NoMerchant + "&batchid=" + request.NoBatch.ToString();

        }

        #endregion

        #region CCUSA SEND Transaction
 
        public static CardConnectUSA.Utils.Json.Response PostRequest(string requestUrl, string query, IVelbeTecRequest request)
        {
            string responseHeader = "";
            string responseRaw = "";
            CardConnectUSA.Utils.Json.Response responseXml = null;
            try
            {

                // Sends the body along with the authorization value and the current session token;
                // responseHeader receives the reply's header text.
                responseRaw = NuveiCAN.Utils.Http.Client.HttpPost(requestUrl, query, request.Authorization, request.Token, out responseHeader);

                int transactionCode = request.TransactionType;
                // For types 1 and 5 the reply holds JSON objects wrapped as quoted strings.
                // Dropping every backslash and the quotes around braces turns them into nested
                // objects: "a":"{\"b\":1}" becomes "a":{"b":1}. Other types, including Connect's
                // temporary 20, are parsed as received.
                if (transactionCode == 1 || transactionCode == 5)
                {
                    responseRaw = responseRaw.Replace(@"\", string.Empty);
                    responseRaw = responseRaw.Replace("\"{", "{");
                    responseRaw = responseRaw.Replace("}\"", "}");
                    responseRaw = responseRaw.Replace("}\"}", "}}");
                }

                responseXml = _download_serialized_json_data<CardConnectUSA.Utils.Json.Response>(responseRaw, request.LogPath);

                // GetBetween keeps the text after the session key header name up to the next
                // semicolon. An empty result leaves SessionKey as the body parse set it.
                responseHeader = EftProcessTools.GetBetween(responseHeader, "X-CardConnect-SessionKey: ", ";");
                if (responseHeader != "")
                {
                    responseXml.SessionKey = responseHeader;
                }
                
                return responseXml;
                
            }
            catch (Exception ex)
            {
                try
                {
                    // No error text means the request never got through: null, as for no reply.
                    if (responseHeader != "")
                        responseXml = _download_serialized_json_data<CardConnectUSA.Utils.Json.Response>(responseHeader, request.LogPath);

                }
                catch
                {

                }

                EftProcessTools.LogToFile("***Erreur: " + ex.Message, request.LogPath);
                // Without header text this is still null, so the caller treats it as no reply.
                return responseXml;
            }
        }

        #endregion

        public static CardConnectUSA.Utils.Json.Response GetRequest(string requestUrl, string query, IVelbeTecRequest request)
        {
            

            try
            {


                // GET calls authenticate with Username and Password instead of the session token.
                string responseRaw = NuveiCAN.Utils.Http.Client.HttpGet(requestUrl, query, request.LogPath, request.Username, request.Password);

                // A reply wrapped in [ ] loses its first and last characters so a one-item array
                // parses as a single object.
                if (responseRaw.Substring(0,1) == "[")
                {
                    //removed brackets surrounding item for JSON to work w/serialization
                    responseRaw = responseRaw.Substring(1); //remove leading '['
                    responseRaw = responseRaw.Substring(0, responseRaw.Length-1); //remove trailing ']'

                }

                // Every GET reply gets the same unwrapping of quoted objects that PostRequest
                // applies to sale and auth replies.
                responseRaw = responseRaw.Replace(@"\", string.Empty);
                responseRaw = responseRaw.Replace("\"{", "{");
                responseRaw = responseRaw.Replace("}\"", "}");
                responseRaw = responseRaw.Replace("}\"}", "}}");

                CardConnectUSA.Utils.Json.Response responseJson = _download_serialized_json_data<CardConnectUSA.Utils.Json.Response>(responseRaw, request.LogPath);

                return responseJson;

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.Message, request.LogPath);
                return null;
            }
        }

        public static CardConnectUSA.Utils.Json.Response PutRequest(string requestUrl, string query, IVelbeTecRequest request) //put is for refund/auth
        {

            try
            {
                string responseRaw = NuveiCAN.Utils.Http.Client.HttpPut(requestUrl, query, request.LogPath, request.Username, request.Password);

                //process only transaction types that return tagData, entryMode, amount2, sig that isn't already "quoted".  Web sanitized.
                if (request.TransactionType == 2)  //Auth a.k.a. Refund
                {
                    //Sanitize JSON
                    responseRaw = responseRaw.Replace(@"\", string.Empty); //remove all '\'
                    responseRaw = responseRaw.Replace("\"{", "{");
                    responseRaw = responseRaw.Replace("}\"", "}");
                }

                CardConnectUSA.Utils.Json.Response responseJson = _download_serialized_json_data<CardConnectUSA.Utils.Json.Response>(responseRaw, request.LogPath);
                return responseJson;

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.Message, request.LogPath);
                return null;
            }
        }


        #region SEND Transaction HEARTLAND Receipts

        /// <summary>
        /// Builds the customer and merchant receipts side by side, sending most lines to both. Each
        /// receipt ends as { "LineCount": n, "Lines": [...] }. The out values are set empty first
        /// so an exception still leaves them assigned.
        /// </summary>
        private void MakeReceipt(CardConnectUSA.Utils.Json.Response transaction, IVelbeTecRequest request, string cardName, out string receiptCustomer, out string receiptMerchant)
        {
            int font = 0;
            string stringToTicket = "";
            string customerReceipt = "";
            string merchantReceipt = "";
            string montantTipTransaction = "";
            int PrintLine = 0;
            bool lignePrinte = false;
            int ligneClientCount = 0;
            int ligneMarchandCount = 0;
            bool isAuthorized = false;
            bool customerBlankPrinted = true;

            receiptCustomer = "";
            receiptMerchant = "";

            // Uses the same rule as the reported result, so a receipt shows the agreement and
            // signature lines only for an approved reply.
            if (GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath) == 1)
            {
                isAuthorized = true;
            }

            try
            {
                if (request.NoMerchant != "")
                {
                    font = 0;
                    stringToTicket = "MERCHANT ID: " + request.NoMerchant;
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                }
                // The sequence number and the date/time line print only when the reply carries
                // RetRef.
                if (transaction.RetRef != null)
                {
                    font = 0;
                    stringToTicket = "" + transaction.RetRef;
                    stringToTicket = "SEQUENCE NUMBER: " + stringToTicket;
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                    
                    font = 0;
                    stringToTicket = "DATE/TIME: " + DateCourante() + " " + HeureCourante();
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket , 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                }
                
                if (cardName != "")
                {
                    font = 0;
                    stringToTicket = "PAYMENT TYPE: " + cardName;
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                }

                string transactionType = GetTransactionDescriptionFromCode(request.TransactionType, request.LogPath);
                if (transactionType != "")
                {
                    font = 0;
                    stringToTicket = "TRANSACTION TYPE: " + transactionType;
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                }
                
                if (transaction.Token != null)
                {

                    font = 0;
                    // Keeps only the token's last four characters behind twelve x's: a token
                    // ending in 1234 prints as xxxxxxxxxxxx1234. A token under four characters
                    // throws, and the catch wraps what was built so far.
                    stringToTicket = "CARD NUMBER: " + new string('x', 12) + transaction.Token.Substring(transaction.Token.Length - 4, 4);
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;

                }
                if (transaction.AuthCode != null)
                {
                    font = 0;
                    stringToTicket = "AUTH CODE: " + transaction.AuthCode;
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                }
            
                if(request.NoEmployee != 0)
                {
                    font = 0;
                    stringToTicket = "EMPLOYEE ID: " + Convert.ToString(request.NoEmployee);
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                }

                BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                BlankLine(ref customerReceipt, ref ligneClientCount, 0);
            
                // Everything from the check number down to the copy labels depends on a non-zero
                // request.Amount. A zero amount gives only the header lines and a blank line.
                if (request.Amount != 0)
                {
                    font = 3;
                    // request.Amount is cents, so 1234 becomes 12.34.
                    decimal amount_temp = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture);
                    amount_temp = amount_temp / 100;

                    stringToTicket = "CHECK #" + Convert.ToString(request.NoCheck);
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 32, true);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    lignePrinte = true;
                    
                    BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                    BlankLine(ref customerReceipt, ref ligneClientCount, 0);
                    
                    //handle tip (message) printing
                    if (request.TransactionType == 1 && transaction.Tip != "0" && transaction.Tip != null)  //AskForTip == 1 and Sale                   
                    {
                        //assign variables properly - request.Amount is full total (good), response.Amount is just Amount (not total)
                        amount_temp = Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture);                        
                        amount_temp = amount_temp / 100;
                        montantTipTransaction = "$" + amount_temp.ToString("0.00");
                        PrintLine = montantTipTransaction.Length;
                        stringToTicket = "  AMOUNT: ";
                        // The label is fitted to 32 minus the amount's width before the amount is
                        // appended. "$12.34" is 6 characters, so the label gets width 26 and the
                        // amount closes the line.
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, (32 - PrintLine));
                        stringToTicket = stringToTicket + montantTipTransaction;
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);

                        amount_temp = Convert.ToDecimal(transaction.Tip, CultureInfo.InvariantCulture);                    
                        amount_temp = amount_temp / 100;
                        montantTipTransaction = "$" + amount_temp.ToString("0.00");
                        PrintLine = montantTipTransaction.Length;
                        stringToTicket = "  TIP: ";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, (32 - PrintLine));
                        stringToTicket = stringToTicket + montantTipTransaction;
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);

                        amount_temp = Convert.ToDecimal(transaction.Total, CultureInfo.InvariantCulture);
                        amount_temp = amount_temp / 100;
                        montantTipTransaction = "$" + amount_temp.ToString("0.00");
                        PrintLine = montantTipTransaction.Length;
                        stringToTicket = "  TOTAL: ";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, (32 - PrintLine));
                        stringToTicket = stringToTicket + montantTipTransaction;
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    }

                    else  //NOT Sale or Sale + AskForTip, so print as is!
                    {
                        // amount_temp still holds request.Amount / 100 here, so 1234 prints as
                        // $12.34.
                        montantTipTransaction = "$" + amount_temp.ToString("0.00");
                        PrintLine = montantTipTransaction.Length;
                        stringToTicket = "  AMOUNT: ";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, (32 - PrintLine));
                        stringToTicket = stringToTicket + montantTipTransaction;
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                        lignePrinte = true;
                    }

                    // An approved auth-only receipt gets blank tip and total lines to fill in by
                    // hand, since its capture comes later.
                    if (request.TransactionType == 5 && isAuthorized)  //Authonly
                    {

                        BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        font = 3; 
                        stringToTicket = "  TIP: " + new string(' ', 14) + new string('_', 12);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);

                        BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        font = 3;
                        stringToTicket = "  TOTAL: " + new string(' ', 12) + new string('_', 12);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);

                    }

                    // The signature line prints for approved refunds, voids and auth-only, and for
                    // other approved replies without EMV tag data, but never for a capture.
                    if ((transaction.EmvTagData == null || request.TransactionType == 2 || request.TransactionType == 24 || request.TransactionType == 5) && request.TransactionType != 6 && isAuthorized)
                    {
                        BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        stringToTicket = "X_____________________________________ ";  //No signature available - 
                        font = 0;
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                        // After the signature line the name needs no extra blank line above it, so
                        // this flag turns that blank off.
                        customerBlankPrinted = false;
                    }
                    
                    // The cardholder name prints only when the reply carries a non-empty one.
                    if (transaction.Name != null && transaction.Name != "")  //Cardholder name populated during EMV Transactions
                    {

                        if (customerBlankPrinted)
                        {
                            BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                            BlankLine(ref customerReceipt, ref ligneClientCount, 0);
                        }

                        font = 0;
                        stringToTicket = transaction.Name;
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                        lignePrinte = true;
                    }

                    if (transaction.RespText != null )
                    {
                        BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        font = 0;
                        stringToTicket = transaction.RespText.ToUpper();
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    }

                    // Both copies get the agreement text, and only the customer copy adds the
                    // retention note.
                    if (isAuthorized)
                    {
                        BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        font = 0;
                        stringToTicket = "I AGREE TO PAY THE ABOVE AMOUNT";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);

                        font = 0;
                        stringToTicket = "PER THE MERCHANT AGREEMENT.";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                        BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                        font = 0;
                        stringToTicket = "RETAIN THIS COPY FOR";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);


                        font = 0;
                        stringToTicket = "STATEMENT VALIDATION.";
                        stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                        AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);
                    }

                    BlankLine(ref merchantReceipt, ref ligneMarchandCount, 0);
                    BlankLine(ref customerReceipt, ref ligneClientCount, 0);

                    font = 0;
                    stringToTicket = "CARDHOLDER COPY";
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                    AddLineToTicket(ref customerReceipt, ref ligneClientCount, ref font, ref stringToTicket);

                    font = 0;
                    stringToTicket = "MERCHANT COPY";
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38, true);
                    AddLineToTicket(ref merchantReceipt, ref ligneMarchandCount, ref font, ref stringToTicket);
                }

                //customerReceipt
                if (customerReceipt.Length > 1)
                {
                    // Drops the last character, the comma after the final line entry as at the
                    // REFUND TOTAL line in MakeCloseBatch, then wraps the list. A receipt with no
                    // lines stays empty.
                    customerReceipt = customerReceipt.Substring(0, customerReceipt.Length - 1);
                    customerReceipt = "{ \"LineCount\": " + ligneClientCount + ", \"Lines\": [" + customerReceipt + "] }";
                }

                receiptCustomer = customerReceipt;

                //merchantReceipt
                if (merchantReceipt.Length > 1)
                {
                    merchantReceipt = merchantReceipt.Substring(0, merchantReceipt.Length - 1);
                    merchantReceipt = "{ \"LineCount\": " + ligneMarchandCount + ", \"Lines\": [" + merchantReceipt + "] }";
                }

                receiptMerchant = merchantReceipt;

                //remove merch duplicate if transaction is NOT authorized
                if (!isAuthorized)
                {
                    receiptMerchant = "";
                }

                if (lignePrinte == true)
                {
                    lignePrinte = false;
                }
            }
            catch (Exception ex)
            {
                // Wraps whatever lines were built before the failure, so a partial receipt can
                // still print.
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);

                if (customerReceipt != "")
                {
                    customerReceipt = customerReceipt.Substring(0, customerReceipt.Length - 1);
                    customerReceipt = "{ \"LineCount\": " + ligneClientCount + ", \"Lines\": [" + customerReceipt + "] }";
                }

                receiptCustomer = customerReceipt;

                //merchantReceipt
                if (merchantReceipt != "")
                {
                    merchantReceipt = merchantReceipt.Substring(0, merchantReceipt.Length - 1);
                    merchantReceipt = "{ \"LineCount\": " + ligneMarchandCount + ", \"Lines\": [" + merchantReceipt + "] }";
                }

                receiptMerchant = merchantReceipt;
            }        
        }

        /// <summary>
        /// Builds the batch-close receipt from the settlement reply, with the merchant copy only,
        /// in the same LineCount/Lines form as MakeReceipt.
        /// </summary>
        private void MakeCloseBatch(CardConnectUSA.Utils.Json.Response transaction, IVelbeTecRequest request, out string receiptMerchant)
        {
            int font = 0;
            string stringToTicket = "";
            string ticket = "";
            int ligneTicketCount = 0;

            receiptMerchant = "";

            try
            {
                if (transaction.BatchId != null)
                {
                    font = 0;
                    stringToTicket = "" + transaction.BatchId;
                    stringToTicket = "NO BATCH: " + stringToTicket;
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref ticket, ref ligneTicketCount, ref font, ref stringToTicket);

                    font = 0;

                    stringToTicket = "DATE/TIME: " + DateCourante() + " " + HeureCourante();
                    stringToTicket = TextWithSpaceAtTheEnd(stringToTicket, 38);
                    AddLineToTicket(ref ticket, ref ligneTicketCount, ref font, ref stringToTicket);


                }

                BlankLine(ref ticket, ref ligneTicketCount, 0);

                //Use charge/refund totals from this batch - following Export process 
                if (transaction.ChargeTotal != null && transaction.ChargeTotal != "0.00")
                {
                    font = 3;

                    stringToTicket = "  CHARGE TOTAL: ";
                    // Pads so the amounts end at one column: "123.45" gets 9 spaces. A value
                    // longer than 15 characters makes the count negative, which throws into the
                    // catch.
                    stringToTicket = stringToTicket + new string(' ', 15 - (transaction.ChargeTotal.Length)) + "$" + transaction.ChargeTotal;
                    AddLineToTicket(ref ticket, ref ligneTicketCount, ref font, ref stringToTicket);

                }
                
                if (transaction.RefundTotal != null && transaction.RefundTotal != "0.00")
                {
                    font = 3;

                    stringToTicket = "  REFUND TOTAL: ";
                    stringToTicket = stringToTicket + new string(' ', 15 - (transaction.RefundTotal.Length)) + "$" + transaction.RefundTotal;
                    // Writes the entry in place in the same form AddLineToTicket is given, ending
                    // with the comma that the step below removes.
                    ticket = ticket + "{ \"Font\": " + font + ", \"Text\": \"" + stringToTicket + "\" }" + ",";
                    ligneTicketCount = ligneTicketCount + 1;

                }

                if (ticket.Length > 1)
                {
                    ticket = ticket.Substring(0, ticket.Length - 1);
                    ticket = "{ \"LineCount\": " + ligneTicketCount + ", \"Lines\": [" + ticket + "] }";
                }

                receiptMerchant = ticket;

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur: " + ex.ToString(), request.LogPath);

                if (ticket != "")
                {
                    ticket = ticket.Substring(0, ticket.Length - 1);
                    ticket = "{ \"LineCount\": " + ligneTicketCount + ", \"Lines\": [" + ticket + "] }";
                }

                receiptMerchant = ticket;
            }


        }
        #endregion

        #region Status Converter

        /// <summary>
        /// Returns 1 only when respStat is "A" and respCode is "00" or "000". Every other pair,
        /// including a null or unlisted respStat, gives 0.
        /// </summary>
        int GetStatusFromRespStatAndCode(string respStat, string respCode, string logPath)
        {

            int status = 0;
            
            try
            {
                switch (respStat)
                {
                    //- A - Approved
                    //- B - Retry
                    //- C - Declined
                    //- E - Error 

                    case "A":
                        {
                            if(respCode == "00" || respCode == "000")  //00 = host code is no issue, 000 =  ip100 code is no issue
                            {
                                status = 1; //authorized
                            }
                            else if (respCode == "08")  //signature required for auth
                            {
                                /*signature required */ status = 0;
                            }
                            else if (respCode == "B7")
                            {
                                /*signature timeout */ status = 0;
                            }
                            else if (respCode == "21")
                            {
                                /*invalid token */ status = 0;
                            }
                            else if (respCode != "00" || respCode != "000")
                            {
                                /*response code not zero */ status = 0;
                            }
                            break; 
                        }
                }
                return status;

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + respStat + " et " + respCode + ": " + ex.ToString(), logPath);
                status = 0;

            }
            
            return status;
        }
        
        /// <summary>
        /// Picks the brand from the token's second character (cea), and for 3 also from its third
        /// (cy). A token starting "9418" gives Visa, "9356" JCB and "9371" Amex, and both 2 and 5
        /// give Mastercard. A null token, or one of two characters or fewer, leaves cea at 0 and
        /// gives Unknown with an empty name.
        /// </summary>
        LanvaliaEftCardBrand GetCustomerCardType(string token, string logPath, out string cardName)
        {

            LanvaliaEftCardBrand custcardtype;
            int cea = 0;
            int cy = 0;
            string cardBrand = "";

            if (token != null)
            {
                if (token.Length > 2)
                {
                    cea = Convert.ToInt32(token.Substring(1, 1));
                }
            }

            try
            {
                switch (cea)
                {
                    case 4: custcardtype = LanvaliaEftCardBrand.Visa; cardBrand = "VISA"; break; //Visa (16-digit or 13-digit card number)
                    case 2:
                    case 5: custcardtype = LanvaliaEftCardBrand.Mastercard; cardBrand = "MASTERCARD"; break; //MasterCard (16-digit card number)
                    case 3:
                        if (token.Length > 3)
                        {
                            cy = Convert.ToInt32(token.Substring(2, 1));
                        }
                        if (cy == 5) //JCB
                        {
                            custcardtype = LanvaliaEftCardBrand.Jcb; cardBrand = "JCB";
                        }
                        else
                        {
                            custcardtype = LanvaliaEftCardBrand.Amex; cardBrand = "AMEX";
                        } break; //American Express (15-digit card number)
                    case 6: custcardtype = LanvaliaEftCardBrand.Discover; cardBrand = "DISCOVER"; break; //Discover (16-digit card number)
                    default: custcardtype = LanvaliaEftCardBrand.Unknown; cardBrand = ""; break;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + token + ": " + ex.ToString(), logPath);
                custcardtype = LanvaliaEftCardBrand.Unknown;
            }

            cardName = cardBrand;
            return custcardtype;
        }

        /// <summary>
        /// Maps transaction codes to receipt text; any code not listed, including batch close and
        /// ping, gives "PURCHASE".
        /// </summary>
        string GetTransactionDescriptionFromCode(int transactionCode, string logPath)
        {
        
            string description = "";            
        
            try
            {
                switch (transactionCode)
                {
                    //B - GetTypeTrans
                    case 1: description = "SALE"; break;
                    case 5: description = "AUTHORIZATION"; break;
                    case 6: description = "CAPTURE"; break;
                    case 2: description = "REFUND"; break;
                    case 24: description = "VOID"; break;
                    default: description = "PURCHASE"; break;
                }
                return description;

            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + transactionCode.ToString() + ": " + ex.ToString(), logPath);
                description = "SALE";

            }
            return description;

        }

        #endregion

    }
}
