/*
 * Turns results from the Tyro payment integration into the XML answer the POS expects, and keeps
 * track of whether the program may run, either under a license or under a limited grace period.
 * PosResponseXmlModel is built through one of several constructors, which all first copy the POS
 * request's id, type and payment number from EFTValues and then map a transaction, tab completion
 * result, Tyro error or caller-supplied code into result fields; ToString then writes these fields
 * as an EftAnswer element. LicenseCheck holds static validity flags, runs a file or server license
 * check, falls back to GracePeriod when the license fails, and records the next scheduled check in
 * an encrypted "lcr" file. GracePeriod keeps the seconds of grace used in an encrypted "util" file
 * and rewrites it on each use.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Xml;
using NLog;
using EFT_LORDATIX.Models;
using EFT_LORDATIX.License;
using EFT_LORDATIX.Utilities;
using EFT_RENLAREX;
using Tyro.Integ;
using Tyro.Integ.Domain;


namespace EFT_LORDATIX.Models
{
    /// <summary>
    /// Standard XML response model sent to POS
    /// </summary>
    public partial class PosResponseXmlModel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Values for the Result attribute of EftAnswer; the EC_ codes below go into the
        /// ErrorNumber element.
        /// </summary>
        public static readonly string RESULT_SUCCESS = "SUCCESS";
        public static readonly string RESULT_ERROR = "ERROR";
        public static readonly string RESULT_CANCELLED = "CANCELLED";
        public static readonly string EC_TRANSACTION_ERROR = "99";
        public static readonly string EC_TRANSACTION_NOT_SUPPORTED_ERROR = "98";
        public static readonly string EC_LICENSE_ERROR = "97";
        public static readonly string EC_TRANSACTION_CANCELLED = "555";

        /// <summary>
        /// Keys into the dictionary that TyroUtilities.ParseAdditionalDataXml builds from the
        /// transaction's extra data.
        /// </summary>
        private static readonly string AD_KEY_APPROVAL_CODE = "approval-code";
        private static readonly string AD_KEY_BASE_AMOUNT = "base-amount";
        private static readonly string AD_KEY_BASE_CURRENCY = "base-currency";
        private static readonly string AD_KEY_CARD_CURRENCY = "card-currency";
        private static readonly string AD_KEY_CARD_TYPE = "card-type";
        private static readonly string AD_KEY_ELIDED_PAN = "elided-pan";
        private static readonly string AD_KEY_ISSUER_ACTION_CODE = "issuer-action-code";
        private static readonly string AD_KEY_MID = "mid";
        private static readonly string AD_KEY_PAN_LENGTH = "pan-length";
        private static readonly string AD_KEY_RESPONSE_MESSAGE = "response-message";
        private static readonly string AD_KEY_RRN = "rrn";
        private static readonly string AD_KEY_SURCHARGE_AMOUNT = "surcharge-amount";
        private static readonly string AD_KEY_TERMINAL_TRANSACTION_LOCAL_DATE_TIME = "terminal-transaction-local-date-time";
        private static readonly string AD_KEY_TID = "tid";
        private static readonly string AD_KEY_TRANSACTION_AMOUNT = "transaction-amount";
        private static readonly string AD_KEY_TRANSACTION_CURRENCY = "transaction-currency";
        private static readonly string AD_KEY_TRANSACTION_REFERENCE = "transaction-reference";
        private static readonly string AD_KEY_TRANSMISSION_DATE_TIME = "transmission-date-time";

        /// <summary>
        /// Set only by the Transaction constructor; the other constructors leave it null, so
        /// ToString passes null to XmlWriter.Create and gets the writer's default settings.
        /// </summary>
        private System.Xml.XmlWriterSettings settings;

        // Parts of POS XML
        private string Result;
        private string MaskedFolio;
        private string Authorization;
        private string CardType;
        private string Id;
        private string Type;
        private string Amount;
        private string TipAmount;
        private string SurchargeAmount;
        private string EntryMode;
        private string Forced;
        private string RefNo;
        private string CardholderName;
        private string TokenData;
        private string Description;
        private string ErrorNumber;
        private string InvoiceNo;
        private string PaymentNo;
        private List<string> CustomerReceipt;
        private List<string> MerchantReceipt;

        /// <summary>
        /// Private constructor.
        /// </summary>
        /// <param name="eftValues">EFT incoming values</param>
        private PosResponseXmlModel(EFTValues eftValues)
        {
            // Shared first step of every public constructor: Id, Type and PaymentNo are taken from
            // the request only when non-empty, so ToString omits those elements otherwise, and a
            // null eftValues is allowed. Forced is set unconditionally, so every answer contains a
            // Forced element with "Yes".
            if (eftValues != null)
            {
                if (!string.IsNullOrEmpty(eftValues.id))
                    Id = eftValues.id;

                if (!string.IsNullOrEmpty(eftValues.type))
                    Type = eftValues.type;

                if (!string.IsNullOrEmpty(eftValues.payNum))
                    PaymentNo = eftValues.payNum;
            }
            Forced = "Yes";
        }

        /// <summary>
        /// Builds standard XML response to POS from a Tyro Transaction object.
        /// </summary>
        public PosResponseXmlModel(Transaction transaction, EFTValues eftValues) : this(eftValues)
        {
            // Maps a finished Tyro Transaction into the answer, taking the result mapping from
            // Transaction.Result and card, amount and receipt details from the transaction and its
            // parsed extra data.
            settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;

            // Result mapping below: "APPROVED" gives SUCCESS with no ErrorNumber, "CANCELLED"
            // gives CANCELLED with error code 555, and every other result gives ERROR with 99.
            Dictionary<string, string> result = TyroUtilities.ParseAdditionalDataXml(transaction.GetExtraData());

            // Perform transaction result and error mapping
            if (transaction.Result.Equals("APPROVED"))
            {
                this.Result = RESULT_SUCCESS;
            }
            else if (transaction.Result.Equals("CANCELLED"))
            {
                this.Result = RESULT_CANCELLED;
                this.ErrorNumber = EC_TRANSACTION_CANCELLED;
            }
            else
            {
                this.Result = RESULT_ERROR;
                this.ErrorNumber = EC_TRANSACTION_ERROR;
            }

            // The raw Tyro result string is kept as Description in all three branches, so the POS
            // sees e.g. "DECLINED" alongside Result="ERROR".
            Description = transaction.Result;

            // Every "X" in the elided PAN becomes "*", so "XXXXXXXXXXXX1234" is sent as
            // "************1234"; when the key is absent MaskedFolio stays null and the element is
            // omitted.
            if (result.ContainsKey(AD_KEY_ELIDED_PAN)) this.MaskedFolio = result[AD_KEY_ELIDED_PAN].Replace("X", "*");
            if (result.ContainsKey(AD_KEY_BASE_AMOUNT)) this.Amount = result[AD_KEY_BASE_AMOUNT];
            if (!string.IsNullOrEmpty(transaction.GetAuthorisationCode()))
                this.Authorization = transaction.GetAuthorisationCode();

            // The Tyro card type is translated through TyroUtilities.MapCardType before it is
            // stored.
            if (!string.IsNullOrEmpty(transaction.GetCardType()))
                this.CardType = TyroUtilities.MapCardType(transaction.GetCardType());

            if (!string.IsNullOrEmpty(transaction.GetTransactionReference()))
                this.RefNo = transaction.GetTransactionReference();

            if (!string.IsNullOrEmpty(transaction.GetID()))
                this.InvoiceNo = transaction.GetID();

            // Unlike the other optional fields, the surcharge always has a value: "0.00" when the
            // extra data has no surcharge-amount key, so a SurchargeAmount element is always
            // written for transactions.
            this.SurchargeAmount = result.ContainsKey(AD_KEY_SURCHARGE_AMOUNT) ? result[AD_KEY_SURCHARGE_AMOUNT] : "0.00";

            if (transaction.Receipts != null && transaction.Receipts.Count > 0)
            {
                // Both copies are formatted from the same receipts with the already-mapped Result;
                // the boolean is false for the merchant copy, which ends up in SecondTicket, and
                // true for the customer copy, which ends up in Ticket.
                this.MerchantReceipt = TyroUtilities.FormatReceipt(transaction.Receipts, this.Result, false);
                this.CustomerReceipt = TyroUtilities.FormatReceipt(transaction.Receipts, this.Result, true);
            }
        }

        /// <summary>
        /// Builds standard XML response to POS from a Tyro TabCompletionResult object.
        /// TabCompletionResult holds the result of an OpenTab transaction
        /// </summary>
        public PosResponseXmlModel(ITabCompletionResult result, EFTValues eftValues) : this(eftValues)
        {
            // Success needs both no error flag and a result of "OK". On failure, Description comes
            // from the error object only when the result itself is "OK" (the error flag was set);
            // otherwise the non-OK result string is used, and the same choice decides what is
            // logged.
            if(!result.ErrorOccurred() && result.GetResult().Equals("OK"))
            {
                Result = RESULT_SUCCESS;
                Description = result.GetResult();
            }
            else
            {
                if(!result.GetResult().Equals("OK"))
                    Logger.Error("Tyro response: " + result.GetResult());
                else
                    Logger.Error("Tyro response: " + result.GetError().GetErrorMessage());
                
                Result = RESULT_ERROR;
                Description = (result.GetResult().Equals("OK")) ? result.GetError().GetErrorMessage() : result.GetResult();
                ErrorNumber = EC_TRANSACTION_ERROR;
            }
        }

        /// <summary>
        /// Builds standard XML response to POS from a Tyro Error object.
        /// </summary>
        public PosResponseXmlModel(Tyro.Integ.Domain.Error error, EFTValues eftValues) : this(eftValues)
        {
            // Logs the error's message, transaction ID and whether the transaction had started,
            // then reports a generic ERROR with code 99 and the error message as Description.
            String asString = String.Format(
                    "Tyro error details - Message: {0}, Transaction ID: {1}, Transaction started: {2}",
                    error.GetErrorMessage(), error.GetTransactionID(),
                    error.IsTransactionStarted()
            );
            Logger.Error(asString);
            Result = RESULT_ERROR;
            Description = error.GetErrorMessage();
            ErrorNumber = EC_TRANSACTION_ERROR;
        }

        /// <summary>
        /// Builds standard XML response to POS, from given Error code and Failed result type
        /// </summary>
        public PosResponseXmlModel(string errorCode, string resultType, string description, EFTValues eftValues) : this(eftValues)
        {
            // Lets callers build non-transaction answers directly, e.g. RESULT_ERROR with
            // EC_LICENSE_ERROR and a license message; all three values are stored as given without
            // checks.
            Result = resultType;
            Description = description;
            ErrorNumber = errorCode;
        }

        /// <summary>
        /// Returns stringified XML version of standard POS XML generated by this convenience class
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Writes EftAnswer with the Result attribute first, then each simple element in a
            // fixed order, skipping any that are null or empty.
            StringBuilder stringBuilder = new StringBuilder();
            XmlWriter xmlBuilder = XmlWriter.Create(stringBuilder, settings);

            xmlBuilder.WriteStartElement("EftAnswer");
            xmlBuilder.WriteAttributeString("Result", Result);
            if (!string.IsNullOrEmpty(Id)) xmlBuilder.WriteElementString("Id", Id);
            if (!string.IsNullOrEmpty(Type)) xmlBuilder.WriteElementString("Type", Type);
            if (!string.IsNullOrEmpty(MaskedFolio)) xmlBuilder.WriteElementString("MaskedFolio", MaskedFolio);
            if (!string.IsNullOrEmpty(Description)) xmlBuilder.WriteElementString("Description", Description);
            if (!string.IsNullOrEmpty(ErrorNumber)) xmlBuilder.WriteElementString("ErrorNumber", ErrorNumber);
            if (!string.IsNullOrEmpty(Authorization)) xmlBuilder.WriteElementString("Authorization", Authorization);
            if (!string.IsNullOrEmpty(CardType)) xmlBuilder.WriteElementString("CardType", CardType);
            if (!string.IsNullOrEmpty(Amount)) xmlBuilder.WriteElementString("Amount", Amount);
            if (!string.IsNullOrEmpty(SurchargeAmount)) xmlBuilder.WriteElementString("SurchargeAmount", SurchargeAmount);
            if (!string.IsNullOrEmpty(Forced)) xmlBuilder.WriteElementString("Forced", Forced);
            if (!string.IsNullOrEmpty(RefNo)) xmlBuilder.WriteElementString("RefNo", RefNo);
            if (!string.IsNullOrEmpty(CardholderName)) xmlBuilder.WriteElementString("CardholderName", CardholderName);
            if (!string.IsNullOrEmpty(TokenData)) xmlBuilder.WriteElementString("TokenData", TokenData);

            // Ticket and SecondTicket are written for every type except the one Util.matches
            // reports as TransactionTypes.PING, so a ping answer carries no receipt sections.
            if (!Util.matches(Type, TransactionTypes.PING))
            {
                // Build 'Ticket' XML element
                xmlBuilder.WriteStartElement("Ticket");
                // Both tickets repeat InvoiceNo and PaymentNo; the second ticket uses the "Second"
                // prefix on every child element name.
                if (!string.IsNullOrEmpty(InvoiceNo)) xmlBuilder.WriteElementString("InvoiceNo", InvoiceNo);
                if (!string.IsNullOrEmpty(PaymentNo)) xmlBuilder.WriteElementString("PaymentNo", PaymentNo);
                if (CustomerReceipt != null && CustomerReceipt.Count > 0)
                {
                    for (int i = 1; i <= CustomerReceipt.Count; i++)
                    {
                        // Line names are numbered from 1 with two digits, e.g. the first line
                        // becomes Line01 and the tenth Line10; a hundredth line would be Line100,
                        // because PadLeft never truncates.
                        string index = i.ToString().PadLeft(2, '0');
                        string receiptLine = CustomerReceipt.ElementAt(i - 1);
                        xmlBuilder.WriteElementString("Line" + index, receiptLine);
                    }
                }
                xmlBuilder.WriteEndElement();

                // Build 'SecondTicket' XML element
                xmlBuilder.WriteStartElement("SecondTicket");
                // Merchant receipt lines become SecondLine01, SecondLine02 and so on, mirroring
                // the customer ticket layout.
                if (!string.IsNullOrEmpty(InvoiceNo)) xmlBuilder.WriteElementString("SecondInvoiceNo", InvoiceNo);
                if (!string.IsNullOrEmpty(PaymentNo)) xmlBuilder.WriteElementString("SecondPaymentNo", PaymentNo);
                if (MerchantReceipt != null && MerchantReceipt.Count > 0)
                {
                    for (int i = 1; i <= MerchantReceipt.Count; i++)
                    {
                        string index = i.ToString().PadLeft(2, '0');
                        string receiptLine = MerchantReceipt.ElementAt(i - 1);
                        xmlBuilder.WriteElementString("SecondLine" + index, receiptLine);
                    }
                }
                xmlBuilder.WriteEndElement();
            }

            xmlBuilder.WriteEndElement();
            xmlBuilder.WriteEndDocument();
            // Flush pushes buffered output into the StringBuilder before it is edited. The Replace
            // after it is needed because a writer targeting a StringBuilder declares the XML
            // encoding as "utf-16" whatever the settings say; only the first 56 characters, the
            // declaration, are searched, so receipt text is never altered.
            xmlBuilder.Flush();

            // Convert to UTF-8 encoding
            stringBuilder.Replace(Encoding.Unicode.WebName, Encoding.UTF8.WebName, 0, 56);

            Logger.Info("POS XML message from the pinpad response generated..\n" + stringBuilder.ToString());

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// EFT values container
    /// </summary>
    public class EFTValues
    {
        /// <summary>
        /// Lowercase key strings naming the incoming request values; the properties below hold the
        /// values themselves.
        /// </summary>
        public static readonly string ID = "transactionid";
        public static readonly string TRANS_ID = "transactiontype";
        public static readonly string BASE_AMT = "baseamount";
        public static readonly string INV_NUM = "invoicenumber";
        public static readonly string TAX_AMT = "taxamount";
        public static readonly string TIP_AMT = "tipamount";
        public static readonly string SURCHARGE_AMT = "surchargeamount";
        public static readonly string CLERK_ID = "clerkid";
        public static readonly string MERCH_ID = "merchantid";
        public static readonly string TRANS_DATE = "transactiondate";
        public static readonly string TRANS_TIME = "transactiontime";
        public static readonly string REF_NO = "referencenumber";
        public static readonly string SHOW_TIP_LINES = "showtiplines";
        public static readonly string PREAUTH_GIFT = "preauthgift";
        public static readonly string TOKEN_DATA = "tokendata";
        public static readonly string VERSION = "version";
        public static readonly string FORCE = "force";
        public static readonly string POSVERS = "posversion";
        public static readonly string GRACE_PERIOD = "graceperiod";
        public static readonly string PAYMENT_TYPE_USED = "paymenttypeused";
        public static readonly string REPORT_TYPE = "reporttype";
        public static readonly string REPRINT_TYPE = "reprinttype";
        public static readonly string SEQUENCE = "sequence";

        public string type { get; set; }
        public string id { get; set; }
        public string merchant { get; set; }
        public string employe { get; set; }
        public string invoice { get; set; }
        public string payNum { get; set; }
        public string askTip { get; set; }
        public string identity { get; set; }
        public string auth { get; set; }
        public string forced { get; set; }
        public string amt { get; set; }
        public string term { get; set; }
        public string refData { get; set; }
        public string refNo { get; set; }
        public string tipAmount { get; set; }
        public string taxAmount { get; set; }
        public string preAmount { get; set; }
        public string surchargeAmount { get; set; }
        public string token { get; set; }
        public Settings settings { get; set; }
        public string posVers { get; set; }
        public string paymentTypeUsed { get; set; }

        public bool isMapped { get; set; }
        public bool preauthgift { get; set; }

        public ReportType ReportType { get; set; }
        public ReprintType ReprintType { get; set; }

        public string sequence { get; set; }

        /// <summary>
        /// Gives every instance a Settings object built from five empty strings, so settings is not
        /// null unless a caller replaces it.
        /// </summary>
        public EFTValues()
        {
            settings = new Settings("", "", "", "", "");
        }

        public static string DollarsToCents(string s)
        {
            // Converts a decimal dollar string to cents by removing the point and leading zeros:
            // "12.50" gives "1250", "0.50" gives "050" and then "50". Null or empty gives "", and
            // "0" or "0.00" gives "0" so the zero is not trimmed away. The result equals cents
            // only when the input has exactly two decimal digits; "12.5" gives "125".
            if (string.IsNullOrEmpty(s)) return "";
            else if (s.Equals("0") || s.Equals("0.00")) return "0";
            else return  s.Replace(".", "").TrimStart(new char[] { '0' });
        }
    }

}

namespace EFT_LORDATIX.License
{
    /// <summary>
    /// Allows RENLAREX to work for a limited time without requiring a license.
    /// </summary>
    public class GracePeriod
    {
        /// <summary>
        /// The util file holds three comma-separated integers: the grace period start in seconds
        /// since epoch, the last update in seconds, and the seconds of grace already used, all
        /// stored encrypted through RsaUtility.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const int MAX_DAYS = 60;
        private const string EXCEPTION_UTIL_INCORRECT_FORMAT = "FATAL - The util file contents that were generated are incorrect.";
        private const string EXCEPTION_UTIL_TAMPERED = "FATAL - The util file contents were tampered with and do not match the expected format.";
        private const string EXCEPTION_SYSTEM_DATE_CHANGED = "FATAL - the system date has been changed to before the date in the util file.";
        private const string EXCEPTION_UTIL_EXPIRED = "The util file has expired past the grace period.";
        /// <summary>
        /// 60 days in seconds, 5,184,000, the limit both for calendar time since the start and for
        /// recorded usage.
        /// </summary>
        private const int MAX_SECONDS = MAX_DAYS * 24 * 60 * 60;

        /// <summary>
        /// Only checks that the text begins with three comma-separated digit runs; a minus sign
        /// fails it, so negative values are rejected before parsing.
        /// </summary>
        private static System.Text.RegularExpressions.Regex utilFileRegex = new System.Text.RegularExpressions.Regex("^[0-9]+,[0-9]+,[0-9]+");
        private static GracePeriod instance = null;

        public static string FILE_NAME = "util";

        private IFileSystem fileSystem;
        private IDateTime dateTime;

        /// <summary>
        /// File system and clock are injected so the same logic can run against substitutes of
        /// IFileSystem and IDateTime.
        /// </summary>
        private GracePeriod(IFileSystem iFileSystem, IDateTime iDateTime)
        {
            fileSystem = iFileSystem;
            dateTime = iDateTime;
        }

        /// <summary>
        /// Creates the shared instance on first call only; a file system passed in later calls is
        /// ignored once an instance exists, and null falls back to the real FileSystem.
        /// </summary>
        public static GracePeriod getInstance(IFileSystem fs = null)
        {
            if (instance == null)
            {
                instance = new GracePeriod(fs ?? new FileSystem(), new DateTimeUtility());
            }
            return instance;
        }

        /// <summary>
        /// Always replaces the shared instance, so the given file system and clock are used by
        /// every later getInstance call.
        /// </summary>
        public static GracePeriod getInstance(IFileSystem iFileSystem, IDateTime iDateTime)
        {
            instance = new GracePeriod(iFileSystem, iDateTime);
            return instance;
        }

        /// <summary>
        /// Clears the shared instance so the next getInstance call builds a new one.
        /// </summary>
        public static void destroy()
        {
            instance = null;
        }

        /// <summary>
        /// Read in the "util" file and update it with the correct info to continue the grace period.
        /// </summary>
        /// <param name="daysLeft">out: How many days are left of the grace period after this process has run</param>
        /// <returns>true if the util file is good to use for another day. false if the grace period is over or there is no "util" file that exists.</returns>
        public bool process(out int daysLeft)
        {
            // A missing util file means no grace period: daysLeft is 0 and false is returned
            // without creating one.
            if (!fileSystem.Exists(Utilities.AppData.getAppDataFilePath(FILE_NAME)))
            {
                Logger.Error("No util file");
                daysLeft = 0;
                return false;
            }

            try
            {
                // Read, decrypt, validate and advance, then delete and rewrite the file encrypted;
                // the new content is computed before the delete, so a validation failure leaves
                // the old file to the catch block.
                string fileContent = fileSystem.ReadAllText(Utilities.AppData.getAppDataFilePath(FILE_NAME));
                string decryptedFileContent = RsaUtility.getInstance().decryptFileContent(fileContent);
                string updatedUtilContent = updateUtilContent(decryptedFileContent, out daysLeft);

                removeUtil();

                using (System.IO.StreamWriter sw = fileSystem.CreateText(Utilities.AppData.getAppDataFilePath(FILE_NAME)))
                {
                    string encryptedUtilStr = RsaUtility.getInstance().encryptFileContent(updatedUtilContent);
                    sw.Write(encryptedUtilStr);
                    sw.Close();
                }

                return true;
            }
            catch (Exception e)
            {
                // Any failure, including expiry, a clock set back or content that does not match,
                // deletes the util file, so later calls report no grace period until reset writes
                // a new one.
                Logger.Error(e);
                removeUtil();
                daysLeft = 0;
                return false;
            }
        }

        /// <summary>
        /// Basically the process function but instead of updating the Util(day limit) it reports the remaining days
        /// </summary>
        /// <returns>number of days remaining</returns>
        public string GetGracePeriodTimeRemaining()
        {
            // Reports remaining days from the third field only, the recorded seconds used, without
            // the calendar check that calculateDaysLeft applies and without rewriting the file.
            if (!fileSystem.Exists(Utilities.AppData.getAppDataFilePath(FILE_NAME)))
            {
                Logger.Info("No util file");
                return "0";
            }


            try
            {
                string fileContent = fileSystem.ReadAllText(Utilities.AppData.getAppDataFilePath(FILE_NAME));
                string decryptedFileContent = RsaUtility.getInstance().decryptFileContent(fileContent);
                Logger.Info("Util content: " + decryptedFileContent);
                var parts = decryptedFileContent.Split(',');
                var updateCount = Int32.Parse(parts[2]);
                // A fresh file, as written by reset, has zero seconds used and yields an empty
                // string rather than a number.
                if (updateCount == 0)
                {
                    return "";
                }
                // Example: 864,000 seconds used (10 days) leaves 5,184,000 - 864,000 = 4,320,000
                // seconds, which rounds to 50 days; usage at or past the limit reports 0.
                double days = MAX_SECONDS - updateCount;
                if (days <= 0)
                    days = 0;
                else
                {
                    days = Math.Round(days / 86400.0);
                }

                return days.ToString() ?? "";
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Reading util file: " + ex.Message);
                return "0";
            }
        }

        /// <summary>
        /// Read in the "util" file check validity
        /// </summary>
        /// <param name="daysLeft">out: How many days are left of the grace period after this process has run</param>
        /// <returns>true if the util file is good to use for another day. false if the grace period is over or there is no "util" file that exists.</returns>
        public bool checkValidity(out int daysLeft)
        {
            // Runs the same read, decrypt and validation steps as process, including the daysLeft
            // calculation, but never deletes or rewrites the util file, so no usage is recorded.
            if (!fileSystem.Exists(Utilities.AppData.getAppDataFilePath(FILE_NAME)))
            {
                Logger.Error("No util file");
                daysLeft = 0;
                return false;
            }

            try
            {
                string fileContent = fileSystem.ReadAllText(Utilities.AppData.getAppDataFilePath(FILE_NAME));
                string decryptedFileContent = RsaUtility.getInstance().decryptFileContent(fileContent);
                string updatedUtilContent = updateUtilContent(decryptedFileContent, out daysLeft);

                return true;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                daysLeft = 0;
                return false;
            }
        }

        /// <summary>
        /// Clears out the "util" file if it exists. Allows for 60 days of grace period.
        /// </summary>
        public void reset()
        {
            // Starts a full grace period: the old file is deleted and replaced with content for
            // MAX_DAYS remaining, i.e. start and last update both now and zero seconds used.
            fileSystem.Delete(Utilities.AppData.getAppDataFilePath(FILE_NAME));

            using (System.IO.StreamWriter sw = fileSystem.CreateText(Utilities.AppData.getAppDataFilePath(FILE_NAME)))
            {
                string utilContent = getUtilContent(MAX_DAYS);
                string encryptedUtilStr = RsaUtility.getInstance().encryptFileContent(utilContent);

                sw.Write(encryptedUtilStr);
                sw.Close();
            }
        }



        /// <summary>
        /// Builds fresh util content for a given number of remaining days, which must be between 1
        /// and MAX_DAYS or an exception is thrown.
        /// </summary>
        private string getUtilContent(int days = MAX_DAYS)
        {
            int currDateSeconds = DateTimeUtility.getSecondsSinceEpoch(dateTime.getUtcNow());
            int lastUpdateDateSeconds = currDateSeconds;

            int updateCount;
            if (days <= MAX_DAYS && days > 0)
            {
                // Seconds already used: with MAX_DAYS at 60, 60 * 60 * 24 equals the 86,400
                // seconds in a day, so days = 60 gives 0 and days = 50 gives 864,000; the
                // multiplier changes if MAX_DAYS is changed.
                updateCount = (MAX_DAYS - days) * MAX_DAYS * MAX_DAYS * 24;
            }
            else
            {
                var error = string.Format("Could not create util file with {0} allowed days. Only {1} days are allowed.", days, MAX_DAYS);
                throw new Exception(error);
            }

            string fileContent = string.Format("{0},{1},{2}", currDateSeconds, lastUpdateDateSeconds, updateCount);

            if (!utilFileRegex.IsMatch(fileContent))
            {
                throw new Exception(EXCEPTION_UTIL_INCORRECT_FORMAT);
            }


            return fileContent;
        }

        /// <summary>
        /// Validates decrypted util content against the current UTC time and returns the next
        /// content. Order matters: the clock must not be before the start, the start must be within
        /// MAX_SECONDS, the last update must lie between start and now, and usage must be
        /// non-negative.
        /// </summary>
        private string updateUtilContent(string fileContent, out int daysLeft)
        {
            if (!utilFileRegex.IsMatch(fileContent))
            {
                throw new Exception(EXCEPTION_UTIL_TAMPERED);
            }

            string[] fileValues = fileContent.Split(',');
            int s1 = int.Parse(fileValues[0]);
            int s2 = int.Parse(fileValues[1]);
            int s3 = int.Parse(fileValues[2]);

            int curdate = DateTimeUtility.getSecondsSinceEpoch(dateTime.getUtcNow());

            if (curdate < s1)
            {
                throw new Exception(EXCEPTION_SYSTEM_DATE_CHANGED);
            }

            if (s1 + MAX_SECONDS < curdate)
            {
                throw new Exception(EXCEPTION_UTIL_EXPIRED);
            }

            if (!(s2 >= s1 && s2 <= curdate) || s3 < 0)
            {
                throw new Exception(EXCEPTION_UTIL_TAMPERED);
            }

            // Adds the time since the last update to the recorded usage. Example: start 1,000,000,
            // last update 1,086,400, used 86,400 and now 1,172,800 give 86,400 + 86,400 = 172,800
            // seconds, written back as "1000000,1172800,172800".
            int dayUsed = curdate - s2 + s3; //difference in sec between current date and last date + sec in util file

            if (dayUsed > MAX_SECONDS)
            {
                throw new Exception(EXCEPTION_UTIL_EXPIRED);
            }

            string utilContent = string.Format("{0},{1},{2}", s1, curdate, dayUsed);

            if (!utilFileRegex.IsMatch(utilContent))
            {
                throw new Exception(EXCEPTION_UTIL_INCORRECT_FORMAT);
            }

            // daysLeft is calculated from the values as read, before this call's elapsed time is
            // added to the usage.
            daysLeft = calculateDaysLeft(s1, s2, s3, curdate);

            return utilContent;
        }

        /// <summary>
        /// Shared by process on both the rewrite path and the failure path.
        /// </summary>
        private void removeUtil()
        {
            fileSystem.Delete(Utilities.AppData.getAppDataFilePath(FILE_NAME));
        }

        /// <summary>
        /// Takes the smaller of two estimates, calendar days since the start and recorded usage,
        /// each floored to whole days and clamped at zero. Example: 10.5 days since start leaves 60
        /// - 10 = 50, 2 days recorded leaves 58, so 50 is returned.
        /// </summary>
        private static int calculateDaysLeft(int s1, int s2, int s3, int curdate)
        {
            int daysUsedCalendar = (curdate - s1) / 86400;
            int daysUsedRecord = (int)Math.Floor(s3 / 86400.0);

            int daysLeftCalendar = MAX_DAYS - daysUsedCalendar;
            int daysLeftRecord = MAX_DAYS - daysUsedRecord;

            if (daysLeftCalendar < 0) daysLeftCalendar = 0;
            if (daysLeftRecord < 0) daysLeftRecord = 0;

            return Math.Min(daysLeftCalendar, daysLeftRecord);
        }
    }

    /// <summary>
    /// Checks if license check has expired
    /// </summary>
    public class LicenseCheck
    {
        /// <summary>
        /// Max days that we can wait until our next license check
        /// </summary>
        public static int MAX_DAYS_TO_NEXT_LICENSE_CHECK = 30;

        /// <summary>
        /// Last license check marked as expired
        /// </summary>
        private const string LICENSE_CHECK_REQUIRED = "lcr";
        /// <summary>
        /// All state is static and shared: valid holds the last license check result, grace is set
        /// once a grace period day has been accepted, and eftValues and fs are supplied through
        /// setEftValues and injectFileSystem.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private static bool valid = false;
        private static bool grace = false;
        private static EFTValues eftValues;
        private static IFileSystem fs;

        /// <summary>
        /// Stores the values used by executeThreaded; it must be called before executeThreaded for
        /// the stored settings to be used.
        /// </summary>
        public static void setEftValues(EFTValues eftValues)
        {
            LicenseCheck.eftValues = eftValues;
        }


        /// <summary>
        /// Execute the license check on its own thread
        /// </summary>
        public static void executeThreaded()
        {
            // Runs execute synchronously on whatever thread calls it, using the values stored by
            // setEftValues and no injected check.
            Logger.Info("License check executed on new thread...");

            execute(LicenseCheck.eftValues,null);
        }

        /// <summary>
        /// Used only when IsValidAndCheck obtains the GracePeriod instance; passing null there
        /// selects the real file system on first creation.
        /// </summary>
        public static void injectFileSystem(IFileSystem fs)
        {
            LicenseCheck.fs = fs;
        }

        /// <summary>
        /// Execute license check
        /// </summary>
        public static bool execute(EFTValues eftValues, ILicenseCheck otherLicenseCheck = null)
        {
            // A non-null otherLicenseCheck always wins, even when licenseType is "file". Otherwise
            // "file" chooses the license file check, and anything else chooses the server check,
            // using the merchant token, postal code and store id from settings when settings allow
            // a check.
            bool check = true;

            // licenseType is read from the shared PosReceiver.data dictionary; a missing key
            // leaves it null, which selects the server check.
            string licenseType = (PosReceiver.data.Keys.FirstOrDefault(s => s.Equals("licenseType")) != null ? PosReceiver.data["licenseType"] : null);

            if (otherLicenseCheck == null && licenseType != null && licenseType == "file")
            {
                //If it is set to file always do a license file check
                Logger.Info("Performing license file check...");

                LicenseFileCheck licenseFileCheck = new LicenseFileCheck("", "", "");
                check = licenseFileCheck.execute();
            }
            else
            {
                //Otherwise do a license server check
                Logger.Info("Performing license server check...");

                if (otherLicenseCheck == null)
                {
                    LicenseServerCheck licenseServerCheck;

                    if (eftValues != null && eftValues.settings != null && eftValues.settings.canPerformLicenseCheck())
                    {
                        licenseServerCheck = new LicenseServerCheck(eftValues.settings.getMerchantToken(), eftValues.settings.getPostalCode(), eftValues.settings.getStoreId());

                    }
                    else
                    {
                        licenseServerCheck = new LicenseServerCheck();
                    }

                    check = licenseServerCheck.execute();
                }
                else
                {
                    check = otherLicenseCheck.execute();
                }
            }

            // Overwrites the static valid flag but never touches grace, so IsValid can stay true
            // after a failed check once grace has been set.
            valid = check;
            return check;
        }

        /// <summary>
        /// Returns true if license or grace period is still valid
        /// </summary>
        public static bool IsValid()
        {
            // grace is only ever set to true in this class, so after one accepted grace day this
            // returns true even when valid is false.
            return valid || grace;
        }

        /// <summary>
        /// Checks if license or grace period is still valid. If the license
        /// has just expired, run license check to determine if license has been updated.
        /// </summary>
        /// <returns>true if valid</returns>
        public static bool IsValidAndCheck(EFTValues eftValues)
        {
            // Does nothing while valid is already true. Otherwise it repeats the file or server
            // check without an injected override, and on failure consumes one grace period step
            // through GracePeriod.process.
            if (!valid)
            {
                Logger.Info("Checking license validity");

                string licenseType = (PosReceiver.data.Keys.FirstOrDefault(s => s.Equals("licenseType")) != null ? PosReceiver.data["licenseType"] : null);

                if (licenseType != null && licenseType == "file")
                {
                    //If it is set to file always do a license file check
                    Logger.Info("Performing license file check...");

                    LicenseFileCheck licenseFileCheck = new LicenseFileCheck("", "", "");
                    valid = licenseFileCheck.execute();
                }
                else
                {
                    //Otherwise do a license server check
                    Logger.Info("Performing license server check...");

                    LicenseServerCheck licenseServerCheck;

                    if (eftValues != null && eftValues.settings != null && eftValues.settings.canPerformLicenseCheck())
                    {
                        licenseServerCheck = new LicenseServerCheck(eftValues.settings.getMerchantToken(), eftValues.settings.getPostalCode(), eftValues.settings.getStoreId());

                    }
                    else
                    {
                        licenseServerCheck = new LicenseServerCheck();
                    }

                    valid = licenseServerCheck.execute();
                }

                int d = 0;
                // process rewrites the util file with the time used, or deletes it on failure; d
                // receives the remaining days for the log message.
                if (!valid && GracePeriod.getInstance(fs).process(out d))
                {
                    Logger.Info(string.Format("The license is not valid, but RENLAREX is running on a 30 day grace period. \n{0} days are remaining. Please update the license file before the 30 day grace period ends.", d));

                    grace = true;
                    return true;
                }

                if (!valid)
                {
                    Logger.Info("License is not valid");
                }
                else
                {
                    Logger.Info("License is valid");
                    // A successful license check restores the full grace period, so a later
                    // license failure starts again from MAX_DAYS.
                    GracePeriod.getInstance(fs).reset();
                }
            }

            return valid;
        }

        /// <summary>
        /// Returns an error message depending on the type of license check performed.
        /// </summary>
        public static string getErrorMessage()
        {
            // Uses the same licenseType lookup as the checks, so the message matches the kind of
            // check that ran.
            string licenseType = (PosReceiver.data.Keys.FirstOrDefault(s => s.Equals("licenseType")) != null ? PosReceiver.data["licenseType"] : null);

            if (licenseType != null && licenseType == "file")
            {
                return "Invalid or missing license file (Lic.txt)";
            }
            else
            {
                return "Invalid merchantToken supplied in request XML or in properties.ini";
            }
        }

        /// <summary>
        /// Determines if a license check is required
        /// </summary>
        public static bool isCheckRequired(IFileSystem fs)
        {
            // The lcr file stores an encrypted tick count for the next scheduled check. A missing
            // file means a check is due; unparseable content is deleted and also means a check is
            // due; otherwise a check is due once the current ticks pass the stored value.
            // Exceptions from reading or decrypting are not caught here.
            if (fs == null) fs = new FileSystem();
            string lcr = Utilities.AppData.getAppDataFilePath(LICENSE_CHECK_REQUIRED);

            if (fs.Exists(lcr))
            {
                string lcrFileContent = fs.ReadAllText(lcr);
                string decryptedLcrFileContent = RsaUtility.getInstance().decryptFileContent(lcrFileContent);

                long n;

                if (Int64.TryParse(decryptedLcrFileContent, out n))
                {
                    long currTicks = DateTimeUtility.getTimeInTicks(new DateTimeUtility().getUtcNow());
                    DateTime t = new DateTime(n);

                    Logger.Info(string.Format("The next license check is scheduled for {0}", t.ToLongDateString()));

                    return currTicks > n;
                }
                else
                {
                    Logger.Info("LCR invalid file contents. File will be deleted");
                    fs.Delete(lcr);
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the validity file with the next scheduled license check day
        /// </summary>
        public static void updateValidityFile(int days, IFileSystem fs = null, IDateTime dt = null)
        {
            // Writes the current UTC time plus the given days as ticks into the lcr file,
            // replacing any previous schedule; e.g. days = 30 schedules the next check 30 days
            // from now.
            if (fs == null) fs = new FileSystem();
            if (dt == null) dt = new DateTimeUtility();

            DateTime date = dt.getUtcNow();
            date = date.AddDays(days);
            long lTicks = DateTimeUtility.getTimeInTicks(date);

            Logger.Info(string.Format("Next license check time (0): {0} / {1}", date.ToLongDateString(), lTicks.ToString()));

            string lcr = Utilities.AppData.getAppDataFilePath(LICENSE_CHECK_REQUIRED);
            using (System.IO.StreamWriter sw = fs.CreateText(lcr))
            {
                string lcrEncrypted = RsaUtility.getInstance().encryptFileContent(lTicks.ToString() ?? "");

                sw.Write(lcrEncrypted);
                sw.Close();
            }
        }

        /// <summary>
        /// Always uses the real FileSystem rather than an injected one. The stored number is turned
        /// back into a DateTime as ticks, and DateTime.MinValue is returned when the file is
        /// missing or its content is not a number.
        /// </summary>
        public static DateTime ReadLcr()
        {
            FileSystem fileSystem = new FileSystem();
            string lcr = Utilities.AppData.getAppDataFilePath(LICENSE_CHECK_REQUIRED);
            if (fileSystem.Exists(lcr))
            {
                string lcrFileContent = fileSystem.ReadAllText(lcr);
                string decryptedLcrFileContent = RsaUtility.getInstance().decryptFileContent(lcrFileContent);

                Int64 n;

                if (Int64.TryParse(decryptedLcrFileContent, out n))
                {
                    return new DateTime(n);
                }
            }

            return DateTime.MinValue;
        }
    }
}
