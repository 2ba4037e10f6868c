/*
 * Runs gift-card operations against a remote card service and reports them back through the
 * response object. GiftCardConfig copies connection settings into pipeValues. SendTransaction
 * picks an endpoint path and a query for the transaction type and calls one of the two MakeRequest
 * overloads. The POST overload takes a form-style body and the GET overload takes a query string
 * appended to the address. The JSON reply is parsed into a Transaction, whose fields set the
 * result, amounts in cents, a localized message and a JSON customer receipt built by BuildReceipt.
 */
namespace ZenmeTec.Ackroo.Client
{
    using System;
    using Newtonsoft.Json;
    using ZenmeTec.Ackroo.Utils.Http;

    using ZenmeTec.Ackroo.Utils.Json;
    using System.Globalization;

    public class GcAckrooProcess : EftProcessTools
    {
        /// <summary>
        /// Always succeeds: it sets Result to 1 and echoes the request's identifying fields. When
        /// the transaction type is 32 it also sets a localized success message. It then copies the
        /// gift-card host, credentials, branch and device number into pipeValues, so that later
        /// calls can read them from there.
        /// </summary>
        public bool GiftCardConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool result = true;
            string resultMsg = "";

            // Only type 32 gets a message; for any other type Message is the empty string.
            // Language 1 gives English and 0 gives French; any other value also leaves it empty.
            if (request.TransactionType == 32)
            {
                if (request.Language == 1)
                {
                    resultMsg = "SUCCESS";
                }
                else if (request.Language == 0)
                {
                    resultMsg = "SUCCÈS";
                }
            }
            // Convert.ToInt32 on a bool gives 1 for true, so Result is always 1 here.
            response.Result = Convert.ToInt32(result);
            response.Message = resultMsg;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            if (result == true)
            {
                pipeValues.AcquirerGC = request.Acquirer;
                // Language is copied from OriginalLanguage, not from Language, so pipeValues keeps
                // the request's original language setting.
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.LogPath = request.LogPath;
                pipeValues.GC_Host1 = request.GC_Host1;
                pipeValues.GC_UserId = request.GC_UserId;
                pipeValues.GC_UserPw = request.GC_UserPw;
                pipeValues.GC_Token = request.GC_Token;
                pipeValues.GC_Branch = request.GC_Branch;
                pipeValues.GC_NoDevice = request.GC_NoDevice;
            }
            return result;
        }

        /// <summary>
        /// Always returns true; the outcome is reported in response.Result, which is 1 on success
        /// and 0 otherwise. Each case sets a localized label prefix ending in a tab. On success it
        /// sets noTransactionUtil, amount, total and result; on failure it sets balanceError and
        /// appends the error text to the label. After the switch, the receipt and the closing
        /// message are built from these locals.
        /// </summary>
        public bool SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            string transactionUrl = "";
            int amount = 0;
            int total = 0;
            int result = 0;
            string noTransactionUtil = "";
            string giftCardBalanceMessage = "";
            string receipt = "";
            string merchReceipt = "";
            int Timeout = 0;
            bool balanceError = false;
            int cardType = 0;
            bool active = false;

            Transaction transactionResponse = null;

            // A LOY_Timeout of 0 is taken as unset and replaced by 15000. This value is passed
            // unchanged to every MakeRequest call.
            Timeout = request.LOY_Timeout;
            if (Timeout == 0)
                Timeout = 15000;

            // clear up the card number before query
            request.NoCard = request.NoCard.Replace("M", "");

            // A transaction type with no case here leaves result at 0 and balanceError false. The
            // block after the switch then appends the connection error message to the label.
            switch (request.TransactionType)
            {
                case 40: //Redeem a card or 
                case 33:
                    if (request.Language == 1)
                    {
                        giftCardBalanceMessage = "Redemption: \t";
                    }
                    else if (request.Language == 0)
                    {
                        giftCardBalanceMessage = "Rachat: \t";
                    }
                    // An amount of 0 never reaches the service and yields the zero-amount message.
                    // Any other value, including a negative one, is sent.
                    if (request.Amount != 0)
                    {
                        // Type 33 uses the partial-debit endpoint and type 40 the plain debit
                        // endpoint. Both share the same amount query and the same reply handling.
                        if (request.TransactionType == 33)
                            transactionUrl = Redeem_Partial_Gift_Transaction(request);
                        else if (request.TransactionType == 40)
                            transactionUrl = Redeem_Gift_Transaction(request);

                        transactionResponse = MakeRequest(transactionUrl, Build_Transaction_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                        if (transactionResponse != null)
                        {
                            // A reply containing Amount_Redeemed counts as success even if it also
                            // carries Error. If the reply has neither field, or is null, nothing
                            // is appended here, and the final block later adds the connection
                            // error message.
                            if (transactionResponse.Amount_Redeemed != null)
                            {
                                noTransactionUtil = transactionResponse.Transaction_Number;
                                // The service sends decimal text in invariant format, and it is
                                // converted to integer cents: "12.50" becomes 12.50 × 100 = 1250.
                                // Convert.ToInt32 rounds any fraction of a cent.
                                amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Redeemed, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                total = amount;
                                result = 1;
                            }
                            else if (transactionResponse.Error != null)
                            {
                                balanceError = true;
                                giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                            }
                        }
                    }
                    else
                    {
                        balanceError = true;
                        giftCardBalanceMessage += ZeroAmountMessage(request.Language);
                    }
                    break;
                case 39:   //Fund a card
                case 48:
                    // Types 39 (reload) and 48 (refund) differ only in their label and endpoint.
                    // Both read Amount_Funded from the reply.
                    if (request.TransactionType == 39)
                    {
                        if (request.Language == 1)
                        {
                            giftCardBalanceMessage = "Reload card: \t";
                        }
                        else if (request.Language == 0)
                        {
                            giftCardBalanceMessage = "Rechargement de carte: \t";
                        }
                    }
                    else if (request.TransactionType == 48)
                    {
                        if (request.Language == 1)
                        {
                            giftCardBalanceMessage = "Refund card: \t";
                        }
                        else if (request.Language == 0)
                        {
                            giftCardBalanceMessage = "Remboursement de carte: \t";
                        }
                    }
                    if (request.Amount != 0)
                    {
                        if (request.TransactionType == 39)
                            transactionUrl = Fund_Gift_Transaction(request);
                        else if (request.TransactionType == 48)
                            transactionUrl = Refund_Gift_Transaction(request);

                        transactionResponse = MakeRequest(transactionUrl, Build_Transaction_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                        if (transactionResponse != null)
                        {
                            if (transactionResponse.Amount_Funded != null)
                            {
                                noTransactionUtil = transactionResponse.Transaction_Number;
                                amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Funded, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                total = amount;
                                result = 1;
                            }
                            else if (transactionResponse.Error != null)
                            {
                                balanceError = true;
                                giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                            }
                        }
                        else
                        {
                            // A null reply means no usable response, so the connection error is
                            // added here and the final block then adds nothing more.
                            balanceError = true;
                            giftCardBalanceMessage += ConnectionErrorMessage(request.Language);
                        }
                    }
                    else
                    {
                        balanceError = true;
                        giftCardBalanceMessage += ZeroAmountMessage(request.Language);
                    }
                    break;
                case 34:   //Balance a card
                    if (request.Language == 1)
                    {
                        giftCardBalanceMessage = "Balance: \t";
                    }
                    else if (request.Language == 0)
                    {
                        giftCardBalanceMessage = "Solde: \t";
                    }
                    transactionUrl = Card_Balance_Transaction(request);
                    // The balance lookup is a GET request: Build_CardBalance_Query begins with "?"
                    // so that it can be appended directly to the endpoint address.
                    transactionResponse = MakeRequest(transactionUrl + Build_CardBalance_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                    if (transactionResponse != null)
                    {
                        if (transactionResponse.Error != null)
                        {
                            balanceError = true;
                            giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                        }
                        else
                        {
                            // The reported amount is the sum of the gift and loyalty balances. For
                            // example, Gift "10.00" and Loyalty "2.50" give 1000 + 250 = 1250
                            // cents. A reply with neither field and no Error leaves result at 0.
                            if (transactionResponse.Gift != null)
                            {
                                amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Gift, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                total = amount;
                                result = 1;
                            }
                            if (transactionResponse.Loyalty != null)
                            {
                                amount += Convert.ToInt32(Convert.ToDecimal(transactionResponse.Loyalty, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                total = amount;
                                result = 1;
                            }
                        }
                    }
                    else
                    {
                        balanceError = true;
                        giftCardBalanceMessage += ConnectionErrorMessage(request.Language);
                    }
                    break;
                case 43:   //Encasher le solde de la carte
                    if (request.Language == 1)
                    {
                        giftCardBalanceMessage = "Empty a card: \t";
                    }
                    else if (request.Language == 0)
                    {
                        giftCardBalanceMessage = "Remise du solde: \t";
                    }
                    // Cash-out sends no amount, so there is no zero-amount check. The amount comes
                    // only from Amount_Redeemed in the reply.
                    transactionUrl = CashOut_Transaction(request);
                    transactionResponse = MakeRequest(transactionUrl, Build_CashOut_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                    if (transactionResponse != null)
                    {
                        if (transactionResponse.Amount_Redeemed != null)
                        {
                            noTransactionUtil = transactionResponse.Transaction_Number;
                            amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Redeemed, System.Globalization.CultureInfo.InvariantCulture) * 100);
                            total = amount;
                            result = 1;
                        }
                        else if (transactionResponse.Error != null)
                        {
                            balanceError = true;
                            giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                        }
                    }
                    break;
                case 49:
                    if (request.Language == 1)
                    {
                        giftCardBalanceMessage = "Communication state: \t";
                    }
                    else if (request.Language == 0)
                    {
                        giftCardBalanceMessage = "État de la communication: \t";
                    }
                    // The communication test overwrites request.NoCard with a fixed number, so the
                    // caller's request keeps that value afterwards. Any non-null reply, even an
                    // error reply, counts as success here, and no receipt is built for type 49.
                    request.NoCard = "11111111111111111111";
                    transactionUrl = Card_Balance_Transaction(request);
                    transactionResponse = MakeRequest(transactionUrl + Build_CardBalance_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                    if (transactionResponse != null)
                        result = 1;
                    else
                    {
                        balanceError = true;
                        giftCardBalanceMessage += ConnectionErrorMessage(request.Language);
                    }
                    break;
                case 47:   // activer une carte 
                    if (request.Language == 1)
                    {
                        giftCardBalanceMessage = "Card activation: \t";
                    }
                    else if (request.Language == 0)
                    {
                        giftCardBalanceMessage = "Activation de carte: \t";
                    }
                    if (request.Amount != 0)
                    {
                        // CardType 0 issues a gift card in one call. CardType 1 takes two calls,
                        // and cardType is reported back as 1. Any other CardType sends nothing and
                        // ends with the connection error message.
                        if (request.CardType == 0)    //Gift card 
                        {
                            transactionUrl = Issue_Gift_Card_Transaction(request);
                            transactionResponse = MakeRequest(transactionUrl, Build_Transaction_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                            if (transactionResponse != null)
                            {
                                if (transactionResponse.Amount_Funded != null)
                                {
                                    noTransactionUtil = transactionResponse.Transaction_Number;
                                    amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Funded, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                    total = amount;
                                    result = 1;
                                }
                                else if (transactionResponse.Error != null)
                                {
                                    balanceError = true;
                                    giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                                }
                            }
                        }
                        else if (request.CardType == 1) //Promo card
                        {
                            cardType = 1;
                            // A balance lookup is made first to read the card's Active flag. If
                            // the lookup returns null, neither the credit nor the issue call is
                            // made.
                            transactionUrl = Card_Balance_Transaction(request);
                            transactionResponse = MakeRequest(transactionUrl + Build_CardBalance_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                            if (transactionResponse != null)
                            {
                                if (transactionResponse.Active != null)
                                {
                                    active = Convert.ToBoolean(transactionResponse.Active);
                                }
                                // Because active does not change between these two checks, exactly
                                // one runs. An active card gets a promo credit and an inactive or
                                // unreported one gets a promo issue. Both send the amount and the
                                // expiration date.
                                if (active)
                                {
                                    transactionUrl = Fund_Promo_Transaction(request);
                                    transactionResponse = MakeRequest(transactionUrl, Build_Promo_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                                    if (transactionResponse != null)
                                    {
                                        if (transactionResponse.Amount_Funded != null)
                                        {
                                            noTransactionUtil = transactionResponse.Transaction_Number;
                                            amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Funded, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                            total = amount;
                                            result = 1;
                                        }
                                        else if (transactionResponse.Error != null)
                                        {
                                            balanceError = true;
                                            giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                                        }
                                    }
                                }
                                if (!active)
                                {
                                    transactionUrl = Issue_Promo_Card_Transaction(request);
                                    transactionResponse = MakeRequest(transactionUrl, Build_Promo_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                                    if (transactionResponse != null)
                                    {
                                        if (transactionResponse.Amount_Funded != null)
                                        {
                                            noTransactionUtil = transactionResponse.Transaction_Number;
                                            amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount_Funded, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                            total = amount;
                                            result = 1;
                                        }
                                        else if (transactionResponse.Error != null)
                                        {
                                            balanceError = true;
                                            giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        balanceError = true;
                        giftCardBalanceMessage += ZeroAmountMessage(request.Language);
                    }
                    break;
                case 35:
                case 67:
                case 68:
                case 69:
                    {
                        // The four cancel types share one reversal call and differ only in their
                        // label. The reversal uses request.NoTransaction to name the transaction
                        // being cancelled.
                        if (request.TransactionType == 35) //Redeem cancel
                        {
                            if (request.Language == 1)
                            {
                                giftCardBalanceMessage = "Redemption cancel: \t";
                            }
                            else if (request.Language == 0)
                            {
                                giftCardBalanceMessage = "Annulation de rachat: \t";
                            }
                        }
                        else if (request.TransactionType == 67) //Card activation cancel 
                        {
                            if (request.Language == 1)
                            {
                                giftCardBalanceMessage = "Activation cancel: \t";
                            }
                            else if (request.Language == 0)
                            {
                                giftCardBalanceMessage = "Annulation d'activation: \t";
                            }
                        }
                        else if (request.TransactionType == 68) //Reload cancel 
                        {
                            if (request.Language == 1)
                            {
                                giftCardBalanceMessage = "Reload cancel: \t";
                            }
                            else if (request.Language == 0)
                            {
                                giftCardBalanceMessage = "Annulation de rechargement: \t";
                            }
                        }
                        else if (request.TransactionType == 69) //Refund cancel 
                        {
                            if (request.Language == 1)
                            {
                                giftCardBalanceMessage = "Refund cancel: \t";
                            }
                            else if (request.Language == 0)
                            {
                                giftCardBalanceMessage = "Annulation de remboursement: \t";
                            }
                        }
                        transactionUrl = Cancel_Gift_Transaction(request);
                        transactionResponse = MakeRequest(transactionUrl, Build_Cancel_Query(request), request.GC_UserId, request.LogPath, Timeout, request.GC_NoDevice);
                        if (transactionResponse != null)
                        {
                            // A reversal reports its amount in the Amount field, not in
                            // Amount_Redeemed or Amount_Funded.
                            if (transactionResponse.Amount != null)
                            {
                                noTransactionUtil = transactionResponse.Transaction_Number;
                                amount = Convert.ToInt32(Convert.ToDecimal(transactionResponse.Amount, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                total = amount;
                                result = 1;
                            }
                            else if (transactionResponse.Error != null)
                            {
                                balanceError = true;
                                giftCardBalanceMessage += AckrooFormattedErrorMessage(request.Language, transactionResponse.Error, request.LogPath);
                            }
                        }
                        else
                        {
                            balanceError = true;
                            giftCardBalanceMessage += ConnectionErrorMessage(request.Language);
                        }
                        break;
                    }
            }

            // A receipt is built only for a successful call other than the communication test. It
            // uses the last reply stored in transactionResponse, which for a promo activation is
            // the reply from the credit or issue call.
            if (request.TransactionType != 49 && result == 1)
            {
                receipt = BuildReceipt(transactionResponse, request, out merchReceipt);
            }
            // A success or connection-error suffix is added only when no specific error text has
            // already been appended.
            if (balanceError == false)
            {
                if (result == 1)
                    giftCardBalanceMessage += SuccessMessage(request.Language);
                else
                    giftCardBalanceMessage += ConnectionErrorMessage(request.Language);
            }
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = noTransactionUtil;
            response.DeviceModel = request.DeviceModel;
            // Both print flags are always set to 1, even when result is 0 and receipt is empty.
            response.PrintReceipt = 1;
            response.Result = result;
            response.Message = giftCardBalanceMessage;
            response.Amount = amount;
            response.Total = total;
            response.CustomerReceipt = receipt;
            response.MerchantReceipt = merchReceipt;
            response.PrintHeader = 1;
            response.CardType = cardType;

            return true;
        }

        /// <summary>
        /// Builds the customer receipt as a JSON object with a line count and an array of lines,
        /// each 40 characters wide. The sections are: header, operation title, an amount line for
        /// everything except a balance, then gift, loyalty and optional earned and promotion
        /// balances. Returns the empty string when transactionResponse is null.
        /// </summary>
        private string BuildReceipt(Transaction transactionResponse, IVelbeTecRequest request, out string merchReceipt)
        {
            string ticketCustomer = "";
            string ticketMerchant = "";
            int typeDeLigne = 0;
            string description = "";

            int nbLignesCust = 0;

            // A local function that writes the header lines into the shared ticketCustomer and
            // nbLignesCust. The date and transaction-number lines appear only when the reply has
            // those fields; the card line and a blank line are always written.
            void printHeader()
            {
                if (transactionResponse.Transaction_Date_Time != null)
                {
                    typeDeLigne = 0;
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("DATE/TIME: ", transactionResponse.Transaction_Date_Time, 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("DATE/HEURE: ", transactionResponse.Transaction_Date_Time, 40);
                    }

                    // AddLineToTicket takes the ticket, the line counter, the line type and the
                    // text by reference. These outer variables are the only state that the receipt
                    // sections share.
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                }

                if (transactionResponse.Transaction_Number != null)
                {
                    typeDeLigne = 0;
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("TRANSACTION ID: ", transactionResponse.Transaction_Number, 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("NO TRANSACTION: ", transactionResponse.Transaction_Number, 40);
                    }

                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                }

                typeDeLigne = 0;
                // The card number is printed masked. For example, "1234567890123456" becomes
                // twelve asterisks followed by "3456".
                description = GetMaskedNumber(request.NoCard);

                if (request.Language == 1)
                {
                    description = TextWithSpaceBetween("CARD NUMBER: ", description, 40);
                }
                else if (request.Language == 0)
                {
                    description = TextWithSpaceBetween("NUMERO CARTE: ", description, 40);
                }

                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);

                // An invoice number of 0 is taken as absent and produces no line.
                if (request.NoCheck != 0)
                {
                    typeDeLigne = 0;
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("INVOICE#: ", Convert.ToString(request.NoCheck), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("FACTURE#: ", Convert.ToString(request.NoCheck), 40);
                    }

                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                }

                BlankLine(ref ticketCustomer, ref nbLignesCust, 0);
            }

            decimal amountFinal = 0;

            if (transactionResponse != null)
            {
                printHeader();
                // Each case sets the title and takes amountFinal from the reply field that the
                // matching SendTransaction branch read. amountFinal stays at 0 when that field is
                // missing.
                switch (request.TransactionType)
                {
                    case 40: //Redeem a card or 
                    case 33:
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
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount_Redeemed, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 39:   //Fund a card
                        if (request.Language == 1)
                        {
                            description = "FUND CARD";
                        }
                        else if (request.Language == 0)
                        {
                            description = "RECHARGEMENT CARTE";
                        }
                        if (transactionResponse.Amount_Funded != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount_Funded, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 47:   // activer une carte 
                        if (request.Language == 1)
                        {
                            description = "ACTIVATE CARD";
                        }
                        else if (request.Language == 0)
                        {
                            description = "ACTIVATION CARTE";
                        }
                        if (transactionResponse.Amount_Funded != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount_Funded, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 48:   //Refund a card
                        if (request.Language == 1)
                        {
                            description = "REFUND CARD";
                        }
                        else if (request.Language == 0)
                        {
                            description = "REMBOURSEMENT CARTE";
                        }
                        if (transactionResponse.Amount_Funded != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount_Funded, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 34:   //Balance a card
                        if (request.Language == 1)
                        {
                            description = "BALANCE";
                        }
                        else if (request.Language == 0)
                        {
                            description = "SOLDE";
                        }
                        // A balance reply carries Gift and Loyalty instead of the balance fields,
                        // so they are copied into Gc_Balance and El_Balance for the balance
                        // section below.
                        transactionResponse.Gc_Balance = transactionResponse.Gift;
                        transactionResponse.El_Balance = transactionResponse.Loyalty;
                        break;
                    case 43:
                        if (request.Language == 1)
                        {
                            description = "CASH OUT";
                        }
                        else if (request.Language == 0)
                        {
                            description = "ENCAISSEMENT SOLDE";
                        }
                        if (transactionResponse.Amount_Redeemed != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount_Redeemed, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 35:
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
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 68:
                        if (request.Language == 1)
                        {
                            description = "FUND CARD CANCEL";
                        }
                        else if (request.Language == 0)
                        {
                            description = "ANNULATION RECHARGEMENT CARTE";
                        }
                        if (transactionResponse.Amount != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 69:
                        if (request.Language == 1)
                        {
                            description = "REFUND CARD CANCEL";
                        }
                        else if (request.Language == 0)
                        {
                            description = "ANNULATION REMBOURSEMENT CARTE";
                        }
                        if (transactionResponse.Amount != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture);
                        }
                        break;
                    case 67:
                        if (request.Language == 1)
                        {
                            description = "ACTIVATE CARD CANCEL";
                        }
                        else if (request.Language == 0)
                        {
                            description = "ANNULATION ACTIVATION CARTE";
                        }
                        if (transactionResponse.Amount != null)
                        {
                            amountFinal = Convert.ToDecimal(transactionResponse.Amount, CultureInfo.InvariantCulture);
                        }
                        break;
                }

                typeDeLigne = 0;
                description = TextWithSpaceAtTheEnd(description, 40, true);
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);

                if (request.TransactionType != 34)
                {
                    BlankLine(ref ticketCustomer, ref nbLignesCust, 0);

                    typeDeLigne = 0;
                    if (request.Language == 1)
                    {
                        // The amount is formatted with two decimals: a reply amount of "7.5"
                        // prints as "$7.50".
                        description = TextWithSpaceBetween("AMOUNT: ", "$" + amountFinal.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("MONTANT: ", "$" + amountFinal.ToString("0.00"), 40);
                    }

                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                }

                BlankLine(ref ticketCustomer, ref nbLignesCust, 0);

                typeDeLigne = 0;
                if (request.Language == 1)
                {
                    description = "BALANCES";
                }
                else if (request.Language == 0)
                {
                    description = "SOLDES";
                }
                description = TextWithSpaceAtTheEnd(description, 40);
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);

                // amountFinal is reset before each balance line, so a missing balance prints as
                // "$0.00" instead of carrying over the previous amount.
                amountFinal = 0;
                if (transactionResponse.Gc_Balance != null)
                {
                    amountFinal = Convert.ToDecimal(transactionResponse.Gc_Balance, CultureInfo.InvariantCulture);
                }
                typeDeLigne = 0;
                if (request.Language == 1)
                {
                    description = TextWithSpaceBetween(" GIFT: ", "$" + amountFinal.ToString("0.00"), 40);
                }
                else if (request.Language == 0)
                {
                    description = TextWithSpaceBetween(" CADEAU: ", "$" + amountFinal.ToString("0.00"), 40);
                }
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);

                amountFinal = 0;
                if (transactionResponse.El_Balance != null)
                {
                    amountFinal = Convert.ToDecimal(transactionResponse.El_Balance, CultureInfo.InvariantCulture);
                }
                typeDeLigne = 0;
                if (request.Language == 1)
                {
                    description = TextWithSpaceBetween(" LOYALTY: ", "$" + amountFinal.ToString("0.00"), 40);
                }
                else if (request.Language == 0)
                {
                    description = TextWithSpaceBetween(" FIDELITE: ", "$" + amountFinal.ToString("0.00"), 40);
                }
                AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                // The earned and promotion lines appear only when the reply includes those fields.
                if (transactionResponse.Loyalty_Earned_Balance != null)
                {
                    typeDeLigne = 0;
                    amountFinal = Convert.ToDecimal(transactionResponse.Loyalty_Earned_Balance, CultureInfo.InvariantCulture);
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("  EARNED: ", "$" + amountFinal.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("  GAGNE: ", "$" + amountFinal.ToString("0.00"), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                }

                if (transactionResponse.Promo_Balance != null)
                {
                    typeDeLigne = 0;
                    amountFinal = Convert.ToDecimal(transactionResponse.Promo_Balance, CultureInfo.InvariantCulture);
                    if (request.Language == 1)
                    {
                        description = TextWithSpaceBetween("  PROMOTION: ", "$" + amountFinal.ToString("0.00"), 40);
                    }
                    else if (request.Language == 0)
                    {
                        description = TextWithSpaceBetween("  PROMOTION: ", "$" + amountFinal.ToString("0.00"), 40);
                    }
                    AddLineToTicket(ref ticketCustomer, ref nbLignesCust, ref typeDeLigne, ref description);
                }
                // The last character of the accumulated lines is dropped before the text is
                // wrapped. The result then reads, for example, { "LineCount": 12, "Lines": [...]
                // }.
                ticketCustomer = ticketCustomer.Substring(0, ticketCustomer.Length - 1); //REMOVE LAST '|'
                ticketCustomer = "{ \"LineCount\": " + nbLignesCust.ToString() + ", \"Lines\": [" + ticketCustomer + "] }";
            }
            merchReceipt = ticketMerchant;

            return ticketCustomer;
        }

        /// <summary>
        /// Each helper passes one endpoint path and the configured GC_Host1 to
        /// Client.CreateRequest, and the result is used as the request address.
        /// </summary>
        private string Issue_Gift_Card_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/gift/issue", request.GC_Host1);
        }

        private string Refund_Gift_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/gift/refund", request.GC_Host1);
        }

        private string Fund_Gift_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/gift/credit", request.GC_Host1);
        }

        private string Redeem_Gift_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/debit", request.GC_Host1);
        }
        private string Cancel_Gift_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/reversal", request.GC_Host1);
        }
        /// <summary>
        /// Type 33 in SendTransaction uses this partial-debit path, while type 40 uses the plain
        /// debit path.
        /// </summary>
        private string Redeem_Partial_Gift_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/debit/partial", request.GC_Host1);
        }
        /// <summary>
        /// The balance path is also used for the communication test and for the promo Active check,
        /// always with a GET request.
        /// </summary>
        private string Card_Balance_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/device/card", request.GC_Host1);
        }
        private string CashOut_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/gift/debit/cash", request.GC_Host1);
        }
        /// <summary>
        /// The two promo paths are used only by card activation when CardType is 1, paired with
        /// Build_Promo_Query.
        /// </summary>
        private string Issue_Promo_Card_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/promo/issue", request.GC_Host1);
        }
        private string Fund_Promo_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/transaction/promo/credit", request.GC_Host1);
        }
        private string State_Transaction(IVelbeTecRequest request)
        {
            return Client.CreateRequest("/device/card", request.GC_Host1);
        }

        /// <summary>
        /// Parses the reply into T, skipping null values and members that T lacks. Empty or null
        /// text gives a new T. A parse failure is logged and also gives a new T, so callers get an
        /// object with all fields null instead of an exception.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath) where T : new()
        {
            JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore, /*Ignore NULL values in the JSON data*/
                MissingMemberHandling = MissingMemberHandling.Ignore
            };
            if (string.IsNullOrEmpty(json_data))
            {
                return new T();
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, jsonSerializerSettings);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, logPath);
                return new T();
            }
        }

        /// <summary>
        /// request.Amount is in cents and is sent in units with a dot as the decimal separator. For
        /// example, 1250 becomes 12.5 as a double, which ReplaceCommaByDot keeps as "12.5" even
        /// under a culture whose ToString would write "12,5".
        /// </summary>
        public static string Build_Transaction_Query(IVelbeTecRequest request)
        {
            string amountResult = ((double)request.Amount / (double)100).ToString();

            amountResult = ReplaceCommaByDot(amountResult);

            return "device_id=" + request.GC_NoDevice + "&cardnumber=" +
                                request.NoCard + "&amount=" + amountResult;
        }

        /// <summary>
        /// Builds the body for a reversal, naming the card and the transaction number to cancel.
        /// </summary>
        public static string Build_Cancel_Query(IVelbeTecRequest request)
        {
            return "device_id=" + request.GC_NoDevice + "&cardnumber=" +
                                request.NoCard + "&transaction_number=" +
                                request.NoTransaction;
        }

        /// <summary>
        /// Unlike the other builders, this one starts with "?" because the GET overload appends it
        /// to the address.
        /// </summary>
        public static string Build_CardBalance_Query(IVelbeTecRequest request)
        {
            return "?device_id=" + request.GC_NoDevice
                + "&cardnumber=" + request.NoCard;
        }

        /// <summary>
        /// The cash-out body names only the device and the card; the service chooses the amount.
        /// </summary>
        public static string Build_CashOut_Query(IVelbeTecRequest request)
        {
            return "device_id=" + request.GC_NoDevice + "&cardnumber=" + request.NoCard;
        }

        /// <summary>
        /// The amount is converted as in Build_Transaction_Query, with request.Expiration appended
        /// as expiration_date.
        /// </summary>
        public static string Build_Promo_Query(IVelbeTecRequest request)
        {
            string amountResult = ((double)request.Amount / (double)100).ToString();

            amountResult = ReplaceCommaByDot(amountResult);

            return "device_id=" + request.GC_NoDevice + "&cardnumber=" +
                                request.NoCard + "&amount=" + amountResult + "&expiration_date=" + request.Expiration;
        }

        /// <summary>
        /// The ';' and '?' characters are removed first, so that only the remaining characters are
        /// counted. Numbers of four characters or fewer are returned unmasked.
        /// </summary>
        private string GetMaskedNumber(string noCard)
        {
            string cardMasked = "";
            noCard = noCard.Replace(";", "");
            noCard = noCard.Replace("?", "");

            if (noCard.Length > 4)
            {
                cardMasked = new string('*', noCard.Length - 4) + noCard.Substring(noCard.Length - 4, 4);
            }
            else
            {
                cardMasked = noCard;
            }
            return cardMasked;
        }

        /// <summary>
        /// Sends query as a POST body and parses the reply. Each occurrence of textToChange in the
        /// logged copy is replaced by the same number of 'x' characters; callers pass GC_NoDevice.
        /// On an exception it does not return null but the result of parsing the exception message,
        /// so SendTransaction's null checks rarely apply after this overload.
        /// </summary>
        public static Transaction MakeRequest(string requestUrl, string query, string oauth_token, string logPath, int timeout, string textToChange)
        {
            try
            {
                string queryToLog = query;
                queryToLog = queryToLog.Replace(textToChange, new string('x', textToChange.Length));
                EftProcessTools.LogToFile("AC <- " + queryToLog, logPath);
                // The raw reply is logged before parsing, so a malformed reply still appears in
                // the log together with the parse error.
                string response = Client.HttpPost(requestUrl, query, oauth_token, timeout);
                EftProcessTools.LogToFile("AC -> " + response, logPath);

                return _download_serialized_json_data<Transaction>(response, logPath);
            }
            catch (Exception e)
            {
                Transaction result = _download_serialized_json_data<Transaction>(e.Message, logPath);
                EftProcessTools.LogToFile("AC -> " + e.Message, logPath);
                return result;
            }
        }

        /// <summary>
        /// The GET counterpart: the query is already part of requestUrl, so masking is applied to
        /// the whole address. Unlike the POST overload, it returns null on any exception, which is
        /// what SendTransaction's connection-error branches check for.
        /// </summary>
        public static Transaction MakeRequest(string requestUrl, string oauth_token, string logPath, int timeout, string textToChange)
        {
            try
            {
                string queryToLog = requestUrl;
                queryToLog = queryToLog.Replace(textToChange, new string('x', textToChange.Length));
                EftProcessTools.LogToFile("AC <- " + queryToLog, logPath);
                string response = Client.HttpGet(requestUrl, oauth_token, logPath, timeout);
                EftProcessTools.LogToFile("AC -> " + response, logPath);

                return _download_serialized_json_data<Transaction>(response, logPath);
            }
            catch (Exception e)
            {
                _download_serialized_json_data<Transaction>(e.Message, logPath);
                EftProcessTools.LogToFile("AC -> " + e.Message, logPath);
                return null;
            }
        }
    }
}
