/*
 * Sends gift and promo card operations to a card host as name=value HTTP posts, keeps each reply
 * in one static dictionary shared by every instance, and turns that dictionary into a response and
 * a tagged receipt. SendGiftCardTransaction clears the dictionary, picks a Build_ query by
 * transaction type and sends it through MakeRequestFit, which logs, posts and hands the reply to
 * ParseData; it then reads fields such as TCN, AMT, BAL and CTMn back out. Most approved
 * operations are followed by a commit request carrying the returned TCN, and since ParseData
 * overwrites keys without clearing, the commit reply merges over the first one. The final RES and
 * MSG decide the result, and BuildReceipt runs only after an approved last request. GiftCardConfig
 * copies the host settings from a request into pipeValues.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenmeTec.DataCandy.Client
{
    /// <summary>
    /// Runs gift and promo card transactions against the hosted card service and turns the
    /// name=value replies kept in mValues into an IVelbeTecResponse and a tagged customer receipt.
    /// Amounts in the replies are dollars with a dot and are stored in cents.
    /// </summary>
    public class GcDataCandyProcess : EftProcessTools
    {
        // Type de transaction : etat de la communication avec le serveur
        private const int FG_EFT_COMMUNICATION_STATE = 49;
        // Type de transaction : rachat (second code)
        private const int FG_EFT_REDEMPTION_ALT = 40;

        /// <summary>
        /// pas de gui à faire pour les cartes cadeaux
        /// </summary>
        public bool GiftCardConfig(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // rc starts true and is never changed, so Result is 1 on every path and the host
            // settings below are copied every time this method runs.
            bool rc = true;
            string msg = "";


            // Only a terminal config request gets a success text; any other transaction type
            // leaves Message empty even though Result is still 1.
            if (request.TransactionType == ConstFunctions.FG_EFT_TERMINAL_CONFIG)
            {
                // Only English and French set a text; any other language code leaves msg as an
                // empty string.
                if (request.Language == ConstLanguage.ENGLISH)
                    msg = "SUCCESS";
                else
                    if (request.Language == ConstLanguage.FRENCH)
                    msg = "SUCCÈS";
            }

            // Convert.ToInt32 of a bool gives 1 for true, so Result here is always 1.
            response.Result = Convert.ToInt32(rc);
            response.Message = msg;

            // The response carries back the same acquirer, port, transaction type and device model
            // as the request it answers.
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;


            if (rc)
            {
                // These host values end up in pipeValues; the send path reads GC_Host1 and
                // GC_Branch for the URL and GC_UserId and GC_UserPw for every query from the
                // request it is given.
                pipeValues.AcquirerGC = request.Acquirer;
                // pipeValues keeps OriginalLanguage, not the request's current Language.
                pipeValues.Language = request.OriginalLanguage;
                pipeValues.LogPath = request.LogPath;
                pipeValues.GC_Host1 = request.GC_Host1;
                pipeValues.GC_UserId = request.GC_UserId;
                pipeValues.GC_UserPw = request.GC_UserPw;
                pipeValues.GC_Token = request.GC_Token;
                pipeValues.GC_Branch = request.GC_Branch;
            }

            return rc;
        }
        /// <summary>
        /// Runs one card operation chosen by request.TransactionType and fills response with the
        /// result, code, message, amounts in cents, confirmation number, custom lines and, when the
        /// last request was approved, a tagged receipt. It returns true on every path, so callers
        /// must read response.Result. The request object is changed too: AvailableScreenWidth,
        /// NoCard and NoTransaction, and Amount for redemptions.
        /// </summary>
        public bool SendGiftCardTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            // flag_trans_ok becomes 1 only when the dictionary holds RES equal to the text 1 after
            // the last request; it is what goes out as response.Result.
            int flag_trans_ok = 0;
            // resultCode holds RES as a number, stays 0 when no RES came back, and is shown in
            // brackets after MSG whenever it is not 1.
            int resultCode = 0;
            string strResponseMessage = "";
            // skipRequest holds the return value of the latest MakeRequestFit call, true only when
            // that reply had RES=1; it gates reading the reply, the commit step and, at the end,
            // the receipt.
            bool skipRequest = false;
            // Card balance in cents, parsed from BAL and sent out as response.Amount2.
            int prBalance = 0;
            // Transaction amount in cents, parsed from AMT (or copied from the balance for a
            // balance inquiry) and sent out as both Total and Amount.
            int amountValueToPrint = 0;
            string nt = "";
            // iConfirm is set to 1 when a local check (wrong card type, nothing to redeem) already
            // wrote the message, so neither the success nor the connection error text is appended
            // later.
            int iConfirm = 0;
            string expDate = "";
            // Stays 0 for a gift card and becomes 1 once an activation reply carries EXP; compared
            // with request.CardType and returned as response.CardType.
            int cardTypetoPrint = 0;
            int processNo = 0;
            int verifA = 0;
            bool loopB = false;
            // Five custom receipt lines, filled from the reply's CTM0, CTM1 and onward keys.
            string[] customMessage = new string[5];
            int printHeader = 0;

            // Starting every slot as an empty string keeps null out of response.CustomMessage and
            // lets BuildReceipt skip unused lines with a plain inequality test.
            for (int iInitArray = 0; iInitArray < customMessage.Length; iInitArray++)
            {
                customMessage[iInitArray] = "";
            }

            // LOY_Timeout is passed as the timeout argument of every MakeRequestFit call below; a
            // value of 0 falls back to 15000.
            processNo = request.LOY_Timeout;
            if (processNo == 0)
                processNo = 15000;

            // Raises the screen width to at least 42: a request at 30 leaves with 42, one at 48 is
            // left as is.
            if (request.AvailableScreenWidth < 42)
                request.AvailableScreenWidth = 42;

            // Removes every M from the card number before it is sent as CID and masked on the
            // receipt, so M12M34 becomes 1234.
            request.NoCard = request.NoCard.Replace("M", "");

            // The shared dictionary still holds the previous call's reply; clearing it here keeps
            // old RES, MSG, TCN or CTM keys out of this transaction.
            mValues.Clear();

            // Each case sets the message prefix, sends its own query and, if approved, reads the
            // reply. A type with no case sends nothing, so the dictionary stays empty, the result
            // is 0 with the connection error text, and no receipt is built.
            switch (request.TransactionType)
            {
                // Communication state sends only the merchant info query; its RES and MSG become
                // the result, and the final check never builds a receipt for this type.
                case FG_EFT_COMMUNICATION_STATE:
                    if (request.Language == ConstLanguage.ENGLISH)
                        strResponseMessage = "Communication state: \t";
                    else if (request.Language == ConstLanguage.FRENCH)
                        strResponseMessage = "État de la communication: \t";

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Merchant_Info_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    break;
                // Activation sends the act request, checks the card kind in the reply, then
                // commits with the returned TCN.
                case ConstFunctions.FG_EFT_ACTIVATION:
                    if (request.Language == ConstLanguage.ENGLISH)
                        strResponseMessage = "Card activation: \t";
                    else if (request.Language == ConstLanguage.FRENCH)
                        strResponseMessage = "Activation de carte: \t";

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Activation_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    if (skipRequest)
                    {
                        // TCN is the host's transaction number; it is kept for the commit request
                        // and printed as the confirmation number.
                        if (mValues.ContainsKey("TCN"))
                            nt = mValues["TCN"];
                        // AMT and BAL come back as dollars with a dot, parsed with the invariant
                        // culture and multiplied by 100: 25.00 becomes 2500. Convert.ToInt32
                        // rounds a half cent to the nearest even value, so 12.505 gives 1250.
                        if (mValues.ContainsKey("AMT"))
                            amountValueToPrint = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
                        if (mValues.ContainsKey("BAL"))
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                        // An EXP field marks a promo card: the expiry is kept for the receipt and
                        // the card type becomes 1; without EXP it stays 0 for a gift card.
                        if (mValues.ContainsKey("EXP"))
                        {
                            expDate = mValues["EXP"];
                            cardTypetoPrint = 1;
                        }

                        // The card kind in the reply must match request.CardType; with CardType 0
                        // and an EXP in the reply, the activation stops here and no commit is
                        // sent.
                        if (cardTypetoPrint == request.CardType)
                        {
                            printHeader = 1;


                            // Probes CTM0, CTM1 and so on, copying each into customMessage and
                            // stopping at the first missing key; with CTM0 and CTM1 present it
                            // copies two lines and stops on CTM2. loopB takes skipRequest, which
                            // is true inside this branch.
                            verifA = 0;
                            do
                            {
                                if (mValues.ContainsKey("CTM" + verifA.ToString()))
                                {
                                    loopB = skipRequest;
                                    customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                                }
                                else
                                {
                                    loopB = false;
                                }
                                verifA++;
                            } while (loopB);


                            // The commit query reads TCR from request.NoTransaction, so it has to
                            // be set before the query is built. The commit reply merges into the
                            // dictionary, and its RES and MSG replace the activation's.
                            request.NoTransaction = nt;
                            skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Commit_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);

                        }
                        else
                        {
                            // Dropping the activation reply removes RES and MSG, so the result is
                            // 0 with code 0 and the message is the prefix plus the bad card type
                            // text; skipRequest false also prevents the receipt.
                            flag_trans_ok = 0;
                            strResponseMessage += badCardType(request.Language);
                            iConfirm = 1;
                            mValues.Clear();
                            nt = "";
                            amountValueToPrint = 0;
                            skipRequest = false;
                        }
                    }

                    break;
                // Reload and refund share the inc request; the refund differs only by the R prefix
                // Build_Gift_Card_Increment_Query puts on the invoice number.
                case ConstFunctions.FG_EFT_INCREMENT:
                case ConstFunctions.FG_EFT_REFUND:
                    if (request.TransactionType == ConstFunctions.FG_EFT_INCREMENT)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Reload card: \t";
                        else if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Rechargement de carte: \t";
                    }
                    else if (request.TransactionType == ConstFunctions.FG_EFT_REFUND)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Refund card: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Remboursement de carte: \t";
                    }

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Increment_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    if (skipRequest)
                    {
                        if (mValues.ContainsKey("TCN"))
                            nt = mValues["TCN"];
                        if (mValues.ContainsKey("AMT"))
                            amountValueToPrint = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
                        if (mValues.ContainsKey("BAL"))
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                        // printHeader set to 1 turns on both PrintHeader and PrintReceipt in the
                        // response.
                        printHeader = 1;


                        verifA = 0;
                        do
                        {
                            if (mValues.ContainsKey("CTM" + verifA.ToString()))
                            {
                                loopB = skipRequest;
                                customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                            }
                            else
                            {
                                loopB = false;
                            }
                            verifA++;
                        } while (loopB);


                        // The commit carries this reply's TCN. The AMT and BAL read above stay in
                        // the locals even when the commit reply leaves them out.
                        request.NoTransaction = nt;
                        skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Commit_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);

                    }
                    break;
                // Redemption first asks for the balance, caps the amount to it, then sends the red
                // request and commits.
                case ConstFunctions.FG_EFT_REDEMPTION:
                case FG_EFT_REDEMPTION_ALT:
                    if (request.Language == ConstLanguage.ENGLISH)
                        strResponseMessage = "Redemption: \t";
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                        strResponseMessage = "Rachat: \t";

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Balance_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    if (skipRequest)
                    {
                        // The balance from the bal reply, in cents, is used here only to cap the
                        // amount.
                        if (mValues.ContainsKey("BAL"))
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                        // request.Amount is lowered to the balance and stays changed for the
                        // caller: a request for 5000 on a card whose BAL is 32.75 redeems 3275.
                        if (request.Amount > prBalance)
                            request.Amount = prBalance;

                        // An amount of zero or less after capping means nothing can be redeemed,
                        // so no red request is sent.
                        if (request.Amount > 0)
                        {
                            // The red query sends the capped amount converted to dollars, and its
                            // reply replaces BAL, TCN and AMT in the dictionary.
                            skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Redemption_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);

                            if (skipRequest)
                            {
                                if (mValues.ContainsKey("TCN"))
                                    nt = mValues["TCN"];
                                if (mValues.ContainsKey("AMT"))
                                    amountValueToPrint = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
                                if (mValues.ContainsKey("BAL"))
                                    prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                                printHeader = 1;


                                verifA = 0;
                                do
                                {
                                    if (mValues.ContainsKey("CTM" + verifA.ToString()))
                                    {
                                        loopB = skipRequest;
                                        customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                                    }
                                    else
                                    {
                                        loopB = false;
                                    }
                                    verifA++;
                                } while (loopB);


                                request.NoTransaction = nt;
                                skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Commit_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);

                            }
                        }
                        else
                        {
                            // Clearing the balance reply leaves no RES, so the result is 0 with
                            // code 0 and only the no amount text; skipRequest keeps the true from
                            // the balance query, so the final check still calls BuildReceipt.
                            flag_trans_ok = 0;
                            strResponseMessage += noAmountAvailable(request.Language);
                            iConfirm = 1;
                            mValues.Clear();
                        }
                    }

                    break;
                // Empty a card sends the emp request with no amount; the printed amount and
                // balance come from the host's AMT and BAL.
                case ConstFunctions.FG_EFT_EMPTY_A_CARD:
                    if (request.Language == ConstLanguage.ENGLISH)
                        strResponseMessage = "Empty a card: \t";
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                        strResponseMessage = "Remise du solde: \t";

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Empty_A_Card_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    if (skipRequest)
                    {
                        if (mValues.ContainsKey("TCN"))
                            nt = mValues["TCN"];
                        if (mValues.ContainsKey("AMT"))
                            amountValueToPrint = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
                        if (mValues.ContainsKey("BAL"))
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                        printHeader = 1;

                        verifA = 0;
                        do
                        {
                            if (mValues.ContainsKey("CTM" + verifA.ToString()))
                            {
                                loopB = skipRequest;
                                customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                            }
                            else
                            {
                                loopB = false;
                            }
                            verifA++;
                        } while (loopB);

                        request.NoTransaction = nt;
                        skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Commit_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    }
                    break;
                // Full cancels of redemption, activation, reload and refund all send one ccl
                // request with the amount and the NoTransaction the caller supplied, then commit
                // with the TCN the cancel reply returns.
                case ConstFunctions.FG_EFT_CACel_REDEMPTION:
                case ConstFunctions.FG_EFT_CAncel_ACTIVATION:
                case ConstFunctions.FG_EFT_CAncel_INCREMENT:
                case ConstFunctions.FG_EFT_CAncel_REFUND:
                    if (request.TransactionType == ConstFunctions.FG_EFT_CACel_REDEMPTION)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Redemption cancel: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Annulation de rachat: \t";
                    }
                    else if (request.TransactionType == ConstFunctions.FG_EFT_CAncel_ACTIVATION)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Activation cancel: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Annulation d'activation: \t";
                    }
                    else if (request.TransactionType == ConstFunctions.FG_EFT_CAncel_INCREMENT)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Reload cancel: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Annulation de rechargement: \t";
                    }
                    else if (request.TransactionType == ConstFunctions.FG_EFT_CAncel_REFUND)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Refund cancel: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Annulation de remboursement: \t";
                    }

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Complete_Cancel_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    if (skipRequest)
                    {
                        if (mValues.ContainsKey("TCN"))
                            nt = mValues["TCN"];
                        if (mValues.ContainsKey("AMT"))
                            amountValueToPrint = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
                        if (mValues.ContainsKey("BAL"))
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                        printHeader = 1;


                        verifA = 0;
                        do
                        {
                            if (mValues.ContainsKey("CTM" + verifA.ToString()))
                            {
                                loopB = skipRequest;
                                customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                            }
                            else
                            {
                                loopB = false;
                            }
                            verifA++;
                        } while (loopB);


                        // Overwrites the caller's NoTransaction, which the ccl query has already
                        // used, with the cancel's own TCN for the commit.
                        request.NoTransaction = nt;
                        skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Commit_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);

                    }
                    break;
                // Partial cancels of redemption and reload send the pcl request and then follow
                // the same read and commit steps as full cancels.
                case ConstFunctions.FG_EFT_PCAncel_REDEMPTION:
                case ConstFunctions.FG_EFT_PCAncel_INCREMENT:
                    if (request.TransactionType == ConstFunctions.FG_EFT_PCAncel_REDEMPTION)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Redemption cancel: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Annulation de rachat: \t";
                    }
                    else if (request.TransactionType == ConstFunctions.FG_EFT_PCAncel_INCREMENT)
                    {
                        if (request.Language == ConstLanguage.ENGLISH)
                            strResponseMessage = "Reload cancel: \t";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strResponseMessage = "Annulation de rechargement: \t";
                    }

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Partial_Cancel_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    if (skipRequest)
                    {
                        if (mValues.ContainsKey("TCN"))
                            nt = mValues["TCN"];
                        if (mValues.ContainsKey("AMT"))
                            amountValueToPrint = Convert.ToInt32(Convert.ToDecimal(mValues["AMT"], CultureInfo.InvariantCulture) * 100);
                        if (mValues.ContainsKey("BAL"))
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);

                        printHeader = 1;

                        verifA = 0;
                        do
                        {
                            if (mValues.ContainsKey("CTM" + verifA.ToString()))
                            {
                                loopB = skipRequest;
                                customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                            }
                            else
                            {
                                loopB = false;
                            }
                            verifA++;
                        } while (loopB);

                        request.NoTransaction = nt;
                        skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Commit_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);
                    }
                    break;
                // A balance inquiry reads the balance only and sends no commit.
                case ConstFunctions.FG_EFT_BALANCE:
                    if (request.Language == ConstLanguage.ENGLISH)
                        strResponseMessage = "Balance: \t";
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                        strResponseMessage = "Solde: \t";

                    skipRequest = MakeRequestFit(Fit_Gift_Card_Transaction(request), Build_Gift_Card_Balance_Query(request), request.LogPath, "", processNo, "", "", request.GC_UserPw);

                    if (skipRequest)
                    {
                        if (mValues.ContainsKey("TCN"))
                            nt = mValues["TCN"];
                        if (mValues.ContainsKey("BAL"))
                        {
                            prBalance = Convert.ToInt32(Convert.ToDecimal(mValues["BAL"], CultureInfo.InvariantCulture) * 100);
                            // The balance doubles as the amount in the response, though
                            // BuildReceipt skips the amount line for this type.
                            amountValueToPrint = prBalance;
                        }

                        printHeader = 1;

                        verifA = 0;
                        do
                        {
                            if (mValues.ContainsKey("CTM" + verifA.ToString()))
                            {
                                loopB = skipRequest;
                                customMessage[verifA] = mValues["CTM" + verifA.ToString()];
                            }
                            else
                            {
                                loopB = false;
                            }
                            verifA++;
                        } while (loopB);
                    }
                    break;
            }

            // The result comes from whatever RES the dictionary holds after the last request,
            // which is the commit reply when one was sent; only the exact text 1 marks success, so
            // RES=12 gives code 12 and result 0.
            if (mValues.ContainsKey("RES"))
            {
                resultCode = Convert.ToInt32(mValues["RES"]);
                if (mValues["RES"] == "1")
                    flag_trans_ok = 1;
            }

            // The host's MSG is appended to the prefix; RES=12 with MSG=Card not found on a
            // balance gives Balance:, a tab, then Card not found (12).
            if (mValues.ContainsKey("MSG"))
            {
                strResponseMessage += mValues["MSG"];
                if (resultCode != 1)
                    strResponseMessage = strResponseMessage + " (" + resultCode.ToString() + ")";
            }
            else if (!(iConfirm == 1))
            {
                // With no MSG and no local message, the text depends only on RES; when no reply at
                // all was parsed the dictionary has no RES and the connection error text is used.
                if (flag_trans_ok == 1)
                    strResponseMessage += SuccessMessage(request.Language);
                else
                    strResponseMessage += connectionErrorMessage(request.Language);
            }

            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            // Result is 1 or 0 while Code is the raw RES, so a caller needs Result to tell
            // approval apart.
            response.Result = flag_trans_ok;
            response.Code = resultCode;
            response.Message = strResponseMessage;
            // Copies all five slots, so the response's CustomMessage array must already hold at
            // least five entries.
            response.CustomMessage[0] = customMessage[0];
            response.CustomMessage[1] = customMessage[1];
            response.CustomMessage[2] = customMessage[2];
            response.CustomMessage[3] = customMessage[3];
            response.CustomMessage[4] = customMessage[4];
            response.PrintHeader = printHeader;
            response.PrintReceipt = printHeader;

            // Amounts leave in cents: Total and Amount carry AMT, Amount2 carries BAL.
            response.Total = amountValueToPrint;
            response.Amount = amountValueToPrint;
            response.Amount2 = prBalance;
            response.NoTransaction = nt;
            response.ExpDate = expDate;
            response.CardType = cardTypetoPrint;

            // BuildReceipt reads the response fields set above, so it runs last; it is skipped for
            // communication state and whenever the latest request was not approved.
            if (!(request.TransactionType == FG_EFT_COMMUNICATION_STATE) & skipRequest)
                BuildReceipt(request, response);

            return true;
        }

        /// <summary>
        /// Strips ; and ? from the card number, then keeps the first six and last four characters
        /// and stars the rest: 1234567890123456 becomes 123456******3456, an eleven-character
        /// number gets one star, and ten characters or fewer come back unmasked.
        /// </summary>
        private string GetMaskedNumber(string noCard)
        {
            string iPok = "";
            noCard = noCard.Replace(";", "");
            noCard = noCard.Replace("?", "");
            if (noCard.Length > 10)
                iPok = noCard.Substring(0, 6) + (new string('*', noCard.Length - 10)) + noCard.Substring(noCard.Length - 4, 4);
            else
                iPok = noCard;
            return iPok;
        }



        /// <summary>
        /// Builds the customer receipt from the request and the response fields
        /// SendGiftCardTransaction has just set, and stores it as tagged JSON in
        /// response.TaggedCustomerReceipt.
        /// </summary>
        private void BuildReceipt(IVelbeTecRequest request, IVelbeTecResponse response, bool allOptions = false)
        {

            string strResponse;
            string strLine = "";
            try
            {
                string strLeft;
                string strRight = "";
                decimal decimalAmount;

                // Picks the title by transaction type; a refund cancel shares the increment cancel
                // title, and any type without a case gets the generic card info title.
                switch (request.TransactionType)
                {
                    case ConstFunctions.FG_EFT_ACTIVATION:
                        // Only English and French set labels in this method; any other language
                        // code leaves strLine holding its previous text.
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "CARD ACTIVATION";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "ACTIVATION DE CARTE";
                        break;
                    case ConstFunctions.FG_EFT_INCREMENT:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "CARD INCREMENT";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "RECHARGEMENT DE CARTE";
                        break;
                    case ConstFunctions.FG_EFT_REFUND:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "CARD REFUND";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "REMBOURSEMENT DE CARTE";
                        break;
                    case ConstFunctions.FG_EFT_REDEMPTION:
                    case FG_EFT_REDEMPTION_ALT:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "CARD REDEMPTION";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "RACHAT SUR LA CARTE";
                        break;
                    case ConstFunctions.FG_EFT_CACel_REDEMPTION:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "REDEMPTION CANCEL";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "ANNULATION DE RACHAT";
                        break;
                    case ConstFunctions.FG_EFT_CAncel_ACTIVATION:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "ACTIVATION CANCEL";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "ANNULATION D'ACTIVATION";
                        break;
                    case ConstFunctions.FG_EFT_CAncel_INCREMENT:
                    case ConstFunctions.FG_EFT_CAncel_REFUND:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "INCREMENT CANCEL";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "ANNULATION DE RECHARGEMENT";
                        break;
                    case ConstFunctions.FG_EFT_BALANCE:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "CARD BALANCE";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "SOLDE DE LA CARTE";
                        break;
                    case ConstFunctions.FG_EFT_EMPTY_A_CARD:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "EMPTY A CARD";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "REMBOURSEMENT DU SOLDE DE LA CARTE";
                        break;
                    default:
                        if (request.Language == ConstLanguage.ENGLISH)
                            strLine = "CARD INFO";
                        else
                            if (request.Language == ConstLanguage.FRENCH)
                            strLine = "INFORMATION DE LA CARTE";
                        break;
                }

                // Lines are added in the order they print, top to bottom.
                TaggedReceiptBuilder builder = new TaggedReceiptBuilder();

                builder.AddCenter(strLine, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                builder.AddEmptyLine();

                // Date and time come from EftProcessTools at the moment the receipt is built, not
                // from the host's reply.
                strLeft = EftProcessTools.DateCourante() + " " + EftProcessTools.HeureCourante();
                if (request.Language == ConstLanguage.ENGLISH)
                    strLine = "DATE/TIME: ";
                else
                    if (request.Language == ConstLanguage.FRENCH)
                    strLine = "DATE/HEURE: ";
                builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                strLeft = Convert.ToString(request.NoStation);
                if (request.Language == ConstLanguage.ENGLISH)
                    strLine = "WORKSTATION: ";
                else
                    if (request.Language == ConstLanguage.FRENCH)
                    strLine = "NO STATION: ";
                builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                strLeft = Convert.ToString(request.NoEmployee);
                if (request.Language == ConstLanguage.ENGLISH)
                    strLine = "CLERK: ";
                else
                    if (request.Language == ConstLanguage.FRENCH)
                    strLine = "NO COMMIS: ";
                builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                // The invoice line appears only when NoCheck is not 0.
                if (request.NoCheck != 0)
                {
                    strLeft = Convert.ToString(request.NoCheck);
                    // Uses the same R prefix rules as the queries: refunds, and redemption cancels
                    // whose Operation is also the redemption cancel code, so NoCheck 4521 prints
                    // as R4521.
                    if ((request.TransactionType == ConstFunctions.FG_EFT_REFUND) || ((request.Operation == ConstFunctions.FG_EFT_CACel_REDEMPTION) & (request.TransactionType == ConstFunctions.FG_EFT_CACel_REDEMPTION)))
                        strLeft = "R" + strLeft;
                    if (request.Language == ConstLanguage.ENGLISH)
                        strLine = "INVOICE #: ";
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                        strLine = "NO FACTURE: ";
                    builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                }

                // An empty ExpDate means a gift card label and anything else a promo card label;
                // ExpDate is only set when an activation reply carried EXP.
                strLeft = GetMaskedNumber(request.NoCard);
                if (response.ExpDate == "")
                {
                    if (request.Language == ConstLanguage.ENGLISH)
                        strLine = "GIFT CARD: ";
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                        strLine = "CARTE-CADEAU: ";
                }
                else
                    if (request.Language == ConstLanguage.ENGLISH)
                    strLine = "PROMO CARD: ";
                else
                    if (request.Language == ConstLanguage.FRENCH)
                    strLine = "CARTE PROMO: ";
                builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);

                // The expiry line is printed only for a promo card.
                if (response.ExpDate != "")
                {
                    strLeft = response.ExpDate;
                    if (request.Language == ConstLanguage.ENGLISH)
                        strLine = "expiry: ";
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                        strLine = "expiration: ";
                    builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                }

                // The confirmation number is the last TCN read from a reply, and is empty if none
                // came back.
                strLeft = Convert.ToString(response.NoTransaction);
                if (request.Language == ConstLanguage.ENGLISH)
                    strLine = "CONFIRMATION #: ";
                else
                    if (request.Language == ConstLanguage.FRENCH)
                    strLine = "NO CONFIRMATION: ";
                builder.AddLeftRight(strLine, strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                builder.AddEmptyLine();

                // Balance inquiries skip the amount line and show only the balance.
                if (request.TransactionType != ConstFunctions.FG_EFT_BALANCE)
                {
                    // Total is in cents, so 1250 prints as $12.50; the 0.00 format writes the
                    // decimal separator of the current culture.
                    decimalAmount = Convert.ToDecimal(response.Total, CultureInfo.InvariantCulture) / (new decimal(100));
                    if (request.Language == ConstLanguage.ENGLISH)
                    {
                        strLine = " AMOUNT";
                        strRight = "$" + decimalAmount.ToString("0.00");
                    }
                    else
                        if (request.Language == ConstLanguage.FRENCH)
                    {
                        strLine = " MONTANT";
                        strRight = "$" + decimalAmount.ToString("0.00");
                    }
                    builder.AddLeftRight(strLine, strRight, TaggedReceiptBuilder.ReceiptPartSize.DBLHEIGHT, TaggedReceiptBuilder.ReceiptPartColor.INVERTED);
                    builder.AddEmptyLine();
                }

                // The balance line always prints, from Amount2 in cents.
                decimalAmount = Convert.ToDecimal(response.Amount2, CultureInfo.InvariantCulture) / (new decimal(100));
                if (request.Language == ConstLanguage.ENGLISH)
                {
                    strLine = " BALANCE";
                    strRight = "$" + decimalAmount.ToString("0.00");
                }
                else
                    if (request.Language == ConstLanguage.FRENCH)
                {
                    strLine = " SOLDE";
                    strRight = "$" + decimalAmount.ToString("0.00");
                }
                builder.AddLeftRight(strLine, strRight, TaggedReceiptBuilder.ReceiptPartSize.DBLHEIGHT, TaggedReceiptBuilder.ReceiptPartColor.INVERTED);
                builder.AddEmptyLine();

                // Prints each non-empty custom message on its own line, in CTM order.
                for (int i = 0; i < response.CustomMessage.Length; i++)
                {
                    if (response.CustomMessage[i] != "")
                    {
                        strLeft = response.CustomMessage[i];
                        builder.AddLeft(strLeft, TaggedReceiptBuilder.ReceiptPartSize.NORMAL, TaggedReceiptBuilder.ReceiptPartColor.NORMAL);
                    }
                }

                // ToJson turns the builder's lines into the tagged text the caller receives.
                strResponse = builder.ToJson();
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and the receipt is set to an empty string
                // rather than a partial one.
                EftProcessTools.LogToFile("Erreur: " + ex.ToString(), request.LogPath);
                strResponse = "";
            }

            response.TaggedCustomerReceipt = strResponse;

        }

        /// <summary>
        /// Puts the branch into the /ms2v2/trx/ ... /fit/ path and passes it with GC_Host1 to
        /// CreateRequest; the result is the requestUrl every request in this class posts to.
        /// </summary>
        private string Fit_Gift_Card_Transaction(IVelbeTecRequest request)
        {
            return Utils.Http.Client.CreateRequest(@"/ms2v2/trx/" + request.GC_Branch + @"/fit/", request.GC_Host1);
        }

        /// <summary>
        /// Returns the connection error text in English or French, or an empty string for any other
        /// language.
        /// </summary>
        private string connectionErrorMessage(int language)
        {
            string strTemp = "";
            if (language == ConstLanguage.ENGLISH)
                strTemp = "CONNECTION ERROR";
            else
                if (language == ConstLanguage.FRENCH)
                strTemp = "ERREUR DE CONNEXION";
            return strTemp;
        }

        /// <summary>
        /// Returns the no amount text in English or French, or an empty string for any other
        /// language.
        /// </summary>
        private string noAmountAvailable(int language)
        {
            string strTemp = "";
            if (language == ConstLanguage.ENGLISH)
                strTemp = "NO AMOUNT AVAILABLE";
            else
                if (language == ConstLanguage.FRENCH)
                strTemp = "AUCUN MONTANT DISPONIBLE";
            return strTemp;
        }

        /// <summary>
        /// Returns the bad card type text in English or French, or an empty string for any other
        /// language.
        /// </summary>
        private string badCardType(int language)
        {
            string strTemp = "";
            if (language == ConstLanguage.ENGLISH)
                strTemp = "BAD CARD TYPE";
            else
                if (language == ConstLanguage.FRENCH)
                strTemp = "MAUVAIS TYPE DE CARTE";
            return strTemp;
        }

        /// <summary>
        /// Maps 1, 2 and 3 to percent, amount and code; any other value gives an empty string.
        /// </summary>
        private static string GetDiscountType(int discountType)
        {
            string strDiscountType = "";
            if (discountType == 1)
                strDiscountType = "percent";
            else if (discountType == 2)
                strDiscountType = "amount";
            else if (discountType == 3)
                strDiscountType = "code";
            return strDiscountType;
        }


        // Analyse une chaine renvoyée par le serveur sous le format:
        // nom_de_variable1=valeur1&nom_de_variable2=valeur2
        // Exemple -> RES=1&MSG=Transaction approuvee&AUT=323081
        // Les parametres sont conservées dans la variable globale mValues
        public static bool ParseData(string response, string logPath)
        {
            // ret turns true when any pair is RES=1 and stays true even if another RES follows in
            // the same string. Keys are stored uppercased without brackets, so [res]=1 is read as
            // RES.
            string strValue = "";
            string strKey = "";
            bool ret = false;

            try
            {
                // RemplaceCaracteresChaineXml runs on the whole reply before it is split on &.
                response = RemplaceCaracteresChaineXml(response);

                foreach (string xline in response.Split('&'))
                {

                    // Splits at the first =, so a value may itself contain =; a piece with no = or
                    // one starting with = is skipped.
                    int index = xline.IndexOf("=");
                    if (index > 0)
                    {
                        strKey = xline.Substring(0, index);
                        strValue = xline.Substring(index + 1);

                        //on enleve les [] du nom de la variable
                        strKey = strKey.Replace("[", "");
                        strKey = strKey.Replace("]", "");

                        strKey = strKey.ToUpper();
                        // Existing keys are overwritten and nothing is removed, so a second reply
                        // merges into the first; SendGiftCardTransaction clears the dictionary
                        // before each transaction.
                        if (mValues.ContainsKey(strKey))
                            mValues[strKey] = strValue;
                        else
                            mValues.Add(strKey, strValue);

                        if (strKey == "RES" & strValue == "1") // retour OK
                            ret = true;

                    } // if index
                } // foreach

            } // try
            catch (Exception ex)
            {
                // A failure is logged and the method returns what it had found so far; pairs
                // parsed up to that point stay in the dictionary.
                LogToFile("***Erreur: " + ex.Message, logPath);

            }

            return ret;
        } // parseData()

        // Fait un appel HTTP POST passant les parametres requestUrl et query
        // Enregistre les parametres dans la variable globale mValues
        // Retourne True si la transaction est approuvée
        public static bool MakeRequestFit(string requestUrl,
                                          string query, // f1=v1&f2=v2
                                          string logPath,
                                          string body,
                                          int timeout,
                                          string authUser,
                                          string authPassword,
                                          string textToChange)
        {
            // Returns ParseData's result, so true means the reply held RES=1 and false covers
            // declines and failed requests alike.
            bool flagResponse = false;

            try
            {
                // The query contains MPW, so every occurrence of textToChange (the password in
                // every call here) is replaced by as many x characters in the logged copy only;
                // the query actually posted is unchanged.
                string textToLog = query;

                //on masque le mot de passe dans les logs
                textToLog = textToLog.Replace(textToChange, new string('x', textToChange.Length));

                LogToFile("DC <- " + textToLog, logPath);

                // Callers here pass an empty body and empty auth user and password, so the host
                // credentials travel only inside the query.
                string _response = Utils.Http.Client.HttpPost(requestUrl, query, body, timeout, authUser, authPassword);

                LogToFile("DC -> " + _response, logPath);

                flagResponse = ParseData(_response, logPath);

                return flagResponse;

            }
            catch (Exception ex)
            {
                // An exception whose message starts with LNG is parsed as a reply like a normal
                // one; any other exception is logged in full and returns false.
                if (ex.Message.Substring(0, 3) == "LNG")
                {
                    flagResponse = ParseData(ex.Message, logPath);
                    LogToFile("DC -> " + ex.Message, logPath);
                    return flagResponse;
                }
                LogToFile("***Erreur MRF: " + ex.ToString(), logPath);
                return flagResponse;
            }

        } // MakeRequestFit

        // Construction de la requete CMT
        public static string Build_Gift_Card_Commit_Query(IVelbeTecRequest request)
        {
            // On an exception the error is logged and the query stays empty, since strQuery is
            // assigned only once the whole string is built; every Build_ method here works the
            // same way.
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                // The commit names the card and, as TCR, the transaction number set just before
                // from the previous reply; it carries no amount and no invoice.
                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=cmt" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&TCR=" + request.NoTransaction;

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        /// <summary>
        /// Builds the merchant info query used for the communication state check; it identifies the
        /// merchant, clerk and workstation but sends no card.
        /// </summary>
        public static string Build_Gift_Card_Merchant_Info_Query(IVelbeTecRequest request)
        {
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=sys" +
                    "&TRX=mer" +
                    "&LNG=" + lang +
                    "&VER=2016-11-01" +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString();

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.ToString(), request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete RED
        public static string Build_Gift_Card_Redemption_Query(IVelbeTecRequest request)
        {
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                // request.Amount is in cents; 1250 / 100d is 12.5, so AMT is sent as 12.5 rather
                // than 12.50, after ReplaceCommaByDot is applied to the text ToString produced in
                // the current culture.
                string amount = (request.Amount / 100d).ToString();
                amount = ReplaceCommaByDot(amount);


                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=red" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&AMT=" + amount +
                    "&INV=" + request.NoCheck.ToString();

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete pour set à empty un compte de client
        public static string Build_Gift_Card_Empty_A_Card_Query(IVelbeTecRequest request)
        {
            // Sends the card and the invoice number but no AMT field.
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=emp" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&INV=" + request.NoCheck.ToString();

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete BAL
        public static string Build_Gift_Card_Balance_Query(IVelbeTecRequest request)
        {
            // Only identifies the card; SendGiftCardTransaction uses it both for balance inquiries
            // and for the check before a redemption.
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=bal" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard;
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete ACT
        public static string Build_Gift_Card_Activation_Query(IVelbeTecRequest request)
        {
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                // The amount in cents goes out as dollars in the same way as the redemption query,
                // and the invoice is sent without a prefix.
                string amount = (request.Amount / 100d).ToString();
                amount = ReplaceCommaByDot(amount);

                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=act" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&AMT=" + amount +
                    "&INV=" + request.NoCheck.ToString();

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete CCL
        public static string Build_Gift_Card_Complete_Cancel_Query(IVelbeTecRequest request)
        {
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                string amount = (request.Amount / 100d).ToString();
                amount = ReplaceCommaByDot(amount);

                // INV gets an R prefix only when both Operation and TransactionType are the
                // redemption cancel code; other cancels send NoCheck as is.
                string tempString = Convert.ToString(request.NoCheck);
                if ((request.Operation == ConstFunctions.FG_EFT_CACel_REDEMPTION) & (request.TransactionType == ConstFunctions.FG_EFT_CACel_REDEMPTION))
                    tempString = "R" + tempString;

                // TCR is request.NoTransaction as the caller set it, read before
                // SendGiftCardTransaction overwrites it for the commit.
                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=ccl" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&AMT=" + amount +
                    "&TCR=" + request.NoTransaction +
                    "&INV=" + tempString;

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete PCL
        public static string Build_Gift_Card_Partial_Cancel_Query(IVelbeTecRequest request)
        {
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                // Sends the same fields as the complete cancel query, but the invoice number never
                // gets an R prefix.
                string amount = (request.Amount / 100d).ToString();
                amount = ReplaceCommaByDot(amount);

                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=pcl" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&AMT=" + amount +
                    "&TCR=" + request.NoTransaction +
                    "&INV=" + request.NoCheck.ToString();


            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Construction de la requete INC ou Refund
        public static string Build_Gift_Card_Increment_Query(IVelbeTecRequest request)
        {
            string strQuery = "";

            try
            {
                string lang = GetLanguage(request);

                string amount = (request.Amount / 100d).ToString();
                amount = ReplaceCommaByDot(amount);

                // Refunds send the invoice as R plus NoCheck, such as R4521, while reloads send
                // 4521; both use the inc transaction.
                string tempString = Convert.ToString(request.NoCheck);
                if (request.TransactionType == ConstFunctions.FG_EFT_REFUND)
                    tempString = "R" + tempString;

                strQuery = "MID=" + request.GC_UserId +
                    "&MPW=" + request.GC_UserPw +
                    "&PRG=ppd" +
                    "&TRX=inc" +
                    "&VER=2010-01-06" +
                    "&LNG=" + lang +
                    "&WAN=" + request.NoEmployee.ToString() +
                    "&WSN=" + request.NoStation.ToString() +
                    "&CID=" + request.NoCard +
                    "&AMT=" + amount +
                    "&INV=" + tempString;

            }
            catch (Exception ex)
            {
                LogToFile("***Erreur: " + ex.Message, request.LogPath);
            }

            return strQuery;
        }

        // Conversion de code de langue passé dans request en une String
        private static string GetLanguage(IVelbeTecRequest request)
        {
            // English gives en, French gives fr, and any other code leaves the LNG field empty.
            string language = "";
            if (request.Language == ConstLanguage.ENGLISH)
                language = "en";
            else if (request.Language == ConstLanguage.FRENCH)
                language = "fr";
            return language;
        }

        // Conversion de code de langue passé dans request en une String pour le profil
        private static string GetProfileLanguage(IVelbeTecRequest request)
        {
            // Same mapping as GetLanguage, but read from ProfileLanguage.
            string language = "";
            if (request.ProfileLanguage == ConstLanguage.ENGLISH)
                language = "en";
            else if (request.ProfileLanguage == ConstLanguage.FRENCH)
                language = "fr";
            return language;
        }

        #region "Variables globales"
        //---------------------------------------------------------------------

        // Pour mettre les valeurs des reponses du serveur
        private static Dictionary<string, string> mValues = new Dictionary<string, string>();
        #endregion


    } // class GcDataCandy
} // namespace
