/*
 * Drives a cloud payment terminal for a point-of-sale request. SendTransaction builds a JSON query
 * by hand from an IVelbeTecRequest, posts it to the terminal address and, when the reply carries a
 * receipt URL, polls that URL for the final reply. It then maps the parsed reply onto an
 * IVelbeTecResponse as amounts in cents, a localized message and JSON receipt documents. OpenPort
 * and ClosePort only fill in the response, and OpenPort also copies connection and merchant
 * settings into pipeValues; SendTransaction calls OpenPort itself before any network work. Sales,
 * refunds and purchase corrections fetch customer and merchant receipts after a completed reply,
 * while batch close renders its own totals report through MakeCloseBatch. The activeLogPath field
 * is the only state kept between calls.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using ZenmeTec.MonerisCloudCAN.Utils.Http;

namespace ZenmeTec
{
    /// <summary>
    /// Each public entry point returns a bool, but the real outcome travels in response.Result: 1
    /// for success and 0 for failure.
    /// </summary>
    public class EftMonerisCloudCANProcess : EftProcessTools
    {
        /// <summary>
        /// Log file used by helpers that receive no request: MakeCloseBatch,
        /// GetTypeFromCustomerCard and GetMessageFromTransactionStatus. It stays empty until
        /// SendTransaction first runs, and each SendTransaction call overwrites it with that
        /// request's LogPath.
        /// </summary>
        private string activeLogPath = "";

        // The dispatcher swaps the POS language for Moneris: request.Language is English 0, French 1 here.
        private enum Language { English = LanvaliaEftsDisplayLanguagesType.English, French = LanvaliaEftsDisplayLanguagesType.French }

        /// <summary>
        /// Nothing clears _success after it starts true, so the method returns true and sets Result
        /// to 1. The message stays empty when request.Language is neither of the two handled
        /// values.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Boolean _success = true;
            String _message = "";

            if (request.Language == (int)Language.English) { _message = "OPEN PORT OK"; }
            else if (request.Language == (int)Language.French) { _message = "OUVERTURE DU PORT OK"; }
            response.Result = Convert.ToInt32(_success);
            response.Message = _message;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            if (_success)
            {
                // The settings are copied into pipeValues only on success, which is the only
                // outcome here. Later steps in the same exchange can then read them from
                // pipeValues.
                pipeValues.Acquirer = request.Acquirer;
                pipeValues.NoDevice = request.NoDevice;
                pipeValues.Timeout = request.Timeout;
                pipeValues.CommunicationType = request.CommunicationType;
                // Only an Initialization request carries OriginalLanguage into pipeValues. For any
                // other type, pipeValues.Language keeps whatever value it already had.
                if (request.TransactionType == (int)LanvaliaEftTypeTransaction.Initialization) pipeValues.Language = request.OriginalLanguage;
                pipeValues.PrintOnPOS = request.PrintOnPOS;
                pipeValues.NoMerchant = request.NoMerchant;
                pipeValues.CurrencyCode = request.CurrencyCode;
                pipeValues.Username = request.Username;
                pipeValues.Password = request.Password;
                pipeValues.CfgAddressA = request.CfgAddressA;
                pipeValues.AskForTip = request.AskForTip;
                pipeValues.AskForCashback = request.AskForCashback;
            }

            return _success;
        }

        /// <summary>
        /// Mirrors OpenPort's response but leaves out NoPort and does not touch pipeValues. No
        /// connection is opened or closed here, and the result is 1.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Boolean _success = true;
            String _message = "";

            if (request.Language == (int)Language.English) { _message = "CLOSE PORT OK"; }
            else if (request.Language == (int)Language.French) { _message = "FERMETURE DU PORT OK"; }
            response.Result = Convert.ToInt32(_success);
            response.Message = _message;
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return _success;
        }

        /// <summary>
        /// Main entry point. It prepares the address and timeout, selects a query builder by
        /// TransactionType, sends it through PostRequest, and turns the reply into response fields.
        /// It returns true even when the payment fails. Callers must read response.Result and
        /// response.Message for the outcome.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Int32 _amount = 0;
            Int32 _extras = 0;
            Int32 _cashBack = 0;
            Int32 _tip = 0;
            Int32 _surcharge = 0;
            Int32 _luhn = 0;
            Int32 _total = 0;
            Int32 _success = 0;
            Int32 _cardBrand = 0;
            String _no_transaction = "";
            String _message = "";
            String _receiptCusShort = "";
            Int32 _timeOut = 0;
            string _pan = "";
            string _receiptTrsId = "";
            string _receiptMerId = "";

            // A Timeout of 0 falls back to 180000. The resulting value is passed unchanged to
            // every PostRequest in this call, including the receipt fetches.
            _timeOut = Convert.ToInt32(request.Timeout);
            if (_timeOut == 0) { _timeOut = 180000; };

            // Stored before any helper runs, so that log lines written by MakeCloseBatch and the
            // message or card lookups go to this request's log.
            activeLogPath = request.LogPath;

            string _json = "";
            MonerisCloudCAN.Utils.Json.Response _transaction = null;
            MonerisCloudCAN.Utils.Json.Response _transactionTransId = null;
            MonerisCloudCAN.Utils.Json.Response _transactionMerId = null;

            // Starts as the success text, and each failure branch below overwrites it. A language
            // outside the two handled values leaves it empty.
            if (request.Language == (int)Language.English) { _message = "SUCCESS"; }
            else if (request.Language == (int)Language.French) { _message = "SUCCÈS"; }

            // Runs OpenPort first so that the response and pipeValues already hold the request
            // settings. The value named _json is the terminal address, not a JSON body, and every
            // PostRequest below receives it as requestUrl.
            Boolean _isOpened = OpenPort(request, response, pipeValues);
            _json = Start_Transaction(request);

            if (_isOpened)
            {
                // A TransactionType that matches no case sends nothing. In that case _success
                // stays 0 and the initial message is kept.
                switch (request.TransactionType)
                {
                    //1 Sale = Purchase
                    //2 Refund = Refund
                    //24 VoidSale = PurchaseCorrection
                    case (int)TransactionType.Sale:
                    case (int)TransactionType.Refund:
                    case (int)TransactionType.VoidSale:
                        {
                            // Only one builder runs, chosen by type. The purchase and refund
                            // builders create a fresh orderId, while the correction builder reuses
                            // the pair stored in request.NoTransaction.
                            if (request.TransactionType == (int)TransactionType.Sale) { _transaction = PostRequest(_json, Build_Purchase_Query(request), request, _timeOut); }
                            else if (request.TransactionType == (int)TransactionType.Refund) { _transaction = PostRequest(_json, Build_Refund_Query(request), request, _timeOut); }
                            else if (request.TransactionType == (int)TransactionType.VoidSale) { _transaction = PostRequest(_json, Build_PurchaseCorrection_Query(request), request, _timeOut); }
                            // PostRequest returns null when an exception occurred during posting
                            // or polling. That outcome is reported here as a communication error
                            // instead of a card result.
                            if (_transaction != null)
                            {
                                if (_transaction.Receipt != null)
                                {
                                    if (_transaction.Receipt.Amount != null)
                                    {
                                        // Reply amounts are dollar strings parsed with the
                                        // invariant culture and scaled to cents. For example,
                                        // "12.34" becomes 1234. A missing field leaves its value
                                        // at 0.
                                        _amount = Convert.ToInt32(Convert.ToDecimal(_transaction.Receipt.Amount, CultureInfo.InvariantCulture) * 100);
                                    }
                                    if (_transaction.Receipt.TipAmount != null)
                                    {
                                        _tip = Convert.ToInt32(Convert.ToDecimal(_transaction.Receipt.TipAmount, CultureInfo.InvariantCulture) * 100);
                                    }
                                    if (_transaction.Receipt.EmvCashBackAmount != null)
                                    {
                                        _cashBack = Convert.ToInt32(Convert.ToDecimal(_transaction.Receipt.EmvCashBackAmount, CultureInfo.InvariantCulture) * 100);
                                    }
                                    if (_transaction.Receipt.SurchargeAmount != null)
                                    {
                                        _surcharge = Convert.ToInt32(Convert.ToDecimal(_transaction.Receipt.SurchargeAmount, CultureInfo.InvariantCulture) * 100);
                                    }
                                    if (_transaction.Receipt.ReceiptId != null && _transaction.Receipt.TransId != null)
                                    {
                                        // NoTransaction is set only when both ids are present, as
                                        // ReceiptId@TransId. Build_PurchaseCorrection_Query later
                                        // splits it at the first "@" to recover orderId and
                                        // txnNumber.
                                        _no_transaction = _transaction.Receipt.ReceiptId + "@" + _transaction.Receipt.TransId;
                                    }
                                    if (_transaction.Receipt.Pan != null)
                                    {
                                        // Keeps the last four characters of the PAN for
                                        // response.Last4.
                                        _pan = _transaction.Receipt.Pan.Substring(_transaction.Receipt.Pan.Length - 4);
                                    }

                                    // The reply amount includes the extras, so the extras are
                                    // subtracted to get the base. Example: amount 25.00, tip 3.00,
                                    // no cashback or surcharge gives _amount 2500, _extras 300,
                                    // base 2200 and _total 2500 again.
                                    _extras = _cashBack + _tip + _surcharge;
                                    // _luhn becomes 1 only when the tip alone is larger than
                                    // cashback plus surcharge. For example, tip 300 with cashback
                                    // 0 sets it, and tip 0 with surcharge 0 does not. It is
                                    // reported through response.Tip.
                                    if (_tip > _cashBack + _surcharge) { _luhn = 1; }
                                    _amount -= _extras;
                                    _total = _amount + _extras;

                                    // The comparison is an exact string match, so anything other
                                    // than "true" is treated as not completed and falls to the
                                    // error-code message.
                                    if (_transaction.Receipt.Completed == "true")
                                    {
                                        if (_transaction.Receipt.Error == "false")
                                        {
                                            // A completed reply without an error is approved only
                                            // when ResponseCode is below 50. For example, 27
                                            // succeeds and 51 is reported as declined.
                                            if (Convert.ToInt32(_transaction.Receipt.ResponseCode) < 50)
                                            {
                                                _success = 1;
                                            }
                                            else
                                            {
                                                _success = 0;
                                                // 9999 is not a code sent by the terminal.
                                                // GetMessageFromTransactionStatus maps it to the
                                                // declined text in either language.
                                                _message = GetMessageFromTransactionStatus(request.Language, "9999");
                                            }
                                        }
                                        else
                                        {
                                            _success = 0;
                                            _message = GetMessageFromTransactionStatus(request.Language, _transaction.Receipt.ErrorCode);
                                        }

                                        if (_transaction.Receipt.CardName != null)
                                        {
                                            // The card brand is looked up for every completed
                                            // reply, approved or not, and stays 0 when CardName is
                                            // absent.
                                            _cardBrand = GetTypeFromCustomerCard(_transaction.Receipt.CardName);
                                        }

                                        // The receipts are fetched for every completed reply,
                                        // including declines. Passing true requests the cardholder
                                        // copy ("C"), and false below requests the merchant copy
                                        // ("M").
                                        _transactionTransId = PostRequest(_json, Build_GetReceipt_Query(request, true), request, _timeOut);

                                        if (_transactionTransId != null && _transactionTransId.Receipt != null)
                                        {
                                            // Accents are replaced before ConvertReceipt splits
                                            // and formats the text into lines.
                                            _receiptTrsId = _transactionTransId.Receipt.Receipt;
                                            _receiptTrsId = RemplaceAccents(_receiptTrsId);
                                        }

                                        _transactionMerId = PostRequest(_json, Build_GetReceipt_Query(request, false), request, _timeOut);

                                        if (_transactionMerId != null && _transactionMerId.Receipt != null)
                                        {
                                            _receiptMerId = _transactionMerId.Receipt.Receipt;
                                            _receiptMerId = RemplaceAccents(_receiptMerId);
                                        }

                                        // An empty receipt string skips conversion and leaves
                                        // CustomerReceipt empty. The merchant copy below follows
                                        // the same steps independently.
                                        if (_receiptTrsId != "")
                                        {
                                            Int32 _nbLines = 0;
                                            _receiptTrsId = ConvertReceipt(_receiptTrsId, out _nbLines, request.LogPath);
                                            // Drops the last character of the converted line list
                                            // before wrapping it as { "LineCount": n, "Lines": [
                                            // ... ] }. A result of one character or none is left
                                            // unwrapped.
                                            if (_receiptTrsId.Length > 1)
                                            {
                                                _receiptTrsId = _receiptTrsId.Substring(0, _receiptTrsId.Length - 1);
                                                _receiptTrsId = "{ \"LineCount\": " + _nbLines.ToString() + ", \"Lines\": [" + _receiptTrsId + "] }";
                                            }
                                        }
                                        if (_receiptMerId != "")
                                        {
                                            Int32 _nbLines = 0;
                                            _receiptMerId = ConvertReceipt(_receiptMerId, out _nbLines, request.LogPath);
                                            if (_receiptMerId.Length > 1)
                                            {
                                                _receiptMerId = _receiptMerId.Substring(0, _receiptMerId.Length - 1);
                                                _receiptMerId = "{ \"LineCount\": " + _nbLines.ToString() + ", \"Lines\": [" + _receiptMerId + "] }";
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The reply was not completed, so no receipts are fetched,
                                        // and the amounts parsed above are still reported.
                                        _success = 0;
                                        _message = GetMessageFromTransactionStatus(request.Language, _transaction.Receipt.ErrorCode);
                                    }
                                }
                                else
                                {
                                    _success = 0;
                                    // With no Receipt object the status is null. Convert.ToInt32
                                    // turns a null string into 0, so the default "not completed"
                                    // text is used.
                                    _message = GetMessageFromTransactionStatus(request.Language, null);
                                }
                            }
                            else
                            {
                                _success = 0;
                                // Unlike the branch for a failed OpenPort, this message follows
                                // the request language.
                                if (request.Language == (int)Language.English) { _message = "COMMUNICATION ERROR"; }
                                else if (request.Language == (int)Language.French) { _message = "ERREUR DE COMMUNICATION"; }
                            }
                            break;
                        }
                    //13 BatchClose = BatchClose
                    //18 Init = Initialization
                    //19 Diag = State
                    case (int)TransactionType.BatchClose:
                    case (int)TransactionType.Init:
                    case (int)TransactionType.Diag:
                    case (int)TransactionType.Pair:
                    case (int)TransactionType.Unpair:
                        {
                            // Batch close, diagnostics, initialization, pairing and unpairing each
                            // send a request with no amount. Diag sends the getBinRanges query.
                            if (request.TransactionType == (int)TransactionType.BatchClose) { _transaction = PostRequest(_json, Build_BatchClose_Query(request), request, _timeOut); }
                            else if (request.TransactionType == (int)TransactionType.Diag) { _transaction = PostRequest(_json, Build_State_Query(request), request, _timeOut); }
                            else if (request.TransactionType == (int)TransactionType.Init) { _transaction = PostRequest(_json, Build_Initialization_Query(request), request, _timeOut); }
                            else if (request.TransactionType == (int)TransactionType.Pair) { _transaction = PostRequest(_json, Build_Pair_Query(request), request, _timeOut); }
                            else if (request.TransactionType == (int)TransactionType.Unpair) { _transaction = PostRequest(_json, Build_Unpair_Query(request), request, _timeOut); }
                            if (_transaction != null)
                            {
                                if (_transaction.Receipt != null)
                                {
                                    // For these types a completed reply counts as success, and
                                    // neither Error nor ResponseCode is checked.
                                    if (_transaction.Receipt.Completed == "true")
                                    {
                                        _success = 1;
                                        if (request.TransactionType == (int)TransactionType.BatchClose)
                                        {
                                            // The batch report is built from this reply. It lands
                                            // in MerchantReceipt and also in ReportDetail.
                                            MakeCloseBatch(_transaction, request.Language, out _receiptMerId);
                                        }
                                        else if (request.TransactionType == (int)TransactionType.Init)
                                        {
                                            // After a successful initialization the tip settings
                                            // are pushed with setTip. Its reply does not change
                                            // _success or the message.
                                            _transactionMerId = PostRequest(_json, Build_SetTip_Query(request), request, _timeOut);
                                        }
                                    }
                                    else
                                    {
                                        _success = 0;
                                        _message = GetMessageFromTransactionStatus(request.Language, _transaction.Receipt.ErrorCode);
                                    }
                                }
                                else
                                {
                                    _success = 0;
                                    _message = GetMessageFromTransactionStatus(request.Language, null);
                                }
                            }
                            else
                            {
                                _success = 0;
                                if (request.Language == (int)Language.English) { _message = "COMMUNICATION ERROR"; }
                                else if (request.Language == (int)Language.French) { _message = "ERREUR DE COMMUNICATION"; }
                            }
                            break;
                        }
                }
            }
            else
            {
                _success = 0;
                _message = "COMMUNICATION ERROR";
            }

            // Every exit path reaches this block, so the response always receives the amounts,
            // receipts and flags, even when they are still 0 or empty after a failure.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = _no_transaction;
            response.DeviceModel = request.DeviceModel;
            response.PrintReceipt = 1;
            response.Result = _success;
            response.Message = _message;
            response.Amount = _amount;
            // Amount2 carries the sum of cashback, tip and surcharge in cents, while Amount
            // carries the base without them.
            response.Amount2 = _extras;
            // Tip receives the 0 or 1 flag computed above, not a tip amount.
            response.Tip = _luhn;
            response.Total = _total;
            response.CustomerReceipt = _receiptTrsId;
            response.MerchantReceipt = _receiptMerId;
            response.CustomerShortReceipt = _receiptCusShort;
            response.ReportDetail = _receiptMerId;
            response.CardBrand = _cardBrand;
            response.PrintHeader = 1;
            response.Last4 = _pan;
            // The return value does not reflect approval. response.Result does.
            return true;
        }

        /// <summary>
        /// Builds the terminal endpoint from the "/Terminal/" path and CfgAddressA. All queries in
        /// one SendTransaction call go to this same address.
        /// </summary>
        private string Start_Transaction(IVelbeTecRequest request)
        {
            return ZenmeTec.MonerisCloudCAN.Utils.Http.Client.CreateRequest("/Terminal/", request.CfgAddressA);
        }

        /// <summary>
        /// Newtonsoft.Json deserialization that skips null values and unknown members. Null or
        /// empty input, and any parse exception, yield a default-constructed T instead of throwing.
        /// An exception is logged first.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore
            };

            if (String.IsNullOrEmpty(json_data))
                return new T();

            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, settings);
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, logPath);
                return new T();
            }
        }


        /// <summary>
        /// Every query builder starts with the same header: storeId from Username, apiToken from
        /// Password and terminalId from NoDevice. The values are concatenated into the text as is.
        /// Pairing adds request.Token as pairingToken.
        /// </summary>
        public static string Build_Pair_Query(IVelbeTecRequest request)
        {
            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"pair\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                        " \"pairingToken\": \"" + request.Token + "\" \n" +
                    "} \n" +
                    "} \n";
        }

        /// <summary>
        /// Header only, with txnType "unpair" and no request object.
        /// </summary>
        public static string Build_Unpair_Query(IVelbeTecRequest request)
        {
            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"unpair\" \n" +
                    "} \n";
        }

        /// <summary>
        /// Header only, with txnType "initialization". When the reply completes, SendTransaction
        /// follows it with Build_SetTip_Query.
        /// </summary>
        public static string Build_Initialization_Query(IVelbeTecRequest request)
        {
            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"initialization\" \n" +
                    "} \n";
        }

        /// <summary>
        /// When AskForTip is 1, the preset percentages are 10, 15 and 18. Any other value sends 0
        /// for all three. The three enable flags carry AskForTip's own value as a string, so 1
        /// sends "1" and 0 sends "0".
        /// </summary>
        public static string Build_SetTip_Query(IVelbeTecRequest request)
        {
            Int32 _predefPercent1 = 0;
            Int32 _predefPercent2 = 0;
            Int32 _predefPercent3 = 0;

            if (request.AskForTip == 1)
            {
                _predefPercent1 = 10;
                _predefPercent2 = 15;
                _predefPercent3 = 18;
            }

            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"setTip\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                        " \"enableTip\": \"" + request.AskForTip.ToString() + "\", \n" +
                        "\"displayPercentageSelection\": \"" + request.AskForTip.ToString() + "\", \n" +
                        "\"displayAmountSelection\": \"" + request.AskForTip.ToString() + "\", \n" +
                        "\"predefinedPercentage1\": \"" + _predefPercent1.ToString() + "\", \n" +
                        "\"predefinedPercentage2\": \"" + _predefPercent2.ToString() + "\", \n" +
                        "\"predefinedPercentage3\": \"" + _predefPercent3.ToString() + "\" \n" +
                    "} \n" +
                    "} \n";
        }

        /// <summary>
        /// Sends AskForCashback as the enable flag, with fixed limits of "999" for each card
        /// network.
        /// </summary>
        public static string Build_SetCashback_Query(IVelbeTecRequest request)
        {
            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"cashback\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                        " \"enableCashback\": \"" + request.AskForCashback.ToString() + "\", \n" +
                        "\"interacCashbackLimit\": \"999\", \n" +
                        "\"visaCashbackLimit\": \"999\", \n" +
                        "\"mastercardCashbackLimit\": \"999\" \n" +
                    "} \n" +
                    "} \n";
        }

        /// <summary>
        /// Header only, with txnType "batchClose". MakeCloseBatch reads the reply's totals.
        /// </summary>
        public static string Build_BatchClose_Query(IVelbeTecRequest request)
        {
            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"batchClose\" \n" +
                    "} \n";
        }

        /// <summary>
        /// Selects the receipt copy: "C" for the cardholder and "M" for the merchant.
        /// </summary>
        public static string Build_GetReceipt_Query(IVelbeTecRequest request, Boolean cardholderCopy)
        {
            String _cardholder = "";

            if (cardholderCopy) { _cardholder = "C"; }
            else { _cardholder = "M"; }

            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"getReceipt\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                        " \"receiptType\": \"" + _cardholder + "\" \n" +
                    "} \n" +
                    "} \n";
        }

        /// <summary>
        /// request.Amount is in cents and is sent as dollars with two decimals. For example, 1234
        /// becomes "12.34".
        /// </summary>
        public static string Build_Purchase_Query(IVelbeTecRequest request)
        {
            Decimal _amount = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture) / 100;

            // orderId is NoCheck followed by whole seconds counted from the 1970 reference, for
            // example 42-<seconds>. It therefore differs between calls made in different seconds
            // for the same check.
            DateTime _dtUTC = new DateTime(1970, 1, 1, 0, 0, 0).ToUniversalTime();
            TimeSpan _ts = DateTime.Now - _dtUTC;
            Int64 _lOrderTime = (Int64)_ts.TotalSeconds;

            String _query = "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"purchase\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                      " \"orderId\": \"" + request.NoCheck.ToString() + "-" + _lOrderTime.ToString() + "\", \n";

            // Manual entry adds entryMethod "M". That line ends with a comma, and amount stays
            // last with no comma, which keeps the JSON object well formed either way.
            if (request.ManualEntry != 0)
                _query += "\"entryMethod\": \"M\", \n";

            _query += "\"amount\": \"" + _amount.ToString("0.00", CultureInfo.InvariantCulture) + "\" \n" +
                    "} \n" +
                    "} \n";

            return _query;
        }

        /// <summary>
        /// Corrects an earlier purchase identified by the ReceiptId@TransId value stored in
        /// NoTransaction by SendTransaction. The amount is converted from cents exactly as in the
        /// purchase query.
        /// </summary>
        public static string Build_PurchaseCorrection_Query(IVelbeTecRequest request)
        {
            Decimal _amount = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture) / 100;
            String _order_id = "";
            String _txn_number = "";

            // Splits at the first "@". For example, "R1@T2" gives orderId "R1" and txnNumber "T2".
            // Without an "@", both are sent as empty strings.
            int _pos = request.NoTransaction.IndexOf("@");
            if (_pos != -1)
            {
                _order_id = request.NoTransaction.Substring(0, _pos);
                _txn_number = request.NoTransaction.Substring(_pos + 1);
            }

            String _query = "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"purchaseCorrection\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                      " \"orderId\": \"" + _order_id + "\", \n" +
                      "\"txnNumber\": \"" + _txn_number + "\", \n";

            if (request.ManualEntry != 0)
                _query += "\"entryMethod\": \"M\", \n";

            _query += "\"amount\": \"" + _amount.ToString("0.00", CultureInfo.InvariantCulture) + "\" \n" +
                    "} \n" +
                    "} \n";

            return _query;
        }

        /// <summary>
        /// Same shape and orderId scheme as the purchase query, with txnType "refund".
        /// </summary>
        public static string Build_Refund_Query(IVelbeTecRequest request)
        {
            Decimal _amount = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture) / 100;

            DateTime _dtUTC = new DateTime(1970, 1, 1, 0, 0, 0).ToUniversalTime();
            TimeSpan _ts = DateTime.Now - _dtUTC;
            Int64 _lOrderTime = (Int64)_ts.TotalSeconds;

            String _query = "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"refund\", \n" +
                    "\"request\": \n" +
                    "{ \n" +
                        " \"orderId\": \"" + request.NoCheck.ToString() + "-" + _lOrderTime.ToString() + "\", \n";

            if (request.ManualEntry != 0)
                _query += "\"entryMethod\": \"M\", \n";

            _query += "\"amount\": \"" + _amount.ToString("0.00", CultureInfo.InvariantCulture) + "\" \n" +
                    "} \n" +
                    "} \n";

            return _query;
        }

        /// <summary>
        /// Used for the diagnostic type and asks the terminal for "getBinRanges".
        /// </summary>
        public static string Build_State_Query(IVelbeTecRequest request)
        {
            return "{ \n" +
                    "\"storeId\": \"" + request.Username + "\", \n" +
                    "\"apiToken\": \"" + request.Password + "\", \n" +
                    "\"terminalId\": \"" + request.NoDevice + "\", \n" +
                    "\"txnType\": \"getBinRanges\" \n" +
                    "} \n";
        }

        /// <summary>
        /// Maps the request language to "EN" or "FR", and returns an empty string for any other
        /// value.
        /// </summary>
        private static string GetLanguage(IVelbeTecRequest request)
        {
            String _language = "";

            if (request.Language == (int)Language.English) { _language = "EN"; }
            else if (request.Language == (int)Language.French) { _language = "FR"; }

            return _language;
        }

        /// <summary>
        /// Sends one query and returns the final parsed reply, or null when any step throws.
        /// </summary>
        public static MonerisCloudCAN.Utils.Json.Response PostRequest(string requestUrl, string query, IVelbeTecRequest request, int timeout)
        {
            string _jsonResponse = "";
            MonerisCloudCAN.Utils.Json.Response _resultPolled = null;
            MonerisCloudCAN.Utils.Json.Response _result = null;

            try
            {
                // Only the logged copy masks credentials, replacing each character of Username and
                // Password with 'x'. The unmasked query is what gets sent. An empty Username or
                // Password makes String.Replace throw, which ends in the catch with a null result.
                String _q = query;
                _q = _q.Replace(request.Username, new string('x', request.Username.Length));
                _q = _q.Replace(request.Password, new string('x', request.Password.Length));
                LogToFile("Moneris <- " + _q, request.LogPath);
                _jsonResponse = ZenmeTec.MonerisCloudCAN.Utils.Http.Client.HttpPost(requestUrl, query, timeout);
                LogToFile("Moneris -> " + _jsonResponse, request.LogPath);
                // An empty HTTP body yields an empty Response object instead of null, because of
                // _download_serialized_json_data.
                _result = _download_serialized_json_data<MonerisCloudCAN.Utils.Json.Response>(_jsonResponse, request.LogPath);

                if (_result != null)
                {
                    // When the first reply contains a ReceiptUrl, the real result comes from
                    // polling that URL with the same timeout. Otherwise the first reply is the
                    // result.
                    if (_result.Receipt.ReceiptUrl != null)
                    {
                        _jsonResponse = ZenmeTec.MonerisCloudCAN.Utils.Http.Client.HttpPolling(_result.Receipt.ReceiptUrl, timeout);
                        LogToFile("Moneris -> " + _jsonResponse, request.LogPath);
                        _resultPolled = _download_serialized_json_data<MonerisCloudCAN.Utils.Json.Response>(_jsonResponse, request.LogPath);
                    }
                    else
                    {
                        _resultPolled = _result;
                    }
                }

                return _resultPolled;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method returns whatever had been polled so far,
                // which is null unless the failure came after the last assignment.
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
                return _resultPolled;
            }
        }

        /// <summary>
        /// Splits the receipt on CRLF and passes each line through TextWithSpaceAtTheEnd with width
        /// 42 before AddLineToTicket appends it and counts it. An exception stops the loop, and the
        /// lines gathered up to that point are still returned, with their count in nbLines.
        /// </summary>
        private String ConvertReceipt(String receipt, out Int32 nbLines, string logPath)
        {
            String _receiptData = "";
            String _oneLine = "";
            Int32 _nbLines = 0;
            Int32 _currentFont = 0;

            _currentFont = 0;

            try
            {
                foreach (string receiptLine in receipt.Split(new string[] { "\r\n" }, StringSplitOptions.None))
                {
                    _oneLine = Convert.ToString(receiptLine);
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 42, true);
                    AddLineToTicket(ref _receiptData, ref _nbLines, ref _currentFont, ref _oneLine);
                }
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, logPath);
            }

            nbLines = _nbLines;
            return _receiptData;
        }

        private void MakeReceipt(MonerisCloudCAN.Utils.Json.Response transaction, IVelbeTecRequest request, String cardName, out String receiptCustomer, out String receiptMerchant)
        {
            receiptCustomer = "";
            receiptMerchant = "";
        }

        /// <summary>
        /// Renders the batch-close reply as a JSON line list: a header, counts and dollar totals
        /// for purchases, refunds and corrections, a net total and closing lines. On any exception
        /// the log gets the full exception and the output is empty.
        /// </summary>
        private void MakeCloseBatch(MonerisCloudCAN.Utils.Json.Response transaction, Int32 languageMerch, out String receiptMerchant)
        {
            Int32 _currentFont = 0;
            String _oneLine = "";
            String _receipt = "";
            Int32 _nbLines = 0;
            Boolean _receiptAvailable = false;
            String _transTime = "";
            String _value = "";
            Int32 _lenDollar = 0;
            String _qtyText = "";
            Int32 _lenQty = 0;
            Int32 _totalQty = 0;
            Decimal _totalDollar = 0.00M;

            try
            {
                //Informations
                if (transaction.Receipt.TerminalId != null)
                {
                    //Batch terminal
                    _currentFont = 0;
                    // Header lines appear only when the reply has a TerminalId. Each added content
                    // line sets _receiptAvailable.
                    if (languageMerch == (int)Language.English) { _oneLine = "CURRENT BATCH TOTAL"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "TOTAL LOT COURANT"; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 40, true);
                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;

                    //Lignes Blanches
                    BlankLine(ref _receipt, ref _nbLines, 0);

                    //Heures
                    if (transaction.Receipt.TransTime != null)
                    {
                        // A missing TransTime leaves the time empty, so the date line still prints
                        // with a trailing space.
                        _transTime = transaction.Receipt.TransTime;
                    }

                    //Date
                    if (transaction.Receipt.TransDate != null)
                    {
                        _currentFont = 0;
                        if (languageMerch == (int)Language.English) { _oneLine = transaction.Receipt.TransDate + " " + _transTime; _oneLine = "DATE/TIME: " + _oneLine; }
                        else if (languageMerch == (int)Language.French) { _oneLine = transaction.Receipt.TransDate + " " + _transTime; _oneLine = "DATE/HEURE: " + _oneLine; }
                        _oneLine = TextWithSpaceAtTheEnd(_oneLine, 40);
                        _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                        _nbLines = _nbLines + 1;
                        _receiptAvailable = true;
                    }

                    //Terminal
                    if (languageMerch == (int)Language.English) { _oneLine = "TERMINAL: " + transaction.Receipt.TerminalId; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "TERMINAL: " + transaction.Receipt.TerminalId; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 40);
                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;
                }

                //Numéro de lot
                if (transaction.Receipt.BatchNumber != null)
                {
                    //Batch number input
                    _currentFont = 0;
                    // Batch-number lines, the totals block and the closing lines all depend on
                    // BatchNumber being present.
                    if (languageMerch == (int)Language.English) { _oneLine = "BATCH #: " + transaction.Receipt.BatchNumber; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "NO LOT: " + transaction.Receipt.BatchNumber; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 40);
                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;
                }

                //Ligne Blanche
                BlankLine(ref _receipt, ref _nbLines, 0);

                if (transaction.Receipt.BatchNumber != null)
                {
                    Decimal _amount = 0.00M;
                    Int32 _count = 0;

                    _value = "";
                    _lenDollar = 0;
                    _qtyText = "";
                    _lenQty = 0;
                    _currentFont = 0;

                    //Total achats
                    if (transaction.Receipt.DevicePurchaseTotal != null)
                    {
                        // Purchase totals add to the running net, while refunds and corrections
                        // below subtract from it. Counts from all three add to one quantity.
                        _amount = Convert.ToDecimal(transaction.Receipt.DevicePurchaseTotal, CultureInfo.InvariantCulture);
                        // Unlike the other amounts in this file, these use the current culture, so
                        // the decimal separator follows the machine's settings.
                        _value = "$" + _amount.ToString("0.00");
                        _lenDollar = _value.Length;
                        _totalDollar = _totalDollar + _amount;
                    }
                    if (transaction.Receipt.DevicePurchaseCount != null)
                    {
                        _count = Convert.ToInt32(transaction.Receipt.DevicePurchaseCount, CultureInfo.InvariantCulture);
                        _qtyText = transaction.Receipt.DevicePurchaseCount;
                        _lenQty = _qtyText.Length;
                        _totalQty = _totalQty + _count;
                    }

                    //ACHATS 00000 $0000.00
                    if (languageMerch == (int)Language.English) { _oneLine = "PURCHASES"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "ACHATS"; }
                    // The label is padded to 20 minus the count's length before the count is
                    // appended, then to 38 minus the amount's length before the amount. Example:
                    // PURCHASES, count "3", value "$45.50" gives widths 19 and 32.
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 20 - _lenQty);
                    _oneLine = _oneLine + _qtyText;
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 38 - _lenDollar);
                    _oneLine = _oneLine + _value;

                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;

                    //Réinit compteurs
                    _value = "";
                    _lenDollar = 0;
                    _qtyText = "";
                    _lenQty = 0;
                    _currentFont = 0;

                    //Total REMBOURSEMENTS
                    if (transaction.Receipt.DeviceRefundTotal != null)
                    {
                        _amount = Convert.ToDecimal(transaction.Receipt.DeviceRefundTotal, CultureInfo.InvariantCulture);

                        // A nonzero refund is shown with "-$" because it reduces the net. A zero
                        // refund is shown as "$0.00".
                        if (_amount != 0.00M) { _value = "-$" + _amount.ToString("0.00"); }
                        else { _value = "$" + _amount.ToString("0.00"); }
                        _lenDollar = _value.Length;
                        _totalDollar = _totalDollar - _amount;
                    }
                    if (transaction.Receipt.DeviceRefundCount != null)
                    {
                        _count = Convert.ToInt32(transaction.Receipt.DeviceRefundCount, CultureInfo.InvariantCulture);
                        _qtyText = transaction.Receipt.DeviceRefundCount;
                        _lenQty = _qtyText.Length;
                        _totalQty = _totalQty + _count;
                    }

                    //REMBOURSEMENTS 00000 $0000.00
                    if (languageMerch == (int)Language.English) { _oneLine = "REFUNDS"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "REMISES"; }
                    // The refunds row uses the same column layout as purchases. Counters were
                    // reset above, so a missing field prints as blank instead of reusing the
                    // purchase values.
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 20 - _lenQty);
                    _oneLine = _oneLine + _qtyText;
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 38 - _lenDollar);
                    _oneLine = _oneLine + _value;

                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;

                    //Réinit compteurs
                    _value = "";
                    _lenDollar = 0;
                    _qtyText = "";
                    _lenQty = 0;
                    _currentFont = 0;

                    //Total CORRECTIONS
                    if (transaction.Receipt.DevicePaymentCorrectionTotal != null)
                    {
                        _amount = Convert.ToDecimal(transaction.Receipt.DevicePaymentCorrectionTotal, CultureInfo.InvariantCulture);

                        // Corrections are displayed and subtracted the same way as refunds.
                        if (_amount != 0.00M) { _value = "-$" + _amount.ToString("0.00"); }
                        else { _value = "$" + _amount.ToString("0.00"); }
                        _lenDollar = _value.Length;
                        _totalDollar = _totalDollar - _amount;
                    }
                    if (transaction.Receipt.DevicePaymentCorrectionCount != null)
                    {
                        _count = Convert.ToInt32(transaction.Receipt.DevicePaymentCorrectionCount, CultureInfo.InvariantCulture);
                        _qtyText = transaction.Receipt.DevicePaymentCorrectionCount;
                        _lenQty = _qtyText.Length;
                        _totalQty = _totalQty + _count;
                    }

                    //CORRECTIONS 00000 $0000.00
                    if (languageMerch == (int)Language.English) { _oneLine = "CORRECTIONS"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "CORRECTIONS"; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 20 - _lenQty);
                    _oneLine = _oneLine + _qtyText;
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 38 - _lenDollar);
                    _oneLine = _oneLine + _value;

                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;

                    //Réinit compteurs
                    _value = "";
                    _lenDollar = 0;
                    _qtyText = "";
                    _lenQty = 0;
                    _currentFont = 0;

                    //Total NET
                    if (_totalDollar <= 0.00M)
                    {
                        // A net of zero or less is shown as "-$" followed by the absolute value.
                        // For example, purchases 10.00 with refunds 25.00 gives -15.00, printed as
                        // "-$15.00".
                        _totalDollar = _totalDollar * -1.00M;
                        _value = "-$" + _totalDollar.ToString("0.00");
                    }
                    else
                    {
                        _value = "$" + _totalDollar.ToString("0.00");
                    }
                    _lenDollar = _value.Length;
                    // The total count is zero-padded to four digits, so 7 becomes "0007", while
                    // the individual rows print the reply's count text unchanged.
                    _qtyText = _totalQty.ToString("0000");
                    _lenQty = _qtyText.Length;

                    //TOTAL NET 00000 $0000.00
                    if (languageMerch == (int)Language.English) { _oneLine = "NET TOTAL"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "TOTAL NET"; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 20 - _lenQty);
                    _oneLine = _oneLine + _qtyText;
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 38 - _lenDollar);
                    _oneLine = _oneLine + _value;

                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;
                }

                //Ligne Blanche
                BlankLine(ref _receipt, ref _nbLines, 0);

                if (transaction.Receipt.BatchNumber != null)
                {
                    //Fermeture lot
                    _currentFont = 0;
                    // Closing lines for the batch number and end of report.
                    if (languageMerch == (int)Language.English) { _oneLine = "BATCH # " + transaction.Receipt.BatchNumber + " CLOSED"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "NO LOT " + transaction.Receipt.BatchNumber + " FERME"; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 40, true);
                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;
                    if (languageMerch == (int)Language.English) { _oneLine = "END OF REPORT"; }
                    else if (languageMerch == (int)Language.French) { _oneLine = "FIN DU RAPPORT"; }
                    _oneLine = TextWithSpaceAtTheEnd(_oneLine, 40, true);
                    _receipt = _receipt + "{ \"Font\": " + _currentFont.ToString() + ", \"Text\": \"" + _oneLine + "\" },";
                    _nbLines = _nbLines + 1;
                    _receiptAvailable = true;
                }

                if (_receiptAvailable)
                {
                    // Each line was appended with a trailing comma, which is removed before
                    // wrapping as { "LineCount": n, "Lines": [ ... ] }, the same envelope
                    // SendTransaction uses for receipts.
                    _receipt = _receipt.Substring(0, _receipt.Length - 1);
                    _receipt = "{ \"LineCount\": " + _nbLines.ToString() + ", \"Lines\": [" + _receipt + "] }";
                }
                else { _receipt = ""; }
            }

            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                _receipt = "";
            }

            receiptMerchant = _receipt;
        }

        /// <summary>
        /// Exact, case-sensitive match on the reply's CardName. Any other text, including a
        /// lower-case name, maps to Unknown.
        /// </summary>
        private Int32 GetTypeFromCustomerCard(String customerCard)
        {
            Int32 _type = 0;

            try
            {
                switch (customerCard)
                {
                    // Both INTERAC and FLASH map to the Interac type.
                    case "INTERAC":
                    case "FLASH":
                        _type = (int)CustomerCardType.Interac;
                        break;
                    case "VISA":
                        _type = (int)CustomerCardType.Visa;
                        break;
                    case "MASTERCARD":
                        _type = (int)CustomerCardType.MasterCard;
                        break;
                    case "AMEX":
                        _type = (int)CustomerCardType.AmericanExpress;
                        break;
                    case "DISCOVER":
                        _type = (int)CustomerCardType.Discover;
                        break;
                    default:
                        _type = (int)CustomerCardType.Unknown;
                        break;
                }

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur avec " + customerCard + ": " + ex.ToString(), activeLogPath);
                _type = (int)CustomerCardType.Unknown;
            }

            return _type;
        }

        /// <summary>
        /// Turns a terminal error code string into a message in the request language. A language
        /// outside the two handled values returns an empty string.
        /// </summary>
        private string GetMessageFromTransactionStatus(int language, string transactionStatus)
        {
            String _message = "";
            // A null status converts to 0 and falls to the default message, as does any code that
            // is not listed.
            int _transactionStatus = Convert.ToInt32(transactionStatus);

            try
            {
                if (language == (int)Language.English)
                {
                    switch (_transactionStatus)
                    {
                        case 101:
                            _message = "INVALID AMOUNT PARAMETER";
                            break;
                        case 103:
                            _message = "INVALID ENTRY METHOD";
                            break;
                        case 132:
                            _message = "BIN TABLE FULL";
                            break;
                        case 139:
                            _message = "BIN RANGE CANNOT BE FOUND";
                            break;
                        case 150:
                            _message = "TRANSACTION NOT ALLOWED";
                            break;
                        case 151:
                            _message = "CARD TYPE NOT SUPPORTED";
                            break;
                        // Code 613 shares its text with 151 in both languages.
                        case 613:
                            _message = "CARD TYPE NOT SUPPORTED";
                            break;
                        case 152:
                            _message = "REFUND LIMIT EXCEEDED";
                            break;
                        case 160:
                            _message = "REINITIALIZATION REQUIRED";
                            break;
                        case 188:
                            _message = "BIN RANGE ALREADY ADDED";
                            break;
                        case 190:
                            _message = "ECR REQUEST WITH SERVICE CODE 2xx OR 6xx";
                            break;
                        case 307:
                            _message = "INVALID HEADER HOST RESPONSE";
                            break;
                        case 400:
                            _message = "THE PINPAD HAS TIMED OUT";
                            break;
                        case 401:
                            _message = "THE CANCEL KEY WAS PRESSED";
                            break;
                        case 450:
                            _message = "ONE OR MORE MASTER KEYS HAVE BEEN CORRUPTED";
                            break;
                        case 607:
                            _message = "EMV CARD REMOVED PRIOR TO COMPLETION OF THE TRANSACTION";
                            break;
                        case 900:
                            _message = "GLOBAL ERROR";
                            break;
                        case 901:
                            _message = "INVALID MESSAGE STRUCTURE";
                            break;
                        case 902:
                            _message = "INVALID REQUEST VALUE";
                            break;
                        case 903:
                            _message = "UNABLE TO LOCATE PINPAD";
                            break;
                        case 904:
                            _message = "PINPAD IS CURRENTLY PERFORMING ANOTHER TRANSACTION";
                            break;
                        case 905:
                            _message = "INVALID POSTBACK URL";
                            break;
                        case 906:
                            _message = "PINPAD CONNECTION HAS TIMED OUT";
                            break;
                        case 907:
                            _message = "PINPAD WAS DISCONNECTED DURING A TRANSACTION";
                            break;
                        case 908:
                            _message = "PINPAD IS UNABLE TO CONNECT TO THE CLOUD SERVICE";
                            break;
                        // 9999 is the code that SendTransaction passes for a completed reply whose
                        // ResponseCode is 50 or higher.
                        case 9999:
                            _message = "TRANSACTION DECLINED";
                            break;
                        default:
                            _message = "TRANSACTION NOT COMPLETED";
                            break;
                    }
                }
                else if (language == (int)Language.French)
                {
                    switch (_transactionStatus)
                    {
                        case 101:
                            _message = "MONTANT INVALIDE DANS LA TRANSACTION DE REQUETE";
                            break;
                        case 103:
                            _message = "METHODE DE SAISIE INVALIDE";
                            break;
                        case 132:
                            _message = "LA TABLE DE BIN EST COMPLETE";
                            break;
                        case 139:
                            _message = "LA BIN NE PEUT ETRE TROUVE";
                            break;
                        case 150:
                            _message = "TRANSACTION NON PERMISE";
                            break;
                        case 151:
                            _message = "TYPE DE CARTE NON SUPPORTE";
                            break;
                        case 613:
                            _message = "TYPE DE CARTE NON SUPPORTE";
                            break;
                        case 152:
                            _message = "LIMETE DE REMBOURSEMENT DEPASSEE";
                            break;
                        case 160:
                            _message = "REINITIALIZATION REQUISE";
                            break;
                        case 188:
                            _message = "BIN DEJA AJOUTE";
                            break;
                        case 190:
                            _message = "REQUETE ECR AVEC UN CODE DE SERVICE 2xx OU 6xx";
                            break;
                        case 307:
                            _message = "ENTETE INVALIDE DANS LA REPONSE DE L'HOTE";
                            break;
                        case 400:
                            _message = "DELAI DE COMMUNICATION DEPASSE SUR LE TERMINAL";
                            break;
                        case 401:
                            _message = "LA TOUCHE ANNULER A ETE APPUYEE SUR LE TERMINAL";
                            break;
                        case 450:
                            _message = "UNE OU PLUSIEURS CLES MAITRESSES SONT CORROMPUES";
                            break;
                        case 607:
                            _message = "LA CARTE A ETE RETIREE AVANT LA FIN DE LA TRANSACTION";
                            break;
                        case 900:
                            _message = "ERREUR GLOBALE";
                            break;
                        case 901:
                            _message = "STRUCTURE DE MESSAGE INVALIDE";
                            break;
                        case 902:
                            _message = "VALEUR INVALIDE DANS LA REQUETE";
                            break;
                        case 903:
                            _message = "INCAPABLE DE LOCALISER LE TERMINAL";
                            break;
                        case 904:
                            _message = "LE TERMINAL EST DEJA EN TRAIN DE PROCEDER A UNE AUTRE TRANSACTION";
                            break;
                        case 905:
                            _message = "URL DE RETOUR INVALIDE";
                            break;
                        case 906:
                            _message = "DELAI DE COMMNUNICATION AVEC LA CONNEXION AU TERMINAL";
                            break;
                        case 907:
                            _message = "LE TERMINAL A ETE DECONNECTE DURANT UNE TRANSACTION";
                            break;
                        case 908:
                            _message = "LE TERMINAL N'EST PAS CAPABLE DE SE CONNECTER AU SERVICE CLOUD";
                            break;
                        case 9999:
                            _message = "TRANSACTION REFUSEE";
                            break;
                        default:
                            _message = "TRANSACTION NON COMPLETEE";
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception inside the lookup, the English fallback text is returned
                // whatever the requested language.
                LogToFile("***Erreur avec " + transactionStatus + ": " + ex.ToString(), activeLogPath);
                _message = "TRANSACTION NOT COMPLETED";
            }

            return _message;
        }
    }
}
