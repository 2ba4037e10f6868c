/*
 * Drives a card terminal and a payment gateway over HTTP for Nuvei in Canada, turning one request
 * object into a filled response object. SendTransaction is the entry point for money operations:
 * it first calls OpenPort, which calls Connect to get a session key and copies the session
 * settings into pipeValues, then picks a path by transaction type. Terminal calls (connect,
 * disconnect, ping, card auth and card read) go to CfgAddressA/CfgPortA through PostRequest, which
 * also lifts the session key from the reply headers. Gateway calls (capture, void, refund, batch
 * close and settlement status) go to CfgAddressB/CfgPortB through PutRequest or GetRequest with
 * the username and password. Each reply is flattened where needed and deserialized into a
 * Response. MakeReceipt or MakeCloseBatch then builds receipt JSON, and the result, message,
 * amounts scaled by 100 and card brand are copied into the response.
 */
using Newtonsoft.Json;
using System;
using System.Drawing;
using System.Globalization;
using System.Net;
using System.Security.Policy;
using System.Text.RegularExpressions;
using Http = ZenmeTec.NuveiCAN.Utils.Http;
using ZenmeTec.CardConnectUSA.Utils.Json;

namespace ZenmeTec
{
    /// <summary>
    /// Client de communication pour Nuvei au Canada
    /// </summary>
    public class EftNuveiCANProcess : EftProcessTools
    {
        #region Message de service

        /// <summary>
        /// Opens a session for the request and reports it on response, where Result is the bool
        /// converted to 1 or 0. On success the connection settings and the new Token are copied
        /// into pipeValues so later calls can reuse them, and TransactionTime is stamped. On
        /// failure pipeValues is left untouched.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool result = true;
            string returnMessage = "OPEN PORT OK";

            // Connect is given the default success text and hands back either that text or "CANNOT
            // OPEN PORT". It also writes the new session key into request.Token, and the copy
            // below then carries that key into pipeValues.
            result = Connect(request, returnMessage, out returnMessage);

            response.Result = Convert.ToInt32(result);
            response.Message = returnMessage;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            if (result == true)
            {
                pipeValues.Acquirer = request.Acquirer;
                pipeValues.NoDevice = request.NoDevice;
                pipeValues.Timeout = request.Timeout;
                pipeValues.NoPort = request.NoPort;
                pipeValues.CommunicationType = request.CommunicationType;
                pipeValues.IpAddress = request.IpAddress;
                // The pipe keeps the request's OriginalLanguage, not its Language, in its Language
                // field.
                pipeValues.Language = request.OriginalLanguage;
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

                // Stamped only when the port opened; SendTransaction stamps it again after each
                // successful reply.
                pipeValues.TransactionTime = DateTime.Now;
            }
            return result;
        }

        /// <summary>
        /// Ends the session held in request.Token and reports the outcome on response. An empty
        /// Token skips the network call and counts as success, so closing a port with no session
        /// still returns true. pipeValues.Token is cleared whenever the result is true.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool result = true;
            string returnMessage = "CLOSE PORT OK";

            if (request.Token != "")
            {
                result = Disconnect(request, returnMessage, out returnMessage);
            }

            if (result == true)
            {
                // Because the pipe token is cleared only on success, the old key stays in
                // pipeValues after a failed disconnect.
                pipeValues.Token = "";
            }

            response.Result = Convert.ToInt32(result);
            response.Message = returnMessage;
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return result;
        }

        /// <summary>
        /// Asks the terminal API for a session and stores the returned key in request.Token. It
        /// fails with "CANNOT OPEN PORT" in three cases: an empty Authorization (no call is made),
        /// no reply at all, or a reply with no SessionKey. On success messageRetour is the message
        /// passed in.
        /// </summary>
        public bool Connect(IVelbeTecRequest request, string message, out string messageRetour)
        {
            bool result = true;
            string returnMessage = message;
            Response transaction = null;

            if (request.Authorization != "")
            {
                // The caller's type is saved and replaced by 20 for the length of the post, so the
                // type checks inside PostRequest see 20 instead of the caller's type. It is
                // restored right after, so SendTransaction's switch still sees the original.
                int transactionCode = request.TransactionType;
                request.TransactionType = 20;
                // The POST goes to /api/v2/connect on address A, with the merchant number,
                // NoDevice and force=true in the body.
                transaction = PostRequest(Connect_Transaction(request), Build_Connect_Query(request), request);
                request.TransactionType = transactionCode;

                if (transaction != null)
                {
                    // A reply without a SessionKey fails the connect like an empty key.
                    if (!string.IsNullOrEmpty(transaction.SessionKey))
                    {
                        request.Token = transaction.SessionKey;
                    }
                    else
                    {
                        result = false;
                        returnMessage = "CANNOT OPEN PORT";
                    }
                }
                else
                {
                    result = false;
                    returnMessage = "CANNOT OPEN PORT";
                }
            }
            else
            {
                result = false;
                returnMessage = "CANNOT OPEN PORT";
            }

            messageRetour = returnMessage;
            return result;
        }

        /// <summary>
        /// Posts a disconnect for the merchant and device using the current Token. Any reply that
        /// PostRequest returns counts as success. Only a null from PostRequest turns the result
        /// false with "CANNOT CLOSE PORT".
        /// </summary>
        public bool Disconnect(IVelbeTecRequest request, string message, out string messageRetour)
        {
            bool result = true;
            string returnMessage = message;

            Response transaction = PostRequest(Disconnect_Transaction(request), Build_Disconnect_Query(request), request);

            if (transaction == null)
            {
                result = false;
                returnMessage = "CANNOT CLOSE PORT";
            }

            messageRetour = returnMessage;
            return result;
        }

        #endregion

        #region Message transactionnel

        /// <summary>
        /// Runs one operation end to end and always returns true; success or failure is reported
        /// through response.Result and response.Message. It opens a fresh session first, so each
        /// call posts a connect before the operation itself. Each money branch checks for a missing
        /// reply, then for ErrorCode, then maps RespStat/RespCode to Result. A reply with an error
        /// code therefore yields Result 0 and the gateway's ErrorMessage in upper case.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            int transactionAmount = 0;
            int transactionTotal = 0;
            int transactionResult = 0;
            int transactionCardType = 0;
            string transactionCardName;
            string transactionNoTransaction = "";
            int transactionNoBatch = 0;
            string transactionMessage = "";
            string transactionCustomerReceipt = "";
            string transactionMerchantReceipt = "";
            string transactionExpiry = "";
            string transactionToken = "";
            string query = "";
            Response transaction = null;

            // Starts as "SUCCESS" and is overwritten only by branches that set a message. An
            // approved ping or a completed batch close therefore keeps this text.
            transactionMessage = "SUCCESS";

            DateTime transactionTime = pipeValues.TransactionTime;

            // If the session cannot be opened, no operation is attempted and a communication error
            // is reported. OpenPort has already written its own message to response, and the
            // fields set at the end of this method overwrite it.
            if (OpenPort(request, response, pipeValues) == true)
            {
                switch (request.TransactionType)
                {
                    case (int)LanvaliaEftTransactionType.Sale:
                    case (int)LanvaliaEftTransactionType.PreAuthorization:

                        // Sale and PreAuthorization share one request body; the only difference is
                        // capture, which is true for a sale and false for a pre-authorization.
                        bool capture = true;
                        if (request.TransactionType == (int)LanvaliaEftTransactionType.PreAuthorization)
                        {
                            capture = false;
                        }

                        // ManualEntry 0 uses the card endpoint and 1 the manual endpoint; any
                        // other value leaves query empty.
                        if (request.ManualEntry == 0)
                        {
                            query = AuthCard_Transaction(request);
                        }
                        else if (request.ManualEntry == 1)
                        {
                            query = AuthCardManual_Transaction(request);
                        }

                        // Both variants post to the terminal API on address A. The capture flag
                        // travels in the body as the text "true" or "false".
                        transaction = PostRequest(query, Build_AuthCard_Query(request, capture), request);

                        if (transaction != null)
                        {
                            if (transaction.ErrorCode == null)
                            {

                                // Result is computed before RetRef is checked. A reply without
                                // RetRef is then forced to 0 with "COMMUNICATION ERROR" whatever
                                // its status.
                                transactionResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                if (transaction.RetRef != null)
                                {
                                    transactionMessage = transaction.RespText.ToUpper();
                                    transactionNoTransaction = transaction.RetRef;
                                    // The returned amount is parsed with the invariant culture, so
                                    // a dot is always the decimal separator, and then scaled to
                                    // hundredths: "12.34" gives 1234. Convert.ToInt32 rounds half
                                    // to even, so a value such as 12.345 becomes 1234.
                                    transactionAmount = Convert.ToInt32(Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) * 100);
                                    transactionTotal = transactionAmount;
                                    // The brand comes from characters of the returned token, not
                                    // from a separate field; see GetCustomerCardType.
                                    transactionCardType = (int)GetCustomerCardType(transaction.Token, request.LogPath, out transactionCardName);
                                    // A null BatchId converts to 0.
                                    transactionNoBatch = Convert.ToInt32(transaction.BatchId);
                                    pipeValues.TransactionTime = DateTime.Now;

                                    // Receipts are built only on this path, so any failure in this
                                    // branch leaves both receipt strings empty.
                                    MakeReceipt(transaction, request, transactionCardName, out transactionCustomerReceipt, out transactionMerchantReceipt);
                                }
                                else
                                {
                                    transactionResult = 0;
                                    transactionMessage = "COMMUNICATION ERROR";
                                }
                            }
                            else
                            {
                                transactionResult = 0;
                                transactionMessage = transaction.ErrorMessage.ToUpper();
                            }
                        }
                        else
                        {
                            transactionResult = 0;
                            transactionMessage = "COMMUNICATION ERROR";
                        }
                        break;

                    // The Read type performs a refund in two steps. The terminal first reads the
                    // card to get a token and an expiry, and the gateway then authorizes a
                    // negative amount against that token. Without a token the second step is
                    // skipped and the result is a communication error.
                    case (int)LanvaliaEftTransactionType.Read:

                        if (request.ManualEntry == 0)
                        {
                            query = ReadCard_Transaction(request);
                        }
                        else if (request.ManualEntry == 1)
                        {
                            query = ReadCardManual_Transaction(request);
                        }

                        transaction = PostRequest(query, Build_ReadCard_Query(request), request);

                        // A failed read gives no token.
                        if (transaction != null && transaction.Expiry != null)
                        {
                            transactionExpiry = transaction.Expiry;
                        }
                        if (transaction != null && transaction.Token != null)
                        {
                            transactionToken = transaction.Token;
                        }

                        if (transactionToken != "")
                        {
                            query = Refund_Transaction(request);
                            // PutRequest flattens the reply for this call because
                            // request.TransactionType is still Read at this point.
                            transaction = PutRequest(query, Build_Refund_Query(request, transactionExpiry, transactionToken), request);

                            if (transaction != null)
                            {
                                if (transaction.ErrorCode == null)
                                {

                                    transactionResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                    if (transaction.RetRef != null)
                                    {
                                        transactionMessage = transaction.RespText.ToUpper();
                                        transactionNoTransaction = transaction.RetRef;
                                        // Multiplying by -100 both scales to hundredths and flips
                                        // the sign, so a returned "-12.34" becomes 1234.
                                        transactionAmount = Convert.ToInt32(Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) * -100);
                                        transactionTotal = transactionAmount;
                                        transactionCardType = (int)GetCustomerCardType(transaction.Token, request.LogPath, out transactionCardName);
                                        transactionNoBatch = Convert.ToInt32(transaction.BatchId);
                                        pipeValues.TransactionTime = DateTime.Now;

                                        MakeReceipt(transaction, request, transactionCardName, out transactionCustomerReceipt, out transactionMerchantReceipt);
                                    }
                                    else
                                    {
                                        transactionResult = 0;
                                        transactionMessage = "COMMUNICATION ERROR";
                                    }
                                }
                                else
                                {
                                    transactionResult = 0;
                                    transactionMessage = transaction.ErrorMessage.ToUpper();
                                }
                            }
                            else
                            {
                                transactionResult = 0;
                                transactionMessage = "COMMUNICATION ERROR";
                            }
                        }
                        else
                        {
                            transactionResult = 0;
                            transactionMessage = "COMMUNICATION ERROR";
                        }
                        break;

                    case (int)LanvaliaEftTransactionType.Capture:

                        // Captures an earlier pre-authorization. The body carries
                        // request.NoTransaction as retref and request.Amount as the amount, and it
                        // is sent with a PUT to the gateway on address B.
                        query = Capture_Transaction(request);

                        transaction = PutRequest(query, Build_Capture_Query(request), request);

                        if (transaction != null)
                        {
                            if (transaction.ErrorCode == null)
                            {

                                transactionResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                transactionMessage = transaction.RespText.ToUpper();
                                transactionNoTransaction = transaction.RetRef;
                                transactionAmount = Convert.ToInt32(Convert.ToDecimal(transaction.Amount, CultureInfo.InvariantCulture) * 100);
                                transactionTotal = transactionAmount;
                                transactionCardType = (int)GetCustomerCardType(transaction.Token, request.LogPath, out transactionCardName);
                                transactionNoBatch = Convert.ToInt32(transaction.BatchId);
                                pipeValues.TransactionTime = DateTime.Now;

                                MakeReceipt(transaction, request, transactionCardName, out transactionCustomerReceipt, out transactionMerchantReceipt);

                                // Only the merchant copy is kept for a capture; the customer
                                // receipt built above is discarded.
                                transactionCustomerReceipt = "";

                            }
                            else
                            {
                                transactionResult = 0;
                                transactionMessage = transaction.ErrorMessage.ToUpper();
                            }
                        }
                        else
                        {
                            transactionResult = 0;
                            transactionMessage = "COMMUNICATION ERROR";
                        }

                        break;

                    case (int)LanvaliaEftTransactionType.Void:

                        // Voids the transaction named by request.NoTransaction through a PUT to
                        // the gateway.
                        query = Void_Transaction(request);

                        transaction = PutRequest(query, Build_Void_Query(request), request);

                        if (transaction != null)
                        {
                            if (transaction.ErrorCode == null)
                            {

                                transactionResult = GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath);
                                transactionMessage = transaction.RespText.ToUpper();
                                transactionNoTransaction = transaction.RetRef;
                                // The reply's amount is not used here; the amount reported is the
                                // one the caller sent.
                                transactionAmount = request.Amount;
                                transactionTotal = transactionAmount;
                                transactionCardType = (int)GetCustomerCardType(transaction.Token, request.LogPath, out transactionCardName);
                                transactionNoBatch = Convert.ToInt32(transaction.BatchId);
                                pipeValues.TransactionTime = DateTime.Now;

                                MakeReceipt(transaction, request, transactionCardName, out transactionCustomerReceipt, out transactionMerchantReceipt);
                            }
                            else
                            {
                                transactionResult = 0;
                                transactionMessage = transaction.ErrorMessage.ToUpper();
                            }
                        }
                        else
                        {
                            transactionResult = 0;
                            transactionMessage = "COMMUNICATION ERROR";
                        }

                        break;

                    // Closing a batch takes two GETs to the gateway: closebatch for the merchant,
                    // then settlestat for the batch number it returned. Only a reply with a
                    // BatchId and RespCode "success" sets Result 1. A reply without a BatchId and
                    // with RespCode "noBatch" reports "BATCH ALREADY CLOSED".
                    case (int)LanvaliaEftTransactionType.Pos_Module_Close_Batch:

                        query = CloseBatch_Transaction(request);

                        // No query string is added to closebatch because the merchant number is
                        // already in the path.
                        transaction = GetRequest(query, "", request);


                        if (transaction != null && transaction.BatchId != null)
                        {
                            transactionNoBatch = Convert.ToInt32(transaction.BatchId);
                            if (transaction.RespCode == "success")
                            {
                                transactionResult = 1;
                                transactionMessage = "SUCCESS";
                            }
                        }
                        else
                        {
                            transactionResult = 0;
                            if (transaction != null && transaction.RespCode != null)
                            {
                                if (transaction.RespCode == "noBatch")
                                {
                                    transactionMessage = "BATCH ALREADY CLOSED";
                                }
                            }
                        }

                        if (transactionResult == 1)
                        {

                            // NoBatch is written into the request so that Build_Settlement_Query
                            // can put it in the query string; merchant 123 and batch 45 give
                            // "?merchid=123&batchid=45".
                            request.NoBatch = transactionNoBatch;

                            query = Settlement_Transaction(request);

                            transaction = GetRequest(query, Build_Settlement_Query(request), request);

                            // The settlement reply only feeds the merchant report. If it is
                            // missing, the batch close still reports success, with empty receipt
                            // and report text.
                            if (transaction != null && transaction.BatchId != null)
                            {
                                MakeCloseBatch(transaction, request, out transactionMerchantReceipt);
                            }
                        }
                        break;

                    // Success depends only on the Connected value in the reply, read with
                    // Convert.ToBoolean. A false value or no reply reuses the "CANNOT OPEN PORT"
                    // text.
                    case (int)LanvaliaEftTransactionType.Pos_Module_Ping:

                        query = Ping_Transaction(request);

                        transaction = PostRequest(query, Build_Ping_Query(request), request);

                        if (transaction != null)
                        {
                            if (Convert.ToBoolean(transaction.Connected))
                            {
                                transactionResult = 1;
                                pipeValues.TransactionTime = DateTime.Now;
                            }
                            else
                            {
                                transactionResult = 0;
                                transactionMessage = "CANNOT OPEN PORT";
                            }
                        }
                        else
                        {
                            transactionResult = 0;
                            transactionMessage = "CANNOT OPEN PORT";
                        }
                        break;
                }
            }
            else
            {
                transactionResult = 0;
                transactionMessage = "COMMUNICATION ERROR";
            }

            // The response is filled on every path, including failures. Fields a path never
            // reached keep their starting values: an empty transaction number, zero amounts and
            // empty receipts.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = transactionNoTransaction;
            response.DeviceModel = request.DeviceModel;
            response.Result = transactionResult;
            response.Message = transactionMessage;
            response.Amount = transactionAmount;
            response.Total = transactionTotal;
            response.CustomerReceipt = transactionCustomerReceipt;
            response.MerchantReceipt = transactionMerchantReceipt;
            // ReportDetail carries the same text as the merchant receipt; for a batch close that
            // text is the settlement report.
            response.ReportDetail = transactionMerchantReceipt;
            response.CardBrand = transactionCardType;
            // Both print flags are set to 1 whatever the outcome.
            response.PrintReceipt = 1;
            response.PrintHeader = 1;

            return true;
        }

        /// <summary>
        /// These builders only choose a path and a server. The terminal API paths use
        /// CfgAddressA/CfgPortA, and the gateway paths further down use CfgAddressB/CfgPortB.
        /// Http.Client.CreateRequest turns each pair into the string that is passed as requestUrl
        /// to PostRequest, PutRequest or GetRequest.
        /// </summary>
        private string Connect_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v2/connect", request.CfgAddressA, request.CfgPortA);
        }
        private string Disconnect_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v2/disconnect", request.CfgAddressA, request.CfgPortA);
        }
        private string Ping_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v2/ping", request.CfgAddressA, request.CfgPortA);
        }

        /// <summary>
        /// Sale and pre-authorization use the v3 auth paths, while connect, disconnect, ping and
        /// card reads use v2.
        /// </summary>
        private string AuthCard_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v3/authCard", request.CfgAddressA, request.CfgPortA);
        }
        private string AuthCardManual_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v3/authManual", request.CfgAddressA, request.CfgPortA);
        }

        private string ReadCard_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v2/readCard", request.CfgAddressA, request.CfgPortA);
        }
        private string ReadCardManual_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/api/v2/readManual", request.CfgAddressA, request.CfgPortA);
        }

        /// <summary>
        /// The merchant number is placed in the path because this call is sent as a GET with an
        /// empty query.
        /// </summary>
        private string CloseBatch_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/cardconnect/rest/closebatch/" + request.NoMerchant, request.CfgAddressB, request.CfgPortB);
        }
        private string Settlement_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/cardconnect/rest/settlestat", request.CfgAddressB, request.CfgPortB);
        }

        private string Capture_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/cardconnect/rest/capture", request.CfgAddressB, request.CfgPortB);
        }

        private string Void_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/cardconnect/rest/void", request.CfgAddressB, request.CfgPortB);
        }

        /// <summary>
        /// The refund path points at the gateway's auth endpoint; the refund is expressed only by
        /// the negative amount that Build_Refund_Query puts in the body.
        /// </summary>
        private string Refund_Transaction(IVelbeTecRequest request)
        {
            return Http.Client.CreateRequest("/cardconnect/rest/auth", request.CfgAddressB, request.CfgPortB);
        }

        /// <summary>
        /// Deserializes json_data into T. It falls back to a new T when the text is null or empty,
        /// or when Json.NET throws, in which case the error is logged first. Callers therefore get
        /// an empty object rather than null for blank or malformed payloads, and they detect
        /// failure by checking fields such as RetRef, SessionKey or BatchId.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {
            // Ignoring null values and unknown members lets a reply carry extra fields or nulls
            // without failing the parse.
            JsonSerializerSettings args = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore, MissingMemberHandling = MissingMemberHandling.Ignore };

            if (string.IsNullOrEmpty(json_data))
            {
                return new T();
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, args);
            }
            catch (System.Exception err)
            {
                LogToFile("***Erreur: " + err.Message, logPath);
                return new T();
            }
        }

        /// <summary>
        /// Préparation de la requête pour ouvrir la session
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Connect_Query(IVelbeTecRequest request)
        {
            // The body is built by string concatenation, and each value is quoted as a string,
            // including the force flag.
            string query = "{\"merchantId\": \"" + request.NoMerchant + "\", " +
                            "\"hsn\": \"" + request.NoDevice + "\", " +
                            "\"force\": \"true\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour fermer la session
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Disconnect_Query(IVelbeTecRequest request)
        {
            string query = "{\"merchantId\": \"" + request.NoMerchant + "\", " +
                            "\"hsn\": \"" + request.NoDevice + "\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour la transaction ping
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Ping_Query(IVelbeTecRequest request)
        {
            string query = "{\"merchantId\": \"" + request.NoMerchant + "\", " +
                            "\"hsn\": \"" + request.NoDevice + "\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour la transaction de vente et de pré-autorisation
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_AuthCard_Query(IVelbeTecRequest request, bool capture)
        {
            string capturING = "true";

            if (!capture)
            {
                capturING = "false";
            }

            // The amount is sent as request.Amount's integer text, in the hundredths that
            // MakeReceipt later divides by 100, so 1234 is sent as "1234".
            string query = "{\"merchantId\": \"" + request.NoMerchant + "\", " +
                             "\"hsn\": \"" + request.NoDevice + "\", " +
                             "\"amount\": \"" + request.Amount.ToString() + "\", " +
                             "\"includeSignature\": \"true\", " +
                             "\"includeAmountDisplay\": \"true\", " +
                             "\"includePIN\": \"false\", " +
                             "\"beep\": \"false\", " +
                             "\"aid\": \"credit\", " +
                             "\"includeAVS\": \"false\", " +
                             "\"capture\": \"" + capturING + "\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour la capture de pré-autorisation
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Capture_Query(IVelbeTecRequest request)
        {
            // Capture and void use the gateway's field names merchid and retref, while the
            // terminal bodies use merchantId and hsn.
            string query = "{\"merchid\": \"" + request.NoMerchant + "\", " +
                             "\"retref\": \"" + request.NoTransaction + "\", " +
                             "\"amount\": \"" + request.Amount.ToString() + "\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour la transaction d'annulation
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Void_Query(IVelbeTecRequest request)
        {
            string query = "{\"merchid\": \"" + request.NoMerchant + "\", " +
                             "\"retref\": \"" + request.NoTransaction + "\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour la transaction de crédit
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Refund_Query(IVelbeTecRequest request, string expiry, string token)
        {
            // The minus sign is prefixed to the text, so an Amount of 1234 is sent as "-1234".
            string montant = "-" + Convert.ToString(request.Amount);

            string query = "{\"merchid\": \"" + request.NoMerchant + "\", " +
                             "\"amount\": \"" + montant + "\", " +
                             "\"currency\": \"USD\", " +
                             "\"expiry\": \"" + expiry + "\", " +
                             "\"account\": \"" + token + "\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour la transaction de lecture
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_ReadCard_Query(IVelbeTecRequest request)
        {
            // This is the same body as the auth request, without includeAVS and capture.
            string query = "{\"merchantId\": \"" + request.NoMerchant + "\", " +
                             "\"hsn\": \"" + request.NoDevice + "\", " +
                             "\"amount\": \"" + request.Amount.ToString() + "\", " +
                             "\"includeSignature\": \"true\", " +
                             "\"includeAmountDisplay\": \"true\", " +
                             "\"includePIN\": \"false\", " +
                             "\"beep\": \"false\", " +
                             "\"aid\": \"credit\"}";

            return query;
        }

        /// <summary>
        /// Préparation de la requête pour l'obtention du statut du lot
        /// </summary>
        /// <param name="request">Requête</param>
        /// <returns>Requête</returns>
        public static string Build_Settlement_Query(IVelbeTecRequest request)
        {
            // The result is used as the query part of a GET, which is why it starts with "?".
            string query = "?merchid=" + request.NoMerchant + "&batchid=" + request.NoBatch.ToString();

            return query;
        }

        /// <summary>
        /// Posts query to requestUrl with the Authorization value and the session Token, and
        /// returns the parsed reply with SessionKey filled from the response headers when present.
        /// A non-null result does not mean success, because a blank or unparsable body still yields
        /// an empty Response.
        /// </summary>
        public static Response PostRequest(string requestUrl, string query, IVelbeTecRequest request)
        {
            string headers = "";
            string json_payload = "";

            Response transaction = null;

            try
            {
                json_payload = Http.Client.HttpPost(requestUrl, query, request.Authorization, request.Token, out headers);

                int transactionType = request.TransactionType;

                // For sale and pre-authorization the body is flattened before parsing: backslashes
                // are removed, and quotes next to braces are dropped. A nested object sent as an
                // escaped string then parses as an object, so {"a":"{\"b\":1}"} becomes
                // {"a":{"b":1}}.
                if (transactionType == (int)LanvaliaEftTransactionType.Sale || transactionType == (int)LanvaliaEftTransactionType.PreAuthorization)
                {
                    json_payload = json_payload.Replace("\\", string.Empty);
                    json_payload = json_payload.Replace("\"{", "{");
                    json_payload = json_payload.Replace("}\"", "}");
                    json_payload = json_payload.Replace("}\"}", "}}");
                }

                transaction = _download_serialized_json_data<Response>(json_payload, request.LogPath);

                // GetBetween is given the header name with its colon and space as the start, and
                // ";" as the end. A non-empty result replaces SessionKey; an empty result leaves
                // whatever the body supplied.
                headers = EftProcessTools.GetBetween(headers, "X-CardConnect-SessionKey: ", ";");
                if (headers != "")
                {
                    transaction.SessionKey = headers;
                }

                return transaction;
            }
            catch (System.Exception err)
            {
                // On a transport or parse failure, the headers text is parsed as a Response
                // instead. If headers is empty, the request never got through and null is returned.
                try
                {
                    if (headers != "")
                        transaction = _download_serialized_json_data<Response>(headers, request.LogPath);
                }
                catch
                {
                }

                LogToFile("***Erreur: " + err.Message, request.LogPath);
                return transaction;
            }
        }

        /// <summary>
        /// Sends a GET with the username and password, parses the reply, and returns null on any
        /// exception. A reply wrapped as a JSON array has its first and last characters cut, so
        /// "[{...}]" parses as the single object inside. An empty reply makes Substring throw, so
        /// it also returns null.
        /// </summary>
        public static Response GetRequest(string requestUrl, string query, IVelbeTecRequest request)
        {
            try
            {
                string json_payload = Http.Client.HttpGet(requestUrl, query, request.LogPath, request.Username, request.Password);

                if (json_payload.Substring(0, 1) == "[")
                {
                    json_payload = json_payload.Substring(1);
                    json_payload = json_payload.Substring(0, json_payload.Length - 1);
                }

                // This is the same flattening that PostRequest applies to sale replies, applied
                // here to every GET reply.
                json_payload = json_payload.Replace("\\", string.Empty);
                json_payload = json_payload.Replace("\"{", "{");
                json_payload = json_payload.Replace("}\"", "}");
                json_payload = json_payload.Replace("}\"}", "}}");

                return _download_serialized_json_data<Response>(json_payload, request.LogPath);
            }
            catch (System.Exception err)
            {
                LogToFile("***Erreur: " + err.Message, request.LogPath);
                return null;
            }
        }

        /// <summary>
        /// Sends the body with a PUT using the username and password, and returns null if anything
        /// throws. In this class only the refund issued from the Read path is flattened before
        /// parsing; capture and void replies are parsed as received.
        /// </summary>
        public static Response PutRequest(string requestUrl, string query, IVelbeTecRequest request)
        {
            try
            {
                string json_payload = Http.Client.HttpPut(requestUrl, query, request.LogPath, request.Username, request.Password);

                if (request.TransactionType == (int)LanvaliaEftTransactionType.Read)
                {
                    json_payload = json_payload.Replace("\\", string.Empty);
                    json_payload = json_payload.Replace("\"{", "{");
                    json_payload = json_payload.Replace("}\"", "}");
                }

                return _download_serialized_json_data<Response>(json_payload, request.LogPath);
            }
            catch (System.Exception err)
            {
                LogToFile("***Erreur: " + err.Message, request.LogPath);
                return null;
            }
        }
       

        /// <summary>
        /// Préparations des reçus
        /// </summary>
        /// <param name="transaction">Réponse provenant de Nuvei</param>
        /// <param name="request">Requête</param>
        /// <param name="cardName">Nom de la carte en texte</param>
        /// <param name="receiptCustomer">Reçu client en Json</param>
        /// <param name="receiptMerchant">Reçu marchand en Json</param>
        private void MakeReceipt(Response transaction, IVelbeTecRequest request, string cardName, out string receiptCustomer, out string receiptMerchant)
        {
            // Builds the customer and merchant receipts side by side, adding most lines to both
            // copies. AddLineToTicket appends each entry to the JSON text and increments the
            // matching line count. At the end, the last character of each text is cut and the
            // entries are wrapped with LineCount.
            int font = 0;
            string ligne = "";
            string jsonCustomer = "";
            string jsonMerchant = "";
            string montantTexte = "";
            string nomTransaction = "";
            int filler = 0;
            bool PrintSpaceAtTheEnd = false;
            int customerLines = 0;
            int merchantLines = 0;
            bool print_signature_line = false;

            receiptCustomer = "";
            receiptMerchant = "";

            // Only an approved reply gets the tip, signature and agreement lines; a declined one
            // also loses its merchant copy at the end.
            if (GetStatusFromRespStatAndCode(transaction.RespStat, transaction.RespCode, request.LogPath) == 1)
            {
                print_signature_line = true;
            }

            try
            {
                if (request.NoMerchant != "")
                {
                    font = 0;
                    ligne = "MERCHANT ID: " + request.NoMerchant;
                    // Header lines are padded to a width of 38 by TextWithSpaceAtTheEnd.
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                }
                if (transaction.RetRef != null)
                {
                    font = 0;
                    ligne = "SEQUENCE NUMBER: " + transaction.RetRef;
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;

                    font = 0;
                    // The date and time printed come from the local clock when the receipt is
                    // built, not from the reply.
                    ligne = "DATE/TIME: " + DateCourante() + " " + HeureCourante();
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                }
                if (cardName != "")
                {
                    font = 0;
                    ligne = "PAYMENT TYPE: " + cardName;
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                }

                nomTransaction = GetTransactionDescriptionFromCode(request.TransactionType, request.LogPath);

                if (nomTransaction != "")
                {
                    font = 0;
                    ligne = "TRANSACTION TYPE: " + nomTransaction;
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                }
                if (transaction.Token != null)
                {
                    font = 0;
                    // Only the last four characters of the token are printed, after twelve x's, so
                    // a token ending in 1234 prints "xxxxxxxxxxxx1234". A token shorter than four
                    // characters makes Substring throw, and the catch below returns the lines
                    // built so far.
                    ligne = "CARD NUMBER: " + new string('x', 12) + transaction.Token.Substring(transaction.Token.Length - 4, 4);
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                }
                if (transaction.AuthCode != null)
                {
                    font = 0;
                    ligne = "AUTH CODE: " + transaction.AuthCode;
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                }

                ///////////////////
                // Id utilisateur

                if (request.NoEmployee != 0)
                {
                    font = 0;
                    ligne = "EMPLOYEE ID: " + request.NoEmployee.ToString();
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                }

                BlankLine(ref jsonMerchant, ref merchantLines);
                BlankLine(ref jsonCustomer, ref customerLines);

                // The amount, tip, signature and copy lines are added only when a non-zero amount
                // was requested; with Amount 0 the receipt ends after the blank line above.
                if (request.Amount != 0)
                {
                    font = (int)LanvaliaEftReceiptPrintingFonts.Large3;

                    // request.Amount is in hundredths, so 1234 becomes 12.34 and prints as
                    // "$12.34".
                    decimal montant = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture);
                    montant = montant / 100;
                    montantTexte = "$" + montant.ToString("0.00");

                    filler = montantTexte.Length;

                    ligne = "CHECK #" + request.NoCheck.ToString();
                    // The padding width is 32 minus the length of the amount text; for "$12.34",
                    // which has 6 characters, the width is 26.
                    ligne = TextWithSpaceAtTheEnd(ligne, 32 - filler, true);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;
                    BlankLine(ref jsonMerchant, ref merchantLines);
                    BlankLine(ref jsonCustomer, ref customerLines);
                    montantTexte = "$" + montant.ToString("0.00");

                    filler = montantTexte.Length;

                    ligne = "  AMOUNT: ";
                    // The label is padded to that same width of 26 for "$12.34", and the amount
                    // text is appended after the padding.
                    ligne = TextWithSpaceAtTheEnd(ligne, 32 - filler);
                    ligne = ligne + montantTexte;
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    PrintSpaceAtTheEnd = true;

                    // Approved pre-authorizations get blank TIP and TOTAL lines to be filled in by
                    // hand.
                    if (request.TransactionType == (int)LanvaliaEftTransactionType.PreAuthorization && print_signature_line)
                    {
                        BlankLine(ref jsonMerchant, ref merchantLines);
                        BlankLine(ref jsonCustomer, ref customerLines);
                        font = (int)LanvaliaEftReceiptPrintingFonts.Large3;
                        ligne = "  TIP: " + new string(' ', 14) + new string('_', 12);
                        AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                        BlankLine(ref jsonMerchant, ref merchantLines);
                        BlankLine(ref jsonCustomer, ref customerLines);
                        font = (int)LanvaliaEftReceiptPrintingFonts.Large3;
                        ligne = "  TOTAL: " + new string(' ', 12) + new string('_', 12);
                        AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    }

                    // The signature line requires approval and a type other than Capture. It also
                    // requires either no EmvTagData in the reply or a type of Read, Void or
                    // PreAuthorization. An approved sale whose reply has EmvTagData therefore
                    // prints no signature line, while the same sale without it does.
                    if (((transaction.EmvTagData == null ||
                    request.TransactionType == (int)LanvaliaEftTransactionType.Read ||
                    request.TransactionType == (int)LanvaliaEftTransactionType.Void ||
                    request.TransactionType == (int)LanvaliaEftTransactionType.PreAuthorization) &&
                    request.TransactionType != (int)LanvaliaEftTransactionType.Capture) && print_signature_line)
                    {
                        BlankLine(ref jsonMerchant, ref merchantLines);
                        BlankLine(ref jsonCustomer, ref customerLines);
                        BlankLine(ref jsonMerchant, ref merchantLines);
                        BlankLine(ref jsonCustomer, ref customerLines);
                        ligne = "X_____________________________________ ";
                        font = 0;
                        ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                        AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    }

                    // The gateway's response text is printed in upper case on both copies.
                    if (transaction.RespText != null)
                    {
                        BlankLine(ref jsonMerchant, ref merchantLines);
                        BlankLine(ref jsonCustomer, ref customerLines);
                        font = 0;
                        ligne = transaction.RespText.ToUpper();
                        ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                        AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    }

                    if (print_signature_line)
                    {
                        BlankLine(ref jsonMerchant, ref merchantLines);
                        BlankLine(ref jsonCustomer, ref customerLines);
                        font = 0;
                        ligne = "I AGREE TO PAY THE ABOVE AMOUNT";
                        ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                        AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                        font = 0;
                        ligne = "PER THE MERCHANT AGREEMENT.";
                        ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                        AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                        // The retention note goes on the customer copy only.
                        BlankLine(ref jsonCustomer, ref customerLines);
                        font = 0;
                        ligne = "RETAIN THIS COPY FOR";
                        ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                        font = 0;
                        ligne = "STATEMENT VALIDATION.";
                        ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                        AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    }

                    BlankLine(ref jsonMerchant, ref merchantLines);
                    BlankLine(ref jsonCustomer, ref customerLines);
                    font = 0;
                    ligne = "CARDHOLDER COPY";
                    ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                    AddLineToTicket(ref jsonCustomer, ref customerLines, ref font, ref ligne);
                    font = 0;
                    ligne = "MERCHANT COPY";
                    ligne = TextWithSpaceAtTheEnd(ligne, 38, true);
                    AddLineToTicket(ref jsonMerchant, ref merchantLines, ref font, ref ligne);
                }

                // The length check guards the trim: the last character is cut and the entries are
                // wrapped as { "LineCount": n, "Lines": [ ... ] }, so a receipt with 12 lines gets
                // LineCount 12.
                if (jsonCustomer.Length > 1)
                {
                    jsonCustomer = jsonCustomer.Substring(0, jsonCustomer.Length - 1);
                    jsonCustomer = "{ \"LineCount\": " + customerLines.ToString() + ", \"Lines\": [" + jsonCustomer + "] }";
    }
                receiptCustomer = jsonCustomer;

                if (jsonMerchant.Length > 1)
                {
                    jsonMerchant = jsonMerchant.Substring(0, jsonMerchant.Length - 1);
                    jsonMerchant = "{ \"LineCount\": " + merchantLines.ToString() + ", \"Lines\": [" + jsonMerchant + "] }";
                }
                receiptMerchant = jsonMerchant;

                // A declined transaction returns only the customer receipt.
                if (print_signature_line == false)
                {
                    receiptMerchant = "";
                }

                if (PrintSpaceAtTheEnd)
                {
                    PrintSpaceAtTheEnd = false;
                }
            }
            catch (System.Exception err)
            {
                LogToFile("***Erreur: " + err.ToString(), request.LogPath);

                // The catch wraps whatever lines were built before the failure, so a partial
                // receipt is still returned. Unlike the normal path, this one does not empty the
                // merchant copy of a declined reply.
                if (jsonCustomer != "")
                {
                    jsonCustomer = jsonCustomer.Substring(0, jsonCustomer.Length - 1);
                    jsonCustomer = "{ \"LineCount\": " + customerLines.ToString() + ", \"Lines\": [" + jsonCustomer + "] }";
                }
                receiptCustomer = jsonCustomer;

                if (jsonMerchant != "")
                {
                    jsonMerchant = jsonMerchant.Substring(0, jsonMerchant.Length - 1);
                    jsonMerchant = "{ \"LineCount\": " + merchantLines.ToString() + ", \"Lines\": [" + jsonMerchant + "] }";
                }
                receiptMerchant = jsonMerchant;
            }
        }

        /// <summary>
        /// Reçu du lot
        /// </summary>
        /// <param name="transaction">Réponse de Nuvei</param>
        /// <param name="request">Requête</param>
        /// <param name="receiptMerchant">Reçu marchand</param>
        private void MakeCloseBatch(Response transaction, IVelbeTecRequest request, out string receiptMerchant)
        {
            // Builds the merchant's batch report. The batch number and local date and time come
            // first, then a blank line, then the charge and refund totals when each is present and
            // differs from "0.00".
            int font = 0;
            string ligne = "";
            string json = "";
            int totalLines = 0;

            receiptMerchant = "";

            try
            {
                if (transaction.BatchId != null)
                {
                    font = 0;
                    ligne = "NO BATCH: " + transaction.BatchId;
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref json, ref totalLines, ref font, ref ligne);

                    font = 0;
                    ligne = "DATE/TIME: " + DateCourante() + " " + HeureCourante();
                    ligne = TextWithSpaceAtTheEnd(ligne, 38);
                    AddLineToTicket(ref json, ref totalLines, ref font, ref ligne);

                }

                BlankLine(ref json, ref totalLines);

                if (transaction.ChargeTotal != null && transaction.ChargeTotal != "0.00")
                {
                    font = (int)LanvaliaEftReceiptPrintingFonts.Large3;
                    ligne = "  CHARGE TOTAL: ";
                    // Totals are right-aligned in a 15-character field before the "$", so "123.45"
                    // gets 9 spaces. A total longer than 15 characters makes the space count
                    // negative, which throws and sends control to the catch.
                    ligne = ligne + new string(' ', 15 - transaction.ChargeTotal.Length) + "$" + transaction.ChargeTotal;
                    AddLineToTicket(ref json, ref totalLines, ref font, ref ligne);
                }
                if (transaction.RefundTotal != null && transaction.RefundTotal != "0.00")
                {
                    font = (int)LanvaliaEftReceiptPrintingFonts.Large3;
                    ligne = "  REFUND TOTAL: ";
                    ligne = ligne + new string(' ', 15 - transaction.RefundTotal.Length) + "$" + transaction.RefundTotal;
                    // The refund line is appended directly as a { "Font", "Text" } entry followed
                    // by a comma, instead of through AddLineToTicket, and the line count is raised
                    // by hand. The wrap-up below trims that comma.
                    json = json + "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + ligne + "\" },";
                    totalLines = totalLines + 1;
                }

                if (json.Length > 1)
                {
                    json = json.Substring(0, json.Length - 1);
                    json = "{ \"LineCount\": " + totalLines.ToString() + ", \"Lines\": [" + json + "] }";
                }
                receiptMerchant = json;
            }
            catch (System.Exception err)
            {
                LogToFile("***Erreur: " + err.ToString(), request.LogPath);

                if (json != "")
                {
                    json = json.Substring(0, json.Length - 1);
                    json = "{ \"LineCount\": " + totalLines.ToString() + ", \"Lines\": [" + json + "] }";
                }
                receiptMerchant = json;
            }
        }

        /// <summary>
        /// Convertit les codes RespStat et RespCode en Result
        /// </summary>
        /// <param name="respStat">RespStat</param>
        /// <param name="respCode">RespCode</param>
        /// <param name="logPath">Journal d'événements</param>
        private int GetStatusFromRespStatAndCode(string respStat, string respCode, string logPath)
        {
            // Defaults to Declined; only RespStat "A" with RespCode "00" or "000" gives Approved.
            // For example, "A" with "05" and "B" with "00" both stay Declined, and null inputs
            // simply fail the comparisons.
            int response = (int)LanvaliaEftResult.Declined;

            try
            {
                if (respStat == "A")
                {
                    if (respCode == "00" || respCode == "000")
                    {
                        response = (int)LanvaliaEftResult.Approved;
                    }
                }
            }
            catch (Exception err)
            {
                LogToFile("***Erreur avec " + respStat + " et " + respCode + ": " + err.ToString(), logPath);
                response = (int)LanvaliaEftResult.Declined;
            }
            return response;
        }

        /// <summary>
        /// Convertit le token de la carte pour reconnaître le type et le nom de la carte
        /// </summary>
        /// <param name="token">Token de la carte</param>
        /// <param name="logPath">Journal d'événements</param>
        private LanvaliaEftCardBrand GetCustomerCardType(string token, string logPath, out string cardName)
        {
            // Picks the brand from the token's second character (index 1), and also from the third
            // character when the second is 3. A second character of 4 gives Visa, 2 or 5 gives
            // Mastercard, and 6 gives Discover. With 3, a third character of 5 gives JCB and
            // anything else gives Amex. A null token, or one of two characters or fewer, leaves
            // status 0, which maps to Unknown with an empty name.
            LanvaliaEftCardBrand iPOSPaymentCardAppType;
            int status = 0;
            int scheme = 0;
            string name = "";

            if (token != null)
            {
                if (token.Length > 2)
                {
                    status = Convert.ToInt32(token.Substring(1, 1));
                }
            }

            try
            {
                switch (status)
                {
                    case 4:
                        iPOSPaymentCardAppType = LanvaliaEftCardBrand.Visa;
                        name = "VISA";
                        break;
                    case 2:
                    case 5:
                        iPOSPaymentCardAppType = LanvaliaEftCardBrand.Mastercard;
                        name = "MASTERCARD";
                        break;
                    case 3:
                        // For a token of exactly three characters the third is not read, so scheme
                        // stays 0 and the card is named AMEX.
                        if (token.Length > 3)
                        {
                            scheme = Convert.ToInt32(token.Substring(2, 1));
                        }
                        if (scheme == 5)
                        {
                            iPOSPaymentCardAppType = LanvaliaEftCardBrand.Jcb;
                            name = "JCB";
                        }
                        else
                        {
                            iPOSPaymentCardAppType = LanvaliaEftCardBrand.Amex;
                            name = "AMEX";
                        }
                        break;
                    case 6:
                        iPOSPaymentCardAppType = LanvaliaEftCardBrand.Discover;
                        name = "DISCOVER";
                        break;
                    default:
                        iPOSPaymentCardAppType = LanvaliaEftCardBrand.Unknown;
                        name = "";
                        break;
                }
            }
            catch (System.Exception err)
            {
                LogToFile("***Erreur avec " + token + ": " + err.ToString(), logPath);
                iPOSPaymentCardAppType = LanvaliaEftCardBrand.Unknown;
            }

            // The name is empty for Unknown, which makes MakeReceipt skip the PAYMENT TYPE line.
            cardName = name;
            return iPOSPaymentCardAppType;
        }

        /// <summary>
        /// Convertit le code de transaction en description lisible
        /// </summary>
        /// <param name="transactionCode">Code de transaction</param>
        /// <param name="logPath">Journal d'événements</param>
        private string GetTransactionDescriptionFromCode(int transactionCode, string logPath)
        {
            // Maps the type code to the label printed on the receipt. Read is labelled REFUND to
            // match the refund that its path issues, and any code not listed falls to PURCHASE.
            string response = "";

            try
            {
                switch (transactionCode)
                {
                    case (int)LanvaliaEftTransactionType.Sale:
                        response = "SALE";
                        break;
                    case (int)LanvaliaEftTransactionType.PreAuthorization:
                        response = "AUTHORIZATION";
                        break;
                    case (int)LanvaliaEftTransactionType.Capture:
                        response = "CAPTURE";
                        break;
                    case (int)LanvaliaEftTransactionType.Read:
                        response = "REFUND";
                        break;
                    case (int)LanvaliaEftTransactionType.Void:
                        response = "VOID";
                        break;
                    default:
                        response = "PURCHASE";
                        break;
                }
            }
            catch (Exception err)
            {
                LogToFile("***Erreur avec " + transactionCode.ToString() + ": " + err.ToString(), logPath);
                response = "SALE";
            }
            return response;
        }

        #endregion
    }
}
