/*
 * Turns a batch-close reply from the payment terminal into a printable batch-total report in
 * English or French. CloseBatchToPrint reads a three-character status from the front of the reply
 * and, for statuses 6, 7 and 99, splits the rest of the bytes at 0x1C and 0x04 separators into
 * fields stored in the shared mValues dictionary, with keys chosen by FindSpsiValueFromPosition.
 * It then reads back from mValues to build the report in order: a header with date, time, terminal
 * and batch number; one section for each card family present (Visa, MasterCard, Debit, Amex); a
 * grand total; and a closing line. Each line is appended as a JSON object with Font and Text, and
 * the lines are wrapped with a LineCount into the string returned through report. An exception at
 * any step is logged and gives an empty report.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Timers;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenmeTec;

namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
        /// <summary>
        /// Parses the reply in ans and returns the report JSON through report; languageMerch is
        /// compared against the English and French MerchantReceiptLanguage values to pick label
        /// text. The method reads and writes the instance field mValues and never removes entries
        /// from it. Parsed values therefore stay there after the call, and values already present
        /// before the call can also show up in the report. The result is an empty string when no
        /// content line was produced or when any step throws.
        /// </summary>
        private void CloseBatchToPrint(List<byte> ans, int languageMerch, out string report)
        {
            // PrintFont is set to 0 at every assignment in this method, so every line built here
            // carries Font 0.
            int PrintFont = 0;
            // PrintLines becomes the LineCount of the final JSON. It is passed by reference to
            // BlankLine along with PrintDescription, so that helper can add to both.
            int PrintLines = 0;
            // PrintMessage is scratch text for the line being built; it is reassigned before each
            // use.
            string PrintMessage = "";
            // PrintDescription accumulates one JSON object per line, each followed by a comma; the
            // last comma is stripped at the end.
            string PrintDescription = "";
            // Filled from TRANSACTION_TIME; for example "142530" becomes "14:25:30". It stays
            // empty when that key is absent, and the date line then ends in a bare space.
            string time = "";
            // purchased holds the formatted amount for the right-hand column, and count_purchased
            // holds the count for the middle column. Their lengths decide how much padding goes in
            // front of each.
            string purchased = "";
            int count_purchased_lengt = 0;
            string count_purchased = "";
            int count_purchased_count_lengt = 0;
            // Set to true only after a content line is added; it decides whether the lines are
            // wrapped into JSON or the report is returned empty. The section headings and the
            // blank lines do not set it.
            bool debug = false;
            // Running net amount and net count for the grand total. They start from purchases and
            // have refunds and corrections subtracted.
            decimal gross_total = 0;
            int batch_total_count = 0;
            byte[] bytes = ans.ToArray();
            // Index of the most recent separator byte seen while scanning; it starts at 0.
            int cardAccountStart = 0;
            // Counts separators seen, so the first field closed is position 1.
            int position = 0;
            string tmpTransactionStatus = "";
            try
            {
                report = "";
                // The first three bytes are read as ASCII characters, for example the bytes of
                // "006". A reply shorter than three bytes throws here and ends in the catch with
                // an empty report.
                tmpTransactionStatus = Convert.ToChar(ans[0]).ToString() + Convert.ToChar(ans[1]).ToString() + Convert.ToChar(ans[2]).ToString();
                // The raw status text is stored before it is parsed, so even a non-numeric status
                // is recorded in mValues before the conversion below throws. Updating through the
                // indexer when the key exists avoids the exception Add would throw.
                if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_STATUS))
                {
                    mValues[SPSI_Moneris.TRANSACTION_STATUS] = tmpTransactionStatus;
                }
                else
                {
                    mValues.Add(SPSI_Moneris.TRANSACTION_STATUS, tmpTransactionStatus);
                }

                // Convert.ToInt32 turns "006" into 6 and "099" into 99. Text that is not a number
                // throws into the catch.
                int transactionStatus = Convert.ToInt32(tmpTransactionStatus);
                // Only statuses 6, 7 and 99 have their fields parsed. Any other status skips
                // parsing, but the report below is still built from whatever mValues already
                // holds.
                if (transactionStatus == 6 || transactionStatus == 7 || transactionStatus == 99)
                {
                    int tmp_position = 0;
                    int cardTypeInPuchase = 0;
                    // Walks every byte, and each 0x1C or 0x04 closes a field. Bytes after the last
                    // separator are never read. Two adjacent separators give an empty field value.
                    for (int i = 0; i < ans.Count; i++)
                    {
                        if (ans[i] == 0x1C || ans[i] == 0x04)
                        {
                            // Shifting the old separator index into tmp_position before storing
                            // the new one gives the bounds of the field just closed, which runs
                            // from tmp_position+1 to i-1. For the first field tmp_position is 0,
                            // so reading starts at index 1.
                            tmp_position = cardAccountStart;
                            cardAccountStart = i;
                            position++;
                            // FindSpsiValueFromPosition maps the constant 13 and the 1-based field
                            // position to the numeric key the field is stored under.
                            int spisValue = FindSpsiValueFromPosition(13, position);
                            string value = "";
                            List<byte> listofValuesAfter13 = new List<byte>();

                            // Each byte becomes the char with the same code, so value is the
                            // field's raw text.
                            for (int j = tmp_position + 1; j < cardAccountStart; j++)
                            {
                                value += Convert.ToChar(ans[j]).ToString();
                                listofValuesAfter13.Add(ans[j]);
                            }
                            // The 513 field sets the card offset that the fields after it use.
                            if (spisValue == 513) //Payment Type Description
                            {
                                // GetTypeFromCustomerCard turns the description text into a number
                                // that is multiplied by 1000 to form a key offset. If it returned
                                // 2, the offset is 2000. The offset is kept for every later field
                                // in this loop until another 513 field replaces it.
                                cardTypeInPuchase = GetTypeFromCustomerCard(value);
                                cardTypeInPuchase *= 1000;
                            }
                            // Keys 513 to 525 get the current offset added. Under an offset of
                            // 2000, 513 becomes 2513 and 520 becomes 2520, so the same field for
                            // different cards lands under different keys instead of overwriting
                            // each other. Keys outside that range are stored unchanged. Fields in
                            // the range that arrive before any 513 field keep an offset of 0.
                            if (spisValue >= 513
                                && spisValue <= 525) //we add the type of card (VISA, MC, DEBIT, AMEX) to the value 
                                                     //so, if the spi value is between 513 and 525, we add the retreived card type.
                                //this is to avoid duplicate key in mValues
                            {
                                spisValue += cardTypeInPuchase;
                            }
                            // The cast accepts any int. If a key repeats within the reply, the
                            // later field's text replaces the earlier one.
                            if (mValues.ContainsKey((SPSI_Moneris)spisValue))
                            {
                                mValues[(SPSI_Moneris)spisValue] = value;
                            }
                            else
                            {
                                mValues.Add((SPSI_Moneris)spisValue, value);
                            }

                        }
                    }
                }
                // The title, date/time and terminal lines appear only when TERMINAL_ID was parsed,
                // now or in an earlier call.
                if (mValues.ContainsKey(SPSI_Moneris.TERMINAL_ID))
                {
                    PrintFont = 0;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "CURRENT BATCH TOTAL";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "TOTAL LOT COURANT";
                    }
                    // The extra true argument is passed only for this title and the two closing
                    // lines. Every other line is padded to width 40 without it.
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40, true);
                    // The fragment ends in a comma like every other line here; the comma after the
                    // last line is removed only at the very end.
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;
                    // BlankLine is called with the default print position and gets both the
                    // description and the line count by reference.
                    BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);

                    if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_TIME))
                    {
                        PrintFont = 0;
                        // A null value becomes "", and Substring then throws on any value shorter
                        // than six characters, which ends in the catch with an empty report.
                        PrintMessage = mValues[SPSI_Moneris.TRANSACTION_TIME] ?? "";
                        time = PrintMessage.Substring(0, 2) + ":" + PrintMessage.Substring(2, 2) + ":" + PrintMessage.Substring(4, 2);
                    }

                    // The date line prints only when TRANSACTION_DATE exists. Its text is cut into
                    // three two-character groups joined by slashes, in the order they arrive, so
                    // "010224" gives "01/02/24". The time built above is then appended after a
                    // space.
                    if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_DATE))
                    {
                        PrintFont = 0;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                            // Throws for dates shorter than six characters; the catch then
                            // discards every line built so far.
                            PrintMessage = PrintMessage.Substring(0, 2) + "/" + PrintMessage.Substring(2, 2) + "/" + PrintMessage.Substring(4, 2) + " " + time;
                            PrintMessage = "DATE/TIME: " + PrintMessage;
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                            PrintMessage = PrintMessage.Substring(0, 2) + "/" + PrintMessage.Substring(2, 2) + "/" + PrintMessage.Substring(4, 2) + " " + time;
                            PrintMessage = "DATE/HEURE: " + PrintMessage;
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }

                    // Both languages use the same TERMINAL: label. The lookup cannot miss here
                    // because the enclosing check already found TERMINAL_ID.
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "TERMINAL: " + mValues[SPSI_Moneris.TERMINAL_ID];
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "TERMINAL: " + mValues[SPSI_Moneris.TERMINAL_ID];
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;
                }

                // This batch line sits outside the TERMINAL_ID block, so it prints even without
                // the header.
                if (mValues.ContainsKey(SPSI_Moneris.BATCH_NUMBER))
                {
                    PrintFont = 0;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        // Format "000" pads to at least three digits: "7" prints as 007 and "1234"
                        // stays 1234. Non-numeric text throws into the catch.
                        PrintMessage = "BATCH #: " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000");
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "NO LOT: " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000");
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;
                }

                // This blank line is always added, but by itself it does not set debug, so it
                // cannot make the report non-empty.
                BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);

                #region Visa
                // Each card section prints only when its payment-type key exists. The heading line
                // does not set debug; only the detail lines below do.
                if (mValues.ContainsKey(SPSI_Moneris.VISA_PAYMENT_TYPE))
                {
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "VISA";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "VISA";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    // Each detail line checks only its amount key. If the matching count key is
                    // missing, the count lookup throws KeyNotFoundException and the whole report
                    // is discarded.
                    if (mValues.ContainsKey(SPSI_Moneris.VISA_PURCHASE_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // Amounts arrive as integer cents parsed with the invariant culture, so
                        // "123450" becomes 1234.50 and prints as "$1234.50". ToString("0.00") uses
                        // the current culture, so the decimal separator follows the machine's
                        // settings.
                        decimal amtVisa = Convert.ToDecimal(mValues[SPSI_Moneris.VISA_PURCHASE_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtVisa.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        // Converting the count through int drops leading zeros, so "005" prints as
                        // 5. This shortens the count and changes the padding before it.
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.VISA_PURCHASE_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "PURCHASES";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "ACHATS";
                        }
                        // Two-column layout. The label is padded to 20 minus the count's length,
                        // the count is appended, then the text is padded to 38 minus the amount's
                        // length and the amount is appended. With "PURCHASES", count "12" and
                        // "$1234.50", that is padding to 18, adding 12 to reach 20, padding to 30,
                        // and adding the 8-character amount to end at 38, provided
                        // TextWithSpaceAtTheEnd pads to the given width.
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.VISA_REFUND_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        decimal amtRf = Convert.ToDecimal(mValues[SPSI_Moneris.VISA_REFUND_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        // A nonzero refund gets a leading minus sign, while a zero refund prints
                        // as "$0.00" rather than "-$0.00". The minus sign also makes the amount
                        // one character longer, and the padding accounts for that.
                        if (amtRf != 0)
                        {
                            purchased = "-$" + amtRf.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtRf.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.VISA_REFUND_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "REFUNDS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "REMISES";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.VISA_CORRECTION_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // Corrections follow the same sign rule as refunds: a minus sign only when
                        // the value is nonzero.
                        decimal amtCo = Convert.ToDecimal(mValues[SPSI_Moneris.VISA_CORRECTION_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtCo != 0)
                        {
                            purchased = "-$" + amtCo.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtCo.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.VISA_CORRECTION_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.VISA_NET_TOTAL_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // The per-card net total and its count are shown exactly as they came in
                        // the reply. The grand total's net line, by contrast, is computed in this
                        // method.
                        decimal amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.VISA_NET_TOTAL_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtTt.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.VISA_TOTAL_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "NET TOTAL";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "TOTAL NET";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    // A blank line closes the Visa section before the next card family.
                    BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);
                }
                #endregion
                #region MasterCard
                // MasterCard uses the same layout as Visa but reads only MC_ keys, so a missing
                // MasterCard value never affects the Visa lines above.
                if (mValues.ContainsKey(SPSI_Moneris.MC_PAYMENT_TYPE))
                {
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "MASTERCARD";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "MASTERCARD";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    if (mValues.ContainsKey(SPSI_Moneris.MC_PURCHASE_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // An amount that is not plain decimal text under the invariant culture
                        // throws here and empties the whole report.
                        decimal amtMc = Convert.ToDecimal(mValues[SPSI_Moneris.MC_PURCHASE_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtMc.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.MC_PURCHASE_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "PURCHASES";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "ACHATS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.MC_REFUND_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // Dividing by 100 keeps the decimal exact, so "5" becomes 0.05 and prints
                        // as "$0.05".
                        decimal amtRf = Convert.ToDecimal(mValues[SPSI_Moneris.MC_REFUND_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtRf != 0)
                        {
                            purchased = "-$" + amtRf.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtRf.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.MC_REFUND_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "REFUNDS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "REMISES";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.MC_CORRECTION_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // The French label is the same word, so only REFUNDS and PURCHASES change
                        // between languages in these rows.
                        decimal amtCo = Convert.ToDecimal(mValues[SPSI_Moneris.MC_CORRECTION_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtCo != 0)
                        {
                            purchased = "-$" + amtCo.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtCo.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.MC_CORRECTION_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.MC_NET_TOTAL_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // The MasterCard net count comes from MC_TOTAL_COUNT_PAYMENT_TYPE, which
                        // is a separate key from the purchase, refund and correction counts.
                        decimal amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.MC_NET_TOTAL_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtTt.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.MC_TOTAL_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "NET TOTAL";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "TOTAL NET";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);
                }
                #endregion
                #region Debit
                // The Debit section has the same four optional rows, each gated on its own amount
                // key, so any subset of them can print.
                if (mValues.ContainsKey(SPSI_Moneris.DEBIT_PAYMENT_TYPE))
                {
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "DEBIT";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "DEBIT";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    if (mValues.ContainsKey(SPSI_Moneris.DEBIT_PURCHASE_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // For example, "2000" cents gives 20.00, shown as "$20.00", which is 6
                        // characters, so the label and count are padded to 32 before the amount is
                        // added.
                        decimal amtDe = Convert.ToDecimal(mValues[SPSI_Moneris.DEBIT_PURCHASE_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtDe.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.DEBIT_PURCHASE_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "PURCHASES";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "ACHATS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.DEBIT_REFUND_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // Refunds print as positive amounts with a "-$" prefix. The stored text
                        // itself is not negated.
                        decimal amtRf = Convert.ToDecimal(mValues[SPSI_Moneris.DEBIT_REFUND_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtRf != 0)
                        {
                            purchased = "-$" + amtRf.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtRf.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.DEBIT_REFUND_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "REFUNDS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "REMISES";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.DEBIT_CORRECTION_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // A zero correction still prints its row, as "$0.00" with its count.
                        decimal amtCo = Convert.ToDecimal(mValues[SPSI_Moneris.DEBIT_CORRECTION_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtCo != 0)
                        {
                            purchased = "-$" + amtCo.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtCo.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.DEBIT_CORRECTION_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.DEBIT_NET_TOTAL_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // Debit's net total is taken from DEBIT_NET_TOTAL_PAYMENT_TYPE as sent;
                        // nothing here checks it against the rows above it.
                        decimal amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.DEBIT_NET_TOTAL_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtTt.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.DEBIT_TOTAL_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "NET TOTAL";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "TOTAL NET";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    // This blank line ends the Debit section and is added whether or not any Debit
                    // detail row printed.
                    BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);
                }
                #endregion
                #region Amex
                // Amex is the last card section. Its heading always prints when AMEX_PAYMENT_TYPE
                // exists, even if none of its detail keys do.
                if (mValues.ContainsKey(SPSI_Moneris.AMEX_PAYMENT_TYPE))
                {
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "AMEX";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "AMEX";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    if (mValues.ContainsKey(SPSI_Moneris.AMEX_PURCHASE_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // Same cents-to-dollars conversion as the other sections; "99" gives
                        // "$0.99".
                        decimal amtAx = Convert.ToDecimal(mValues[SPSI_Moneris.AMEX_PURCHASE_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtAx.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.AMEX_PURCHASE_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "PURCHASES";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "ACHATS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.AMEX_REFUND_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // The refund count key is read only inside this branch, so it is not
                        // required when the refund amount key is absent.
                        decimal amtRf = Convert.ToDecimal(mValues[SPSI_Moneris.AMEX_REFUND_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtRf != 0)
                        {
                            purchased = "-$" + amtRf.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtRf.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.AMEX_REFUND_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "REFUNDS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "REMISES";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.AMEX_CORRECTION_AMOUNT_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        decimal amtCo = Convert.ToDecimal(mValues[SPSI_Moneris.AMEX_CORRECTION_AMOUNT_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        if (amtCo != 0)
                        {
                            purchased = "-$" + amtCo.ToString("0.00");
                        }
                        else
                        {
                            purchased = "$" + amtCo.ToString("0.00");
                        }
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.AMEX_CORRECTION_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "CORRECTIONS";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    if (mValues.ContainsKey(SPSI_Moneris.AMEX_NET_TOTAL_PAYMENT_TYPE))
                    {
                        PrintFont = 0;
                        // The net row uses AMEX_TOTAL_COUNT_PAYMENT_TYPE for its count column.
                        decimal amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.AMEX_NET_TOTAL_PAYMENT_TYPE], CultureInfo.InvariantCulture) / 100;
                        purchased = "$" + amtTt.ToString("0.00");
                        count_purchased_lengt = purchased.Length;
                        count_purchased = Convert.ToInt32(mValues[SPSI_Moneris.AMEX_TOTAL_COUNT_PAYMENT_TYPE]).ToString();
                        count_purchased_count_lengt = count_purchased.Length;
                        if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                        {
                            PrintMessage = "NET TOTAL";
                        }
                        else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                        {
                            PrintMessage = "TOTAL NET";
                        }
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                        PrintMessage += count_purchased;
                        PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                        PrintMessage += purchased;
                        PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                        PrintLines++;
                        debug = true;
                    }
                    BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);
                }
                #endregion
                #region Grand Total
                // The grand total prints when BATCH_TOTAL_COUNT is present, but its own value is
                // never printed. The block then reads the BATCH_PURCHASE, BATCH_REFUND and
                // BATCH_CORRECTION amount and count keys without checking them, so any one missing
                // throws and the whole report comes back empty.
                if (mValues.ContainsKey(SPSI_Moneris.BATCH_TOTAL_COUNT))
                {
                    decimal amtTt = 0;
                    int totalCt = 0;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "GRAND TOTAL";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "GRAND TOTAL";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;

                    PrintFont = 0;
                    // gross_total starts at the batch purchase amount and is reduced by refunds
                    // and corrections below.
                    amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.BATCH_PURCHASE_AMOUNT], CultureInfo.InvariantCulture) / 100;
                    gross_total = amtTt;
                    purchased = "$" + amtTt.ToString("0.00");
                    count_purchased_lengt = purchased.Length;
                    totalCt = Convert.ToInt32(mValues[SPSI_Moneris.BATCH_PURCHASE_COUNT]);
                    // The net count also starts at the purchase count.
                    batch_total_count = totalCt;
                    count_purchased = totalCt.ToString();
                    count_purchased_count_lengt = count_purchased.Length;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "PURCHASES";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "ACHATS";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                    PrintMessage += count_purchased;
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                    PrintMessage += purchased;
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;

                    PrintFont = 0;
                    amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.BATCH_REFUND_AMOUNT], CultureInfo.InvariantCulture) / 100;
                    // Refunds are subtracted from the running net. On paper they appear with a
                    // minus sign rather than as a negative value.
                    gross_total -= amtTt;
                    if (amtTt != 0)
                    {
                        purchased = "-$" + amtTt.ToString("0.00");
                    }
                    else
                    {
                        purchased = "$" + amtTt.ToString("0.00");
                    }
                    count_purchased_lengt = purchased.Length;
                    totalCt = Convert.ToInt32(mValues[SPSI_Moneris.BATCH_REFUND_COUNT]);
                    // The refund count is subtracted from the net count.
                    batch_total_count -= totalCt;
                    count_purchased = totalCt.ToString();
                    count_purchased_count_lengt = count_purchased.Length;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "REFUNDS";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "REMISES";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                    PrintMessage += count_purchased;
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                    PrintMessage += purchased;
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;

                    PrintFont = 0;
                    amtTt = Convert.ToDecimal(mValues[SPSI_Moneris.BATCH_CORRECTION_AMOUNT], CultureInfo.InvariantCulture) / 100;
                    // Corrections reduce the running net in the same way as refunds.
                    gross_total -= amtTt;
                    if (amtTt != 0)
                    {
                        purchased = "-$" + amtTt.ToString("0.00");
                    }
                    else
                    {
                        purchased = "$" + amtTt.ToString("0.00");
                    }
                    count_purchased_lengt = purchased.Length;
                    totalCt = Convert.ToInt32(mValues[SPSI_Moneris.BATCH_CORRECTION_COUNT]);
                    // The correction count is likewise subtracted from the net count.
                    batch_total_count -= totalCt;
                    count_purchased = totalCt.ToString();
                    count_purchased_count_lengt = count_purchased.Length;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "CORRECTIONS";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "CORRECTIONS";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                    PrintMessage += count_purchased;
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                    PrintMessage += purchased;
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;

                    PrintFont = 0;
                    // The net row uses the values computed here. For example, purchases of 500.00
                    // over 20, refunds of 50.00 over 2 and corrections of 10.00 over 1 give
                    // "$440.00" over 17.
                    purchased = "$" + gross_total.ToString("0.00");
                    count_purchased_lengt = purchased.Length;
                    count_purchased = batch_total_count.ToString();
                    count_purchased_count_lengt = count_purchased.Length;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "NET TOTAL";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "TOTAL NET";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 20 - count_purchased_count_lengt);
                    PrintMessage += count_purchased;
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 38 - count_purchased_lengt);
                    PrintMessage += purchased;
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;
                }
                #endregion
                // Always added; like the earlier blank lines, it does not set debug.
                BlankLine(ref PrintDescription, ref PrintLines, (int)PrintPosition.PPos_DEFAULT);

                // The closing lines print only when BATCH_NUMBER exists. They use the same
                // three-digit batch format as the header, so batch 7 reads "BATCH # 007 CLOSED".
                if (mValues.ContainsKey(SPSI_Moneris.BATCH_NUMBER))
                {
                    PrintFont = 0;
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "BATCH # " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000") + " CLOSED";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "NO LOT " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000") + " FERME";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40, true);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;


                    // END OF REPORT is added only together with the closing batch line, inside the
                    // same BATCH_NUMBER check.
                    if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptENG)
                    {
                        PrintMessage = "END OF REPORT";
                    }
                    else if (languageMerch == (int)MerchantReceiptLanguage.MerchReceiptFR)
                    {
                        PrintMessage = "FIN DU RAPPORT";
                    }
                    PrintMessage = TextWithSpaceAtTheEnd(PrintMessage, 40, true);
                    PrintDescription += "{ \"Font\": " + PrintFont.ToString() + ", \"Text\": \"" + PrintMessage + "\" },";
                    PrintLines++;
                    debug = true;
                }

                // debug is false when no content line was added. In that case, blank lines and
                // card headings alone still give an empty report.
                if (debug)
                {
                    // Dropping the last character removes the comma after the final line. This
                    // relies on every appended fragment ending in a comma. The lines are then
                    // wrapped with their count, for example { "LineCount": 3, "Lines": [ ... ] }.
                    PrintDescription = PrintDescription.Substring(0, PrintDescription.Length - 1);
                    PrintDescription = "{ \"LineCount\": " + PrintLines.ToString() + ", \"Lines\": [" + PrintDescription + "] }";
                }
                else
                {
                    // Discards any blank lines or headings so the caller sees an empty string.
                    PrintDescription = "";
                }

            }
            catch (Exception ex)
            {
                // Any failure in status parsing, key lookup, number conversion or Substring ends
                // here. The exception is written to activeLogPath, and the lines built so far are
                // discarded.
                LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                PrintDescription = "";
            }
            // report is assigned on both the normal path and the catch path, so the caller always
            // gets either the full JSON or an empty string.
            report = PrintDescription;
        }
    }
}
