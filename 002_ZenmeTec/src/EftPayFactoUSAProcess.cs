/*
 * Drives a card payment through an external EFT component. SendTransaction picks a command word
 * from the request's transaction type, Transaction builds an XML request from request fields, and
 * the reply XML is flattened into a dictionary of leaf elements. Amounts, card data, the result
 * and the receipts are then read from that dictionary into the response. OpenPort and ClosePort
 * only echo request fields into the response and report success; OpenPort also copies connection
 * settings into pipeValues and stamps its TransactionTime. Amounts are integer cents inside the
 * class and two-decimal strings in the XML.
 */
namespace ZenmeTec
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using System.Xml.Linq;

	/// <summary>
	/// Relies on LogToFile, IsNumeric, ReplaceCommaByDot, TextWithSpaceAtTheEnd, AddLineToTicket
	/// and BlankLine from its base EftProcessTools.
	/// </summary>
	public class EftPayFactoUSAProcess:EftProcessTools
    {
        /// <summary>
        /// Log target for helpers that take no log path. SendTransaction sets it at the start of
        /// each call, so it holds the path of the latest call and is empty before the first.
        /// </summary>
        private string activeLogPath = "";
        
        /// <summary>
        /// Reports success without touching any device. wfSetting is always true, so Result becomes
        /// 1 and the message is the fixed OK text. The request's connection, merchant and
        /// credential settings are then copied into pipeValues.
        /// </summary>
        public Boolean OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Boolean wfSetting = true;

            string erreurMessage = "OPEN PORT OK";

            response.Result = Convert.ToInt32(wfSetting);
            response.Message = erreurMessage;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            if (wfSetting)
            {
                pipeValues.Acquirer = request.Acquirer;
                pipeValues.NoDevice = request.NoDevice;
                pipeValues.Timeout = request.Timeout;
                pipeValues.NoPort = request.NoPort;
                pipeValues.CommunicationType = request.CommunicationType;
                pipeValues.IpAddress = request.IpAddress;
                pipeValues.Language = request.Language;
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
                // Overwrites the stamp on each call; SendTransaction reads the previous stamp
                // before calling this method.
                pipeValues.TransactionTime = DateTime.Now;
            }

            return wfSetting;
        }

        /// <summary>
        /// Performs no I/O and always reports success, echoing acquirer, transaction type and
        /// device model; pipeValues is left unchanged.
        /// </summary>
        public Boolean ClosePort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Boolean wfSetting = true;
            string erreurMessage = "CLOSE PORT OK";

            response.Result = Convert.ToInt32(wfSetting);
            response.Message = erreurMessage;

            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel ;

            return wfSetting;
        }

        /// <summary>
        /// Returns true on every path, so the real outcome is response.Result. That value stays 0
        /// unless a reply was received and contains Result="SUCCESS". All response amount fields
        /// are in cents and stay 0 when no reply was parsed.
        /// </summary>
        public Boolean SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Boolean verifySignature = false;
            int intAmt = 0;
            int otherAmt = 0; //tip
            int feesAmt = 0;
            int intAmt2 = 0;
            int intResult = 0;
            int cardType = 0;
            string noFolio = "";
            string tokenData = "";
            string cardHolderName = "";
            // Kept when the exchange fails or returns an empty reply, and replaced by the French
            // text just below for French requests; other language values keep this English
            // default.
            string erreurMessage = "TRANSACTION NOT COMPLETED";

            string last4 = "";
            string receiptCustomer = "";
            string receiptMerchant = "";

            string customerCard = "";

            string textToSend = "";
            string textToSendFromExchange = "";
            Boolean openPortNeeded = true;

            // Holds every leaf element of the reply XML, keyed by local name; repeated names get
            // _0, _1 suffixes.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            activeLogPath = request.LogPath;

            if (request.Language == (int)Language.French)
            {
                erreurMessage = "TRANSACTION NON COMPLETÉE";
            }

            // Read before OpenPort runs, so this is the time stamped by the previous OpenPort on
            // the same pipeValues.
            DateTime expireDateTime = pipeValues.TransactionTime;
            // Also refreshes pipeValues from the request before anything is sent.
            openPortNeeded = OpenPort(request, response, pipeValues);



            // An empty license token stops the exchange; Result stays 0 and only the message
            // changes, in English or French.
            if (string.IsNullOrEmpty(request.Authorization))
            {
                openPortNeeded = false;
                if (request.Language == (int)Language.English)
                {
                    erreurMessage = "MISSING COMMUNICATION TOKEN";
                }
                else if (request.Language == (int)Language.French)
                {
                    erreurMessage = "JETON DE COMMUNICATION MANQUANT";
                }
            }
            else if (openPortNeeded)
            {
                // Maps the transaction type to the command word sent in the type element. A type
                // with no case here leaves textToSend empty, and that empty string is still passed
                // to DoAction.
                switch (request.TransactionType)
                {
                    case (int)TransactionType.SALE:
                        textToSend = Transaction(request, "EMVSALE");
                        break;

                    case (int)TransactionType.RETURN:
                        textToSend = Transaction(request, "EMVRETURN");
                        break;

                    // A void's command is chosen by the original transaction type. POS variants
                    // share the command of their base type, and any other original type leaves
                    // textToSend empty.
                    case (int)TransactionType.VOID:
                        if (request.OriginalTransactionType == (int)TransactionType.SALE || request.OriginalTransactionType == (int)TransactionType.SALE_POS)
                        {
                            textToSend = Transaction(request, "EMVVOIDSALE");
                        }
                        else if (request.OriginalTransactionType == (int)TransactionType.RETURN)
                        {
                            textToSend = Transaction(request, "EMVVOIDRETURN");
                        }
                        else if (request.OriginalTransactionType == (int)TransactionType.PRE_AUTH || request.OriginalTransactionType == (int)TransactionType.PRE_AUTH_POS)
                        {
                            textToSend = Transaction(request, "EMVVOIDPREAUTH");
                        }
                        else if (request.OriginalTransactionType == (int)TransactionType.COMPLETE || request.OriginalTransactionType == (int)TransactionType.COMPLETE_POS)
                        {
                            textToSend = Transaction(request, "EMVVOIDFINALIZE");
                        }

                        break;

                    // WITH is sent as a void of a return.
                    case (int)TransactionType.WITH:
                        textToSend = Transaction(request, "EMVVOIDRETURN");
                        break;


                    case (int)TransactionType.PRE_AUTH:
                        textToSend = Transaction(request, "EMVPREAUTH");
                        break;

                    case (int)TransactionType.COMPLETE:
                        textToSend = Transaction(request, "EMVFINALIZE");
                        break;
                    // COMPLETE_POS and ADJUST_TIP both send EMVMODIFYTIPS, which carries the
                    // original amount, the surcharge and the reference number.
                    case (int)TransactionType.COMPLETE_POS:
                    case (int)TransactionType.ADJUST_TIP:
                        textToSend = Transaction(request, "EMVMODIFYTIPS");
                        break;
                    case (int)TransactionType.TEST:
                        textToSend = Transaction(request, "PING");
                        break;

                    case (int)TransactionType.CLOSE_BATCH:
                        textToSend = Transaction(request, "CLOSEBATCH");
                        break;

                    case (int)TransactionType.ADJUST_PRE_AUTH:
                        textToSend = Transaction(request, "EMVADJUSTPREAUTH");
                        break;
                }

                try
                {
                    EFT_RENLAREX.EFTMain eft = new EFT_RENLAREX.EFTMain();
                    // Masks the license token before logging. string.Replace throws on an empty
                    // search value, and the empty-token branch above keeps that from happening
                    // here.
                    LogToFile("STP <- " + textToSend.Replace(request.Authorization, "****"), request.LogPath);

                    // An empty reply skips all parsing, leaving the zero and empty defaults in the
                    // response.
                    textToSendFromExchange = eft.DoAction(textToSend);
                    if (textToSendFromExchange != "")
                    {
                        LogToFile("STP -> " + textToSendFromExchange, request.LogPath);
                        // Parse errors and any later exception are caught below and logged; values
                        // already set before the throw, such as intResult, are kept.
                        XDocument doc = XDocument.Parse(textToSendFromExchange);
                        // Only elements without child elements are kept, so nesting is flattened.
                        // Attributes are not captured, which is why the result is read from the
                        // raw text instead.
                        var lastNodes = doc.Descendants().Where(p => !p.HasElements);
                        foreach (var item in lastNodes)
                        {
                            int i = 0;
                            string key = item.Name.LocalName;
                            // Example: a third Line element finds Line and Line_0 already taken,
                            // so it is stored as Line_1. The counter i restarts at 0 for each
                            // element.
                            while (dictionary.ContainsKey(key))
                            {
                                key = item.Name.LocalName + "_" + i++;
                            }
                            dictionary.Add(key, item.Value);
                        }

                        intResult = Validate_Result(textToSendFromExchange); ;
                        noFolio = Find_Item(dictionary, "RefNo");
                        tokenData = Find_Item(dictionary, "TokenData");
                        cardHolderName = Find_Item(dictionary, "CardholderName");
                        // The message depends only on intResult and the language, not on any text
                        // in the reply.
                        erreurMessage = Find_ReturnMessage(request, intResult);
                        // Keeps the last four characters of the masked value; values shorter than
                        // four characters are kept whole.
                        last4 = Find_Item(dictionary, "MaskedFolio");
                        if (last4.Length >= 4)
                            last4 = last4.Substring(last4.Length - 4);
                        string surchargeAmt = Find_Item(dictionary, "SurchargeAmount"); ;
                        if (surchargeAmt != "" && IsNumeric(surchargeAmt))
                        {
                            // Converts dollars to cents, so 2.50 becomes 250. On ADJUST_TIP, a
                            // zero surcharge in the reply falls back to the request's
                            // SurchargeFees.
                            feesAmt = Convert.ToInt32(Convert.ToDecimal(surchargeAmt, CultureInfo.InvariantCulture) * 100);
                            if (feesAmt.CompareTo(0) == 0 && request.TransactionType == (int)TransactionType.ADJUST_TIP)
                            {
                                feesAmt = request.SurchargeFees;
                            }
                        }

                        surchargeAmt = Find_Item(dictionary, "TipAmount"); ;
                        if (surchargeAmt != "" && IsNumeric(surchargeAmt))
                        {
                            // On ADJUST_TIP, a zero tip is derived from the request instead:
                            // Amount 2300 and OriginalAmount 2000 give 300.
                            otherAmt = Convert.ToInt32(Convert.ToDecimal(surchargeAmt, CultureInfo.InvariantCulture) * 100);
                            if (otherAmt.CompareTo(0) == 0 && request.TransactionType == (int)TransactionType.ADJUST_TIP)
                            {
                                otherAmt = request.Amount - request.OriginalAmount;
                            }
                        }
                        // Total in cents. Without a numeric Amount, ADJUST_TIP rebuilds it as
                        // original amount plus fees plus tip, and every other type takes
                        // request.Amount.
                        surchargeAmt = Find_Item(dictionary, "Amount"); ;
                        if (surchargeAmt != "" && IsNumeric(surchargeAmt))
                        {
                            intAmt2 = Convert.ToInt32(Convert.ToDecimal(surchargeAmt, CultureInfo.InvariantCulture) * 100);
                        }
                        else if (request.TransactionType == (int)TransactionType.ADJUST_TIP)
                        {
                            intAmt2 = request.OriginalAmount + feesAmt + otherAmt; ;
                        }
                        else
                        {
                            intAmt2 = request.Amount;
                        }

                        // Caps the fee at the total, so the base amount computed below cannot go
                        // negative.
                        if (feesAmt > intAmt2)
                            feesAmt = intAmt2; 


                        // Splits the total into base and tip. Total 2500, fees 100 and
                        // request.Amount 2000 give Amount 2000 and tip 400, replacing any
                        // TipAmount read above. When total minus fees is below request.Amount, the
                        // base becomes that difference and the earlier tip stays.
                        if (intAmt2 - feesAmt >= request.Amount)
                        {
                            intAmt = request.Amount;
                            otherAmt = intAmt2 - feesAmt - request.Amount;
                        }
                        else if (intAmt2 - feesAmt < request.Amount)
                        {
                            intAmt = intAmt2 - feesAmt;
                        }


                        // Compared to yes without regard to case; a missing element leaves
                        // verifySignature false.
                        surchargeAmt = Find_Item(dictionary, "SignatureRequired");
                        if (surchargeAmt != "")
                        {
                            verifySignature = surchargeAmt.ToLower().Equals("yes") ? true : false;
                        }

                        customerCard = Find_Item(dictionary, "CardType");
                        cardType = GetTypeFromCustomerCard(customerCard);

                        // Both receipts are built from the Line and SecondLine entries of the same
                        // dictionary.
                        MakeReceipts(dictionary, request.LogPath, out receiptCustomer, out receiptMerchant);
                    }
                }
                catch (Exception exception)
                {
                    LogToFile("***Error: " + exception.Message, request.LogPath);
                }
            }
            else
            {
                // Reached when OpenPort returns false while a token is present; reports a
                // communication error in English or French.
                intResult = 0;
                openPortNeeded = false;

                if (request.Language == (int)Language.English)
                {
                    erreurMessage = "COMMUNICATION ERROR";
                }
                else if (request.Language == (int)Language.French)
                {
                    erreurMessage = "ERREUR DE COMMUNICATION";
                }
            }

            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = noFolio;
            response.DeviceModel = request.DeviceModel ;
            // The receipt-printing, tip and header flags are fixed values, independent of the
            // reply.
            response.PrintReceipt = (int)OptionWindow.Yes;

            response.Result = intResult;
            response.Message = erreurMessage;
            response.Amount = intAmt;
            response.Amount2 = otherAmt;
            response.NameOnCard = cardHolderName;

            response.SurchargeFees = feesAmt;
            response.Tip = (int)OptionWindow.Yes;
            // Total is the full charged amount in cents, including fees and tip, while Amount and
            // Amount2 hold the base and the tip.
            response.Total = intAmt2;
            response.CustomerReceipt = receiptCustomer;
            response.MerchantReceipt = receiptMerchant;
            // The report detail reuses the merchant receipt text.
            response.ReportDetail = receiptMerchant;

            response.CardBrand = cardType;
            response.PrintHeader = (int)OptionWindow.No;
            response.Last4 = last4;
            response.TokenData = tokenData;
            response.VerifySignature = verifySignature ? (int)OptionWindow.Yes : (int)OptionWindow.No;

            return true;
        }

        /// <summary>
        /// Returns Approved only when the raw reply contains Result="SUCCESS" with exactly that
        /// case and quoting; otherwise it returns 0. IndexOf gives -1 when the text is absent, so
        /// adding 1 yields 0 only in that case.
        /// </summary>
        private int Validate_Result(string xmlResult)
        {
            int resultInt = 0;
            try
            {
                if (xmlResult.IndexOf("Result=\"SUCCESS\"") + 1 != 0)
                {
                    resultInt = (int)Result.Approved;
                }
            }
            catch (Exception exception)
            {
                LogToFile("***Error with " + xmlResult + ": " + exception.ToString(), activeLogPath);
                resultInt = (int)Result.NotValidated;
            }
            return resultInt;
        }

        /// <summary>
        /// Scans linearly for an exact key match and returns its value, or an empty string when the
        /// key is absent. Because the match is exact, suffixed duplicates such as RefNo_0 are never
        /// returned.
        /// </summary>
        private string Find_Item(Dictionary<string, string> dictionary, string searchItem)
        {
            string result = "";
            try
            {
                for (int i = 0; i < dictionary.Count; i++)
                {
                    KeyValuePair<string, string> item = dictionary.ElementAt(i);
                    var itemKey = item.Key;
                    var itemValue = item.Value;

                    if (itemKey == searchItem)
                    {
                        result = itemValue;
                    }
                }
            }
            catch (Exception exception)
            {
                LogToFile("***Error with " + searchItem + ": " + exception.ToString(), activeLogPath);
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Chooses a fixed success or failure text by language. A language other than English or
        /// French yields an empty string, which then becomes the response message.
        /// </summary>
        private string Find_ReturnMessage(IVelbeTecRequest request, int result)
        {
            string returnMessage = "";

            try
            {
                //Approved
                if (result == (int)Result.Approved)
                {
                    if (request.Language == (int)Language.English)
                    {
                        returnMessage = "SUCCESS";
                    }
                    else if (request.Language == (int)Language.French)
                    {
                        returnMessage = "SUCCÈS";
                    }
                }
                else if (request.Language == (int)Language.English)
                {
                    returnMessage = "TRANSACTION NOT COMPLETED";
                }
                else if (request.Language == (int)Language.French)
                {
                    returnMessage = "TRANSACTION NON COMPLETÉE";
                }
            }
            catch (Exception exception)
            {
                LogToFile("***Error with " + result.ToString() + ": " + exception.ToString(), activeLogPath);
                returnMessage = "SUCCESS";
            }
            return returnMessage;
        }

        /// <summary>
        /// Maps the reply's CardType text to a CardType value. Matching is case-sensitive: INTERAC,
        /// FLASH and DEBIT all count as debit, and anything else, including an empty string, is
        /// Unknown.
        /// </summary>
        private int GetTypeFromCustomerCard(string customerCard)
        {
            int cardType;
            try
            {
                // Determine the card type
                switch (customerCard)
                {
                    case "INTERAC":
                    case "FLASH":
                    case "DEBIT":
                        cardType = (int)CardType.Debit;
                        break;
                    case "VISA":
                        cardType = (int)CardType.Visa;
                        break;
                    case "MASTERCARD":
                        cardType = (int)CardType.MasterCard;
                        break;
                    case "AMEX":
                        cardType = (int)CardType.Amex;
                        break;
                    case "DISCOVER":
                        cardType = (int)CardType.Discover;
                        break;
                    case "GIFT":
                        cardType = (int)CardType.GC;
                        break;
                    default:
                        cardType = (int)CardType.Unknown;
                        break;
                }
            }
            catch (Exception exception)
            {
                LogToFile("***Error with " + customerCard + ": " + exception.ToString(), activeLogPath);
                cardType = (int)CardType.Unknown;
            }
            return cardType;
        }



        /// <summary>
        /// Builds the request XML by string concatenation, with the given command in the type
        /// element; returns an empty string if formatting throws. PING and CLOSEBATCH carry only
        /// the type and the settings.
        /// </summary>
        private string Transaction(IVelbeTecRequest request, string transactionType)
        {
            String result = "";
            try
            {
                // Converts cents to two-decimal text, so 1234 becomes 12.34. The format uses the
                // current culture, which may produce a comma, so each result goes through
                // ReplaceCommaByDot.
                decimal amount_local = ((decimal)request.Amount / 100);
                String amountString = String.Format("{0:0.00}", amount_local);
                amountString = ReplaceCommaByDot(amountString);

                // Tax is Amount minus TotalBeforeTaxes: 1150 and 1000 give 1.50.
                decimal TaxAmount_local = ((decimal)(request.Amount - request.TotalBeforeTaxes) / 100);
                String TaxAmountString = String.Format("{0:0.00}", TaxAmount_local);
                TaxAmountString = ReplaceCommaByDot(TaxAmountString);

                amount_local = ((decimal)request.OriginalAmount / 100);
                String OriginalAmountString = String.Format("{0:0.00}", amount_local);
                OriginalAmountString = ReplaceCommaByDot(OriginalAmountString);

                amount_local = ((decimal)request.SurchargeFees / 100);
                String SurchargeAmountString = String.Format("{0:0.00}", amount_local);
                SurchargeAmountString = ReplaceCommaByDot(SurchargeAmountString);


                result = "<eftrequest>" + Environment.NewLine +  
                            "<transaction>" + Environment.NewLine +
                                "<type>" + transactionType + "</type>" + Environment.NewLine ;

                if(transactionType != "PING" && transactionType != "CLOSEBATCH")
                {
                    // The id is NoCheck padded to eight digits followed by PaymentNumber padded to
                    // three: check 42 and payment 3 give 00000042003. The paymentnumber element
                    // takes PaymentNumber modulo 254, so 300 is sent as 046.
                    result += "<id>" + request.NoCheck.ToString("D8") + request.PaymentNumber.ToString("D3") + "</id>" + Environment.NewLine +
                    "<merchant>" + request.NoMerchant + "</merchant>" + Environment.NewLine +
                    "<employe>" + request.NoEmployee.ToString() + "</employe>" + Environment.NewLine +
                    "<employename>" + request.NameEmployee + "</employename>" + Environment.NewLine +
                    "<invoice>" + request.NoCheck.ToString() + "</invoice>" + Environment.NewLine +
                    "<paymentnumber>" + (request.PaymentNumber % 254).ToString("D3") + "</paymentnumber>" + Environment.NewLine +
                    "<identity>" + request.NoDevice + "</identity>" + Environment.NewLine +
                    "<terminal>" + request.NoStation.ToString() + "</terminal>" + Environment.NewLine +
                    "<amount>" + amountString + "</amount>" + Environment.NewLine +
                    "<taxamount>" + TaxAmountString + "</taxamount>" + Environment.NewLine ;

                }
                
                // Finalize and tip-change commands send the original amount as preamount;
                // EMVMODIFYTIPS also sends the request's surcharge.
                if (transactionType == "EMVFINALIZE" || transactionType == "EMVADJUSTFINALIZE" || transactionType == "EMVMODIFYTIPS" )
                {
                    result += "<preamount>" + OriginalAmountString + "</preamount>" + Environment.NewLine;
                }
                if (transactionType == "EMVMODIFYTIPS")
                {
                    result += "<surcharge>" + SurchargeAmountString + "</surcharge>" + Environment.NewLine;
                }

                // Commands that act on an earlier transaction reference it through refno, taken
                // from request.NoTransaction.
                if (transactionType == "EMVADJUSTPREAUTH" ||
                    transactionType == "EMVADJUSTFINALIZE" ||
                    transactionType == "EMVFINALIZE" ||
                    transactionType == "EMVVOIDSALE" ||
                    transactionType == "EMVVOIDRETURN" ||
                    transactionType == "EMVVOIDPREAUTH" ||
                    transactionType == "EMVVOIDFINALIZE" ||
                    transactionType == "EMVMODIFYTIPS")
                {
                    result +=   "<refno>" + request.NoTransaction + "</refno>" + Environment.NewLine ;
                }

                if (transactionType == "EMVVOIDSALE" || transactionType == "EMVVOIDRETURN")// Void of a gift transaction
                {
                    // Any nonzero value marks a sale or return void as a gift transaction.
                    if (request.IsGiftTransactionManagedByEft != 0)
                    {
                        result += "<gift>true</gift>" + Environment.NewLine;
                    }
                }

                if (transactionType == "EMVADJUSTPREAUTH" || transactionType == "EMVADJUSTFINALIZE")
                {
                    result += "<tokendata>" + request.TokenData + "</tokendata>" + Environment.NewLine;
                }

                // The settings block closes every request and includes the license token, which
                // SendTransaction masks before logging.
                result += "</transaction>" + Environment.NewLine +
                            "<settings>" + Environment.NewLine +
                                "<ipaddress>" + request.IpAddress + "</ipaddress>" + Environment.NewLine +
                                "<license>" + request.Authorization + "</license>" + Environment.NewLine +
                                "<postalcode>12345</postalcode>" + Environment.NewLine +
                                "<storeid>1</storeid>" + Environment.NewLine +
                            "</settings>" + Environment.NewLine +
                          "</eftrequest>";
            }
            catch (Exception exception)
            {
                LogToFile("***Error: " + exception.Message, request.LogPath);
            }

            return result;
        }

        /// <summary>
        /// Splits reply entries into two receipts by key prefix, in dictionary enumeration order:
        /// keys starting with Line go to the customer receipt and keys starting with SecondLine to
        /// the merchant receipt. Each receipt becomes a JSON-like object with its line count and
        /// lines, or an empty string if it gathered no text. Both receipts are empty after any
        /// exception.
        /// </summary>
        private void MakeReceipts(Dictionary<string, string> dictionary, string logPath, out string receiptCustomer, out string receiptMerchant)
        {
            int newLine = 0;
            string ticketCustomer = "";
            string ticketMerchant = "";
            int lineCount = 0;
            int lineMerchantCount = 0;
            string receiptLine = "";


            receiptCustomer = "";
            receiptMerchant = "";

            try
            {
                for (int i = 0; i < dictionary.Count; i++)
                {
                    KeyValuePair<string, string> item = dictionary.ElementAt(i);
                    var itemKey = item.Key;
                    var itemValue = item.Value;

                    if (itemKey.StartsWith("Line"))
                    {
                        receiptLine = itemValue;
                        // Lines of exactly 36 characters are added as they are, and empty lines go
                        // through BlankLine. Any other length, shorter or longer, is passed to
                        // TextWithSpaceAtTheEnd with width 36 before being added.
                        if (receiptLine.Length == 36)
                        {
                            newLine = (int)OptionWindow.No;
                            AddLineToTicket(ref ticketCustomer, ref lineCount, ref newLine, ref receiptLine);
                        }
                        else if (receiptLine.Length == 0)
                        {
                            BlankLine(ref ticketCustomer, ref lineCount, (int)OptionWindow.No);
                        }
                        else
                        {
                            newLine = (int)OptionWindow.No;
                            receiptLine = TextWithSpaceAtTheEnd(receiptLine, 36, true);
                            AddLineToTicket(ref ticketCustomer, ref lineCount, ref newLine, ref receiptLine);
                        }

                    }
                    else if (itemKey.StartsWith("SecondLine"))
                    {
                        receiptLine = itemValue;
                        if (receiptLine.Length == 36)
                        {
                            newLine = (int)OptionWindow.No;
                            AddLineToTicket(ref ticketMerchant, ref lineMerchantCount, ref newLine, ref receiptLine);
                        }
                        else if (receiptLine.Length == 0)
                        {
                            BlankLine(ref ticketMerchant, ref lineMerchantCount, (int)OptionWindow.No);
                        }
                        else
                        {
                            newLine = (int)OptionWindow.No;
                            receiptLine = TextWithSpaceAtTheEnd(receiptLine, 36, true);
                            AddLineToTicket(ref ticketMerchant, ref lineMerchantCount, ref newLine, ref receiptLine);
                        }
                    }

                }

                // Drops the last character of the gathered text before wrapping it; a length of 0
                // or 1 leaves the receipt as it is.
                if (ticketCustomer.Length > 1)
                {
                    ticketCustomer = ticketCustomer.Substring(0, ticketCustomer.Length - 1);
                    ticketCustomer = "{ \"LineCount\": " + lineCount.ToString() + ", \"Lines\": [" + ticketCustomer + "] }";
                }


                if (ticketMerchant.Length > 1)
                {
                    ticketMerchant = ticketMerchant.Substring(0, ticketMerchant.Length - 1);
                    ticketMerchant = "{ \"LineCount\": " + lineMerchantCount.ToString() + ", \"Lines\": [" + ticketMerchant + "] }";
                }
            }
            catch (Exception exception)
            {
                LogToFile("Error: " + exception.ToString(), logPath);
                ticketCustomer = "";
                ticketMerchant = "";
            }

            receiptMerchant = ticketMerchant;
            receiptCustomer = ticketCustomer;
        }


         

        private int GetStatusFromRespStatAndCode(string respStat, string respCode, string logPath)
        {
            int resultInt = (int)Result.NotValidated;

            try
            {
                if (respStat == "A")
                {
                    if (respCode == "00" || respCode == "000")
                    {
                        resultInt = (int)Result.Approved;
                    }
                }
            }
            catch (Exception exception)
            {
                LogToFile("***Error with " + respStat + " and " + respCode + ": " + exception.ToString(), logPath);
                resultInt = (int)Result.NotValidated;
            }
            return resultInt;
        }

    }

}
