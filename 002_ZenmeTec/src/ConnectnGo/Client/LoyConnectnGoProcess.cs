/*
 * Runs loyalty operations for a register against a remote wallet service over HTTP and turns each
 * reply into a response and printable receipts. LoyaltyConfig copies connection settings into
 * pipeValues. SendLoyaltyTransaction logs in when no token was supplied, then picks a wallet
 * lookup or a wallet transaction by request type and fills the response. The Build_* helpers
 * assemble the URL, headers and hand-built JSON bodies, and MakeRequest logs masked traffic, calls
 * the HTTP client, deserializes the reply and maps the outcome to a ConnectnGoReturnStatus. Static
 * fields carry state between calls: a wallet lookup must run before a save-transaction body is
 * built, and receipt lines in mValues wait for a later complete or cancel with the same key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ZenmeTec.ConnectnGo.Utils.Http;
using MiriRen.Generic;
using ZenmeTec.ConnectnGo.Utils.Enum;
using ZenmeTec.ConnectnGoEverest.Utils.Json;
using ZenmeTec.ConnectnGoEverest.Utils.Json.Transaction;

namespace ZenmeTec.ConnectnGo.Client
{
    /// <summary>
    /// Uses LogToFile from EftProcessTools and the unqualified helpers TextWithSpaceBetween and
    /// DateAndTimeGeneric. Every field is static, so wallet and receipt state is shared by all
    /// instances in the process and outlives a single call.
    /// </summary>
    public class LoyConnectnGoProcess : EftProcessTools
    {
        /// <summary>
        /// Timeout passed to every HTTP call when the request's LOY_Timeout is 0; any non-zero
        /// LOY_Timeout is used as it stands.
        /// </summary>
        private const int WAITING_DELAY = 15000;
        /// <summary>
        /// Set by balance, redeem and history lookups. Redeem clears it and looks the wallet up
        /// again, and the save-transaction body always sends this value as wallet_id.
        /// </summary>
        private static int WalletId = 0;
        /// <summary>
        /// Receipt lines keyed by an authorization number or transaction id. Redeem, redeem-item
        /// and redeem-benefit store a line; complete and the cancel cases print it, if present, and
        /// remove it. An entry stays in the dictionary until a later successful operation with the
        /// same key removes it.
        /// </summary>
        private static Dictionary<int, string> mValues = new Dictionary<int, string>();
        /// <summary>
        /// Balance in cents of the cashless entry chosen by the last wallet lookup, 0 when no entry
        /// matched. Redeem caps the requested amount at this value before posting.
        /// </summary>
        private static int WalletBalance = 0;
        /// <summary>
        /// Cashless type id chosen by the last wallet lookup, 0 when none matched.
        /// Build_Save_Transaction_Body writes it as cashless_type_id, so a lookup has to precede a
        /// cashless save.
        /// </summary>
        private static int CashlessId = 0;

        #region traitement appli

        /// <summary>
        /// statusOperation is never changed, so this always reports Result 1 and returns true. The
        /// message is set only for a LoyaltyConfig request in English or French; any other type or
        /// language leaves it empty. The values copied to pipeValues are read back by
        /// SendLoyaltyTransaction, for example LOY_CashlessID, so this call has to come first for
        /// those settings to apply.
        /// </summary>
        public bool LoyaltyConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool statusOperation = true;
            string message = "";

            if(request.TransactionType == (byte)TypeOperation.LoyaltyConfig)
            {
                if(request.Language == (byte)UserLanguage.English) {
                    message = "SUCCESS";
                } else if(request.Language == (byte)UserLanguage.French) {
                    message = "SUCCÈS";
                }
            }

            // Convert.ToInt32 on a bool gives 1 for true and 0 for false, the same convention used
            // for Result throughout the class.
            response.Result = Convert.ToInt32(statusOperation);
            response.Message = message;

            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            // With statusOperation fixed at true this block always runs.
            if (statusOperation)
            {
                pipeValues.AcquirerLoy = request.Acquirer;
                pipeValues.LOY_Host1 = request.LOY_Host1;
                // The piped language comes from OriginalLanguage, not from Language, which only
                // chooses the message above.
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.LogPath = request.LogPath;

                pipeValues.LOY_UserId = request.LOY_UserId;
                pipeValues.LOY_UserPw = request.LOY_UserPw;
                pipeValues.LOY_Token = request.LOY_Token;

                pipeValues.LOY_Branch = request.LOY_Branch;
                pipeValues.LOY_NoDevice = request.LOY_NoDevice;
                pipeValues.LOY_TenantID = request.LOY_TenantID;
                pipeValues.LOY_ClientSecret = request.LOY_ClientSecret;
                pipeValues.LOY_CashlessID = request.LOY_CashlessID;
            }

            return statusOperation;
        }

        /// <summary>
        /// Builds a name of at most 30 characters for the receipt and response. Both blank returns
        /// "". First only, "Jean", gives "Jean"; both, "Jean" and "Tremblay", give "Jean Tremblay".
        /// Longer names fall through to an initial-plus-last-name form.
        /// </summary>
        public string GetDisplayName(string firstName, string lastName)
        {
            var displayName = "";
            if (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName))
            {
                return displayName;
            }

            // When the first name is blank this is null, and interpolating null yields an empty
            // string, so the next line leaves just the last name.
            var fullName = !string.IsNullOrWhiteSpace(firstName) ? $"{firstName} " : null;
            // With the last name blank the first name must be non-blank here, since the both-blank
            // case returned, so Trim only drops the space added above.
            fullName = string.IsNullOrWhiteSpace(lastName) ? fullName.Trim() : $"{fullName}{lastName}";
            // Names up to 30 characters are returned as built, without the JSON escaping applied
            // further down.
            if (fullName.Length <= 30)
            {
                return fullName;
            }

            // Over 30 characters, the first name shrinks to its initial. Example: "Alexandra" with
            // a 25-character last name is 35 characters, so it becomes "A " plus the last name, 27
            // characters.
            if (firstName.Length > 0)
            {
                fullName = firstName.Substring(0, 1);
            }

            if (lastName.Length > 0)
            {
                fullName = $"{fullName} {lastName}";
            }
            else
            {
                // With no last name the whole first name is used again, overwriting the initial,
                // and the cut below trims it to 30.
                fullName = firstName;
            }

            // Hard cut to 30 characters when the shortened form is still too long.
            fullName = fullName.Length <= 30 ? fullName : fullName.Substring(0, 30);
            // JsonConvert.ToString escapes quotes, backslashes and control characters and wraps
            // the text in double quotes. The Substring below drops those outer quotes, so a quote
            // inside the name comes back as \" and the result can exceed 30 characters.
            fullName = Newtonsoft.Json.JsonConvert.ToString(fullName);
            return fullName.Substring(1, fullName.Length - 2);
        }

        /// <summary>
        /// Runs one loyalty operation chosen by request.TransactionType and reports through
        /// response. It returns true when it finishes; success or failure is carried in
        /// response.Result (StatusOfTransaction) and response.Message. The steps are: prepare the
        /// card number and a unique private reference, get a token if none was supplied, run the
        /// case for the type, then build receipts when printReceipt is 1 and fill every response
        /// field.
        /// </summary>
        public bool SendLoyaltyTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // Amount in cents. Lookups put the balance here and transactions put the processed
            // amount, and it is reported as Total and as both LoyPts dollar fields.
            int TransactionTotalAmount = 0;
            // 1 means success and becomes response.Result. A case that returns several entries
            // overwrites it for each entry, so the last entry decides.
            int StatusOfTransaction = 0;
            string NoTransaction = "";
            string TaggedMerchantReceipt = "";
            string message = "";
            int timeout = 0;
            // Set to 1 by every case that should print. BuildReceipt runs only when it is 1.
            int printReceipt = 0;

            // Collects the body lines of the receipt. BuildReceipt later places them under a date,
            // invoice header and copy footer.
            TaggedReceiptBuilder TaggedReceipttoPrint = new TaggedReceiptBuilder();
            // allProgress, allRewards and allDiscounts hold JSON text built by hand for the
            // response lists. Each stays "" when nothing qualifies.
            string customer, displayName, photo, allProgress, allRewards, allDiscounts, customerFinal;
            customer = displayName = photo = allProgress = allRewards = allDiscounts = customerFinal = "";
            int intProgressCount, intRewardCount, intDiscountCount;
            intProgressCount = intRewardCount = intDiscountCount = 0;
            string logInfo, jsonData;
            logInfo = jsonData = "";
            decimal roundedAmount = 0;

            // Removes the first character of the card number in place. The shortened value is what
            // the wallet query, the receipt and log masking see afterwards.
            if(request.NoCard.Length > 0) request.NoCard = request.NoCard.Substring(1);

            // Seconds since the Unix epoch, truncated through Int32 and widened back to long.
            long mydate = (Int32)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            // pipeValues.LOY_Internal keeps the last value used, so two calls in the same second
            // still get rising values. If the stored value is 1000 and the clock also gives 1000,
            // this call uses 1001 and stores it.
            if(mydate <= pipeValues.LOY_Internal) mydate = pipeValues.LOY_Internal + 1;
            pipeValues.LOY_Internal = mydate;

            //Possibility of a collision in the unlikely event of a room with multiple terminals.
            request.PrivateData = $"{request.NoStation}-{Convert.ToString(mydate)}";

            // A LOY_Timeout of 0 means the class default.
            timeout = (request.LOY_Timeout == 0) ? WAITING_DELAY : request.LOY_Timeout;

            //Outcome checks
            Token resultToken; //Get a token the login is called if it was still empty.
            // Filled by the wallet lookups of the balance, redeem and history cases.
            Wallet resultWallet;
            // Filled by the POST, PUT and DELETE wallet transaction calls.
            TransResponse resultTransaction;

            resultToken = null;
            resultWallet = null;
            resultTransaction = null;

            // Default outcome text. It stays when no case replaces it, for example an unhandled
            // type, and is overwritten with the success text at the end when StatusOfTransaction
            // is 1.
            message = GetReturnMessage(request.Language, (byte)ConnectnGoReturnStatus.TRANSACTION_NOT_COMPLETED);

            // pathDefinition is the full URL of the current call. headerDefinition is the
            // Authorization value, "<type> <token>".
            string pathDefinition = "";
            string headerDefinition = "";
            /*
                * 0- Succès
                * 1- Erreur de connexion.
                * 2- Transaction non complétée.
                * 3- Aucun montant disponible.
                * 4- Aucun enregistrement trouvé.
                * 5- Mauvais type de carte.
                * 6- Aucun bénéfice disponible.
                */

            if (request.LOY_Token == "")
            {
                // Login runs only when the register supplied no token. The login URL skips the
                // /api/v1/ prefix that Loyalty_Transaction adds for other routes.
                pathDefinition = Loyalty_Transaction(request, "/oauth/token");
                // No headers are sent for the login. Because LOY_Token is still empty, MakeRequest
                // does not log the reply, so it is logged below with the tokens masked.
                var status = MakeRequest(request, pathDefinition, "", null, Build_Login_Body(request), timeout, "POST", out resultToken, out jsonData);

                // On failure the message comes from the returned status, for example
                // CONNECTION_ERROR when the call threw. LOY_Token stays empty, so the switch below
                // is skipped and Result is 0.
                if (status == ConnectnGoReturnStatus.SUCCESS)
                {
                    if (resultToken != null)
                    {
                        logInfo = jsonData;
                        // Each token in the logged reply becomes a run of x's capped at 20. A
                        // 900-character access token is logged as 20 x's. When the access token is
                        // empty, the raw reply is logged instead.
                        if(resultToken.Access_Token.Length > 0)
                        {
                            logInfo = logInfo.Replace(resultToken.Access_Token, new string('x', resultToken.Access_Token.Length > 20 ? 20 : resultToken.Access_Token.Length));
                            logInfo = logInfo.Replace(resultToken.Refresh_Token, new string('x', resultToken.Refresh_Token.Length > 20 ? 20 : resultToken.Refresh_Token.Length));
                            LogToFile("CNG -> " + logInfo, request.LogPath);
                        }
                        else
                            LogToFile("CNG -> " + jsonData, request.LogPath);

                        // Storing the token on the request lets later MakeRequest calls log their
                        // replies and lets ModifyMessageForLog mask the token. The header uses the
                        // type the service returned, for example "Bearer" followed by a space and
                        // the token.
                        if (resultToken.Access_Token != "")
                        {
                            request.LOY_Token = resultToken.Access_Token;
                            headerDefinition = resultToken.Token_Type + " " + resultToken.Access_Token;
                        }
                    }
                }
                else
                {
                    StatusOfTransaction = 0;
                    message = GetReturnMessage(request.Language, (int)status);
                }
            }

            // Reached either with a token supplied by the register or with one just obtained.
            // headerDefinition is filled by the login path above, or here for a supplied token.
            if (request.LOY_Token != "" && headerDefinition == "")
                headerDefinition = "Bearer " + request.LOY_Token;
            // Every case in the switch needs a token, supplied or just obtained. Without one the
            // response carries Result 0 and the default or login message.
            if (request.LOY_Token != "")
            {
                // Each case sets StatusOfTransaction, printReceipt, NoTransaction and receipt
                // lines on its own. A type with no matching case leaves Result 0.
                switch (request.TransactionType)
                {
                    /****************************/
                    /*Get the wallets information*/
                    /****************************/
                    case ((byte)TypeOperation.LoyaltyBalance):

                        // Wallet content lookup. The card number is sent as the query through
                        // Build_Get_Wallet_Info_Query.
                        pathDefinition = Loyalty_Transaction(request, "wallet/content/");
                        // status is declared inside the switch block, so its scope covers every
                        // later case, which assign it without declaring it. Moving this
                        // declaration breaks those cases.
                        var status = MakeRequest(request, pathDefinition, Build_Get_Wallet_Info_Query(request), Build_Wallet_Header(request, headerDefinition), "", timeout, "GET", out resultWallet, out jsonData);
                        if (status == ConnectnGoReturnStatus.SUCCESS)
                        {
                            if (resultWallet != null)
                            {
                                // Without an account, the display name and photo stay empty.
                                if (resultWallet.Account != null)
                                {
                                    displayName = GetDisplayName(resultWallet.Account.Firstname, resultWallet.Account.Lastname);
                                    // The photo is sent wrapped in literal double quotes and is
                                    // not escaped.
                                    photo = "\"" + resultWallet.Account.Image + "\"";
                                }

                                // A lookup that returned a wallet counts as success, whatever its
                                // cashless or benefit content.
                                StatusOfTransaction = 1;
                                printReceipt = 1;
                                // Cached for later save-transaction bodies, which send it as
                                // wallet_id.
                                WalletId = resultWallet.Wallet_Id;

                                if (request.Language == (byte)UserLanguage.English)
                                {
                                    customer = "CARD INFO";
                                }
                                else if (request.Language == (byte)UserLanguage.French)
                                {
                                    customer = "INFO CARTE";
                                }

                                TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                                TaggedReceipttoPrint.AddLeft(displayName, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                TaggedReceipttoPrint.AddLeft(request.NoCard, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                                // Tells whether a cashless entry was chosen. Without one, the
                                // cached id and balance are reset below.
                                bool found = false;
                                if (resultWallet.Cashless != null && resultWallet.Cashless.Length > 0)
                                {
                                    // A configured LOY_CashlessID of 0 means the first cashless
                                    // entry is used. Any other value must match an entry's
                                    // Cashless_Type.Id.
                                    if (pipeValues.LOY_CashlessID == 0)
                                    {
                                        CashlessId = resultWallet.Cashless[0].Cashless_Type.Id;
                                        // Balance is converted to cents, rounded to the nearest
                                        // cent. Example: 12.29 becomes 1229.
                                        TransactionTotalAmount = (int)Math.Round(resultWallet.Cashless[0].Balance * 100);
                                        WalletBalance = TransactionTotalAmount;
                                        // Convert.ToString without a culture formats the balance
                                        // with the current culture, unlike the invariant
                                        // formatting used for quantities and amounts elsewhere.
                                        customer = "BALANCE - $" + Convert.ToString(resultWallet.Cashless[0].Balance);
                                        TaggedReceipttoPrint.AddLeft(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                        found = true;
                                    }
                                    else
                                    {
                                        // The loop stops at the first entry whose type id matches.
                                        // When none matches, found stays false and no balance line
                                        // is printed.
                                        for (var num = 0; num < resultWallet.Cashless.Length; num++)
                                        {
                                            if (resultWallet.Cashless[num].Cashless_Type.Id == pipeValues.LOY_CashlessID)
                                            {
                                                CashlessId = resultWallet.Cashless[num].Cashless_Type.Id;
                                                TransactionTotalAmount = (int)Math.Round(resultWallet.Cashless[num].Balance * 100);
                                                WalletBalance = TransactionTotalAmount;
                                                customer = "BALANCE - $" + Convert.ToString(resultWallet.Cashless[num].Balance);
                                                TaggedReceipttoPrint.AddLeft(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                                found = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                // Clears the cached values so a later redeem cannot use an entry
                                // from another wallet. TransactionTotalAmount stays 0 in this
                                // case.
                                if(!found)
                                {
                                    CashlessId = 0;
                                    WalletBalance = 0;
                                }

                                TaggedReceipttoPrint.AddEmptyLine();

                                // A null Benefits prints the "no benefit" line. An empty array
                                // prints only the column header.
                                if (resultWallet.Benefits != null)
                                {
                                    if (request.Language == (byte)UserLanguage.English)
                                    {
                                        TaggedReceipttoPrint.AddLeftRight("BENEFITS", "QTY", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                    else if (request.Language == (byte)UserLanguage.French)
                                    {
                                        TaggedReceipttoPrint.AddLeftRight("BÉNÉFICES", "QTÉ", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }

                                    foreach (var rec in resultWallet.Benefits)
                                    {
                                        // Only benefits with a positive balance or marked
                                        // unlimited are listed and counted.
                                        if (rec.Balance > 0 || rec.Unlimited)
                                        {
                                            // The Id written to the progress list is the
                                            // discount's id when a discount is attached, otherwise
                                            // the benefit's own id. Names are inserted as they
                                            // are, without JSON escaping.
                                            if(rec.Discount != null)
                                            {
                                                allProgress = allProgress + "{ \"Id\": \"" + rec.Discount.Id + "\", \"Name\": \"" + rec.Name + "\"" + "},";
                                                customer = rec.Name;
                                            }
                                            else
                                            {
                                                allProgress = allProgress + "{ \"Id\": \"" + rec.Id + "\", \"Name\": \"" + rec.Name + "\"" + "},";
                                                customer = rec.Name;
                                            }

                                            intProgressCount++;
                                            // Unlimited benefits show a word instead of a number.
                                            // Quantities use the invariant culture.
                                            if (request.Language == (byte)UserLanguage.English)
                                                TaggedReceipttoPrint.AddLeftRight(customer, rec.Unlimited ? "UNLIMITED": Convert.ToString(rec.Balance, CultureInfo.InvariantCulture), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                            else if (request.Language == (byte)UserLanguage.French)
                                                TaggedReceipttoPrint.AddLeftRight(customer, rec.Unlimited ? "ILLIMITÉE" : Convert.ToString(rec.Balance, CultureInfo.InvariantCulture), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                        }
                                    }

                                    // Drops the trailing comma and wraps the entries with their
                                    // count. Two entries give { "ProgressCount": 2, "Progresses":
                                    // [{...},{...}] }.
                                    if (allProgress != "")
                                    {
                                        allProgress = allProgress.Substring(0, allProgress.Length - 1);
                                        allProgress = "{ \"ProgressCount\": " + intProgressCount.ToString() + ", \"Progresses\": [" + allProgress + "] }";
                                    }
                                }
                                else
                                {
                                    if (request.Language == (byte)UserLanguage.English)
                                    {
                                        TaggedReceipttoPrint.AddCenter("NO BENEFIT AVAILABLE", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                    else if (request.Language == (byte)UserLanguage.French)
                                    {
                                        TaggedReceipttoPrint.AddCenter("AUCUN BÉNÉFICE DISPONIBLE", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                }
                                TaggedReceipttoPrint.AddEmptyLine();

                                if (resultWallet.PrePurchaseItems != null)
                                {
                                    if (request.Language == (byte)UserLanguage.English)
                                    {
                                        TaggedReceipttoPrint.AddLeftRight("PRE-PURCHASED ITEMS", "QTY", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                    else if (request.Language == (byte)UserLanguage.French)
                                    {
                                        TaggedReceipttoPrint.AddLeftRight("ITEMS PRÉ-ACHETÉS", "QTÉ", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                    allRewards = "";

                                    foreach (var rec in resultWallet.PrePurchaseItems)
                                    {
                                        // Each item carries its type, which supplies the id,
                                        // external id and name used in the reward list.
                                        Ppi_Type type = rec.PrePurchaseItem_Type;

                                        // Only pre-purchased items whose product engine passes
                                        // IsLanvalia are listed.
                                        if (type.ProductEngine != null && type.ProductEngine.IsLanvalia())
                                        {
                                            if (rec.Balance > 0 || rec.Unlimited)
                                            {
                                                // An unlimited item with no positive balance is
                                                // treated as 100 units. The balance is overwritten
                                                // on the wallet object, so the quantity column below
                                                // shows the adjusted number only when the item is
                                                // not unlimited.
                                                rec.Balance = rec.Unlimited && rec.Balance <= 0 ? 100 : rec.Balance;
                                                // One reward entry per unit. A balance of 3 adds
                                                // three identical entries and raises RewardCount by
                                                // 3.
                                                for (int num = 0; num < rec.Balance; num++)
                                                {
                                                    allRewards = allRewards + "{ \"Item\": \"" + type.External_Id + "\", \"Reward\": \"" + type.Id + "\", \"Description\": \"" + type.Name + "\", \"Expiration\": \"\", \"SubItemCount\": 0},";
                                                    intRewardCount++;
                                                }

                                                if (request.Language == (byte)UserLanguage.English)
                                                    TaggedReceipttoPrint.AddLeftRight(type.Name, rec.Unlimited ? "UNLIMITED" : Convert.ToString(rec.Balance, CultureInfo.InvariantCulture), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                                else if (request.Language == (byte)UserLanguage.French)
                                                    TaggedReceipttoPrint.AddLeftRight(type.Name, rec.Unlimited ? "ILLIMITÉE":Convert.ToString(rec.Balance, CultureInfo.InvariantCulture), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                            }
                                        }
                                    }

                                    // Same trailing-comma removal and wrapping as the progress
                                    // list, giving { "RewardCount": n, "Rewards": [...] }.
                                    if (allRewards != "")
                                    {
                                        allRewards = allRewards.Substring(0, allRewards.Length - 1);
                                        allRewards = "{ \"RewardCount\": " + intRewardCount.ToString() + ", \"Rewards\": [" + allRewards + "] }";
                                    }
                                }
                                else
                                {
                                    if (request.Language == (byte)UserLanguage.English)
                                    {
                                        TaggedReceipttoPrint.AddCenter("NO PRE-PURCHASED ITEMS AVAILABLE", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                    else if (request.Language == (byte)UserLanguage.French)
                                    {
                                        TaggedReceipttoPrint.AddCenter("AUCUN ITEM PRÉ-ACHETÉ DISPONIBLE", TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    }
                                }
                                TaggedReceipttoPrint.AddEmptyLine();
                            }
                            else
                            {
                                // Reached when the call reported success but no wallet object came
                                // back. The message comes from the status.
                                StatusOfTransaction = 0;
                                message = GetReturnMessage(request.Language, (int)status);
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    /*******************/
                    /*Redeem notes (sale)*/
                    /*******************/
                    case ((byte)TypeOperation.LoyaltyRedeem):
                        // The cached wallet state is cleared so the wallet of this card is always
                        // fetched before the redeem.
                        WalletId = 0;
                        CashlessId = 0;
                        WalletBalance = 0;
                        if (WalletId == 0)
                        {
                            // Same wallet lookup as the balance case, but it only refreshes
                            // WalletId, CashlessId and WalletBalance. It adds no receipt lines.
                            pathDefinition = Loyalty_Transaction(request, "wallet/content/");
                            status = MakeRequest(request, pathDefinition, Build_Get_Wallet_Info_Query(request), Build_Wallet_Header(request, headerDefinition), "", timeout, "GET", out resultWallet, out jsonData);

                            if (status == ConnectnGoReturnStatus.SUCCESS)
                            {
                                if (resultWallet != null)
                                    WalletId = resultWallet.Wallet_Id;

                                bool found = false;
                                // The cashless entry is chosen by the same first-entry or
                                // LOY_CashlessID rule as the balance case.
                                if (resultWallet.Cashless != null && resultWallet.Cashless.Length > 0)
                                {
                                    if (pipeValues.LOY_CashlessID == 0)
                                    {
                                        CashlessId = resultWallet.Cashless[0].Cashless_Type.Id;
                                        TransactionTotalAmount = (int)Math.Round(resultWallet.Cashless[0].Balance * 100);
                                        WalletBalance = TransactionTotalAmount;
                                        found = true;
                                    }
                                    else
                                    {
                                        for (var num = 0; num < resultWallet.Cashless.Length; num++)
                                        {
                                            if (resultWallet.Cashless[num].Cashless_Type.Id == pipeValues.LOY_CashlessID)
                                            {
                                                CashlessId = resultWallet.Cashless[num].Cashless_Type.Id;
                                                TransactionTotalAmount = (int)Math.Round(resultWallet.Cashless[num].Balance * 100);
                                                WalletBalance = TransactionTotalAmount;
                                                found = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (!found)
                                {
                                    CashlessId = 0;
                                    WalletBalance = 0;
                                }
                            }
                        }

                        // Caps the amount at the balance in cents. The request is changed in
                        // place, so the body and receipt use the capped value. Asking for 2000
                        // against a balance of 1229 redeems 1229.
                        if(request.Amount > WalletBalance)
                        {
                            request.Amount = WalletBalance;
                        }

                        // A zero amount, as when no cashless entry matched and the balance was
                        // reset, sends nothing. The invalid-amount text is appended to the default
                        // message on a new line.
                        if(request.Amount > 0)
                        {
                            pathDefinition = Loyalty_Transaction(request, "wallet/transaction");
                            resultTransaction = null;
                            // Type 0 builds a cashless body from the WalletId and CashlessId set
                            // by the lookup just above, so the lookup must stay before this line.
                            var body = Build_Save_Transaction_Body(request, 0);
                            status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), body, timeout, "POST", out resultTransaction, out jsonData);
                            // Only the first cashless entry of the reply is examined.
                            if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null &&
                                resultTransaction.Cashless != null && resultTransaction.Cashless.Length > 0)
                            {
                                var trans = resultTransaction.Cashless[0];
                                // Only the exact status string "SUCCESS" counts. Anything else
                                // gives Result 0 and the service's error text.
                                StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                                if (trans.Status == "SUCCESS")
                                {
                                    printReceipt = 1;
                                    // The authorization number becomes the transaction number. The
                                    // total is the capped amount in cents.
                                    NoTransaction = Convert.ToString(trans.Authorization_Number);
                                    TransactionTotalAmount = request.Amount;

                                    if (request.Language == (byte)UserLanguage.English)
                                    {
                                        customer = "REDEEM CASHLESS";
                                    }
                                    else if (request.Language == (byte)UserLanguage.French)
                                    {
                                        customer = "ECHANGE SANS ESPÈCES";
                                    }

                                    TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    // Cents to dollars for display. 1229 becomes 12.29.
                                    roundedAmount = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture) / 100;
                                    // The line is stored under the authorization number so a later
                                    // complete or cancel can print it again. Example:
                                    // "AMOUNT(55):" and "$12.29" are spread across 32 columns by
                                    // TextWithSpaceBetween.
                                    if (request.Language == (byte)UserLanguage.English)
                                        mValues[trans.Authorization_Number] = TextWithSpaceBetween($"AMOUNT({trans.Authorization_Number}):", "$" + Convert.ToString(roundedAmount, CultureInfo.InvariantCulture), 32);
                                    else if (request.Language == (byte)UserLanguage.French)
                                        mValues[trans.Authorization_Number] = TextWithSpaceBetween($"MONTANT({trans.Authorization_Number}):", "$" + Convert.ToString(roundedAmount, CultureInfo.InvariantCulture), 32);
                                    // The key exists only when one of the two language branches
                                    // above stored the line. For other languages no amount line is
                                    // printed.
                                    if (mValues.ContainsKey(trans.Authorization_Number))
                                        TaggedReceipttoPrint.AddLeft(mValues[trans.Authorization_Number], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                }
                                else
                                {
                                    // On failure the service's own error text replaces the
                                    // message. It is kept because StatusOfTransaction is 0.
                                    message = trans.Error;
                                }
                            }
                            else
                            {
                                StatusOfTransaction = 0;
                                message = GetReturnMessage(request.Language, (int)status);
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = message + "\r\n" + GetReturnMessage(request.Language, (int)ConnectnGoReturnStatus.INVALID_AMOUNT);
                        }
                    break;

                    /***********************/
                    /*Complete a transaction*/
                    /***********************/
                    case ((byte)TypeOperation.LoyaltyComplete):
                        // Completion sends a PUT whose body is assembled from the register's
                        // LOY_Payments, LOY_Rewards and LOY_Discounts fragments and NoCheck.
                        pathDefinition = Loyalty_Transaction(request, "wallet/transaction");

                            resultTransaction = null;
                            var bodyString = Build_Complete_Transaction_Body(request);
                            status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), bodyString, timeout, "PUT", out resultTransaction, out jsonData);
                        // The cashless, pre-purchased and benefit sections of the reply are
                        // handled one after another. Each entry overwrites StatusOfTransaction and
                        // NoTransaction, so the last processed entry decides. A successful
                        // cashless entry followed by a failed benefit ends with Result 0.
                        if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null)
                        {
                            if (resultTransaction.Cashless != null && resultTransaction.Cashless.Length > 0)
                            {
                                var trans = resultTransaction.Cashless[0];
                                StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                                if (trans.Status == "SUCCESS")
                                {
                                    printReceipt = 1;
                                    // Here the transaction number, and the key looked up in
                                    // mValues, is trans.Id.
                                    NoTransaction = Convert.ToString(trans.Id);

                                    if (request.Language == (byte)UserLanguage.English)
                                    {
                                        customer = "REDEEM CASHLESS";
                                    }
                                    else if (request.Language == (byte)UserLanguage.French)
                                    {
                                        customer = "ÉCHANGE SANS ESPÈCES";
                                    }

                                    TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    // A stored line is printed once and then removed, so a
                                    // repeated completion does not print it again.
                                    if (mValues.ContainsKey(trans.Id))
                                    {
                                        TaggedReceipttoPrint.AddLeft(mValues[trans.Id], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                        mValues.Remove(trans.Id);
                                    }
                                }
                                else
                                {
                                    message = trans.Error;
                                }
                            }

                            // One heading, then every pre-purchased entry of the reply, each
                            // checked on its own status.
                            if (resultTransaction.PrePurchaseItems != null && resultTransaction.PrePurchaseItems.Length > 0)
                            {
                                if (request.Language == (byte)UserLanguage.English)
                                {
                                    customer = "REDEEM PRE-PURCHASED ITEM";
                                }
                                else if (request.Language == (byte)UserLanguage.French)
                                {
                                    customer = "ÉCHANGE ITEM PRÉ-ACHETÉ";
                                }

                                TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                                foreach (var trans in resultTransaction.PrePurchaseItems)
                                {
                                    StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                                    if (trans.Status == "SUCCESS")
                                    {
                                        printReceipt = 1;
                                        NoTransaction = Convert.ToString(trans.Id);

                                        if (mValues.ContainsKey(trans.Id))
                                        {
                                            TaggedReceipttoPrint.AddLeft(mValues[trans.Id], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                            mValues.Remove(trans.Id);
                                        }
                                    }
                                    else
                                    {
                                        message = trans.Error;
                                    }
                                }
                            }

                            // Benefits follow the same pattern as the pre-purchased entries, under
                            // their own heading.
                            if (resultTransaction.Benefits != null && resultTransaction.Benefits.Length > 0)
                            {
                                if (request.Language == (byte)UserLanguage.English)
                                {
                                    customer = "BENEFITS";
                                }
                                else if (request.Language == (byte)UserLanguage.French)
                                {
                                    customer = "BÉNÉFICES";
                                }

                                TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                                foreach (var trans in resultTransaction.Benefits)
                                {
                                    StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                                    if (trans.Status == "SUCCESS")
                                    {
                                        printReceipt = 1;
                                        NoTransaction = Convert.ToString(trans.Id);

                                        if (mValues.ContainsKey(trans.Id))
                                        {
                                            TaggedReceipttoPrint.AddLeft(mValues[trans.Id], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                            mValues.Remove(trans.Id);
                                        }
                                    }
                                    else
                                    {
                                        message = trans.Error;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Reached when the call failed or returned no object. A reply with
                            // none of the three sections leaves Result 0 and the default message.
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    /*******************/
                    /*Cancel a sale*/
                    /*******************/
                    case ((byte)TypeOperation.LoyaltyCancel):
                    case ((byte)TypeOperation.LoyaltyRedeem2):
                    case ((byte)TypeOperation.LoyaltyRedeemByAmount):
                        // The cancel and both redeem variants listed above share this DELETE. It
                        // uses a type 0 refund body built from request.NoTransaction as the
                        // authorization number and the amount in dollars.
                        pathDefinition = Loyalty_Transaction(request, "wallet/transaction");
                        status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), Build_Refund_Transaction_Body(request, 0), timeout, "DELETE", out resultTransaction, out jsonData);

                        // Only the first cashless entry of the reply is examined.
                        if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null && resultTransaction.Cashless != null && resultTransaction.Cashless.Length > 0)
                        {
                            var trans = resultTransaction.Cashless[0];
                            StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                            if (trans.Status == "SUCCESS")
                            {
                                printReceipt = 1;
                                // The total reported is the requested amount in cents. It is not
                                // capped by a balance here.
                                TransactionTotalAmount = request.Amount;
                                NoTransaction = Convert.ToString(trans.Authorization_Number);

                                if (request.Language == (byte)UserLanguage.English)
                                {
                                    customer = "CANCEL CASHLESS";
                                }
                                else if (request.Language == (byte)UserLanguage.French)
                                {
                                    customer = "ANNUL. ÉCHANGE SANS ESPÈCES";
                                }

                                TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                // The stored line is looked up by trans.Id, printed and then
                                // removed.
                                if (mValues.ContainsKey(trans.Id))
                                {
                                    TaggedReceipttoPrint.AddLeft(mValues[trans.Id], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    mValues.Remove(trans.Id);
                                }
                            }
                            else
                            {
                                message = trans.Error;
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    /********************************/
                    /*Redeem notes (sale - the item)*/
                    /********************************/
                    case ((byte)TypeOperation.LoyaltyRedeemItem):
                        // Pre-purchased item redemption. Type 1 body sends request.Reward with
                        // quantity 1 and the cached WalletId. That id is not refreshed in this
                        // case, so it comes from the last balance, redeem or history lookup (0
                        // before any).
                        pathDefinition = Loyalty_Transaction(request, "wallet/transaction");

                            resultTransaction = null;
                        status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), Build_Save_Transaction_Body(request, 1), timeout, "POST", out resultTransaction, out jsonData);

                        if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null &&
                            resultTransaction.PrePurchaseItems != null && resultTransaction.PrePurchaseItems.Length > 0)
                        {
                            // Only the first pre-purchased entry of the reply is examined.
                            var trans = resultTransaction.PrePurchaseItems[0];
                            StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                            if (trans.Status == "SUCCESS")
                            {
                                printReceipt = 1;
                                NoTransaction = Convert.ToString(trans.Authorization_Number);
                                TransactionTotalAmount = request.Amount;

                                if (request.Language == (byte)UserLanguage.English)
                                {
                                    customer = "REDEEM PRE-PURCHASED ITEM";
                                }
                                else if (request.Language == (byte)UserLanguage.French)
                                {
                                    customer = "ÉCHANGE ITEM PRÉ-ACHETÉ";
                                }

                                TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                                // Stores and prints a line such as "Coffee(77):" with the returned
                                // quantity right-aligned in 32 columns. It is keyed by
                                // authorization number so cancel-item can print it again.
                                mValues[trans.Authorization_Number] = TextWithSpaceBetween(request.Item + "(" + trans.Authorization_Number + "):", Convert.ToString(trans.Quantity), 32);
                                TaggedReceipttoPrint.AddLeft(mValues[trans.Authorization_Number], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                            }
                            else
                            {
                                // This is the same entry as trans, so the message is that entry's
                                // error text.
                                message = resultTransaction.PrePurchaseItems[0].Error;
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    /*******************/
                    /*Cancel an item sale*/
                    /*******************/
                    case ((byte)TypeOperation.LoyaltyCancelItem):
                        // Type 1 refund body: request.NoTransaction as authorization number,
                        // quantity 1.
                        pathDefinition = Loyalty_Transaction(request, "wallet/transaction");

                        status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), Build_Refund_Transaction_Body(request, 1), timeout, "DELETE", out resultTransaction, out jsonData);

                        if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null &&
                            resultTransaction.PrePurchaseItems != null && resultTransaction.PrePurchaseItems.Length > 0)
                        {
                            var trans = resultTransaction.PrePurchaseItems[0];
                            StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                            if (trans.Status == "SUCCESS")
                            {
                                printReceipt = 1;
                                NoTransaction = Convert.ToString(trans.Authorization_Number);

                                if (request.Language == (byte)UserLanguage.English)
                                {
                                    customer = "CANCEL PRE-PURCHASED ITEM";
                                }
                                else if (request.Language == (byte)UserLanguage.French)
                                {
                                    customer = "ANNULATION ITEM PRÉ-ACHETÉ";
                                }

                                TaggedReceipttoPrint.AddCenter(customer, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                // Keyed by authorization number, which matches how redeem-item
                                // stored the line. Printed once, then removed.
                                if (mValues.ContainsKey(trans.Authorization_Number))
                                {
                                    TaggedReceipttoPrint.AddLeft(mValues[trans.Authorization_Number], TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                                    mValues.Remove(trans.Authorization_Number);
                                }
                            }
                            else
                            {
                                message = trans.Error;
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    /***********************/
                    /* B. historique        */
                    /***********************/
                    case ((byte)TypeOperation.LoyaltyHisto):
                        // Resets the discount list so it holds only this wallet's entries.
                        allDiscounts = "";
                        intDiscountCount = 0;
                        pathDefinition = Loyalty_Transaction(request, "wallet/content/");
                        status = MakeRequest(request, pathDefinition, Build_Get_Wallet_Info_Query(request), Build_Wallet_Header(request, headerDefinition), "", timeout, "GET", out resultWallet, out jsonData);

                        if (status == ConnectnGoReturnStatus.SUCCESS)
                        {
                            // Refreshes the cached wallet id, as the balance and redeem cases do,
                            // so later save-transaction bodies use this card's wallet.
                            if (resultWallet != null)
                                WalletId = resultWallet.Wallet_Id;

                            // Marked successful before the benefits are checked. A null Benefits
                            // resets it to 0 below.
                            StatusOfTransaction = 1;
                            printReceipt = 1;
                            // Same cashless selection as the balance case. It only refreshes the
                            // cached id and balance and sets the reported total.
                            bool found = false;
                            if (resultWallet.Cashless != null && resultWallet.Cashless.Length > 0)
                            {
                                if (pipeValues.LOY_CashlessID == 0)
                                {
                                    CashlessId = resultWallet.Cashless[0].Cashless_Type.Id;
                                    TransactionTotalAmount = (int)Math.Round(resultWallet.Cashless[0].Balance * 100);
                                    WalletBalance = TransactionTotalAmount;
                                    found = true;
                                }
                                else
                                {
                                    for (var num = 0; num < resultWallet.Cashless.Length; num++)
                                    {
                                        if (resultWallet.Cashless[num].Cashless_Type.Id == pipeValues.LOY_CashlessID)
                                        {
                                            CashlessId = resultWallet.Cashless[num].Cashless_Type.Id;
                                            TransactionTotalAmount = (int)Math.Round(resultWallet.Cashless[num].Balance * 100);
                                            WalletBalance = TransactionTotalAmount;
                                            found = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!found)
                            {
                                CashlessId = 0;
                                WalletBalance = 0;
                            }

                            if (resultWallet.Benefits != null)
                            {
                                foreach (var rec in resultWallet.Benefits)
                                {
                                    if (rec.Balance > 0 || rec.Unlimited)
                                    {
                                        // Each listed benefit gets its own name, value, quantity
                                        // and id text. The product and category lists default to
                                        // [].
                                        string benefitName, value, discountQty, benefitId;
                                        benefitName = value = "";
                                        int pcTypes = 0;
                                        discountQty = Convert.ToString(rec.Balance);
                                        benefitId = Convert.ToString(rec.Id);
                                        string pc = "[]";
                                        string dc = "[]";

                                        // Only benefits with an attached discount are written to
                                        // the list. Others are skipped and not counted.
                                        if (rec.Discount != null)
                                        {
                                            benefitName = rec.Name;
                                            // Type 1 is a percentage, 2 an amount and 3 neither.
                                            // The value is scaled by 100, so a percentage of 0.25
                                            // gives "25" and an amount of 5 gives "500".
                                            if (rec.Discount.Percentage > 0)
                                            {
                                                pcTypes = 1;
                                                value = Convert.ToString(rec.Discount.Percentage * 100, CultureInfo.InvariantCulture);
                                            }
                                            else if (rec.Discount.Amount > 0)
                                            {
                                                pcTypes = 2;
                                                value = Convert.ToString((rec.Discount.Amount * (double)100), CultureInfo.InvariantCulture);
                                            }
                                            else
                                            {
                                                // No percentage or amount: type 3 with an empty
                                                // value.
                                                benefitName = rec.Name;
                                                pcTypes = 3;
                                            }

                                            // External ids are joined unquoted, so each one
                                            // appears in the JSON array as a raw token.
                                            if (rec.External_Products != null)
                                            {
                                                // Only products and categories whose engine passes
                                                // IsLanvalia are listed. An empty list is written as
                                                // [].
                                                pc = "[" + string.Join(",", rec.External_Products
                                                        .Where(x => x.ProductEngine != null && x.ProductEngine.IsLanvalia())
                                                        .Select(x => x.External_Id)) + "]";
                                            }

                                            // Categories use the same filter and the same unquoted
                                            // join as the products above.
                                            if (rec.External_Categories != null)
                                            {
                                                dc = "[" + string.Join(",", rec.External_Categories
                                                    .Where(x => x.ProductEngine != null && x.ProductEngine.IsLanvalia())
                                                    .Select(x => x.External_Id)) + "]";
                                            }

                                            // Id, quantity and type are written as bare numbers.
                                            // The description and value are quoted, and the
                                            // description is not escaped.
                                            allDiscounts = allDiscounts + "{ \"Discount\": " + benefitId + ", \"Description\": \"" + benefitName + "\", \"Qty\": " + discountQty + ", \"Type\": " + pcTypes.ToString() + ", \"Value\": \"" + value + "\", \"Items\": " + pc + ", \"Divisions\": " + dc + "},";
                                            intDiscountCount++;
                                        }
                                    }
                                }

                                // Drops the trailing comma and wraps the entries with their count,
                                // as for the other lists.
                                if (allDiscounts != "")
                                {
                                    allDiscounts = allDiscounts.Substring(0, allDiscounts.Length - 1);
                                    allDiscounts = "{ \"DiscountCount\": " + intDiscountCount.ToString() + ", \"Discounts\": [" + allDiscounts + "] }";
                                }
                            }
                            else
                            {
                                // With no benefits at all, the lookup is reported as failed.
                                // printReceipt stays 1, but this case adds no receipt lines.
                                StatusOfTransaction = 0;
                                message = GetReturnMessage(request.Language, (int)ConnectnGoReturnStatus.NO_BENEFITS_AVAILABLE);
                            }     
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    /***********************/
                    /* B. achat/redeem/annulation rabais */
                    /***********************/
                    case ((byte)TypeOperation.LoyaltyRedeemBenefit):
                        // Benefit redemption. Type 2 body lists request.Discounts with their
                        // quantities and uses the cached WalletId from an earlier lookup.
                        pathDefinition = Loyalty_Transaction(request, "wallet/transaction");

                            resultTransaction = null;
                        allDiscounts = "";
                        intDiscountCount = 0;
                        status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), Build_Save_Transaction_Body(request, 2), timeout, "POST", out resultTransaction, out jsonData);

                        if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null &&
                           resultTransaction.Benefits != null && resultTransaction.Benefits.Length > 0)
                        {
                            // Every returned benefit is checked, and the last one decides
                            // StatusOfTransaction. Successful ones are listed with their id and
                            // authorization number.
                            foreach (var trans in resultTransaction.Benefits)
                            {
                                StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                                if (trans.Status == "SUCCESS")
                                {
                                    printReceipt = 1;
                                    allDiscounts = allDiscounts + "{ \"Id\" : " + trans.Id + ",\"NoTransaction\" : \"" + trans.Authorization_Number + "\"},";
                                    intDiscountCount++;
                                    // Stores a line with the description from request.Discounts
                                    // and the returned quantity, keyed by authorization number.
                                    // Nothing is added to the receipt in this case and
                                    // NoTransaction is not set.
                                    mValues[trans.Authorization_Number] = TextWithSpaceBetween(GetBenefitDescription(request.Discounts, trans.Id.ToString()) , Convert.ToString(trans.Quantity), 32);
                                }
                                else
                                {
                                    message = trans.Error;
                                }
                            }
                            
                            // Same wrapping as the history list, so the response shape matches.
                            if (allDiscounts != "")
                            {
                                allDiscounts = allDiscounts.Substring(0, allDiscounts.Length - 1);
                                allDiscounts = "{ \"DiscountCount\": " + intDiscountCount.ToString() + ", \"Discounts\": [" + allDiscounts + "] }";
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    case ((byte)TypeOperation.LoyaltyCancelBenefit):
                        // Type 2 refund body: one entry per LOY_Discounts element, used as an
                        // authorization number, each with quantity 1.
                        pathDefinition = Loyalty_Transaction(request, "wallet/transaction");

                        status = MakeRequest(request, pathDefinition, "", Build_Wallet_Header(request, headerDefinition), Build_Refund_Transaction_Body(request, 2), timeout, "DELETE", out resultTransaction, out jsonData);

                        if (status == ConnectnGoReturnStatus.SUCCESS && resultTransaction != null &&
                            resultTransaction.Benefits != null && resultTransaction.Benefits.Length > 0)
                        {
                            // Only the first benefit of the reply is examined.
                            var trans = resultTransaction.Benefits[0];
                            StatusOfTransaction = Convert.ToInt32(trans.Status == "SUCCESS");
                            if (trans.Status == "SUCCESS")
                            {
                                printReceipt = 1;
                                NoTransaction = Convert.ToString(trans.Authorization_Number);
                                // The stored line is dropped without being printed.
                                if (mValues.ContainsKey(trans.Authorization_Number))
                                {
                                    mValues.Remove(trans.Authorization_Number);
                                }
                            }
                            else
                            {
                                message = trans.Error;
                            }
                        }
                        else
                        {
                            StatusOfTransaction = 0;
                            message = GetReturnMessage(request.Language, (int)status);
                        }
                    break;

                    // Unlisted types do nothing and end with Result 0 and the default message.
                    default:
                        break;

                    // Issue makes no service call and reports success.
                    case ((byte)TypeOperation.LoyaltyIssue):
                        StatusOfTransaction = 1;
                        break;
                }
            }

            // Any successful case ends with the plain success text, replacing what a case left in
            // message.
            if(StatusOfTransaction == 1)
            {
                message = GetReturnMessage(request.Language, (int)ConnectnGoReturnStatus.SUCCESS);
            }

            // With printReceipt 0 both receipts stay empty strings.
            if (printReceipt == 1)
                customerFinal = BuildReceipt(TaggedReceipttoPrint, request, out TaggedMerchantReceipt);

            response.PrintReceipt = printReceipt;
            response.Total = TransactionTotalAmount;
            response.TaggedCustomerReceipt = customerFinal;
            response.TaggedMerchantReceipt = TaggedMerchantReceipt;
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.NoTransaction = NoTransaction;
            response.Result = StatusOfTransaction;
            response.Message = message;
            response.Photo = photo;
            response.RewardsList = allRewards;
            response.ProgressList = allProgress;
            response.DiscountsList = allDiscounts;
            // Both loyalty dollar fields carry the same total in cents as Total.
            response.LoyPtsTotalDollars = TransactionTotalAmount;
            response.LoyPtsAvailableDollars = TransactionTotalAmount;
            response.LoyRedeemable = 1;
            response.PrintHeader = 1;
            // Only the balance case fills displayName, so other types send an empty last name.
            response.LastName = displayName;

            return true;
        }

        //Permet de simplifier les traitments dans SendLoyTransaction
        private string BuildReceipt(TaggedReceiptBuilder ticketResponse, IVelbeTecRequest request, out string merchReceipt)
        {
            // Temporaires
            string strMessage = "";
            // When the body has lines, the customer copy gets date and time, an invoice line if
            // NoCheck is non-zero, a blank line and then the body. The merchant copy takes
            // everything the customer copy has so far. Each copy then gets its own footer. An
            // empty body skips all of this, and both copies are the JSON of an empty builder.
            TaggedReceiptBuilder CustomerReceipttoPrint = new TaggedReceiptBuilder();
            TaggedReceiptBuilder MerchantReceipttoPrint = new TaggedReceiptBuilder();
            if (ticketResponse.Length > 0)
            {
                if (request.Language == (byte)UserLanguage.English)
                {
                    CustomerReceipttoPrint.AddLeftRight("DATE/TIME: ", DateAndTimeGeneric("-"), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                }
                else if (request.Language == (byte)UserLanguage.French)
                {
                    CustomerReceipttoPrint.AddLeftRight("DATE/HEURE: ", DateAndTimeGeneric("-"), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                }

                // A NoCheck of 0 means no invoice line.
                if (request.NoCheck != 0)
                {
                    if (request.Language == (byte)UserLanguage.English)
                    {
                        CustomerReceipttoPrint.AddLeftRight("INVOICE #: ", Convert.ToString(request.NoCheck), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                    }
                    else if (request.Language == (byte)UserLanguage.French)
                    {
                        CustomerReceipttoPrint.AddLeftRight("FACTURE #: ", Convert.ToString(request.NoCheck), TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                    }
                }

                //Rajoute une ligne vide pour l'esthétique
                CustomerReceipttoPrint.AddEmptyLine();

                // Order matters: the merchant copy is filled from the customer copy before the
                // "CUSTOMER COPY" footer is added, so that footer never appears on the merchant
                // copy.
                CustomerReceipttoPrint.Add(ticketResponse);
                MerchantReceipttoPrint.Add(CustomerReceipttoPrint);

                //Permet d'ajouter la ligne COPIE CLIENT et COPIE MARCHANT.
                if (request.Language == (byte)UserLanguage.English)
                {
                    strMessage = "CUSTOMER COPY";
                }
                else if (request.Language == (byte)UserLanguage.French)
                {
                    strMessage = "COPIE CLIENT";
                }
                CustomerReceipttoPrint.AddCenter(strMessage, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                if (request.Language == (byte)UserLanguage.English)
                {
                    strMessage = "MERCHANT COPY";
                }
                else if (request.Language == (byte)UserLanguage.French)
                {
                    strMessage = "COPIE MARCHAND";
                }
                MerchantReceipttoPrint.AddCenter(strMessage, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
            }

            // Both copies are returned as JSON, the merchant one through the out parameter.
            merchReceipt = MerchantReceipttoPrint.ToJson();
            return CustomerReceipttoPrint.ToJson();
        }

        #endregion

        #region Protocole Envoi/Réception

        //Removes/forces the typed entry
        private static T _download_serialized_json_data<T>(string json_data, string logPath, out bool invalidData) 
            where T : new()
        {
            // Set by the Error callback through the closure. A non-empty value after
            // deserialization marks the data invalid.
            string jsonError = "";
            // Unknown members are ignored, and each error is marked handled so deserialization
            // continues. The last error message is kept in jsonError.
            var jsonSerializerSettings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore, //Ignore empty fields for serialisation
                MissingMemberHandling = MissingMemberHandling.Ignore, //Ignore missing field in class for deserialisation
                Error = (sender, args) => { //Log deserialization errors.
                    jsonError = args.ErrorContext.Error.Message;
                    args.ErrorContext.Handled = true;
                }
            };

            //Attempts to force the JSON serialisation.
            invalidData = false;

            // An empty or null reply gives a new default T rather than null, so MakeRequest
            // reports SUCCESS for it and the caller gets an object with default fields.
            if (string.IsNullOrEmpty(json_data)) { 
                return new T(); 
            }
            else
            {
                try
                {
                    // DeserializeObject can return null, for example for a literal "null" reply.
                    // MakeRequest then reports TRANSACTION_NOT_COMPLETED.
                    T transaction_response = (T)JsonConvert.DeserializeObject<T>(json_data, jsonSerializerSettings);
                    // Any handled error makes MakeRequest return INVALID_CARD_INFO, even though a
                    // partially filled object comes back.
                    if(jsonError != "")
                    {
                        invalidData = true;
                        EftProcessTools.LogToFile("***Erreur: " + jsonError, logPath);
                    }
                    return transaction_response;
                }
                catch (Exception e)
                {
                    // An exception that escapes deserialization is logged and gives a default T
                    // with invalidData left false.
                    EftProcessTools.LogToFile("***Erreur: " + e.Message, logPath);
                    return new T();
                }
            }
        }
        /// <summary>
        /// The login route is passed as given. Every other route gets the "/api/v1/" prefix, so
        /// "wallet/content/" becomes "/api/v1/wallet/content/". The route and LOY_Host1 go to the
        /// client's CreateRequest.
        /// </summary>
        private string Loyalty_Transaction(IVelbeTecRequest request, string transType)
        {
            string route = "";
            if(transType == "/oauth/token")
            {
                route = ZenmeTec.ConnectnGo.Utils.Http.Client.CreateRequest(transType, request.LOY_Host1);
            }
            else
            {
                route = ZenmeTec.ConnectnGo.Utils.Http.Client.CreateRequest("/api/v1/" + transType, request.LOY_Host1);
            }
            return route;
        }
        /// <summary>
        /// Returns "Name:value" strings with no space after the colon: the Authorization header and
        /// the tenant header. If an exception occurs, the headers added before it are still
        /// returned.
        /// </summary>
        public static List<string> Build_Wallet_Header(IVelbeTecRequest request, string authorization)
        {
            List<string> headers = new List<string>();
            string header= "";

            try
            {
                // Expects the full "<type> <token>" value. It is set from the login result or
                // from a token supplied by the register.
                header = "Authorization:" + authorization;
                headers.Add(header);

                header = "x-tenant-id:" + request.LOY_TenantID.ToString();
                headers.Add(header);
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Erreur: " + e.Message, request.LogPath);
            }

            return headers;
        }
        /// <summary>
        /// The query is just the card number, already shortened by one character in
        /// SendLoyaltyTransaction. An exception returns "" after logging.
        /// </summary>
        public static string Build_Get_Wallet_Info_Query(IVelbeTecRequest request) 
        { 
            string query = "";

            try
            {
                query = query + request.NoCard;
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Erreur: " + e.Message, request.LogPath);
            }

            return query;
        }
        /// <summary>
        /// client_id is inserted unquoted, so LOY_Branch must be a valid JSON number. The client
        /// secret and password are JSON-escaped; the username is quoted but not escaped.
        /// </summary>
        public static string Build_Login_Body(IVelbeTecRequest request) 
        {
            // JsonConvert.ToString supplies its own surrounding quotes, so none are written around
            // the secret and password here. This method has no try/catch, unlike the other
            // builders.
            return "{" +
                        "\"grant_type\": \"password\"," +
                        "\"client_id\": " + request.LOY_Branch + "," +
                        "\"client_secret\": " + JsonConvert.ToString(request.LOY_ClientSecret) + "," +
                        "\"username\": \"" + request.LOY_UserId + "\"," +
                        "\"password\": " + JsonConvert.ToString(request.LOY_UserPw) + "," +
                        "\"scope\": \"*\"" +
                       "}";
        }
        /// <summary>
        /// SaveTxnType 0 builds a cashless entry, 1 a pre-purchased item and 2 a list of benefits.
        /// Every body also carries the static WalletId, and the cashless entry carries CashlessId,
        /// so a wallet lookup has to run first. Errors are logged and give an empty body.
        /// </summary>
        public static string Build_Save_Transaction_Body(IVelbeTecRequest request, int SaveTxnType)
        {
            string body = "";
            double realAmount = 0;
            string strAmount = "";
            string transDetails = "";

            try
            {
                if (SaveTxnType == 0)
                {
                    // Cents to dollars: 1229 becomes 12.29. A zero or negative amount leaves 0.
                    if (request.Amount > 0)
                    {
                        realAmount = (double)(request.Amount / (double)100);
                    }
                    // For a LoyaltyCancel request the amount is written negative, for example
                    // -12.29.
                    if (request.TransactionType == (byte)TypeOperation.LoyaltyCancel)
                    {
                        strAmount = "-" + Convert.ToString(realAmount, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        strAmount = Convert.ToString(realAmount, CultureInfo.InvariantCulture);
                    }

                    transDetails = "\"cashless\": [{" +
                                                "\"cashless_type_id\" : " + CashlessId.ToString() + ", " +
                                                "\"amount\":" + strAmount +
                                                "}]";
                }
                else if (SaveTxnType == 1)
                {
                    // The reward id is inserted unquoted, so it must be a JSON number. The
                    // quantity is fixed at 1.
                    transDetails = "\"prepurchaseitems\": [{" +
                                                        "\"prepurchaseitem_type_id\": " + request.Reward + ", \"quantity\": 1}]";
                }
                else if (SaveTxnType == 2)
                {
                    string benefits = "";
                    // Each discount becomes {"id": Discount, "quantity": Qty}, both inserted
                    // unquoted.
                    foreach (Discounts discount in request.Discounts)
                    {
                        benefits += "{\"id\": " + discount.Discount + ", \"quantity\":" + discount.Qty + "},";
                    }
                    // Drops the trailing comma. With an empty Discounts list, Substring(0, -1)
                    // throws; the catch logs it and the method returns "".
                    benefits = benefits.Substring(0, benefits.Length - 1);

                    transDetails = "\"benefits\": [" + benefits + "]";
                }

                // The source_id value is a fixed literal shared by all three body builders.
                body = "{" +
                        "\"wallet_id\": " + WalletId.ToString() + "," +
                        "\"source_id\":" + "1000007" + "," +
                        transDetails +
                       "}";
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Erreur: " + e.Message, request.LogPath);
            }

            return body;
        }
        /// <summary>
        /// Each LOY_Rewards, LOY_Discounts and LOY_Payments element is taken as an already-formed
        /// JSON fragment and joined with commas. Two rewards r1 and r2 give ,"prepurchaseitems":
        /// [r1,r2]. An empty array leaves its section out entirely.
        /// </summary>
        public static string Build_Complete_Transaction_Body(IVelbeTecRequest request)
        {
            string body = "";

            string prepurchaseitems = "";
            string benefits = "";
            string cashless = "";

            try
            {
                int i = 0;
                for(i=0; i<request.LOY_Rewards.Length; i++)
                {
                    if (i != 0)
                        prepurchaseitems += ",";
                    prepurchaseitems += request.LOY_Rewards[i];
                }

                for(i=0; i<request.LOY_Discounts.Length; i++)
                {
                    if (i != 0)
                        benefits += ",";
                    benefits += request.LOY_Discounts[i];
                }

                for(i=0; i<request.LOY_Payments.Length; i++)
                {
                    if (i != 0)
                        cashless += ",";
                    cashless += request.LOY_Payments[i];
                }

                // Each section starts with a comma because the source_id line below ends without
                // one.
                prepurchaseitems = (prepurchaseitems.Length > 0) ? ",\"prepurchaseitems\": [" + prepurchaseitems + "]" : "";
                benefits = (benefits.Length > 0) ? ",\"benefits\": [" + benefits + "]" : "";
                cashless = (cashless.Length > 0) ? ",\"cashless\": [" + cashless + "]" : "";

                // NoCheck is sent as a quoted string in transaction_id.
                body = "{" +
                        "\"transaction_id\": \"" + request.NoCheck.ToString() + "\"," +
                        "\"source_id\":" + "1000007" +
                        cashless +
                        prepurchaseitems +
                        benefits +
                    "}";
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Erreur: " + e.Message, request.LogPath);
            }

            return body;
        }
        /// <summary>
        /// Builds the DELETE body. Type 0 reverses a cashless amount, type 1 one pre-purchased unit
        /// and type 2 one unit per benefit authorization number. Unlike the save body, there is no
        /// wallet_id, and the authorization numbers are inserted unquoted.
        /// </summary>
        public static string Build_Refund_Transaction_Body(IVelbeTecRequest request, int RefundTxnType)
        {
            string body = "";
            double realAmount = 0;
            string strAmount = "";
            string transDetails = "";

            try
            {
                if (RefundTxnType == 0)
                {
                    if (request.Amount > 0)
                    {
                        realAmount = (double)(request.Amount / (double)100);
                    }

                    // The amount is written positive here, for example 1229 cents as 12.29. A zero
                    // or negative amount gives 0.
                    strAmount = Convert.ToString(realAmount, CultureInfo.InvariantCulture);

                    transDetails = "\"cashless\": [{" +
                                                "\"authorization_number\": " + request.NoTransaction + ", " +
                                                "\"amount\": " + strAmount +
                                                "}]";
                }
                else if (RefundTxnType == 1)
                {
                    transDetails = "\"prepurchaseitems\": [{" +
                                                        "\"authorization_number\": " + request.NoTransaction + ", \"quantity\": 1}]";
                }
                else if (RefundTxnType == 2)
                {
                    string benefits = "";
                    // An empty LOY_Discounts gives "benefits": [].
                    for(int i=0; i<request.LOY_Discounts.Length; i++)
                    {
                        if (i != 0)
                            benefits += ",";
                        benefits += "{\"authorization_number\": " + request.LOY_Discounts[i] + ", \"quantity\": 1}";
                    }

                    transDetails = "\"benefits\": [" + benefits + "]";
                }

                body = "{" +
                        "\"source_id\":" + "1000007" + "," +
                        transDetails +
                       "}";
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Erreur: " + e.Message, request.LogPath);
            }

            return body;
        }

        /// <summary>
        /// Replaces every occurrence of info with the same number of x's, so "abcd" becomes "xxxx".
        /// An empty info is skipped, since String.Replace rejects an empty search value. A null
        /// info makes Replace throw; the catch logs it and the message comes back unchanged.
        /// </summary>
        public static string EncryptLogInfo(string message, string info, string logPath)
        {
            try
            {
                if (info != "")
                {
                    string changedInfo = new string('x', info.Length);
                    message = message.Replace(info, changedInfo);
                }
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Error: " + e.Message, logPath);
            }

            return message;
        }

        /// <summary>
        /// Masks the user id, password, branch, client secret, transaction number, card number and
        /// token, in that order, each with full-length x's. An empty message is returned as it is.
        /// </summary>
        public static string ModifyMessageForLog(IVelbeTecRequest request, string messageForLog)
        {
            try
            {
                if (messageForLog != "")
                {
                    messageForLog = EncryptLogInfo(messageForLog, request.LOY_UserId, request.LogPath);
                    messageForLog = EncryptLogInfo(messageForLog, request.LOY_UserPw, request.LogPath);
                    messageForLog = EncryptLogInfo(messageForLog, request.LOY_Branch, request.LogPath);
                    messageForLog = EncryptLogInfo(messageForLog, request.LOY_ClientSecret, request.LogPath);
                    messageForLog = EncryptLogInfo(messageForLog, request.NoTransaction, request.LogPath);
                    messageForLog = EncryptLogInfo(messageForLog, request.NoCard, request.LogPath);
                    messageForLog = EncryptLogInfo(messageForLog, request.LOY_Token, request.LogPath);
                }
            }
            catch(Exception e)
            {
                EftProcessTools.LogToFile("***Error: " + e.Message, request.LogPath);
            }
            return messageForLog;
        }
        /// <summary>
        /// Logs the masked query and body, calls the HTTP client, deserializes the reply into T and
        /// maps the outcome. Invalid JSON gives INVALID_CARD_INFO, a null object
        /// TRANSACTION_NOT_COMPLETED, and anything else SUCCESS. The raw reply is returned through
        /// response for the caller's own logging.
        /// </summary>
        public static ConnectnGoReturnStatus MakeRequest<T>(IVelbeTecRequest request,
            string requestUrl, string query, List<string> headers, string body, int timeout, string method, out T transactionResponse, out string response)
            where T : new()
        {
            var isTransactionResponseInvalid = false;

            try
            {
                string messageForLog = "";
                //Important de pas faire le log dans le HttpCall sinon il faut modifier le message (ex: token, prive)
                if (query != "")
                {
                    // Query and body are masked before logging, so credentials, card and token
                    // values are written as x's.
                    messageForLog = query.Trim();
                    messageForLog = ModifyMessageForLog(request, messageForLog);
                    LogToFile("CNG <- " + messageForLog, request.LogPath);
                }
                if (body != "")
                {
                    messageForLog = body.Trim();
                    messageForLog = ModifyMessageForLog(request, messageForLog);
                    LogToFile("CNG <- " + messageForLog, request.LogPath);
                }
                
                // The client receives the raw query and body. Only the log copies are masked.
                response = ZenmeTec.ConnectnGo.Utils.Http.Client.HttpCall(requestUrl, query, headers, body, timeout, method);

                transactionResponse = _download_serialized_json_data<T>(response, request.LogPath, out isTransactionResponseInvalid);
                // Replies are logged only once a token exists. The login reply is logged by the
                // caller after masking its tokens. Logged replies are not passed through
                // ModifyMessageForLog.
                if (request.LOY_Token != "")
                    LogToFile("CNG -> " + response, request.LogPath);
                // Checked before the null test, so a partially read reply counts as invalid card
                // information rather than an incomplete transaction.
                if (isTransactionResponseInvalid)
                {
                    return ConnectnGoReturnStatus.INVALID_CARD_INFO;
                }
                return transactionResponse == null
                    ? ConnectnGoReturnStatus.TRANSACTION_NOT_COMPLETED
                    : ConnectnGoReturnStatus.SUCCESS;
            }
            catch (Exception e)
            {
                // The exception text is fed to the deserializer only so that transactionResponse
                // is assigned. The raw reply comes back empty.
                transactionResponse = _download_serialized_json_data<T>(e.Message, request.LogPath, out isTransactionResponseInvalid);
                response = "";
                LogToFile("CNG -> " + e.Message, request.LogPath);
                // With a token, a failed balance lookup reads as NO_RECORDS_FOUND and any other
                // call as TRANSACTION_NOT_COMPLETED. Without a token, which means during login, it
                // is CONNECTION_ERROR.
                return request.LOY_Token != "" ? 
                    (request.TransactionType == (byte)TypeOperation.LoyaltyBalance) ? ConnectnGoReturnStatus.NO_RECORDS_FOUND : ConnectnGoReturnStatus.TRANSACTION_NOT_COMPLETED
                    : ConnectnGoReturnStatus.CONNECTION_ERROR;
            }
        }

        /// <summary>
        /// Returns the Name of the first discount whose Discount string equals benefitId, or ""
        /// when none matches or the list is empty.
        /// </summary>
        private string GetBenefitDescription(List<Discounts> discounts, string benefitId)
        {
            if (discounts.Count > 0)
            {
                foreach (Discounts d in discounts)
                {
                    if(d.Discount == benefitId)
                    {
                        return d.Name;
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a status to English or French text. Statuses without a case, such as
        /// INVALID_CARD_INFO, fall to "TRANSACTION NOT COMPLETED" or its French equivalent. Any
        /// other language gets "".
        /// </summary>
        private string GetReturnMessage(int language, int returnStatus)
        {
            string message = "";
            if(language == (byte)UserLanguage.English)
            {
                switch (returnStatus)
                {
                    case (int)ConnectnGoReturnStatus.SUCCESS:
                        message = "SUCCESS";
                        break;

                    case (int)ConnectnGoReturnStatus.TRANSACTION_NOT_COMPLETED:
                        message = "TRANSACTION NOT COMPLETED";
                        break;

                    case (int)ConnectnGoReturnStatus.CONNECTION_ERROR:
                        message = "CONNECTION ERROR";
                        break;

                    case (int)ConnectnGoReturnStatus.INVALID_AMOUNT:
                        message = "NO AMOUNT AVAILABLE";
                        break;

                    case (int)ConnectnGoReturnStatus.NO_RECORDS_FOUND:
                        message = "NO RECORDS FOUND";
                        break;

                    case (int)ConnectnGoReturnStatus.BAD_CARD_TYPE:
                        message = "BAD CARD TYPE";
                        break;

                    case (int)ConnectnGoReturnStatus.NO_BENEFITS_AVAILABLE:
                        message = "NO BENEFITS AVAILABLE";
                        break;

                    default:
                        message = "TRANSACTION NOT COMPLETED";
                        break;
                }
            }
            else if (language == (byte)UserLanguage.French)
            {
                switch (returnStatus)
                {
                    case (int)ConnectnGoReturnStatus.SUCCESS:
                        message = "SUCCÈS";
                        break;

                    case (int)ConnectnGoReturnStatus.TRANSACTION_NOT_COMPLETED:
                        message = "TRANSACTION NON COMPLETÉE";
                        break;

                    case (int)ConnectnGoReturnStatus.CONNECTION_ERROR:
                        message = "ERREUR DE CONNEXION";
                        break;

                    case (int)ConnectnGoReturnStatus.INVALID_AMOUNT:
                        message = "AUCUN MONTANT DISPONIBLE";
                        break;

                    case (int)ConnectnGoReturnStatus.NO_RECORDS_FOUND:
                        message = "AUCUN ENREGISTREMENT TROUVÉ";
                        break;

                    case (int)ConnectnGoReturnStatus.BAD_CARD_TYPE:
                        message = "MAUVAIS TYPE DE CARTE";
                        break;

                    case (int)ConnectnGoReturnStatus.NO_BENEFITS_AVAILABLE:
                        message = "AUCUN BÉNÉFICE DISPONIBLE";
                        break;

                    default:
                        message = "TRANSACTION NON COMPLETÉE";
                        break;
                }
            }
            return message;
        }
        #endregion
    }
}
