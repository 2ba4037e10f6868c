/*
 * Runs loyalty-card operations for a point-of-sale request against a remote REST host and fills a
 * response object with the outcome, a message and a printable receipt. LoyaltyConfig stores host,
 * user and branch settings into a shared pipeValues request, and ReturnLoyaltyConfig later reports
 * part of them back as a JSON fragment. SendTransaction picks an operation by TransactionType,
 * builds the endpoint URL with one of the private URL builders and its parameters with a
 * Build_*_Query helper, then calls MakeRequest, which logs the exchange to request.LogPath and
 * deserializes the reply into a Transaction. Successful replies feed BuildReceipt, which turns
 * that same Transaction into a JSON list of receipt lines.
 */
namespace  ZenmeTec.Ackroo.Client
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using ZenmeTec.Ackroo.Utils.Json;
    using ZenmeTec.Ackroo.Utils.Http;
    using Newtonsoft.Json.Linq;


    /// <summary>
    /// Description résumée de LoyAckrooProcess.
    /// </summary>
    /// 
    public class LoyAckrooProcess : EftProcessTools
    {

        /// <summary>
        /// Config
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool LoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // success is never set to false here, so the block below always runs and the method
            // always returns true.
            bool success = true;
            string message = "";

            // Message text is only chosen for type 51; any other type leaves the message empty
            // while the settings are still copied below.
            if (request.TransactionType == 51)
            {
                // Language 1 gives English text and 0 gives French; any other value leaves the
                // message empty.
                if (request.Language == 1)
                {
                    message = "SUCCESS";
                }
                else if (request.Language == 0)
                {
                    message = "SUCCÈS";
                }

            }


            if (success == true)
            {
                // Result is 1 because success is true; the acquirer, port, type and device model
                // are echoed back unchanged.
                response.Result = Convert.ToInt32(success);
                response.Message = message;
                response.Acquirer = request.Acquirer;
                response.NoPort = request.NoPort;
                response.TransactionType = request.TransactionType;
                response.DeviceModel = request.DeviceModel;

                // These pipeValues fields are the state that ReturnLoyaltyConfig reads back later,
                // so this method must run first for that report to show the configured values.
                // Language is taken from OriginalLanguage, not from Language.
                pipeValues.AcquirerLoy = request.Acquirer;
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.LogPath = request.LogPath;

                // LOY_UserPw and LOY_Branch are stored here, but ReturnLoyaltyConfig does not
                // include them in its report.
                pipeValues.LOY_Host1 = request.LOY_Host1;
                pipeValues.LOY_UserId = request.LOY_UserId;
                pipeValues.LOY_UserPw = request.LOY_UserPw;
                pipeValues.LOY_Branch = request.LOY_Branch;

            }

            return success;
        }


        /// <summary>
        /// Config
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool ReturnLoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // As in LoyaltyConfig, the result is always success; only the message depends on the
            // language.
            bool success = true;
            string message = "";
            string datas = "";


            if (request.Language == 1)
            {
                message = "SUCCESS";
            }
            else if (request.Language == 0)
            {
                message = "SUCCÈS";
            }

            // Each pair is written with a leading comma, so the finished string starts with ", "
            // and is a list of JSON members rather than a whole object. Numbers are written bare
            // and text values are wrapped in quotes; for example AcquirerLoy 3 and Language 1
            // would give ', "Acquirer": 3, "Language": 1'.
            datas = datas + ", \"Acquirer\": " + pipeValues.AcquirerLoy.ToString();
            datas = datas + ", \"Language\": " + pipeValues.Language.ToString();
            datas = datas + ", \"NoStation\": " + pipeValues.NoStation.ToString();
            datas = datas + ", \"LogPath\": \"" + pipeValues.LogPath + "\"";

            // LOY_NoDevice, LOY_Timeout and NoStation are not set by LoyaltyConfig, so they show
            // whatever other code stored in pipeValues.
            datas = datas + ", \"NoDevice\": \"" + pipeValues.LOY_NoDevice + "\"";
            datas = datas + ", \"Loy_Timeout\": " + pipeValues.LOY_Timeout.ToString();

            datas = datas + ", \"Loy_Host1\": \"" + pipeValues.LOY_Host1 + "\"";
            datas = datas + ", \"Loy_UserId\": \"" + pipeValues.LOY_UserId + "\"";


            response.TransactionType = request.TransactionType;
            response.Result = Convert.ToInt32(success);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            // The JSON fragment travels back to the caller in RewardsList.
            response.RewardsList = datas;

            return success;
        }



        /// <summary>
        /// Send Transaction Request
        /// 50 - Communication state
        /// 52 - Card info (balance)
        /// 55 - Loyalty accumulation
        /// 58 - Accumulation cancel
        /// 60 - Redeem
        /// 66 - Redemption cancel
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // amount and total are in cents and end up equal; result becomes 1 only when a reply
            // is recognised as a success.
            int amount = 0;
            int total = 0;
            int result = 0;

            string transaction_number = "";

            // TransStatus2 is the message returned to the caller: a label for the operation
            // followed by one outcome text.
            string TransStatus2 = "";
            string merch_receipt_message = "";

            string cust_receipt_message = "";

            // loyRedeemable is raised only by the card-info branch, and only when the host
            // answers.
            int loyRedeemable = 0;
            int timeout;

            bool active = false;

            // loy_errors marks that a specific error text was already appended to TransStatus2,
            // which stops the generic success or connection text being added at the end.
            bool loy_errors = false;

            ZenmeTec.Ackroo.Utils.Json.Transaction transactionResponse = null;


            // A zero timeout falls back to 15000 before it is handed to the HTTP helpers.
            timeout = request.LOY_Timeout;
            if (timeout == 0)
            {
                timeout = 15000;
            }


            // Every 'M' is stripped from the card number and written back into request, so all
            // later queries, the receipt mask and the caller see the stripped number; a null
            // NoCard would throw here.
            request.NoCard = request.NoCard.Replace("M", ""); 

            //accumulation
            if (request.TransactionType == 55)
            {
                // Both languages use the same label for accumulation.
                if (request.Language == 1)
                {
                    TransStatus2 = "Accumulation: \t";
                }
                else if (request.Language == 0)
                {
                    TransStatus2 = "Accumulation: \t";
                }

                // A zero amount skips the host entirely and reports ZeroAmountMessage, so an
                // accumulation needs a non-zero amount.
                if (request.Amount != 0)
                {
                    // A balance GET is made first to learn whether the card is active; URL and
                    // query are concatenated because the GET overload takes the full URL. That
                    // overload returns null on an exception, which lands in the connection-error
                    // branch below.
                    transactionResponse = MakeRequest(Card_Balance_Transaction(request) + Build_CardBalance_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                    if (transactionResponse != null)
                    {
                        if (transactionResponse.Active != null)
                        {
                            // A missing Active value leaves active false, so such a card goes
                            // through the issue path.
                            active = Convert.ToBoolean(transactionResponse.Active);
                        }

                        if (active == true)
                        {

                                // An active card is credited through the loyalty credit endpoint
                                // with a POST carrying device, card and amount.
                                transactionResponse = MakeRequest(Loyalty_Accumulaion_Transaction(request), Build_Transaction_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                                if (transactionResponse != null)
                                {
                                    if (transactionResponse.Amount_Funded != null)
                                    {
                                        //success
                                        transaction_number = transactionResponse.Transaction_Number;
                                        // Amount_Funded is parsed with the invariant culture and
                                        // turned into cents, rounded to a whole number; for
                                        // example "12.34" becomes 1234.
                                        amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Funded, CultureInfo.InvariantCulture) * 100);
                                        total = amount;
                                        result = 1;
                                    }
                                    else if (transactionResponse.Error != null)
                                    {
                                        // A reply with an Error but no Amount_Funded appends the
                                        // formatted host error; a reply with neither leaves result
                                        // 0 and loy_errors false, which later yields the
                                        // connection text.
                                        loy_errors = true;
                                        TransStatus2 +=  AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                                    }
                                }
                        }
                        else if (active == false)
                        {

                                // An inactive card goes through the issue endpoint instead, with
                                // the same query and the same success test on Amount_Funded.
                                transactionResponse = MakeRequest(Issue_Loyalty_Transaction(request), Build_Transaction_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                                if (transactionResponse != null)
                                {
                                    if (transactionResponse.Amount_Funded != null)
                                    {
                                        //success
                                        transaction_number = transactionResponse.Transaction_Number;
                                        amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Funded, CultureInfo.InvariantCulture) * 100);
                                        total = amount;
                                        result = 1;
                                    }
                                    else if (transactionResponse.Error != null)
                                    {
                                        loy_errors = true;
                                        TransStatus2 += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                                    }
                                }

                        }
                    }
                    else
                    {
                        // Only a failed balance lookup is reported here; a follow-up POST that
                        // yields no usable reply is handled by the generic check after the
                        // branches.
                        loy_errors = true;
                        TransStatus2 += ConnectionErrorMessage(request.Language);
                    }
                }
                // 20180803 NE PERMET PASPhm,.. de peser sur le boutton OUBLIE ==> Il faut entrer un montant ET NUMEo carte
                else
                {
                    // This branch makes no network call.
                    loy_errors = true;
                    TransStatus2 += ZeroAmountMessage(request.Language);
                }
                
            }
            //redemption
            else if (request.TransactionType == 60)
            {

                if (request.Language == 1)
                {
                    TransStatus2 = "Redemption: \t";
                }
                else if (request.Language == 0)
                {
                    TransStatus2 = "Rachat: \t";
                }

                // Redemption also needs a non-zero amount; the query sends the requested value,
                // while the response and receipt use the value the host reports as redeemed.
                if (request.Amount != 0)
                {
                    // Redemption posts a partial debit; success is a non-null Amount_Redeemed,
                    // which becomes the amount in cents.
                    transactionResponse = MakeRequest(Redeem_Partial_Loyalty_Transaction(request), Build_Transaction_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                    if (transactionResponse != null)
                    {
                        if (transactionResponse.Amount_Redeemed != null)
                        {
                            //success
                            transaction_number = transactionResponse.Transaction_Number;
                            amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Redeemed, CultureInfo.InvariantCulture) * 100);
                            total = amount;
                            result = 1;
                        }
                        else if (transactionResponse.Error != null)
                        {
                            loy_errors = true;
                            TransStatus2 += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                        }
                    }
                }
                // 20180803 NE PERMET PASPhm,.. de peser sur le boutton OUBLIE ==> Il faut entrer un montant ET NUMEo carte
                else
                {
                    loy_errors = true;
                    TransStatus2 += ZeroAmountMessage(request.Language);
                }
            }

            //accumulation and redemption cancellation
            else if ((request.TransactionType == 58)||(request.TransactionType == 66))
            {

                // Types 58 and 66 share one reversal request and differ only in their label text.
                if (request.TransactionType == 58)
                {
                    if (request.Language == 1)
                    {
                        TransStatus2 = "Accumulation cancel: \t";
                    }
                    else if (request.Language == 0)
                    {
                        TransStatus2 = "Annulation d'accumulation: \t";
                    }
                }
                else if (request.TransactionType == 66)
                {
                    if (request.Language == 1)
                    {
                        TransStatus2 = "Redemption cancel: \t";
                    }
                    else if (request.Language == 0)
                    {
                        TransStatus2 = "Annulation de rachat: \t";
                    }
                }


                //annulation
                transactionResponse = MakeRequest(Cancel_Gift_Transaction(request), Build_Cancel_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                // The reversal names the original by request.NoTransaction; a non-null Amount in
                // the reply marks success and is converted to cents like the other amounts.
                if (transactionResponse != null)
                {
                    if (transactionResponse.Amount != null)
                    {
                        //success
                        amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture) * 100);
                        total = amount;
                        result = 1;
                    }
                    else if (transactionResponse.Error != null)
                    {
                        loy_errors = true;
                        TransStatus2 += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                    }
                }
                else
                {
                    loy_errors = true;
                    TransStatus2 += ConnectionErrorMessage(request.Language);
                }
            }
            //loyalty card info
            else if (request.TransactionType == 52 || request.TransactionType == 56)
            {

                if (request.Language == 1)
                {
                    TransStatus2 = "Card info: \t";
                }
                else if (request.Language == 0)
                {
                    TransStatus2 = "Info carte: \t";
                }
                                    
                // Card info uses the same balance GET as accumulation; any non-null reply counts
                // as an answer and sets loyRedeemable to 1 even if it carries an error.
                transactionResponse = MakeRequest(Card_Balance_Transaction(request) + Build_CardBalance_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                if (transactionResponse != null)
                {
                    //success
                    loyRedeemable = 1;
                    // Gift and Loyalty are checked separately, so either one alone can set result
                    // to 1.
                    if (transactionResponse.Gift != null)
                    {
                        amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Gift, CultureInfo.InvariantCulture) * 100);
                        total = amount;
                        result = 1;
                    }
                    else if (transactionResponse.Error != null)
                    {
                        loy_errors = true;
                        TransStatus2 += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                    }
                    if (transactionResponse.Loyalty != null)
                    {
                        // The reported total is gift plus loyalty in cents: for example Gift
                        // "5.00" and Loyalty "2.50" give 500 + 250 = 750.
                        amount += Convert.ToInt32(Convert.ToDecimal(transactionResponse.Loyalty, CultureInfo.InvariantCulture) * 100);
                        total = amount;
                        result = 1;
                    }
                    else if (transactionResponse.Error != null)
                    {
                        loy_errors = true;
                        TransStatus2 += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                    }
                }
                else
                {
                    loy_errors = true;
                    TransStatus2 += ConnectionErrorMessage(request.Language);
                }

                
            }
            //communication state
            else if (request.TransactionType == 50)
            {

                if (request.Language == 1)
                {
                    TransStatus2 = "Communication state: \t";
                }
                else if (request.Language == 0)
                {
                    TransStatus2 = "État de la communication: \t";
                }
                //state
                request.NoCard = "11111111111111111111";
                // The state check looks up a fixed card number of twenty 1s, overwriting
                // request.NoCard, and treats any non-null reply as a working link without reading
                // its contents, so even an error reply from the host counts as reachable.
                transactionResponse = MakeRequest(Card_Balance_Transaction(request) + Build_CardBalance_Query(request), request.LOY_UserId, request.LogPath, timeout,request.LOY_UserPw);
                if (transactionResponse != null)
                {
                    result = 1;
                }
                else
                {
                    loy_errors = true;
                    TransStatus2 += ConnectionErrorMessage(request.Language);
                }
            }

            // Receipts are built only for successful operations other than the state check;
            // BuildReceipt also returns the merchant copy through its out parameter.
            if (request.TransactionType != 50)
            {
                if (result == 1)
                {
                    cust_receipt_message = BuildReceipt(transactionResponse, request, out merch_receipt_message);
                }
            }


            // When no specific error was appended, result decides between the success text and the
            // connection text; this also covers an empty reply and a TransactionType that matches
            // none of the branches, which ends with the connection text alone.
            if (loy_errors == false)
            {
                //success
                if (result == 1)
                {
                    TransStatus2 += SuccessMessage(request.Language);
                }
                else
                {
                    TransStatus2 += ConnectionErrorMessage(request.Language);
                }
            }

            // The response is filled the same way on success and failure; Amount,
            // LoyPtsAvailableDollars and Total all carry the same cent value.
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = transaction_number;
            response.DeviceModel = request.DeviceModel;
            response.PrintReceipt = 1;
            response.Result = result;
            response.Message = TransStatus2;
            response.Amount = amount;
            response.LoyPtsAvailableDollars = amount;
            response.LoyRedeemable = loyRedeemable;
            response.Total = total;
            response.CustomerReceipt = cust_receipt_message;
            response.MerchantReceipt = merch_receipt_message;
            response.PrintHeader = 1;
            // The return value is always true; the outcome of the operation is in response.Result.
            return (true);
        }




        /// <summary>
        /// Builds the customer receipt as a JSON object holding a line count and an array of lines,
        /// returning an empty string when transactionResponse is null. Lines are appended through
        /// AddLineToTicket, which receives ticketCustomer, nbLignesCust, lineType and description
        /// by reference, so these locals are the running state shared with printHeader.
        /// </summary>
        private string BuildReceipt(ZenmeTec.Ackroo.Utils.Json.Transaction transactionResponse, IVelbeTecRequest request, out string merchReceipt )
        {
            string ticketCustomer ="";
            string merchantTicket = "";
            decimal transactionAmount;

            int lineType = 0;
            string description = "";
            int nbLignesCust = 0;

            // printHeader is a local function that writes into the enclosing locals, so it must
            // run before the transaction lines to keep the header at the top of the receipt.
            void printHeader()
            {


                //line 4 receipt

                //date Time
                if (transactionResponse.Transaction_Date_Time!= null)
                {
                    // Date/time and transaction number lines appear only when the host returned
                    // them.
                    lineType = 0;
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("DATE/TIME: ", transactionResponse.Transaction_Date_Time, 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("DATE/HEURE: ", transactionResponse.Transaction_Date_Time, 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);
                }


                //No Transaction
                if (transactionResponse.Transaction_Number != null)
                {
                    lineType = 0;
                    if (request.Language == 1)
                    {
                            description = TextWithSpaceBetween("TRANSACTION ID: ", transactionResponse.Transaction_Number, 40);
                    }
                    else if (request.Language == 0)
                    {
                            description = TextWithSpaceBetween("NO TRANSACTION: ", transactionResponse.Transaction_Number, 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);
                }


                //NoCard
                lineType = 0;
                // The card number is printed on every receipt, masked by GetMaskedNumber down to
                // its last four characters.
                description = GetMaskedNumber(request.NoCard);
                if (request.Language == 1)
                {
                    description = TextWithSpaceBetween("CARD NUMBER: ", description, 40);
                }
                else if (request.Language == 0)
                {
                    description = TextWithSpaceBetween("NUMERO CARTE: ", description, 40);
                }
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);


                // An invoice line is printed only for a non-zero NoCheck.
                if (request.NoCheck != 0)
                {
                    lineType = 0;
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("INVOICE#: ", Convert.ToString(request.NoCheck), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("FACTURE#: ", Convert.ToString(request.NoCheck), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);
                }

                if (request.TransactionType == 55 || request.TransactionType == 58)
                {
                    lineType = 0;
                    // For accumulation and its cancel the invoice amount comes from the request in
                    // cents; 1250 becomes 12.50 and prints as $12.50.
                    transactionAmount = (Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture) / 100);
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("INVOICE AMOUNT: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("MONTANT FACTURE: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);

                }
                // A blank line separates the header from the transaction name.
                BlankLine(ref ticketCustomer, ref nbLignesCust, 0);
            }


            // transactionAmount starts at 0 so the AMOUNT line prints $0.00 when the type matches
            // no branch below or its reply field is null.
            transactionAmount = default;
            if (transactionResponse != null)
            {

                printHeader();

                // line 5 receipt transaction name
                if (request.TransactionType == 60)
                {
                    // Each type takes its shown amount from the same reply field that its success
                    // test in SendTransaction used.
                    if (request.Language == 1)
                    {
                        description = "REDEEM CARD";
                    }
                    else if (request.Language == 0)
                    {
                        description = "RACHAT CARTE";
                    }
                    if (transactionResponse.Amount_Redeemed != null)
                    {
                        transactionAmount = Convert.ToDecimal(transactionResponse.Amount_Redeemed, CultureInfo.InvariantCulture);
                    }
                }
                else if (request.TransactionType == 52 || request.TransactionType == 56)
                {
                    if (request.Language == 1)
                    {
                        description = "BALANCE";
                    }
                    else if (request.Language == 0)
                    {
                        description = "SOLDE";
                    }
                    // For a balance query Gift and Loyalty are copied into Gc_Balance and
                    // El_Balance so the BALANCES section below prints them; this writes into the
                    // caller's Transaction object.
                    transactionResponse.Gc_Balance = transactionResponse.Gift;
                    transactionResponse.El_Balance = transactionResponse.Loyalty;

                    // The amount shown is their sum; a null value converts to 0.
                    transactionAmount = Convert.ToDecimal(transactionResponse.Gc_Balance, CultureInfo.InvariantCulture) + Convert.ToDecimal(transactionResponse.El_Balance, CultureInfo.InvariantCulture);

                }
                else if (request.TransactionType == 66)
                {
                    if (request.Language == 1)
                    {
                        description = "REDEEM CARD CANCEL";
                    }
                    else if (request.Language == 0)
                    {
                        description = "ANNULATION RACHAT CARTE";
                    }

                    if (transactionResponse.Amount != null)
                    {
                        transactionAmount = Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture);
                    }
                }
                else if (request.TransactionType == 55)
                {
                    if (request.Language == 1)
                    {
                        description = "ACCUMULATION";
                    }
                    else if (request.Language == 0)
                    {
                        description = "ACCUMULATION";
                    }
                    if (transactionResponse.Amount_Funded != null)
                    {
                        transactionAmount = Convert.ToDecimal(transactionResponse.Amount_Funded, CultureInfo.InvariantCulture);
                    }
                }
                else if (request.TransactionType == 58)
                {
                    if (request.Language == 1)
                    {
                        description = "ACUMULATION CANCEL";
                    }
                    else if (request.Language == 0)
                    {
                        description = "ANNULATION ACUMULATION";
                    }
                    if (transactionResponse.Amount != null)
                    {
                        transactionAmount = Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture);
                    }
                }


                lineType = 0;
                description = TextWithSpaceAtTheEnd(description, 40, true);
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);



                //line 5 receipt

                if (request.TransactionType != 34)
                {
                    // Only reached when the type is not 34; prints the amount chosen above with
                    // two decimals after a blank line.
                    BlankLine(ref ticketCustomer, ref nbLignesCust, 0);
                    lineType = 0;
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("AMOUNT: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("MONTANT: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);
                }




                BlankLine(ref ticketCustomer, ref nbLignesCust, 0);

                //line 6 receipt

                //balances
                lineType = 0;
                if (request.Language == 1)
                {
                    description = "BALANCES";
                }
                else if (request.Language == 0)
                {
                    description = "SOLDES";
                }
                // The BALANCES heading and the gift and loyalty lines are printed for every type
                // that reaches this point.
                description = TextWithSpaceAtTheEnd(description, 40);
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);


                // transactionAmount is reset before each balance so a missing Gc_Balance or
                // El_Balance prints $0.00 instead of the previous value.
                transactionAmount = default;
                if (transactionResponse.Gc_Balance != null)
                {
                    transactionAmount = Convert.ToDecimal(transactionResponse.Gc_Balance, CultureInfo.InvariantCulture);
                }
                lineType = 0;
                if (request.Language == 1)
                {
                    description = TextWithSpaceBetween(" GIFT: ", "$" + transactionAmount.ToString("0.00"), 40);
                }
                else if (request.Language == 0)
                {
                    description = TextWithSpaceBetween(" CADEAU: ", "$" + transactionAmount.ToString("0.00"), 40);
                }
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);


                transactionAmount = default;
                if (transactionResponse.El_Balance != null)
                {
                    transactionAmount = Convert.ToDecimal(transactionResponse.El_Balance, CultureInfo.InvariantCulture);
                }
                lineType = 0;
                if (request.Language == 1)
                {
                    description = TextWithSpaceBetween(" LOYALTY: ", "$" + transactionAmount.ToString("0.00"), 40);
                }
                else if (request.Language == 0)
                {
                    description = TextWithSpaceBetween(" FIDELITE: ", "$" + transactionAmount.ToString("0.00"), 40);
                }
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);


                // Earned and promotion lines are printed only when the host returned those
                // balances.
                if (transactionResponse.Loyalty_Earned_Balance != null)
                {
                    lineType = 0;
                    transactionAmount = Convert.ToDecimal(transactionResponse.Loyalty_Earned_Balance, CultureInfo.InvariantCulture);
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("  EARNED: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("  GAGNE: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);
                }


                if (transactionResponse.Promo_Balance != null)
                {
                    lineType = 0;
                    transactionAmount = Convert.ToDecimal(transactionResponse.Promo_Balance, CultureInfo.InvariantCulture);
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("  PROMOTION: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("  PROMOTION: ", "$" + transactionAmount.ToString("0.00"), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref lineType, ref description);
                }

                // The last character of the accumulated line text is dropped before the lines are
                // wrapped in a JSON object with LineCount; the card number line is added on every
                // path here, so the text is not empty.
                ticketCustomer = ticketCustomer.Substring(0, ticketCustomer.Length - 1);
                ticketCustomer = "{ \"LineCount\": " + nbLignesCust.ToString() + ", \"Lines\": [" + ticketCustomer + "] }";
            }

            // The out parameter must be assigned on every path, including a null
            // transactionResponse.
            merchReceipt = merchantTicket;


            return ticketCustomer;


            
        }


        #region Loyalty_rest function

        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string Issue_Loyalty_Transaction(IVelbeTecRequest request)
        {
            string url;

            // Each URL builder passes a fixed path and the configured LOY_Host1 to
            // Client.CreateRequest, so the host is read from each request rather than stored.
            url = ZenmeTec.Ackroo.Utils.Http.Client.CreateRequest(@"/transaction/loyalty/issue", request.LOY_Host1);
            return (url);
        }

        private string Cancel_Gift_Transaction(IVelbeTecRequest request)
        {
            string url;

            // This reversal path serves both accumulation and redemption cancels.
            url = ZenmeTec.Ackroo.Utils.Http.Client.CreateRequest("/transaction/reversal", request.LOY_Host1);
            return (url);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string Redeem_Partial_Loyalty_Transaction(IVelbeTecRequest request)
        {
            string url;

            url = ZenmeTec.Ackroo.Utils.Http.Client.CreateRequest("/transaction/debit/partial", request.LOY_Host1);
            return (url);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string Card_Balance_Transaction(IVelbeTecRequest request)
        {
            string url;

            // This path is used with a GET by accumulation, card info and the state check, with
            // Build_CardBalance_Query appended.
            url = ZenmeTec.Ackroo.Utils.Http.Client.CreateRequest("/device/card", request.LOY_Host1);
            return (url);
        }


        private string Loyalty_Accumulaion_Transaction(IVelbeTecRequest request)
        {
            string url;

            url = ZenmeTec.Ackroo.Utils.Http.Client.CreateRequest(@"/transaction/loyalty/credit", request.LOY_Host1);

            // Note: API returns 200 Error for any errors for transaction process. Always check the API response to see if a ['error'] element is present, indicating an error has occurred.

            return (url);
        }



        /// <summary>
        /// state_

        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string State_Transaction(IVelbeTecRequest request)
        {
            string url;

            // Same path as Card_Balance_Transaction.
            url = ZenmeTec.Ackroo.Utils.Http.Client.CreateRequest("/device/card", request.LOY_Host1);
            return (url);
        }



        #endregion


        #region Loyalty_rest function






        /// <summary>
        /// 
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="json_data"></param>
        /// <returns></returns>
        private static T _download_serialized_json_data<T>(string json_data, string logPath)
            where T : new()
        {

            // Null JSON values and members with no matching property are ignored, so a reply may
            // fill only some Transaction fields and leave the rest null.
            var json_serializer_settings = new Newtonsoft.Json.JsonSerializerSettings()
            {
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                MissingMemberHandling = Newtonsoft.Json.MissingMemberHandling.Ignore,
            };

            // An empty or null reply yields a new, all-default T rather than null.
            if (string.IsNullOrEmpty(json_data))
                return new T();


            try
            {
                var retour = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json_data, json_serializer_settings);

                return retour;
            }
            catch (Exception ex)
            {
                // Parse failures are logged with the exception message and also yield a new T, so
                // callers cannot tell an unparseable reply from an empty one.
                EftProcessTools.LogToFile("***Erreur: " + ex.Message, logPath);
                return new T();
            }

        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string Build_Transaction_Query(IVelbeTecRequest request)
        {
            string query;
            string amount;

            // Amount is in cents and becomes dollars as a double formatted with the current
            // culture; 1250 gives 12.5 and 1299 gives 12.99, then ReplaceCommaByDot is applied
            // before the value goes into the query.
            amount = (request.Amount / 100D).ToString(); // Note: Values are in cents.
            amount = EftProcessTools.ReplaceCommaByDot(amount);

            // This query has no leading '?' because it is passed separately to HttpPost rather
            // than appended to the URL.
            query = "device_id=" + request.LOY_NoDevice + "&cardnumber=" + request.NoCard + "&amount=" + amount;

            return query;
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string Build_Cancel_Query(IVelbeTecRequest request)
        {
            string query;

            // The cancel query identifies the transaction to reverse by request.NoTransaction
            // instead of an amount.
            query = "device_id=" + request.LOY_NoDevice + "&cardnumber=" + request.NoCard + "&transaction_number=" + request.NoTransaction;

            return query;
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public static string Build_CardBalance_Query(IVelbeTecRequest request)
        {
            string query;

            // The leading '?' is needed because callers concatenate this query directly onto the
            // card URL for the GET overload of MakeRequest.
            query = "?device_id=" + request.LOY_NoDevice + "&cardnumber=" + request.NoCard;

            return query;
        }

        public static string Build_CashOut_Query(IVelbeTecRequest request)
        {
            string query;

            // Same device and card pair as the balance query, but without the leading '?'.
            query = "device_id=" + request.LOY_NoDevice + "&cardnumber=" + request.NoCard;
            return query;
        }






        private string GetMaskedNumber(string noCard)
        {
                string mask = "";

                // Every ';' and '?' is removed before masking, so those characters do not count
                // toward the length.
                noCard = noCard.Replace(";", "");
                noCard = noCard.Replace("?", "");
                if (noCard.Length > 4)
                {
                    // All but the last four characters become '*': "1234567890" becomes
                    // "******7890"; a number of four characters or fewer is shown in full.
                    mask = new string('*', noCard.Length - 4) + noCard.Substring(noCard.Length -4 , 4);
                }
                else
                {
                    mask = noCard;
                }
                return mask;
        }




        #endregion

        #region Gift_rest_communication function

        /// <summary>
        /// 
        /// </summary>
        /// <param name="requestUrl"></param>
        /// <param name="query"></param>
        /// <param name="oauth_token"></param>
        /// <returns></returns>
        public static ZenmeTec.Ackroo.Utils.Json.Transaction MakeRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout,string textToChange)
        {

            // This POST overload logs the outgoing query with every occurrence of textToChange
            // replaced by the same number of 'x' characters, so "abc" becomes "xxx";
            // SendTransaction passes LOY_UserPw here.
            try
            {
                string textForLog = query;
                if (!string.IsNullOrEmpty(textToChange))
                    textForLog = textForLog.Replace(textToChange, new string('x', textToChange.Length));
                EftProcessTools.LogToFile("AC <- " + textForLog, logPath);
                // The reply text is logged as received and then deserialized into a Transaction.
                var responseText = ZenmeTec.Ackroo.Utils.Http.Client.HttpPost(requestUrl, query, oauth_token, timeout);
                EftProcessTools.LogToFile("AC -> " + responseText, logPath);

                var result = _download_serialized_json_data<ZenmeTec.Ackroo.Utils.Json.Transaction>(responseText, logPath);

                return result;
            }

            catch (Exception ex)
            {
                // On an exception the message itself is run through the JSON parser; if it is not
                // valid JSON that parse logs the failure and returns an empty Transaction, so the
                // caller gets an object with no success fields and SendTransaction ends with the
                // connection text through its generic check.
                var requestObject = _download_serialized_json_data<ZenmeTec.Ackroo.Utils.Json.Transaction>(ex.Message, logPath);

                EftProcessTools.LogToFile("AC -> " + ex.Message, logPath);

                return requestObject;
            }
        }


        /// <summary>
        /// This GET overload takes the full URL including its query string, so the masking is
        /// applied to the URL itself before it is logged.
        /// </summary>
        public static ZenmeTec.Ackroo.Utils.Json.Transaction MakeRequest(string requestUrl, string oauth_token, string logPath, int timeout, string textToChange)
        {

            try
            {
                string textForLog = requestUrl;
                if (!string.IsNullOrEmpty(textToChange))
                    textForLog = textForLog.Replace(textToChange, new string('x', textToChange.Length));
                EftProcessTools.LogToFile("AC <- " + textForLog, logPath);


                // HttpGet also receives logPath, unlike HttpPost in the POST overload.
                var responseText = ZenmeTec.Ackroo.Utils.Http.Client.HttpGet(requestUrl, oauth_token, logPath, timeout);

                EftProcessTools.LogToFile("AC -> " + responseText, logPath);
                var result = _download_serialized_json_data<ZenmeTec.Ackroo.Utils.Json.Transaction>(responseText, logPath);
                return result;
            }

            catch (Exception ex)
            {
                _download_serialized_json_data<ZenmeTec.Ackroo.Utils.Json.Transaction>(ex.Message, logPath);

                EftProcessTools.LogToFile("AC -> " + ex.Message, logPath);

                // Unlike the POST overload, an exception here returns null, which SendTransaction
                // treats as a connection error.
                return null;
            }
        }
        #endregion
    }




}
