/*
 * Parses a terminal's reply into named fields and derives a card brand and dollar amounts from
 * them. The constructor strips three control characters and reads the text as caret-separated key
 * and value pairs. It then unpacks the base64 token data into token, expiry date and cardholder
 * name. Parse failures do not throw: they are logged and mark the object invalid, and isValid also
 * marks it invalid when no response code arrived. DetermineCardType reads the tender table in
 * PosReceiver.data when the card type is numeric, and FormatAmount turns cent strings into
 * two-decimal text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

using EFT_LORDATIX.Utilities;

using EFT_LORDATIX.Models;
using EFT_RENLAREX;
using System.Text;

namespace EFT_LORDATIX.Terminal
{
    public class TerminalResponseModel
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Brand names DetermineCardType can return; CT_DEBIT is also its default when nothing else
        /// matches.
        /// </summary>
        public static readonly string CT_DEBIT = "DEBIT";
        public static readonly string CT_VISA = "VISA";
        public static readonly string CT_MASTER = "MASTERCARD";
        public static readonly string CT_AMEX = "AMEX";
        public static readonly string CT_DISCOVER = "DISCOVER";
        public static readonly string CT_JCB = "JCB";
        public static readonly string CT_EFTPOS = "EFTPOS";
        public static readonly string CT_DINERS = "DINERS";
        public static readonly string CT_UNIONPAY = "UNIONPAY";
        public static readonly string CT_IOTPAY = "IOTPAY";
        public static readonly string CT_ZIP = "ZIP";
        public static readonly string CT_OTHER = "OTHER";

        public static readonly string PAYMENT_APP_PAYFACTO = "PAYFACTO";
        public static readonly string PAYMENT_APP_TSYS = "BROADPOS_TSYS";
        public static readonly string PAYMENT_APP_PORTICO = "BROADPOS_PORTICO";
        public static readonly string PAYMENT_APP_WORLDPAY = "BROADPOS_WORLDPAY";
        public static readonly string PAYMENT_APP_BROADPOS_PREFIX = "BROADPOS_";

        /// <summary>
        /// Escape, end-of-transmission-block and substitute characters. Each is replaced by a space
        /// before splitting, and the later Trim of keys and values removes those spaces at the
        /// edges.
        /// </summary>
        private char esc = '\x1b';
        private char etb = '\x17';
        private char sub = '\x1a';

        /// <summary>
        /// Starts true and only ever turns false, either in the constructor's catch or in isValid.
        /// </summary>
        private bool valid = true;

        public TerminalResponseModel(String req)
        {
            try
            {
                // A null req throws here and is caught below, which leaves every field unset and
                // the model invalid.
                Request = req.Replace(esc, ' ').Replace(etb, ' ').Replace(sub, ' ');

                string[] token = Request.Split('^');
                // An odd token count drops the last token so that token[i + 1] stays in range. For
                // example, responsecode^00^approvalcode^123456^x gives five tokens and uses four,
                // setting ResponseCode to 00 and ApprovalCode to 123456.
                int length = token.Length % 2 == 0 ? token.Length : token.Length - 1;

                for (int i = 0; i < length; i = i + 2)
                {
                    string key = token[i].Trim();
                    string value = token[i + 1].Trim();

                    // Keys must match exactly, including case. Unknown keys are skipped, and a
                    // repeated key keeps its last value.
                    switch (key)
                    {
                        case "cardaccount":
                            this.CardAccount = value;
                            break;
                        case "cardissuercode":
                            this.CardIssuerCode = value;
                            break;
                        case "totalamount":
                            this.TotalAmount = value;
                            break;

                        case "approvalcode":
                            this.ApprovalCode = value;
                            break;

                        case "responsecode":
                            this.ResponseCode = value;
                            break;

                        case "responsedetails":
                            this.ResponseDetails = value;
                            break;

                        case "invoicenumber":
                            this.InvoiceNumber = value;
                            break;
                        case "customerreceipt":
                            this.CustomerReceipt = value;
                            break;

                        case "cardtype":
                            this.CardType = value;
                            break;

                        case "merchantreceipt":
                            this.MerchantReceipt = value;
                            break;
                        case "tokendata":
                            this.TokenData = value;
                            break;
                        case "cardholdername":
                            this.CardholderName = value;
                            break;

                        case "tipamount":
                            this.TipAmount = value;
                            break;
                        case "entrymode":
                            this.EntryMode = value;
                            break;
                        case "99999":
                            this.FiveNines = value;
                            break;
                        case "signaturerequired":
                            // Only the text 1 sets true; any other value, including yes or true,
                            // gives false.
                            this.SignatureRequired = value.Trim().Equals("1");
                            break;
                        case "surchargeamount":
                            this.SurchargeAmount = value;
                            break;
                        case "cashbackamount":
                            this.CashbackAmount = value;
                            break;
                        case "defaultpaymentapp":
                            this.PaymentAppName = value;
                            break;
                        case "paymentappused":
                            this.PaymentAppUsed = value;
                            break;
                        case "paymentappusedversion":
                            this.PaymentAppVersion = value;
                            break;
                        case "securepayappversion":
                            this.SecurePayAppVersion = value;
                            break;
                        case "reportreceipt":
                            this.ReportReceipt = value;
                            break;
                        case "profileid":
                            this.ProfileId = value;
                            break;
                    }

                }

                // Token data is base64 of UTF-8 text in query-string form: key=value pairs joined
                // by ampersands.
                if (!string.IsNullOrEmpty(TokenData))
                {
                    var plainTextBytes = Convert.FromBase64String(TokenData);   
                    string decodedString = Encoding.UTF8.GetString(plainTextBytes);
                    
                    String[] pairs = decodedString.Trim().Split('&');

                    foreach (string pair in pairs)
                    {
                        string[] keyValue = pair.Split('=');

                        // Pairs with no value, with more than one equals sign, or with the literal
                        // null are ignored, so a token field containing an equals sign is dropped.
                        if (keyValue.Length == 2 && !string.IsNullOrEmpty(keyValue[1]) && !keyValue[1].Equals("null"))
                        {
                            switch (keyValue[0])
                            {
                                case "token":
                                    this.Token = keyValue[1];
                                    break;
                                case "expdate":
                                    this.ExpiryDate = keyValue[1];
                                    break;
                                // A decoded name overrides any cardholdername read from the plain
                                // pairs, because this loop runs after them.
                                case "name":
                                    this.CardholderName = keyValue[1];
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Fields assigned before the failure stay set; only the flag records that parsing
                // stopped, for example on invalid base64.
                Logger.Error(e.Message);
                this.valid = false;
            }

        }

        public bool isValid()
        {
            // A missing response code marks the model invalid for good, even if ResponseCode is
            // set afterwards.
            if (string.IsNullOrEmpty(this.ResponseCode)) this.valid = false;
            return this.valid;
        }

        public string CardAccount { get; set; }

        public string CardIssuerCode { get; set; }

        public string TotalAmount { get; set; }

        public string ApprovalCode { get; set; }

        public string ResponseCode { get; set; }

        [Obsolete("This property is obsolete. Use ResponseDetails instead.", false)]
        public string ResponseMessage { get; set; }

        public string ResponseDetails { get; set; }

        public string InvoiceNumber { get; set; }

        public string CustomerReceipt { get; set; }
        public string ReportReceipt { get; set; }
        public string CardType { get; set; }
        public string Request { get; set; }
        public string MerchantReceipt { get; set; }
        public string FiveNines { get; set; }
        public string TokenData { get; set; }
        public string Token { get; set; }
        public string ExpiryDate { get; set; }
        public string CardholderName { get; set; }
        public string TipAmount { get; set; }
        public string EntryMode { get; set; }
        public bool SignatureRequired { get; set; }
        public string SurchargeAmount { get; set; }
        public string CashbackAmount { get; set; }
        public string PaymentAppName { get; set; }
        public string PaymentAppUsed { get; set; }
        public string PaymentAppVersion { get; set; }
        public string SecurePayAppVersion { get; set; }
        public string ProfileId { get; set; }

        /// <summary>
        /// Returns a brand name or null. A non-numeric CardType is returned uppercased, a numeric
        /// one goes through the tender table, and otherwise CardIssuerCode is read as a card number
        /// prefix. Any exception on these paths ends in null, including an undefined tender code or
        /// a prefix too short to parse. The result is logged either way.
        /// </summary>
        public string DetermineCardType()
        {
            string result = CT_DEBIT;

            try
            {
                if (!string.IsNullOrEmpty(CardType))
                {
                    //check if returned card type was a number, has to be converted to string
                    int tenderTypeCode;
                    if (!int.TryParse(CardType, out tenderTypeCode))
                    {
                        //convert to upper-case
                        result = CardType.ToUpperInvariant();
                    }
                    else
                    {
                        //convert tender types into a dictionary
                        Dictionary<int, string> tenderTypes;
                        try
                        {
                            // Builds a map from code to name out of entries keyed tender. plus a
                            // name: tender.visa set to 4 maps 4 to VISA. A non-numeric value, or
                            // two names sharing one code, makes this throw; the exception is
                            // rethrown with a message and then caught as null.
                            tenderTypes = PosReceiver.data.Where(x => x.Key.StartsWith("tender.")).ToDictionary(
                                x => int.Parse(x.Value.Trim()),
                                x => x.Key.Replace("tender.", "").ToUpper().Trim());
                        }
                        catch (Exception e2)
                        {
                            throw new Exception(string.Format("Could not parse tender values. " +
                                "Please check the properties.ini and ensure these are string values."), e2);
                        }


                        //map tender type to card type
                        string t;
                        // An unknown code throws, so the outer catch returns null rather than a
                        // guess.
                        if (tenderTypes.TryGetValue(tenderTypeCode, out t))
                        {
                            //map some of the codes
                            result = MapCode(t);
                        }
                        else
                        {
                            throw new Exception(string.Format("The tender type '{0}'is not defined.", tenderTypeCode));
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(CardIssuerCode))
                {
                    //determine card type based on "iso" values     
                    if (Request.ToLower().Contains("debit"))
                    {
                        // The word debit anywhere in the whole reply, in any case, wins over the
                        // number prefix checks that follow.
                        result = CT_DEBIT;
                    }
                    else if (CardIssuerCode.StartsWith("4"))
                    {
                        result = CT_VISA;
                    }
                    else if (short.Parse(CardIssuerCode.Substring(0, 2)) >= 51 && short.Parse(CardIssuerCode.Substring(0, 2)) <= 55)
                    {
                        // Checks the two-digit prefix: 5412 gives 54, which is inside 51 to 55. A
                        // one-character code other than 4 fails this Substring, and the method
                        // returns null.
                        result = CT_MASTER;
                    }
                    else if (CardIssuerCode.Length >= 4 && short.Parse(CardIssuerCode.Substring(0, 4)) >= 2221 && short.Parse(CardIssuerCode.Substring(0, 4)) <= 2720)
                    {
                        // Checks the four-digit range 2221 to 2720, so 2500 qualifies; the length
                        // check guards the Substring.
                        result = CT_MASTER;
                    }
                    else if (CardIssuerCode.StartsWith("34") || CardIssuerCode.StartsWith("37"))
                    {
                        result = CT_AMEX;
                    }
                    else if (CardIssuerCode.StartsWith("64") || CardIssuerCode.StartsWith("65") || CardIssuerCode.StartsWith("6011"))
                    {
                        result = CT_DISCOVER;
                    }
                    else if (short.Parse(CardIssuerCode.Substring(0, 4)) >= 3528 && short.Parse(CardIssuerCode.Substring(0, 4)) <= 3589)
                    {
                        // 3530 falls within 3528 to 3589. A code shorter than four digits that
                        // reaches this check throws, and the method returns null.
                        result = CT_JCB;
                    }
                    else
                    {
                        // Prefixes that match no rule are treated as debit.
                        result = CT_DEBIT;
                    }
                }
                else
                {
                    // Neither field is present; the exception is caught below and the result is
                    // null.
                    throw new Exception("Missing parameter. Either cardtype or cardissuertype is required.");
                }
            }
            catch (Exception)
            {
                result = null;
            }

            Logger.Info("Card Type: " + result);
            return result;
        }


        /// <summary>
        /// Converts cents to dollars with two decimals: 1234 gives 12.34, 1200 divides to 12 and
        /// gets .00, and 1250 divides to 12.5 and gets a trailing 0. Null, empty or the text null
        /// gives 0.00, while other non-numeric text makes decimal.Parse throw to the caller.
        /// </summary>
        public string FormatAmount(string amt)
        {
            if (null == amt || amt.Length == 0 || amt.Equals("null") ) return "0.00"; //just assume
            decimal d = decimal.Parse(amt);
            d = Math.Round((d / 100), 2);
            // Commas become dots so that a culture that writes decimals with a comma still yields
            // 12.34.
            string result = d.ToString().Replace(",", ".");

            if (!result.Contains("."))
            {
                result += ".00";
            }
            else if (result.Length - result.LastIndexOf(".") == 2)
            {
                // A single digit after the dot makes the distance from the dot to the end 2, so a
                // 0 is appended.
                result += 0.ToString();
            }

            return result;
        }

        /// <summary>
        /// MCRD becomes MASTERCARD, and the six card-debit names become DEBIT. Any other tender
        /// name is returned unchanged, so a name like VISA passes through.
        /// </summary>
        private static string MapCode(string s)
        {

            switch (s)
            {
                case "MCRD":
                    return CT_MASTER;
                case "VISADEBIT":
                case "MASTERDEBIT":
                case "AMEXDEBIT":
                case "JCBDEBIT":
                case "DINERSDEBIT":
                case "DISCOVERDEBIT":
                    return CT_DEBIT;
                default:
                    return s;
            }
        }
    }
}
