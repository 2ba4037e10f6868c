/*
 * Builds the batch-close receipt for the Ipp320 terminal as a JSON string, and turns terminal
 * codes into approval flags, card type numbers and English or French messages.
 * PrintBatchCloseIpp320 reads fields from the shared mValues collection and formats each printed
 * line as a { Font, Text } entry. It keeps a running net amount and transaction count across the
 * purchase, refund and void rows, then wraps the lines together with their count. The other four
 * methods are independent switch tables, each with a fixed fallback for input it does not list.
 * When one of these methods catches an exception, it logs it through LogToFile to activeLogPath
 * and returns an empty or default value instead of rethrowing.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
        #region Methods

        /// <summary>
        /// Returns the report through the out parameter, either as { "LineCount": n, "Lines": [ ...
        /// ] } or as an empty string if any step throws. languageMerch 0 picks English labels and 1
        /// picks French labels. The sections come in a fixed order: heading, date/time, terminal,
        /// batch number, the three category rows, net total, then the closing lines. Each section
        /// except the net total is printed only when its key is in mValues.
        /// </summary>
        private void PrintBatchCloseIpp320(int languageMerch, out string report)
        {
            // Working values shared by every section. text, numberStr and totalStr are overwritten
            // for each line. total and number build up across the purchase, refund and void rows
            // so that the net line can print their combined result.
            int font = 0;
            string text = "";
            string result = "";
            string totalStr = "";
            int totalLength = 0;
            string numberStr = "";
            int numberLength = 0;
            int lineCount = 0;
            // Set after each appended entry. It decides whether the collected entries get wrapped
            // into the final JSON object or the report is returned empty.
            bool isOneLineAdded = false;
            decimal total = 0;
            int number = 0;

            try
            {
                report = "";

                // The heading, date/time and terminal lines depend only on TERMINAL_ID. If that
                // key is missing, the whole block is skipped, even when a date and time are
                // present.
                if (mValues.ContainsKey(SPSI_Moneris.TERMINAL_ID))
                {
                    font = 0;
                    if (languageMerch == 0)
                        text = "CURRENT BATCH TOTAL";
                    else if (languageMerch == 1)
                        text = "TOTAL LOT COURANT";
                    // The extra true argument is passed only for heading-style lines (this one and
                    // the two closing lines). Detail lines call the two-argument form.
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 40, true);
                    // Each line is appended as a JSON object followed by a comma, so entries can
                    // simply be concatenated. The comma after the last entry is removed once all
                    // lines are in.
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    // lineCount must move in step with every appended entry, because its final
                    // value is written out as LineCount.
                    lineCount++;
                    isOneLineAdded = true;

                    // result and lineCount are passed by ref, so BlankLine works on the same
                    // buffer and counter as the lines appended here.
                    BlankLine(ref result, ref lineCount, 0);

                    // numberStr briefly holds the formatted time so the date line can append it.
                    // For example, "143005" becomes "14:30:05". The value must be at least six
                    // characters long; a shorter one makes Substring throw
                    // ArgumentOutOfRangeException, which the catch below turns into an empty
                    // report.
                    if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_TIME))
                    {
                        font = 0;
                        text = mValues[SPSI_Moneris.TRANSACTION_TIME] ?? "";
                        numberStr = text.Substring(0, 2) + ":" + text.Substring(2, 2) + ":" + text.Substring(4, 2);
                    }
                    // The date is split into three two-character groups joined by slashes,
                    // followed by a space and the time. If TRANSACTION_TIME was absent, numberStr
                    // is still "" here, so the line ends with the date and a trailing space.
                    if (mValues.ContainsKey(SPSI_Moneris.TRANSACTION_DATE))
                    {
                        font = 0;
                        if (languageMerch == 0)
                        {
                            text = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                            text = text.Substring(0, 2) + "/" + text.Substring(2, 2) + "/" + text.Substring(4, 2) + " " + numberStr;
                            text = "DATE/TIME: " + text;
                        }
                        else if (languageMerch == 1)
                        {
                            text = mValues[SPSI_Moneris.TRANSACTION_DATE] ?? "";
                            text = text.Substring(0, 2) + "/" + text.Substring(2, 2) + "/" + text.Substring(4, 2) + " " + numberStr;
                            text = "DATE/HEURE: " + text;
                        }
                        text = EftProcessTools.TextWithSpaceAtTheEnd(text, 40);
                        result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                        lineCount++;
                        isOneLineAdded = true;
                    }

                    // font still carries 0 from the assignment at the top of this block. Every
                    // line in the method uses font 0.
                    if (languageMerch == 0)
                        text = "TERMINAL: " + mValues[SPSI_Moneris.TERMINAL_ID];
                    else if (languageMerch == 1)
                        text = "TERMINAL: " + mValues[SPSI_Moneris.TERMINAL_ID];
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 40);
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;
                }

                // The batch number is parsed as an int and printed with at least three digits: "7"
                // prints as "007", while "1234" stays "1234". A value that is not numeric throws
                // FormatException and empties the report through the catch.
                if (mValues.ContainsKey(SPSI_Moneris.BATCH_NUMBER))
                {
                    font = 0;
                    if (languageMerch == 0)
                        text = "BATCH #: " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000");
                    else if (languageMerch == 1)
                        text = "NO LOT: " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000");
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 40);
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;
                }

                BlankLine(ref result, ref lineCount, 0);

                // Amounts arrive as whole cents. "12550" parsed with the invariant culture and
                // divided by 100 gives 125.50, printed as "$125.50". The invariant culture keeps
                // the parse independent of the machine's regional settings. total starts from this
                // value, and the refund and void rows then subtract from it.
                if (mValues.ContainsKey(SPSI_Moneris.BATCH_PURCHASE_AMOUNT))
                {
                    font = 0;
                    mValues[SPSI_Moneris.BATCH_PURCHASE_AMOUNT].Replace("+", "");
                    mValues[SPSI_Moneris.BATCH_PURCHASE_AMOUNT].Replace("-", "");
                    decimal tempDecimal = Convert.ToDecimal(mValues[SPSI_Moneris.BATCH_PURCHASE_AMOUNT], System.Globalization.CultureInfo.InvariantCulture) / 100;
                    total = tempDecimal;
                    totalStr = "" + "$" + (tempDecimal).ToString("0.00");
                    totalLength = totalStr.Length;

                    // The purchase count is read without its own ContainsKey check. If reading or
                    // parsing it throws, the catch below discards the whole report.
                    mValues[SPSI_Moneris.BATCH_PURCHASE_COUNT].Replace("+", "");
                    mValues[SPSI_Moneris.BATCH_PURCHASE_COUNT].Replace("-", "");
                    int tempInt = Convert.ToInt32(mValues[SPSI_Moneris.BATCH_PURCHASE_COUNT]);
                    // number starts at the purchase count. The refund and void counts are added to
                    // it further down, so the net line shows how many transactions of all kinds
                    // the batch holds.
                    number = tempInt;
                    numberStr = tempInt.ToString();
                    numberLength = numberStr.Length;

                    if (languageMerch == 0)
                        text = "PURCHASES";
                    else if (languageMerch == 1)
                        text = "ACHATS";
                    // The label's width argument is 20 minus the count's length, and the line's
                    // width argument is 38 minus the amount's length, so the count and the amount
                    // sit in fixed columns whatever their size. For example, count "12" (length 2)
                    // gives 18, and amount "$125.50" (length 7) gives 31. Label, count and amount
                    // then together span 38 characters.
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 20 - numberLength);
                    text = text + numberStr;
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 38 - totalLength);
                    text = text + totalStr;
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;
                }

                if (mValues.ContainsKey(SPSI_Moneris.BATCH_REFUND_AMOUNT))
                {
                    font = 0;
                    mValues[SPSI_Moneris.BATCH_REFUND_AMOUNT].Replace("+", "");
                    mValues[SPSI_Moneris.BATCH_REFUND_AMOUNT].Replace("-", "");
                    // Plus and minus signs are removed before parsing, so the refund is always a
                    // positive amount that gets subtracted. For example, "+1000" gives 10.00:
                    // total drops by 10.00 and the column shows "-$10.00".
                    decimal tempDecimal = Convert.ToDecimal(mValues[SPSI_Moneris.BATCH_REFUND_AMOUNT].Replace("+", "").Replace("-", ""), System.Globalization.CultureInfo.InvariantCulture) / 100;
                    total -= tempDecimal;
                    // Only a non-zero refund gets the leading minus sign. A zero refund prints as
                    // "$0.00".
                    if (tempDecimal != 0)
                        totalStr = "" + "-$" + (tempDecimal).ToString("0.00");
                    else
                        totalStr = "" + "$" + (tempDecimal).ToString("0.00");
                    totalLength = totalStr.Length;

                    mValues[SPSI_Moneris.BATCH_REFUND_COUNT].Replace("+", "");
                    mValues[SPSI_Moneris.BATCH_REFUND_COUNT].Replace("-", "");
                    int tempInt = Convert.ToInt32(mValues[SPSI_Moneris.BATCH_REFUND_COUNT]);
                    // The refund count is added, not subtracted, even though the refund amount
                    // lowers total. For example, 10 purchases and 2 refunds give a count of 12 on
                    // the net line.
                    number += tempInt;
                    numberStr = tempInt.ToString();
                    numberLength = numberStr.Length;

                    if (languageMerch == 0)
                        text = "REFUNDS";
                    else if (languageMerch == 1)
                        text = "REMISES";
                    // Uses the same two-step column layout as the purchase row, so the refund
                    // count and amount line up under the purchase figures.
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 20 - numberLength);
                    text = text + numberStr;
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 38 - totalLength);
                    text = text + totalStr;
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;
                }

                if (mValues.ContainsKey(SPSI_Moneris.BATCH_CORRECTION_AMOUNT))
                {
                    font = 0;
                    mValues[SPSI_Moneris.BATCH_CORRECTION_AMOUNT].Replace("+", "");
                    mValues[SPSI_Moneris.BATCH_CORRECTION_AMOUNT].Replace("-", "");
                    // Void amounts follow the refund rule: signs are removed and the amount is
                    // subtracted from total. "500" gives 5.00, total drops by 5.00 and the column
                    // shows "-$5.00".
                    decimal tempDecimal = Convert.ToDecimal(mValues[SPSI_Moneris.BATCH_CORRECTION_AMOUNT].Replace("+", "").Replace("-", ""), System.Globalization.CultureInfo.InvariantCulture) / 100;
                    total -= tempDecimal;
                    if (tempDecimal != 0)
                        totalStr = "" + "-$" + (tempDecimal).ToString("0.00");
                    else
                        totalStr = "" + "$" + (tempDecimal).ToString("0.00");
                    totalLength = totalStr.Length;

                    mValues[SPSI_Moneris.BATCH_CORRECTION_COUNT].Replace("+", "");
                    mValues[SPSI_Moneris.BATCH_CORRECTION_COUNT].Replace("-", "");
                    // The void count is also added to number. Continuing the example, 10 + 2 + 1
                    // gives 13.
                    int tempInt = Convert.ToInt32(mValues[SPSI_Moneris.BATCH_CORRECTION_COUNT]);
                    number += tempInt;
                    numberStr = tempInt.ToString();
                    numberLength = numberStr.Length;

                    // The correction fields print under the VOIDS / ANNULATIONS label.
                    if (languageMerch == 0)
                        text = "VOIDS";
                    else if (languageMerch == 1)
                        text = "ANNULATIONS";
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 20 - numberLength);
                    text = text + numberStr;
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 38 - totalLength);
                    text = text + totalStr;
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;
                }

                // The net line has no key check, so it is always printed. If none of the three
                // categories were present, it shows count 0 and "$0.00".
                font = 0;
                // total is the purchase amount minus refunds and voids. With the example figures,
                // 125.50 − 10.00 − 5.00 = 110.50, printed as "$110.50" next to count 13.
                totalStr = "" + "$" + (total).ToString("0.00");
                totalLength = totalStr.Length;

                numberStr = number.ToString();
                numberLength = numberStr.Length;

                if (languageMerch == 0)
                    text = "NET TOTAL";
                else if (languageMerch == 1)
                    text = "TOTAL NET";
                // Uses the same column layout as the category rows, so the net figures line up
                // under them.
                text = EftProcessTools.TextWithSpaceAtTheEnd(text, 20 - numberLength);
                text = text + numberStr;
                text = EftProcessTools.TextWithSpaceAtTheEnd(text, 38 - totalLength);
                text = text + totalStr;
                result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                lineCount++;
                isOneLineAdded = true;

                BlankLine(ref result, ref lineCount, 0);

                // Both closing lines depend on BATCH_NUMBER and use the heading-style
                // three-argument call. The batch number is formatted with the same three-digit
                // rule as the earlier batch line.
                if (mValues.ContainsKey(SPSI_Moneris.BATCH_NUMBER))
                {
                    font = 0;
                    if (languageMerch == 0)
                        text = "BATCH # " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000") + " CLOSED";
                    else if (languageMerch == 1)
                        text = "NO LOT " + Convert.ToInt32(mValues[SPSI_Moneris.BATCH_NUMBER]).ToString("000") + " FERME";
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 40, true);
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;

                    if (languageMerch == 0)
                        text = "END OF REPORT";
                    else if (languageMerch == 1)
                        text = "FIN DU RAPPORT";
                    text = EftProcessTools.TextWithSpaceAtTheEnd(text, 40, true);
                    result += "{ \"Font\": " + font.ToString() + ", \"Text\": \"" + text + "\" },";
                    lineCount++;
                    isOneLineAdded = true;
                }

                // isOneLineAdded is already true here because the net line is unconditional, so
                // the wrapping step runs whenever no exception occurred.
                if (isOneLineAdded)
                {
                    // Drops the comma after the last entry, so "{...},{...}," becomes
                    // "{...},{...}" and the array is valid JSON.
                    result = result.Substring(0, result.Length - 1);
                    // LineCount is whatever lineCount reached, including any lines that BlankLine
                    // counted through the shared reference.
                    result = "{ \"LineCount\": " + lineCount.ToString() + ", \"Lines\": [" + result + "] }";
                }
                else
                    result = "";
            }
            catch (Exception ex)
            {
                // Any failure, such as a short date, a missing count key or a value that is not
                // numeric, logs the full exception text and leaves an empty report. Callers see ""
                // instead of a partial receipt.
                LogToFile("***Erreur: " + ex.ToString(), activeLogPath);
                result = "";
            }

            // Assigning the out parameter after the try/catch guarantees that every path,
            // including the catch, hands back the final result.
            report = result;
        }

        /// <summary>
        /// Returns true only for an exact three-character match in the ranges "000" to "010" or
        /// "023" to "029". For example, "005" and "027" are approved, while "011", "5" and "23" are
        /// not. A null hostCode falls through to the default case and gives false.
        /// </summary>
        private bool GetApprovalFromHostCode(string hostCode)
        {
            bool approved = false;

            try
            {
                switch (hostCode)
                {
                    // Each listed case shares the single approved assignment. Any code not in
                    // these two runs, with or without leading zeros, reaches the default case.
                    case "000":
                    case "001":
                    case "002":
                    case "003":
                    case "004":
                    case "005":
                    case "006":
                    case "007":
                    case "008":
                    case "009":
                    case "010":
                    case "023":
                    case "024":
                    case "025":
                    case "026":
                    case "027":
                    case "028":
                    case "029":
                        approved = true;
                        break;
                    default:
                        approved = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // The code is written into the log message so that the failing value can be
                // traced.
                LogToFile("***Erreur avec " + hostCode + ": " + ex.ToString(), activeLogPath);
                approved = false;
            }

            return approved;
        }

        /// <summary>
        /// Maps an uppercase card name to a numeric card type. The match is exact and
        /// case-sensitive, so "Visa" returns 0, not 1. Both "INTERAC" and "FLASH" give 3. Unknown
        /// names and null reach the default case and return 0.
        /// </summary>
        private int GetTypeFromCustomerCard(string customerCard)
        {
            int type = 0;

            try
            {
                switch (customerCard)
                {
                case "INTERAC":
                case "FLASH":
                    type = 3; //Interac
                    break;
                case "VISA":
                    type = 1;
                    break;
                case "MASTERCARD":
                    type = 2;
                    break;
                case "AMEX":
                    type = 4;
                    break;
                case "JCB":
                    type = 7;
                    break;
                case "DISCOVER":
                    type = 10;
                    break;
                case "UNIONPAY":
                    type = 23;
                    break;
                // 0 is the value for any card name not listed above.
                default:
                    type = 0;
                    break;
                }
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur avec " + customerCard + ": " + ex.ToString(), activeLogPath);
                type = 0;
            }

            return type;
        }

        /// <summary>
        /// Turns a terminal response code into a display message. language 0 gives English and 1
        /// gives French. An unlisted code gets the generic "not completed" message in the chosen
        /// language. Any other language value matches neither branch, so the method returns "". The
        /// cases are not in numeric order, but switch matches on the value, so their order has no
        /// effect.
        /// </summary>
        private string GetMessageFromResponseCode(int language, int responseCode)
        {
            string result = "";

            try
            {
                switch (language)
                {
                    case 0:
                        switch (responseCode)
                        {
                            // In the English table, 151 and 613 share the same "card type not
                            // supported" text, and 9999 is the only code reported as a plain
                            // decline.
                            case 101:
                                result = "INVALID AMOUNT PARAMETER";
                                break;
                            case 103:
                                result = "INVALID ENTRY METHOD";
                                break;
                            case 105:
                                result = "INVALID APPROVAL NUMBER";
                                break;
                            case 106:
                                result = "MISSING APPROVAL NUMBER";
                                break;
                            case 107:
                                result = "MISSING/INVALID FS";
                                break;
                            case 129:
                                result = "INVALID/MISSING BIN RANGE";
                                break;
                            case 130:
                                result = "INVALID/MISSING LOW PREFIX BIN RANGE";
                                break;
                            case 131:
                                result = "INVALID/MISSING HIGH PREFIX BIN RANGE";
                                break;
                            case 132:
                                result = "BIN TABLE FULL";
                                break;
                            case 139:
                                result = "BIN RANGE CANNOT BE FOUND";
                                break;
                            case 150:
                                result = "TRANSACTION NOT ALLOWED";
                                break;
                            case 151:
                                result = "CARD TYPE NOT SUPPORTED";
                                break;
                            case 158:
                                result = "NO RECEIPT FILE ON DEVICE";
                                break;
                            case 613:
                                result = "CARD TYPE NOT SUPPORTED";
                                break;
                            case 152:
                                result = "REFUND LIMIT EXCEEDED";
                                break;
                            case 160:
                                result = "REINITIALIZATION REQUIRED";
                                break;
                            case 166:
                                result = "COMPLETION CMD ON IDLE TERMINAL";
                                break;
                            case 188:
                                result = "BIN RANGE ALREADY ADDED";
                                break;
                            case 190:
                                result = "ECR REQUEST WITH SERVICE CODE 2xx OR 6xx";
                                break;
                            case 200:
                                result = "No match on Merchant ID";
                                break;
                            case 201:
                                result = "No match on PED Serial Number";
                                break;
                            case 250:
                                result = "NO RESPONSE FROM HOST";
                                break;
                            case 307:
                                result = "INVALID HEADER HOST RESPONSE";
                                break;
                            case 400:
                                result = "THE PINPAD HAS TIMED OUT";
                                break;
                            case 401:
                                result = "THE CANCEL KEY WAS PRESSED";
                                break;
                            case 450:
                                result = "ONE OR MORE MASTER KEYS HAVE BEEN CORRUPTED";
                                break;
                            case 527:
                                result = "INVALID/MISSING IP ADDRESS";
                                break;
                            case 528:
                                result = "INVALID/MISSING IP PORT";
                                break;
                            case 529:
                                result = "INVALID/MISSING SSL INDICATOR";
                                break;
                            case 607:
                                result = "EMV CARD REMOVED PRIOR TO COMPLETION OF THE TRANSACTION";
                                break;
                            case 900:
                                result = "GLOBAL ERROR";
                                break;
                            case 901:
                                result = "INVALID MESSAGE STRUCTURE";
                                break;
                            case 902:
                                result = "INVALID REQUEST VALUE";
                                break;
                            case 903:
                                result = "UNABLE TO LOCATE PINPAD";
                                break;
                            case 904:
                                result = "PINPAD IS CURRENTLY PERFORMING ANOTHER TRANSACTION";
                                break;
                            case 905:
                                result = "INVALID POSTBACK URL";
                                break;
                            case 906:
                                result = "PINPAD CONNECTION HAS TIMED OUT";
                                break;
                            case 907:
                                result = "PINPAD WAS DISCONNECTED DURING A TRANSACTION";
                                break;
                            case 908:
                                result = "PINPAD IS UNABLE TO CONNECT TO THE CLOUD SERVICE";
                                break;
                            case 9999:
                                result = "TRANSACTION DECLINED";
                                break;
                            // Any response code not listed maps to this generic message instead of
                            // an empty string, so the caller always has something to show.
                            default:
                                result = "TRANSACTION NOT COMPLETED";
                                break;
                        }
                        break;
                    case 1:
                        switch (responseCode)
                        {
                            // The French table lists the same set of codes as the English one, in
                            // a slightly different order, so either language covers the same
                            // responses.
                            case 101:
                                result = "MONTANT INVALIDE DANS LA TRANSACTION DE REQUETE";
                                break;
                            case 103:
                                result = "METHODE DE SAISIE INVALIDE";
                                break;
                            case 105:
                                result = "NUMERO D'APPROBATION INVALIDE";
                                break;
                            case 106:
                                result = "NUMERO D'APPROBATION MANQUANT";
                                break;
                            case 107:
                                result = "FS MANQUANT/INVALIDE";
                                break;
                            case 129:
                                result = "BIN MANQUANT/INVALIDE";
                                break;
                            case 130:
                                result = "LOW PREFIX BIN MANQUANT/INVALIDE";
                                break;
                            case 131:
                                result = "HIGH PREFIX BIN MANQUANT/INVALIDE";
                                break;
                            case 132:
                                result = "LA TABLE DE BIN EST PLEINE";
                                break;
                            case 139:
                                result = "LE BIN NE PEUT ETRE TROUVE";
                                break;
                            case 150:
                                result = "TRANSACTION NON PERMISE";
                                break;
                            case 151:
                                result = "TYPE DE CARTE NON SUPPORTE";
                                break;
                            case 158:
                                result = "AUCUN FICHIER DE REÇUS DISPONIBLE";
                                break;
                            case 166:
                                result = "COMMANDE DE FINALISATION SUR TERMINAL INACTIF";
                                break;
                            case 613:
                                result = "TYPE DE CARTE NON SUPPORTE";
                                break;
                            case 152:
                                result = "LIMITE DE REMBOURSEMENT DEPASSEE";
                                break;
                            case 160:
                                result = "REINITIALISATION REQUISE";
                                break;
                            case 188:
                                result = "BIN DEJA AJOUTE";
                                break;
                            case 190:
                                result = "REQUETE ECR AVEC UN CODE DE SERVICE 2xx OU 6xx";
                                break;
                            case 200:
                                result = "AUCUNE CORRESPONDANCE SUR L'IDENTIFIANT MARCHAND";
                                break;
                            case 201:
                                result = "AUCUNE CORRESPONDANCE SUR LE NUMERO DE SERIE PED";
                                break;
                            case 250:
                                result = "AUCUNE RÉPONSE DE L'HOTE";
                                break;
                            case 307:
                                result = "ENTETE INVALIDE DANS LA REPONSE DE L'HOTE";
                                break;
                            case 400:
                                result = "DELAI DE COMMUNICATION DEPASSE SUR LE TERMINAL";
                                break;
                            case 401:
                                result = "LA TOUCHE ANNULER A ETE APPUYEE SUR LE TERMINAL";
                                break;
                            case 450:
                                result = "UNE OU PLUSIEURS CLES MAITRESSES SONT CORROMPUES";
                                break;
                            case 527:
                                result = "IP ADDRESS MANQUANT/INVALIDE";
                                break;
                            case 528:
                                result = "IP PORT MANQUANT/INVALIDE";
                                break;
                            case 529:
                                result = "SSL INDICATOR MANQUANT/INVALIDE";
                                break;
                            case 607:
                                result = "LA CARTE A ETE RETIREE AVANT LA FIN DE LA TRANSACTION";
                                break;
                            case 900:
                                result = "ERREUR GLOBALE";
                                break;
                            case 901:
                                result = "STRUCTURE DE MESSAGE INVALIDE";
                                break;
                            case 902:
                                result = "VALEUR INVALIDE DANS LA REQUETE";
                                break;
                            case 903:
                                result = "INCAPABLE DE LOCALISER LE TERMINAL";
                                break;
                            case 904:
                                result = "LE TERMINAL EST DEJA EN TRAIN DE PROCESSER UNE AUTRE TRANSACTION";
                                break;
                            case 905:
                                result = "URL DE RETOUR INVALIDE";
                                break;
                            case 906:
                                result = "DELAI DE COMMNUNICATION AVEC LA CONNEXION AU TERMINAL";
                                break;
                            case 907:
                                result = "LE TERMINAL A ETE DECONNECTE DURANT UNE TRANSACTION";
                                break;
                            case 908:
                                result = "LE TERMINAL N'EST PAS CAPABLE DE SE CONNECTER AU SERVICE CLOUD";
                                break;
                            case 9999:
                                result = "TRANSACTION REFUSEE";
                                break;
                            // Same fallback as the English table, translated.
                            default:
                                result = "TRANSACTION NON COMPLETEE";
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur avec " + responseCode.ToString() + ": " + ex.ToString(), activeLogPath);
                // The fallback here is the English text whatever the language argument was.
                result = "TRANSACTION NOT COMPLETED";
            }

            return result;
        }

        /// <summary>
        /// Turns a terminal transaction status into a display message, with language 0 for English
        /// and 1 for French. Unlike the response-code lookup, an unlisted status returns "", so a
        /// caller can tell "no message for this status" from a real message. A language value other
        /// than 0 or 1 also returns "".
        /// </summary>
        private string GetMessageFromTxnStatusMonerisPospad(int language, int transactionStatus)
        {
            string result = "";

            try
            {
                switch (language)
                {
                    case 0:
                        switch (transactionStatus)
                        {
                        // 6 and 7 tell apart the two successful batch-close outcomes, in balance
                        // and out of balance.
                        case 3:
                            result = "INITIALIZATION COMPLETE";
                            break;
                        case 5:
                            result = "CLOSE BATCH PART 1 COMPLETE";
                            break;
                        case 6:
                            result = "CLOSE BATCH SUCCESS WITH IN BALANCE";
                            break;
                        case 7:
                            result = "CLOSE BATCH SUCCESS WITH OUT OF BALANCE";
                            break;
                        case 10:
                            result = "TRANSACTION PARTIALLY APPROVED";
                            break;
                        case 11:
                            result = "EMV PREAUTH RESPONSE ACCEPTED";
                            break;
                        case 12:
                            result = "PREAUTH PARTIALLY APPROVED";
                            break;
                        case 50:
                            result = "AUTO RETRY REQUESTED";
                            break;
                        case 51:
                            result = "RETRY REQUESTED";
                            break;
                        case 52:
                            result = "INITIALIZATION REQUESTED";
                            break;
                        case 89:
                            result = "CASHBACK NOT RETURNED BY HOST";
                            break;
                        case 98:
                            result = "RESET REQUEST ACCEPTED";
                            break;
                        case 99:
                            result = "TRANSACTION COMPLETED";
                            break;
                        case 402:
                        // Several status codes share one timeout message through stacked case
                        // labels.
                        case 616:
                        case 640:
                            result = "PINPAD TIMEOUT WAITING FOR HOST";
                            break;
                        case 461:
                            result = "BATCH IS STILL OPEN";
                            break;
                        case 517:
                            result = "GIFT AND LOYALTY BATCH IS STILL OPEN";
                            break;
                        // Unknown statuses deliberately produce no text instead of a generic
                        // message.
                        default:
                            result = "";
                            break;
                        }
                        break;
                    case 1:
                        switch (transactionStatus)
                        {
                        case 3:
                            result = "INITIALISATION COMPLETEE";
                            break;
                        case 5:
                            result = "FERMETURE DE LOT PARTIE 1 COMPLETEE";
                            break;
                        case 6:
                            result = "SUCCES DANS LA FERMETURE DE LOT";
                            break;
                        case 7:
                            result = "SUCCES DANS LA FERMETURE DE LOT (HORS BALANCE)";
                            break;
                        case 10:
                            result = "TRANSACTION PARTIELLEMENT APPROUVEE";
                            break;
                        case 11:
                            result = "EMV PREAUTH REPONSE ACCEPTEE";
                            break;
                        case 12:
                            result = "PREAUTH PARTIELLEMENT APPROUVEE";
                            break;
                        case 50:
                            result = "REESSAI AUTOMATIQUE DEMANDE";
                            break;
                        case 51:
                            result = "REESSAI DEMANDE";
                            break;
                        case 52:
                            result = "INITIALISATION DEMANDEE";
                            break;
                        case 89:
                            result = "RETOUR D'ARGENT NON RETOURNE PAR L'HOTE";
                            break;
                        case 98:
                            result = "REQUETE DE REINITIALISATION ACCEPTEE";
                            break;
                        case 99:
                            result = "TRANSACTION COMPLETEE";
                            break;
                        // The French table stacks 616 and 640 under the timeout message.
                        case 616:
                        case 640:
                            result = "DELAI DU PINPAD EN ATTENTE DE L'HOTE DEPASSE";
                            break;
                        case 461:
                            result = "LE LOT EST TOUJOURS OUVERT";
                            break;
                        case 517:
                            result = "LE LOT CADEAUX ET FIDÉLITÉ EST TOUJOURS OUVERT";
                            break;
                        default:
                            result = "";
                            break;
                        }
                        break;
                }
                
            }
            catch (Exception ex)
            {
                LogToFile("***Erreur avec " + transactionStatus.ToString() + ": " + ex.ToString(), activeLogPath);
                // The catch returns "UNKNOWN STATUS", a non-empty marker, whereas an unlisted
                // status returns "".
                result = "UNKNOWN STATUS";
            }

            return result;
        }
        #endregion
    }
}
