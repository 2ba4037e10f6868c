/*
 * Drives a payment terminal over a network link by building SIP XML request strings, sending them
 * through a HeartSIP connection and reading XML replies until one counts as final.
 * SendTransactionIp is the main entry point. It opens a connection, then runs a lane-open or
 * lane-close pre-step through OpenPort or ClosePort with setResponse false so they reuse that
 * connection. It then sends the command for the transaction type and flattens the replies into the
 * shared mValues dictionary. ReceiptToPrint and PrintBatchReport turn those values into JSON line
 * lists for receipts or the batch report. All state lives in instance fields (connection, last
 * request and reply strings, reply array, mValues), so calls on one instance overwrite each
 * other's state.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Xml.Linq;
using Newtonsoft.Json;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;

namespace ZenmeTec
{
    /// <summary>
    /// AddLineToTicket and BlankLine are inherited from EftProcessTools, next to its static
    /// LogToFile and text padding helpers used throughout.
    /// </summary>
    public class EftHeartlandUSAProcess : EftProcessTools
    {
        /// <summary>
        /// Connection to the terminal. SendTransactionIp, and OpenPort or ClosePort with
        /// setResponse true, replace it with a new instance; with setResponse false the current one
        /// is reused as is.
        /// </summary>
        HeartSIP iSC250;

        /// <summary>
        /// Holds the return value of the last iSC250.Send call, not the command text.
        /// XMLGetTagValueInRequest parses it, and an empty value is treated as a failed send.
        /// </summary>
        string SIPRequestMessage;
        /// <summary>
        /// Latest raw reply from Recv, overwritten by each SIPReceive and reparsed on every
        /// XMLGetTagValueInResponse call.
        /// </summary>
        string SIPResponseMessage;
        /// <summary>
        /// Number of replies stored in SIPGlobalMessage. SendTransactionIp resets it to 0 before
        /// the main command so only that command's replies are collected.
        /// </summary>
        int SIPResponseCount;
        private int MaxFileSizeBuffer;
        /// <summary>
        /// Flattened reply values keyed by element local name. ManageAnswer fills it, and later
        /// replies overwrite earlier keys.
        /// </summary>
        readonly Dictionary<string, String> mValues = new Dictionary<string, String>();
        /// <summary>
        /// Every reply read since the last reset, in arrival order. It starts with one empty slot,
        /// which the first SIPReceive fills.
        /// </summary>
        string[] SIPGlobalMessage = new string[1];
        /// <summary>
        /// Consulted by SIPReceiveCommands, with isStartCardActive, when a notification or reset
        /// reply arrives.
        /// </summary>
        private bool SIPTransactionStarted;
        private bool isStartCardActive;
        private System.Timers.Timer timerReset = new System.Timers.Timer();
        private System.Timers.Timer timerEnableChangeConfig = new System.Timers.Timer();

        /// <summary>
        /// Scratch document shared by both XMLGetTagValue methods; each call replaces it with a
        /// fresh parse.
        /// </summary>
        private XDocument XMLDoc = new XDocument();


        public EftHeartlandUSAProcess()
        {
            // A missing or empty setting gives 1024, a negative value gives 1024 and anything
            // above 9999 gives 5120; 0 through 9999 is kept. For example "20000" becomes 5120 and
            // "-5" becomes 1024. A non-numeric value makes Convert.ToInt32 throw FormatException,
            // so construction fails.
            String MaxFileSizeBufferText = System.Configuration.ConfigurationManager.AppSettings["MaxFileSizeBuffer"];
            if (String.IsNullOrEmpty(MaxFileSizeBufferText))
            {
                this.MaxFileSizeBuffer = 1024;
            }
            else
            {
                this.MaxFileSizeBuffer = Convert.ToInt32(MaxFileSizeBufferText);
                if (this.MaxFileSizeBuffer < 0)
                {
                    this.MaxFileSizeBuffer = 1024;
                }
                else if (this.MaxFileSizeBuffer > 9999)
                {
                    this.MaxFileSizeBuffer = 5120;
                }
            }
        }
        /// <summary>
        /// Sends LaneOpen and waits for the final reply through SIPReceiveCommands. With
        /// setResponse true it creates and later disconnects its own connection and fills response
        /// and pipeValues. With false it relies on the caller having connected iSC250 and leaves
        /// response, pipeValues and the connection alone; that is how SendTransactionIp uses it.
        /// Returns false when the connection reports not connected or when SIPReceiveCommands
        /// returns false.
        /// </summary>
        public bool OpenPort(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues, bool setResponse = true)
        {
            bool resultBool = true;
            string message = "";
            string sCommand;
            if (setResponse == true)
            {
                // Standalone calls build a new connection from the request's IP address, port and
                // log path.
                iSC250 = new HeartSIP(request.IpAddress, (int)request.NoPort, request.LogPath);
                iSC250.Connect();
            }
            if (iSC250.IsConnected())
            {
                sCommand = EFT_LaneOpen(request);
                EftProcessTools.LogToFile("Terminal <- " + sCommand, request.LogPath);

                // Send's return value, not sCommand, is stored; only a non-empty return starts the
                // reply loop.
                SIPRequestMessage = iSC250.Send(sCommand);
                if (SIPRequestMessage != "")
                {
                    // SIPReceiveCommands appends this reply to SIPGlobalMessage; SendTransactionIp
                    // clears that array after the pre-step.
                    resultBool = SIPReceiveCommands();
                }
            }
            else
            {
                resultBool = false;
            }


            if (resultBool)
            {
                EftProcessTools.LogToFile("Terminal -> " + SIPResponseMessage, request.LogPath);
                // Language 0 selects English text and 1 French; any other value leaves message
                // empty.
                if (request.Language == 0)
                {
                    message = "OPEN PORT OK";
                }
                else if (request.Language == 1)
                {
                    message = "OUVERTURE DU PORT OK";
                }
            }
            else if (!resultBool)
            {
                if (request.Language == 0)
                {
                    message = "CANNOT OPEN PORT";
                }
                else if (request.Language == 1)
                {
                    message = "OUVERTURE DU PORT IMPOSSIBLE";
                }

            }
            // Only standalone calls write the response and close the connection; in the pre-step
            // role the caller still needs the connection open.
            if (setResponse == true)
            {
                response.Result = Convert.ToInt32(resultBool);
                response.Message = message;
                response.Acquirer = request.Acquirer;
                response.NoPort = request.NoPort;
                response.TransactionType = request.TransactionType;
                response.DeviceModel = request.DeviceModel;

                // Communication settings are copied to pipeValues only after a successful open,
                // and OriginalLanguage, not Language, is stored.
                if (resultBool)
                {
                    pipeValues.Timeout = request.Timeout;
                    pipeValues.BaudRate = request.BaudRate;
                    pipeValues.ByteSize = request.ByteSize;
                    pipeValues.Parity = request.Parity;
                    pipeValues.StopBits = request.StopBits;
                    pipeValues.FlowControl = request.FlowControl;
                    pipeValues.NoPort = request.NoPort;
                    pipeValues.CommunicationType = request.CommunicationType;
                    pipeValues.IpAddress = request.IpAddress;
                    pipeValues.Language = request.OriginalLanguage;
                    pipeValues.PrintOnPOS = request.PrintOnPOS;
                }
                // The timestamp is written whether or not the open succeeded.
                pipeValues.TransactionTime = DateTime.Now;
                iSC250.Disconnect();
            }

            return (resultBool);
        }
        /// <summary>
        /// Sends LaneClose and follows the same setResponse contract as OpenPort. resultBool starts
        /// false, so it becomes true only when Send returned non-empty text and the reply loop
        /// returned true. With setResponse true only result, message, acquirer, type and model are
        /// written to response.
        /// </summary>
        public bool ClosePort(IVelbeTecRequest request, IVelbeTecResponse response, bool setResponse = true)
        {
            bool resultBool = false;
            string message = "";
            string sCommand;
            if (setResponse == true)
            {
                iSC250 = new HeartSIP(request.IpAddress, (int)request.NoPort, request.LogPath);
                iSC250.Connect();
            }

            sCommand = EFT_LaneClose(request);
            EftProcessTools.LogToFile("Terminal <- " + sCommand, request.LogPath);

            SIPRequestMessage = iSC250.Send(sCommand);
            if (SIPRequestMessage != "")
            {
                resultBool = SIPReceiveCommands();
            }

            if (resultBool)
            {
                EftProcessTools.LogToFile("Terminal -> " + SIPResponseMessage, request.LogPath);
                if (request.Language == 0)
                {
                    message = "CLOSE PORT OK";
                }
                else if (request.Language == 1)
                {
                    message = "FERMETURE DU PORT OK";
                }
            }
            else if (!resultBool)
            {
                if (request.Language == 0)
                {
                    message = "CANNOT CLOSE PORT";
                }
                else if (request.Language == 1)
                {
                    message = "FERMETURE DU PORT IMPOSSIBLE";
                }

            }
            if (setResponse == true)
            {
                response.Result = Convert.ToInt32(resultBool);
                response.Message = message;
                response.Acquirer = request.Acquirer;
                response.TransactionType = request.TransactionType;
                response.DeviceModel = request.DeviceModel;

                iSC250.Disconnect();
            }
            return (resultBool);
        }
        /// <summary>
        /// Runs one full terminal exchange for request.TransactionType and fills response. In
        /// order: new connection, lane pre-step, reset of reply state, main command, reply loop,
        /// ManageAnswer on the replies, result extraction by type, a trailing Reset for every type
        /// but ResetAdmin, an optional lane reopen, disconnect. response.Result is 1 only when
        /// returnValue ends true.
        /// </summary>
        public bool SendTransactionIp(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            bool returnValue = false;
            string messageRetour = "";
            string receiptCustomer = "";
            string receiptMerchant = "";
            string noTransaction = "";

            // Values returned in response are integer cents; ReceiptToPrint converts them back
            // from its decimal dollar amounts.
            int amount = 0;
            int amount2 = 0;
            int tip = 0;
            int total = 0;
            int numCarte = 0;
            int result = 0;
            string sCommand;
            // This connection is shared by the pre-step, main command, trailing Reset and lane
            // reopen, and is closed once near the end.
            iSC250 = new HeartSIP(request.IpAddress, (int)request.NoPort, request.LogPath);
            iSC250.Connect();
            // Every known type but settlement opens the lane first with setResponse false, so
            // OpenPort reuses the connection made just above; settlement closes the lane instead.
            // Thread.Sleep then blocks this thread for 1 s, or 3 s after LaneClose, before the
            // main command is built.
            switch (request.TransactionType)
            {
                case (int)LanvaliaEftTransactionType.LanvaliaEftPurchase:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_Purchase(request);
                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftRefund:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_Refund(request);
                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftPreAuth:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_CreditAuth(request);
                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftSettlement:
                    ClosePort(request, response, false);
                    Thread.Sleep(3000);
                    sCommand = EFT_CloseBatch(request);

                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftVoid:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_Void(request);
                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftForceEntry:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_CreditAuthComplete(request);
                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftVerifyCard:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_CardVerify(request);
                    break;
                case (int)LanvaliaEftTransactionType.LanvaliaEftResetAdmin:
                    OpenPort(request, response, pipeValues, false);
                    Thread.Sleep(1000);
                    sCommand = EFT_Reset(request);
                    break;
                // An unrecognised type is sent as a purchase with no lane pre-step.
                default:
                    sCommand = EFT_Purchase(request);
                    break;
            }
            // Must come after the pre-step. OpenPort and ClosePort read their replies through
            // SIPReceive into SIPGlobalMessage, and without this reset those replies would be
            // merged into mValues and printed in the batch report.
            SIPResponseCount = 0;
            SIPGlobalMessage = new string[1];
            SIPGlobalMessage[0] = "";
            mValues.Clear();

            SIPRequestMessage = iSC250.Send(sCommand);

            EftProcessTools.LogToFile("Terminal <- " + sCommand, request.LogPath);
            // An empty Send return skips the reply loop; returnValue stays false and messageRetour
            // later falls back to the not-completed text.
            if (SIPRequestMessage != "")
            {
                returnValue = SIPReceiveCommands();
            }

            if (returnValue)
            {
                // Replies are merged in arrival order, so a tag present in several replies keeps
                // the value from the last one.
                if (request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftSettlement)
                {
                    for (int i = 0; i < SIPGlobalMessage.Length; i++)
                    {
                        EftProcessTools.LogToFile("Terminal -> " + SIPGlobalMessage[i], request.LogPath);
                        ManageAnswer(SIPGlobalMessage[i]);
                    }

                }
                else
                {
                    for (int i = 0; i < SIPGlobalMessage.Length; i++)
                    {
                        EftProcessTools.LogToFile("Terminal -> " + SIPGlobalMessage[i], request.LogPath);
                    }
                    // For end of day only the second reply is merged into mValues, or the only
                    // reply if the terminal sent a single one. The whole array still goes to the
                    // batch report.
                    ManageAnswer(SIPGlobalMessage[SIPGlobalMessage.Length > 1 ? 1 : 0]);
                    // receiptMerchant gets the batch report; the ReceiptToPrint branch below is
                    // not taken for settlement, so it is not overwritten.
                    PrintBatchReport(SIPGlobalMessage, out receiptMerchant);
                }
                // result only decides the lane reopen below and stays 0 when no Result tag was
                // seen; a non-numeric value makes Convert.ToInt32 throw.
                if (mValues.ContainsKey(SPSI_Heartland.Result.ToString()))
                {
                    result = Convert.ToInt32(mValues[SPSI_Heartland.Result.ToString()]);
                }
                // Purchase, refund, pre-auth, void, force entry and any unknown type build
                // receipts and take returnValue and the message from ReceiptToPrint. Card verify
                // and settlement take ResponseText as the message, and reset takes ResultText; for
                // those three, returnValue keeps the true value it had on entering this block.
                if (request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftVerifyCard && request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftResetAdmin && request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftSettlement)
                {
                    ReceiptToPrint(request, 0, out receiptCustomer, out receiptMerchant, out noTransaction, out amount, out amount2, out tip, out total, out numCarte, out returnValue, out messageRetour);
                }
                else if (request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftVerifyCard || request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftSettlement)
                {
                    if (mValues.ContainsKey(SPSI_Heartland.ResponseText.ToString()))
                    {
                        messageRetour = mValues[SPSI_Heartland.ResponseText.ToString()];
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.Result.ToString()))
                    {
                        if (mValues[SPSI_Heartland.Result.ToString()] == "0")
                        {
                            returnValue = true;
                        }
                    }
                }
                else if (request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftResetAdmin)
                {
                    if (mValues.ContainsKey(SPSI_Heartland.ResultText.ToString()))
                    {
                        messageRetour = mValues[SPSI_Heartland.ResultText.ToString()];
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.Result.ToString()))
                    {
                        if (mValues[SPSI_Heartland.Result.ToString()] == "0")
                        {
                            returnValue = true;
                        }
                    }
                }
                // Every type except ResetAdmin is followed by a Reset command after a 1 s pause.
                // Its reply is not read; only Send's return is kept in SIPRequestMessage.
                if (request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftResetAdmin)
                {
                    Thread.Sleep(1000);
                    sCommand = EFT_Reset(request);
                    SIPRequestMessage = iSC250.Send(sCommand);
                }
            }
            // After settlement, or when the merged Result equals 104, the lane is reopened on the
            // same connection after a 6 s pause. This sits outside the success block, so it also
            // runs when the reply loop failed.
            if (request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftSettlement || result == 104)
            {
                Thread.Sleep(6000);
                OpenPort(request, response, pipeValues, false);
            }
            // Any path that produced no message, including a failed send, reports this fixed
            // English text whatever Language is.
            if (messageRetour == "")
            {
                messageRetour = "TRANSACTION NOT COMPLETED";
            }
            iSC250.Disconnect();
            // Force entry returns no customer receipt; the merchant receipt is kept.
            if (request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftForceEntry)
            {
                receiptCustomer = "";
            }

            // Fields are filled on every path; for types that skip ReceiptToPrint the amounts,
            // transaction id and brand stay 0 or empty.
            response.Message = messageRetour;
            response.NoTransaction = noTransaction;
            response.Amount = amount;
            response.Amount2 = amount2;
            response.Tip = tip;
            response.Total = total;
            response.CardBrand = Convert.ToInt32(numCarte);
            response.Result = Convert.ToInt32(returnValue);
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
            response.CustomerReceipt = receiptCustomer;
            response.MerchantReceipt = receiptMerchant;
            // The merchant receipt text is also returned as ReportDetail, so for settlement the
            // batch report appears in both fields.
            response.ReportDetail = receiptMerchant;
            response.PrintHeader = 1;

            return (returnValue);
        }
        /// <summary>
        /// Parses one reply and copies every leaf element (one with no child elements) into mValues
        /// by local name, ignoring nesting. For
        /// &lt;SIP&gt;&lt;Response&gt;Sale&lt;/Response&gt;&lt;Result&gt;0&lt;/Result&gt;&lt;/SIP&gt;
        /// it stores Response=Sale and Result=0. Two leaves with the same name, even in different
        /// records, leave only the later value. Malformed XML makes XDocument.Parse throw, and the
        /// exception is not caught here.
        /// </summary>
        public void ManageAnswer(string data)
        {
            XDocument doc = XDocument.Parse(data);

            foreach (var element in
                doc.Descendants()
                    .Where(p => p.HasElements == false))
            {
                String tag = element.Name.LocalName;

                if (mValues.ContainsKey(tag))
                {
                    mValues[tag] = element.Value;
                }
                else
                {
                    mValues.Add(tag, element.Value);
                }
            }
        }
        /// <summary>
        /// Builds the batch report JSON from every end-of-day reply. A reply with a MerchantName
        /// child adds header lines; otherwise a BatchNumber child adds a single batch number line.
        /// Card and transaction summary records anywhere below the root then add a bracketed
        /// heading plus one line per descendant element. Each label and value pair is laid out in
        /// 40 columns by TextWithSpaceBetween.
        /// </summary>
        private void PrintBatchReport(String[] data, out string receiptMerchant)
        {
            XDocument doc;
            int length = 0;
            string sText = "";
            string sData = "";
            int lineCount = 0;
            string SiteID = "";
            string DeviceID = "";
            string BatchId = "";
            string BatchSeqNbr = "";
            string BatchStatus = "";
            string OpenUtcDT = "";
            string OpenTxnId = "";
            string CloseUtcDT = "";
            string CloseTxnId = "";
            string BatchTxnCnt = "";
            // Shared by the header amount and the summary TotalAmount lines; each use overwrites
            // it before printing.
            decimal BatchTxnAmt = 0;
            string ResponseCode = "";
            string ResponseText = "";
            string BatchNumber = "";
            for (int index = 0; index < data.Length; index++)
            {
                doc = XDocument.Parse(data[index]);
                // The explicit int conversion requires each reply to carry an integer Result child
                // directly under the root; otherwise the loop throws.
                int result = (Int32)doc.Root.Element("Result");

                // A reply counts as the batch header when it has a MerchantName child, and each
                // header field is printed only when its element is present.
                if (doc.Root.Element("MerchantName") != null)
                {
                    if (doc.Root.Element("SiteId") != null)
                    {
                        SiteID = (string)doc.Root.Element("SiteId");
                        sText = EftProcessTools.TextWithSpaceBetween("Site ID:", SiteID, 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    if (doc.Root.Element("DeviceId") != null)
                    {
                        DeviceID = (string)doc.Root.Element("DeviceId");
                        sText = EftProcessTools.TextWithSpaceBetween("Device ID:", DeviceID, 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    if (doc.Root.Element("BatchId") != null)
                    {
                        BatchId = (string)doc.Root.Element("BatchId");
                        sText = EftProcessTools.TextWithSpaceBetween("Batch ID:", BatchId, 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    if (doc.Root.Element("BatchSeqNbr") != null)
                    {
                        BatchSeqNbr = (string)doc.Root.Element("BatchSeqNbr");
                        sText = EftProcessTools.TextWithSpaceBetween("Batch Sequence #:", BatchSeqNbr, 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    if (doc.Root.Element("BatchStatus") != null)
                    {
                        BatchStatus = (string)doc.Root.Element("BatchStatus");
                        sText = EftProcessTools.TextWithSpaceBetween("Batch Status:", BatchStatus, 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    // BatchStatus is declared outside the loop, so a later reply without a
                    // BatchStatus element reuses the previous status here.
                    if (BatchStatus == "OPEN")
                    {
                        if (doc.Root.Element("OpenUtcDT") != null)
                        {
                            OpenUtcDT = (string)doc.Root.Element("OpenUtcDT");
                            sText = EftProcessTools.TextWithSpaceBetween("Batch Open Time:", OpenUtcDT, 40);
                            AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        }
                        if (doc.Root.Element("OpenTxnId") != null)
                        {
                            OpenTxnId = (string)doc.Root.Element("OpenTxnId");
                            sText = EftProcessTools.TextWithSpaceBetween("Batch Open Txn:", OpenTxnId, 40);
                            AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        }
                    }
                    else if (BatchStatus == "CLOSED")
                    {
                        if (doc.Root.Element("CloseUtcDT") != null)
                        {
                            CloseUtcDT = (string)doc.Root.Element("CloseUtcDT");
                            sText = EftProcessTools.TextWithSpaceBetween("Batch Close Time:", CloseUtcDT, 40);
                            AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        }
                        if (doc.Root.Element("CloseTxnId") != null)
                        {
                            CloseTxnId = (string)doc.Root.Element("CloseTxnId");
                            sText = EftProcessTools.TextWithSpaceBetween("Batch Close Txn:", CloseTxnId, 40);
                            AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        }
                    }
                    if (doc.Root.Element("BatchTxnCnt") != null)
                    {
                        BatchTxnCnt = (string)doc.Root.Element("BatchTxnCnt");
                        sText = EftProcessTools.TextWithSpaceBetween("Batch Trans Count:", BatchTxnCnt, 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    if (doc.Root.Element("BatchTxnAmt") != null)
                    {
                        // Amounts arrive as whole cents: "123456" becomes 1234.56 and prints as
                        // $1234.56. InvariantCulture keeps the parse independent of the machine's
                        // locale.
                        BatchTxnAmt = Convert.ToDecimal((string)doc.Root.Element("BatchTxnAmt"), CultureInfo.InvariantCulture) / 100;
                        sText = EftProcessTools.TextWithSpaceBetween("Batch Trans Amount:", "$" + BatchTxnAmt.ToString("0.00"), 40);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                    }
                    if (doc.Root.Element("ResponseCode") != null)
                    {
                        ResponseCode = (string)doc.Root.Element("ResponseCode");
                    }
                    if (doc.Root.Element("ResponseText") != null)
                    {
                        ResponseText = (string)doc.Root.Element("ResponseText");
                    }
                }
                else if (doc.Root.Element("BatchNumber") != null)
                {
                    if (doc.Root.Element("BatchNumber") != null)
                    {
                        BatchNumber = (string)doc.Root.Element("BatchNumber");
                    }
                    // The label depends on the Request tag in SIPRequestMessage, the value Send
                    // returned for the EOD command, not on this reply.
                    if (XMLGetTagValueInRequest("Request") == "GetBatchReport")
                    {
                        sText = EftProcessTools.TextWithSpaceBetween("Batch Record #:", BatchNumber, 40);
                    }
                    else
                    {
                        sText = EftProcessTools.TextWithSpaceBetween("Accepted Batch #:", BatchNumber, 40);
                    }
                    AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                }
                // A blank line separates the first reply's lines from what follows.
                if (index == 0)
                {
                    BlankLine(ref sData, ref length);
                }
                // Descendants searches the whole tree, so records nested at any depth are printed;
                // a record whose CardType equals the excluded literal is skipped entirely.
                foreach (XElement node in doc.Root.Descendants("CardSummaryRecord"))
                {
                    string CardType1 = (string)node.Element("CardType");
                    if (CardType1 != "PAYPAL")
                    {
                        sText = EftProcessTools.TextWithSpaceAtTheEnd("[" + CardType1 + " Card Summary Record]", 40, true);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        // Each descendant element is printed as Name: value, CardType included;
                        // only TotalAmount is converted from cents to a $0.00 string.
                        foreach (XElement desNode in node.DescendantNodes().OfType<XElement>())
                        {

                            if (desNode.Name.ToString() == "TotalAmount")
                            {
                                string sTemp = desNode.Name.ToString();
                                BatchTxnAmt = Convert.ToDecimal(desNode.Value, CultureInfo.InvariantCulture) / 100;
                                sText = EftProcessTools.TextWithSpaceBetween(sTemp + ":", "$" + BatchTxnAmt.ToString("0.00"), 40);
                            }
                            else
                            {
                                sText = EftProcessTools.TextWithSpaceBetween(desNode.Name.ToString() + ":", desNode.Value, 40);
                            }
                            AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        }
                        BlankLine(ref sData, ref length);
                    }
                }
                // Same layout as the card records, except that the TransactionSummary element
                // naming the record appears only in the heading and is not repeated as a line.
                foreach (XElement node in doc.Root.Descendants("TransactionSummaryRecord"))
                {
                    string SummaryType1 = (string)node.Element("TransactionSummary");
                    if (SummaryType1 != "EBT")
                    {
                        sText = EftProcessTools.TextWithSpaceAtTheEnd("[" + SummaryType1 + " Transaction Summary Record]", 40, true);
                        AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                        foreach (XElement desNode in node.DescendantNodes().OfType<XElement>())
                        {
                            if (desNode.Name.ToString() != "TransactionSummary")
                            {
                                if (desNode.Name.ToString() == "TotalAmount")
                                {
                                    string sTemp = desNode.Name.ToString();
                                    BatchTxnAmt = Convert.ToDecimal(desNode.Value, CultureInfo.InvariantCulture) / 100;
                                    sText = EftProcessTools.TextWithSpaceBetween(sTemp + ":", "$" + BatchTxnAmt.ToString("0.00"), 40);
                                }
                                else
                                {
                                    sText = EftProcessTools.TextWithSpaceBetween(desNode.Name.ToString() + ":", desNode.Value, 40);
                                }
                                AddLineToTicket(ref sData, ref length, ref lineCount, ref sText);
                            }
                        }
                        BlankLine(ref sData, ref length);
                    }
                }
            }
            // A line counter of exactly 1 is treated as an empty report.
            if (length == 1)
            {
                sData = "";
            }
            // Substring drops the last character appended after the final line, then the lines are
            // wrapped as { "LineCount": n, "Lines": [...] }. The guard avoids Substring(0, -1) on
            // an empty string.
            if (sData != "")
            {
                sData = sData.Substring(0, sData.Length - 1);
                sData = "{ \"LineCount\": " + length.ToString() + ", \"Lines\": [" + sData + "] }";
            }
            receiptMerchant = sData;
        }
        /// <summary>
        /// Builds customer (sData) and merchant (pData) receipt JSON from mValues, appending each
        /// line to both so they differ only in the final copy label. Lines are built only when
        /// Result is "0". Any other Result sets returnValue false and leaves both receipts empty. A
        /// missing Result leaves returnValue true with empty receipts. Also derives the cent
        /// amounts, card brand and transaction id that SendTransactionIp copies into the response.
        /// </summary>
        private void ReceiptToPrint(IVelbeTecRequest request, int languageMerch, out string receiptCustomer, out string receiptMerchant, out string noTransaction, out int amount, out int amount2, out int tip, out int total, out int cardType, out bool returnValue, out string messageRetour)
        {
            string sText;
            string gText;
            string sData = "", pData = "";
            int length = 0;
            int cLength = 0;
            int line = 0;
            string PrinterText = "";
            int XcardType = 0;
            decimal Amount = 0;
            string XNoTransaction = "";
            bool XreturnValue = true;
            string message = "";
            decimal TipAmt = 0;
            decimal CashbackAmt = 0;
            decimal AuthAmt = 0;
            // Set when the card was swiped; controls the masked EXP line.
            bool bReceiptToPrint = false;
            // Set once a TOTAL line was printed; the pre-auth tip and total blanks depend on it.
            bool bTransactionComplete = false;
            string typeCryptogram = "";

            receiptCustomer = "";
            receiptMerchant = "";

            // ResultText becomes the returned message whether or not the transaction succeeded.
            if (mValues.ContainsKey(SPSI_Heartland.ResultText.ToString()))
            {
                message = mValues[SPSI_Heartland.ResultText.ToString()];
            }
            if (mValues.ContainsKey(SPSI_Heartland.CardAcquisition.ToString()))
            {
                if (mValues[SPSI_Heartland.CardAcquisition.ToString()] == "SWIPE")
                {
                    bReceiptToPrint = true;
                }
            }
            if (mValues.ContainsKey(SPSI_Heartland.Result.ToString()))
            {
                if (mValues[SPSI_Heartland.Result.ToString()] == "0")
                {
                    if (mValues.ContainsKey(SPSI_Heartland.TransactionTime.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = mValues[SPSI_Heartland.TransactionTime.ToString()];
                        // TransactionTime is read as twelve characters: for ABCDEFGHIJKL the date
                        // part is AB/CD/EF and the time part GH:IJ:KL. A shorter value makes
                        // Substring throw.
                        sText = sText.Substring(0, 2) + "/" + sText.Substring(2, 2) + "/" + sText.Substring(4, 2);
                        gText = mValues[SPSI_Heartland.TransactionTime.ToString()];
                        gText = gText.Substring(6, 2) + ":" + gText.Substring(8, 2) + ":" + gText.Substring(10, 2);
                        // Both parts are 8 characters, so the gap is 39 - 16 = 23 wide and the
                        // time ends at column 39.
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 39 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.Response.ToString()))
                    {
                        line = 3; //3 >> AlignLeft - Bold
                        sText = mValues[SPSI_Heartland.Response.ToString()];
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd(sText, 39, true);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        BlankLine(ref pData, ref cLength);

                        BlankLine(ref sData, ref length);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.CardType.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd(mValues[SPSI_Heartland.CardType.ToString()], 40);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);

                        // The brand is returned in the response and also decides below whether the
                        // cardholder name is printed.
                        XcardType = (int)GetCardType(mValues[SPSI_Heartland.CardType.ToString()]);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.MaskedPAN.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "ACCT: ";
                        gText = mValues[SPSI_Heartland.MaskedPAN.ToString()];
                        // Label on the left, value on the right in 40 columns. "ACCT: " (6
                        // characters) with a 16-character masked number leaves a gap of 40 - 22 =
                        // 18. The label lines that follow use the same pattern.
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        // The expiry itself is not printed; swiped cards get a fixed masked
                        // placeholder.
                        if (bReceiptToPrint)
                        {
                            line = 0; //0 >> AlignLeft - no bold
                            sText = "EXP: ";
                            gText = "****";
                            PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                            AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                            AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        }
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.EMV_TVR.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "TVR: ";
                        gText = mValues[SPSI_Heartland.EMV_TVR.ToString()];
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.EMV_TSI.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "TSI: ";
                        gText = mValues[SPSI_Heartland.EMV_TSI.ToString()];
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.EMV_Cryptogram.ToString()))
                    {
                        // The label is EMV_CryptogramType with a colon appended, or the fixed
                        // label when that tag is absent.
                        if (mValues.ContainsKey(SPSI_Heartland.EMV_CryptogramType.ToString()))
                        {
                            typeCryptogram = mValues[SPSI_Heartland.EMV_CryptogramType.ToString()] + ":";
                        }
                        else
                        {
                            typeCryptogram = "ARQC: ";
                        }
                        line = 0; //0 >> AlignLeft - no bold
                        sText = typeCryptogram;
                        gText = mValues[SPSI_Heartland.EMV_Cryptogram.ToString()];
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.CardAcquisition.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "ENTRY: ";
                        gText = mValues[SPSI_Heartland.CardAcquisition.ToString()];
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.ApprovalCode.ToString()))
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "APPROVAL: ";
                        gText = mValues[SPSI_Heartland.ApprovalCode.ToString()];
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    // Check number and employee id come from the request and are printed only when
                    // non-zero.
                    if (request.NoCheck != 0)
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "CHECK #: ";
                        gText = Convert.ToString(request.NoCheck);
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    if (request.NoEmployee != 0)
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        sText = "EMPLOYEE ID: ";
                        gText = Convert.ToString(request.NoEmployee);
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length)) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                    }
                    // Returned as response.NoTransaction; EFT_Void and EFT_CreditAuthComplete send
                    // request.NoTransaction as TransactionId.
                    if (mValues.ContainsKey(SPSI_Heartland.TransactionId.ToString()))
                    {
                        XNoTransaction = mValues[SPSI_Heartland.TransactionId.ToString()];
                    }
                    BlankLine(ref pData, ref cLength);
                    BlankLine(ref sData, ref length);
                    if (mValues.ContainsKey(SPSI_Heartland.TipAmount.ToString()))
                    {
                        TipAmt = Convert.ToDecimal(mValues[SPSI_Heartland.TipAmount.ToString()], CultureInfo.InvariantCulture) / 100;
                        if (TipAmt != 0)
                        {
                            if (mValues.ContainsKey(SPSI_Heartland.AuthorizedAmount.ToString()))
                            {
                                Amount = Convert.ToDecimal(mValues[SPSI_Heartland.AuthorizedAmount.ToString()], CultureInfo.InvariantCulture) / 100;
                            }
                            // SALE AMOUNT
                            line = 3; // AlignLeft-Bold
                            Amount = Amount - TipAmt; // TRANSACTION AMOUNT
                            sText = " AMOUNT: ";
                            gText = "$" + Amount.ToString("0.00");
                            PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length) - 8) + gText;
                            AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                            AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                            // TIP AMOUNT
                            sText = " TIP: ";
                            gText = "$" + TipAmt.ToString("0.00");
                            PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length) - 8) + gText;
                            AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                            AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        }
                    }
                    // Same split for cashback. If tip and cashback are both non-zero, Amount is
                    // recomputed here from AuthorizedAmount, so it reflects only the cashback
                    // deduction.
                    if (mValues.ContainsKey(SPSI_Heartland.CashbackAmount.ToString()))
                    {
                        CashbackAmt = Convert.ToDecimal(mValues[SPSI_Heartland.CashbackAmount.ToString()], CultureInfo.InvariantCulture) / 100;
                        if (CashbackAmt != 0)
                        {
                            if (mValues.ContainsKey(SPSI_Heartland.AuthorizedAmount.ToString()))
                            {
                                Amount = Convert.ToDecimal(mValues[SPSI_Heartland.AuthorizedAmount.ToString()], CultureInfo.InvariantCulture) / 100;
                            }
                            line = 3;
                            Amount = Amount - CashbackAmt; // TRANSACTION AMOUNT
                                                           // SALE AMOUNT
                            sText = " AMOUNT: ";
                            gText = "$" + Amount.ToString("0.00");
                            PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length) - 8) + gText;
                            AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                            AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                            // CASHBACK AMOUNT
                            sText = " CASHBACK: ";
                            gText = "$" + CashbackAmt.ToString("0.00");
                            PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length) - 8) + gText;
                            AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                            AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        }
                    }
                    if (mValues.ContainsKey(SPSI_Heartland.AuthorizedAmount.ToString()))
                    {
                        line = 3; //3 >> AlignLeft - Bold
                        // For a void the total comes from request.Amount, in cents, instead of the
                        // reply's AuthorizedAmount.
                        if (request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftVoid)
                        {
                            AuthAmt = Convert.ToDecimal(mValues[SPSI_Heartland.AuthorizedAmount.ToString()], CultureInfo.InvariantCulture) / 100; // TOTAL AMOUNT
                        }
                        else
                        {
                            AuthAmt = Convert.ToDecimal(request.Amount, CultureInfo.InvariantCulture) / 100; // TOTAL AMOUNT
                        }
                        sText = " TOTAL: ";
                        gText = "$" + AuthAmt.ToString("0.00");
                        PrinterText = sText + EftProcessTools.TextWithSpaceAtTheEnd("", 40 - (sText.Length + gText.Length) - 8) + gText;
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        bTransactionComplete = true;

                        BlankLine(ref pData, ref cLength);
                        BlankLine(ref sData, ref length);
                    }
                    // A pre-auth with a printed total gets hand-fill TIP and TOTAL blanks and a
                    // signature line instead of the agreement text below.
                    if (request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftPreAuth && bTransactionComplete)
                    {
                        line = 3; // AlignLeft-Bold
                        PrinterText = " TIP: " + new String(' ', 14) + new String('_', 12);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        BlankLine(ref pData, ref cLength);
                        BlankLine(ref sData, ref length);
                        line = 3; // AlignLeft-Bold
                        PrinterText = " TOTAL: " + new String(' ', 12) + new String('_', 12);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        BlankLine(ref pData, ref cLength);
                        BlankLine(ref sData, ref length);
                        BlankLine(ref pData, ref cLength);
                        BlankLine(ref sData, ref length);
                        PrinterText = "X_____________________________________ ";
                        line = 0; // AlignLeft - no bold
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd(PrinterText, 38, true);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        BlankLine(ref pData, ref cLength);
                        BlankLine(ref sData, ref length);
                    }
                    // Force entry and pre-auth skip the agreement text, signature and PIN lines.
                    if (request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftForceEntry && request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftPreAuth)
                    {
                        line = 0; //0 >> AlignLeft - no bold
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("I agree to pay above total amount", 40, true);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        line = 0; //0 >> AlignLeft - no bold
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("according to card issuer agreement.", 40, true);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                        // When the reply carries a SignatureLine tag, a signature line follows,
                        // and for brands other than Debit and Unknown the cardholder name too.
                        if (mValues.ContainsKey(SPSI_Heartland.SignatureLine.ToString()))
                        {
                            if (mValues[SPSI_Heartland.SignatureLine.ToString()] == "1" || request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftRefund || request.TransactionType != (int)LanvaliaEftTransactionType.LanvaliaEftVoid)
                            {
                                BlankLine(ref pData, ref cLength);
                                BlankLine(ref sData, ref length);
                                BlankLine(ref pData, ref cLength);
                                BlankLine(ref sData, ref length);
                                line = 0; //0 >> AlignLeft - no bold
                                PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("X_____________________________________ ", 40, true);
                                AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                                AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                                if (XcardType != (int)LanvaliaEftCardBrand.Debit && XcardType != (int)LanvaliaEftCardBrand.Unknown)
                                {
                                    if (mValues.ContainsKey(SPSI_Heartland.CardholderName.ToString()))
                                    {
                                        line = 0; //0 >> AlignLeft - no bold
                                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd(mValues[SPSI_Heartland.CardholderName.ToString()], 40, true);
                                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                                    }
                                }
                            }
                        }
                        else if (request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftRefund || request.TransactionType == (int)LanvaliaEftTransactionType.LanvaliaEftVoid)
                        {
                            BlankLine(ref pData, ref cLength);
                            BlankLine(ref sData, ref length);
                            BlankLine(ref pData, ref cLength);
                            BlankLine(ref sData, ref length);
                            line = 0; //0 >> AlignLeft - no bold
                            PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("X_____________________________________ ", 40, true);
                            AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                            AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                            if (XcardType != (int)LanvaliaEftCardBrand.Debit && XcardType != (int)LanvaliaEftCardBrand.Unknown)
                            {
                                if (mValues.ContainsKey(SPSI_Heartland.CardholderName.ToString()))
                                {
                                    line = 0; //0 >> AlignLeft - no bold
                                    PrinterText = EftProcessTools.TextWithSpaceAtTheEnd(mValues[SPSI_Heartland.CardholderName.ToString()], 40, true);
                                    AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                                    AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                                }
                            }
                        }
                        // PinVerified "1" adds a PIN VERIFIED line after a blank.
                        if (mValues.ContainsKey(SPSI_Heartland.PinVerified.ToString()))
                        {
                            if (mValues[SPSI_Heartland.PinVerified.ToString()] == "1")
                            {
                                BlankLine(ref pData, ref cLength);
                                BlankLine(ref sData, ref length);
                                line = 0; // 0 >> AlignLeft - no bold
                                PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("PIN VERIFIED", 40, true);
                                AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                                AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);
                            }
                        }
                    }
                    // ResponseText is printed upper-cased near the end of both receipts.
                    if (mValues.ContainsKey(SPSI_Heartland.ResponseText.ToString()))
                    {

                        BlankLine(ref pData, ref cLength);
                        BlankLine(ref sData, ref length);
                        line = 0; //0 >> AlignLeft - no bold
                        sText = mValues[SPSI_Heartland.ResponseText.ToString()];
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd(sText.ToUpper(), 40, true);
                        AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                        AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);

                    }
                    BlankLine(ref pData, ref cLength);
                    BlankLine(ref sData, ref length);

                    line = 0; //0 >> AlignLeft - no bold
                    // With languageMerch 0, the value SendTransactionIp passes, the merchant copy
                    // ends with MERCHANT COPY; the customer copy always ends with CUSTOMER COPY.
                    if (languageMerch == 0)
                    {
                        PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("MERCHANT COPY", 40, true);
                    }
                    AddLineToTicket(ref pData, ref cLength, ref line, ref PrinterText);
                    line = 0; //0 >> AlignLeft - no bold
                    PrinterText = EftProcessTools.TextWithSpaceAtTheEnd("CUSTOMER COPY", 40, true);
                    AddLineToTicket(ref sData, ref length, ref line, ref PrinterText);

                    // Both texts are finished like the batch report: last character removed, then
                    // wrapped with their own line counters.
                    pData = pData.Substring(0, pData.Length - 1);
                    pData = "{ \"LineCount\": " + cLength.ToString() + ", \"Lines\": [" + pData + "] }";

                    sData = sData.Substring(0, sData.Length - 1);
                    sData = "{ \"LineCount\": " + length.ToString() + ", \"Lines\": [" + sData + "] }";
                }
                else
                {
                    XreturnValue = false;
                }
            }
            // Without tip or cashback Amount is still 0, so the sale amount is taken to be the
            // full authorized total.
            if (Amount == 0 && AuthAmt != 0)
            {
                Amount = AuthAmt;
            }
            messageRetour = message;
            returnValue = XreturnValue;
            noTransaction = XNoTransaction;
            // Decimal dollars go back to integer cents; the cast truncates, which is exact for
            // values parsed from whole cents.
            amount = (int)(Amount * 100);
            amount2 = 0;
            tip = 0;
            // amount2 carries the tip when there is one, otherwise the cashback. tip ends at 0
            // only when TipAmt is 0 and CashbackAmt is non-zero; every other case sets the
            // apply-tip value.
            if (TipAmt != 0)
            {
                amount2 = (int)(TipAmt * 100);
                tip = (int)LanvaliaEftApplyTip.LanvaliaApplyTip;
            }
            else if (CashbackAmt != 0)
            {
                amount2 = (int)(CashbackAmt * 100);
            }
            if (CashbackAmt == 0)
            {
                tip = (int)LanvaliaEftApplyTip.LanvaliaApplyTip;
            }
            total = (int)(AuthAmt * 100);
            cardType = XcardType;
            receiptCustomer = sData;
            receiptMerchant = pData;
        }
        private bool SIPIsConnected()
        {
            return (iSC250.IsConnected());
        }
        /// <summary>
        /// Connects only when the connection does not report itself ready to send, and an already
        /// ready connection counts as connected. stopConnnection is passed through to Connect.
        /// </summary>
        private bool SIPConnect(bool stopConnnection = false)
        {
            bool resultBool = false;
            if (!iSC250.IsSendReady())
            {
                resultBool = iSC250.Connect(stopConnnection);
            }
            else
            {
                resultBool = true;
            }
            if (!resultBool)
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Stops timerReset before reconnecting and returns the result of SIPConnect.
        /// </summary>
        private bool SIPReconnect()
        {

            timerReset.Enabled = false;

            SIPDisconnect(false);

            bool resultBool = SIPConnect();

            SIPClearCommand();


            return (resultBool);

        }
        /// <summary>
        /// Reads replies until one counts as final and returns true unless the loop ended in the
        /// transaction-error state. It reads only when data is reported ready or the connection
        /// reports itself disconnected; an empty reply returns false at once. MultipleMessage=1
        /// replies never end the loop. A SendFile reply with positive Result ends it without
        /// touching the error flag; any other unmatched reply ends it and clears the flag.
        /// </summary>
        private bool SIPReceiveCommands()
        {
            bool resultBool;
            bool cmdWrongBool = false;
            bool transactionError = false;
            bool treatCancel = false;
            resultBool = false;
            while (!resultBool)
            {
                if (iSC250.IsRecvReady() || !SIPIsConnected())
                {
                    resultBool = SIPReceive();
                    if (!resultBool)
                    {
                        return (false);
                    }
                    // XMLGetTagValueInResponse parses SIPResponseMessage, the reply SIPReceive
                    // just stored.
                    if (!XMLIsResponseMultiMessage())
                    {
                        // A notification ends the loop when isStartCardActive or treatCancel is
                        // set; otherwise it ends the loop only while SIPTransactionStarted is
                        // false.
                        if (string.Equals(XMLGetTagValueInResponse("Response"), "notification", StringComparison.CurrentCultureIgnoreCase))
                        {
                            if (isStartCardActive || treatCancel)
                            {
                                resultBool = true;
                            }
                            else
                            {
                                resultBool = !SIPTransactionStarted;
                            }
                        }
                        else if (string.Equals(XMLGetTagValueInResponse("Response"), "reset", StringComparison.CurrentCultureIgnoreCase))
                        {

                            // With a transaction started and treatCancel set, the first reset
                            // marks the error and keeps reading, and a second reset ends the loop
                            // with the error still set, so the method returns false. Without
                            // treatCancel, or with no transaction started, a reset ends the loop
                            // successfully.
                            if (SIPTransactionStarted)
                            {
                                if (treatCancel)
                                {
                                    if (transactionError)
                                    {
                                        resultBool = true;
                                    }
                                    else
                                    {
                                        resultBool = false;
                                        transactionError = true;
                                    }
                                }
                                else
                                {
                                    resultBool = true;
                                    transactionError = false;
                                }
                            }
                            else
                            {
                                resultBool = true;
                                transactionError = false;
                            }
                        }
                        else if (string.Equals(XMLGetTagValueInResponse("Response"), "SendFile", StringComparison.CurrentCultureIgnoreCase) && int.Parse(XMLGetTagValueInResponse("Result")) > 0)
                        {
                            resultBool = true;
                        }
                        else
                        {
                            resultBool = true;
                            transactionError = false;
                        }
                    }
                    else
                        resultBool = false;
                    // The 10 ms pause runs after each read, before the next readiness check.
                    Thread.Sleep(10);
                }
            }
            if (!transactionError)
            {
                cmdWrongBool = true;
            }

            return (cmdWrongBool);
        }
        /// <summary>
        /// Stores each reply in SIPGlobalMessage at index SIPResponseCount, growing the array by
        /// one from the second reply on: the third reply (count 2) resizes it to 3 and lands in
        /// slot 2. An empty or null reply is stored too but returns false.
        /// </summary>
        private bool SIPReceive()
        {
            SIPResponseMessage = iSC250.Recv();
            if (SIPResponseCount > 0)
            {
                Array.Resize(ref SIPGlobalMessage, SIPResponseCount + 1);
            }
            SIPGlobalMessage[SIPResponseCount] = SIPResponseMessage;
            SIPResponseCount++;
            if (!String.IsNullOrEmpty(SIPResponseMessage))
            {
                return (true);
            }
            else
            {
                return (false);
            }
        }
        private bool SIPDisconnect(bool isOverride = false)
        {
            return (true);
        }
        private bool SIPClearCommand()
        {

            return (true);
        }
        /// <summary>
        /// Checks only for null or empty text; the content is not parsed here.
        /// </summary>
        public bool XMLIsValidResponse()
        {
            if (SIPResponseMessage == null || SIPResponseMessage == "")
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Reparses the latest reply on every call and reads only a direct child of the root. A
        /// missing tag and an empty reply both yield "", and malformed XML makes Parse throw.
        /// </summary>
        public string XMLGetTagValueInResponse(String Tag)
        {
            if (!XMLIsValidResponse())
            {
                return ("");
            }

            XMLDoc = XDocument.Parse(SIPResponseMessage);

            XElement node = XMLDoc.Root.Element(Tag);
            if (node != null)
            {
                return (node.Value);
            }
            return ("");

        }
        /// <summary>
        /// Exactly "1" marks a partial reply; any other value, or no tag, means a single or final
        /// reply.
        /// </summary>
        public bool XMLIsResponseMultiMessage()
        {

            if (XMLGetTagValueInResponse("MultipleMessage") == "1")
            {
                return (true);
            }
            return (false);
        }
        /// <summary>
        /// Reads a direct child of the root of SIPRequestMessage, which holds Send's return rather
        /// than the command text, and returns "" when the tag is absent.
        /// </summary>
        public string XMLGetTagValueInRequest(String Tag)
        {
            if (!XMLIsValidRequest())
            {
                return ("");
            }

            XMLDoc = XDocument.Parse(SIPRequestMessage);

            XElement node = XMLDoc.Root.Element(Tag);
            if (node != null)
            {
                return (node.Value);
            }
            return ("");
        }
        public bool XMLIsValidRequest()
        {
            if (SIPRequestMessage == null || SIPRequestMessage == "")
            {
                return (false);
            }
            return (true);
        }
        /// <summary>
        /// Maps the reply's CardType text to a brand. Matching is exact and case-sensitive, and any
        /// other text, including empty or null, gives Unknown.
        /// </summary>
        private LanvaliaEftCardBrand GetCardType(string customerCardType)
        {
            LanvaliaEftCardBrand receiptCardType;
            switch (customerCardType)
            {
                case "DEBIT":
                    receiptCardType = LanvaliaEftCardBrand.Debit;
                    break;
                case "VISA":
                    receiptCardType = LanvaliaEftCardBrand.Visa;
                    break;
                case "MASTERCARD":
                    receiptCardType = LanvaliaEftCardBrand.Mastercard;
                    break;
                case "AMEX":
                    receiptCardType = LanvaliaEftCardBrand.Amex;
                    break;
                case "DINERS":
                    receiptCardType = LanvaliaEftCardBrand.Diners;
                    break;
                case "DSCVR":
                    receiptCardType = LanvaliaEftCardBrand.Discover;
                    break;
                case "JCB":
                    receiptCardType = LanvaliaEftCardBrand.Jcb;
                    break;
                default:
                    receiptCardType = LanvaliaEftCardBrand.Unknown;
                    break;
            }
            return (receiptCardType);
        }

        /// <summary>
        /// 1 maps to Credit and 2 to Debit; 0 and any other value give All, which the terminal
        /// receives in the CardGroup element.
        /// </summary>
        private string GetCardGroup(int cardGroup, String logPath)
        {
            string CarGroup = "";

            try
            {
                switch (cardGroup)
                {
                    case 0:
                        CarGroup = "All";
                        break;

                    case 1:
                        CarGroup = "Credit";
                        break;

                    case 2:
                        CarGroup = "Debit";
                        break;

                    default:
                        CarGroup = "All";
                        break;
                }
            }
            catch (Exception ex)
            {
                EftProcessTools.LogToFile("***Erreur avec " + cardGroup.ToString() + ": " + ex.ToString(), logPath);
                CarGroup = "All";
            }

            return (CarGroup);
        }
        /// <summary>
        /// Builds the Sale request. NoCheck fills both RequestId and InvoiceNbr, and Amount fills
        /// both BaseAmount and TotalAmount, with tip, tax and EBT amounts fixed at 0. Request
        /// values are concatenated directly into the XML text.
        /// </summary>
        private string EFT_Purchase(IVelbeTecRequest request)
        {


            string cardGroup = GetCardGroup(request.CardGroup, request.LogPath);

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "Sale" + "</Request><RequestId>" + request.NoCheck.ToString() + "</RequestId>"
                 + "<CardGroup>" + cardGroup + "</CardGroup>" + "<ConfirmAmount>" + "0" + "</ConfirmAmount>" + "<InvoiceNbr>" + request.NoCheck.ToString() + "</InvoiceNbr>" + "<BaseAmount>" + request.Amount.ToString() + "</BaseAmount>"
                 + "<TipAmount>" + "0" + "</TipAmount>" + "<TaxAmount>" + "0" + "</TaxAmount>" + "<EBTAmount>" + "0" + "</EBTAmount>" + "<TotalAmount>" + request.Amount.ToString() + "</TotalAmount></SIP>";
            return sCommand;
        }
        /// <summary>
        /// LaneOpen, like LaneClose, carries only the fixed version and ECRId.
        /// </summary>
        private string EFT_LaneOpen(IVelbeTecRequest request)
        {

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "LaneOpen" + "</Request></SIP>";
            return sCommand;
        }
        private string EFT_LaneClose(IVelbeTecRequest request)
        {

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "LaneClose" + "</Request></SIP>";
            return sCommand;
        }
        /// <summary>
        /// End-of-day request with empty BatchReportType and SAFReport elements; its replies feed
        /// PrintBatchReport.
        /// </summary>
        private string EFT_CloseBatch(IVelbeTecRequest request)
        {
            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "EOD" + "</Request><BatchReportType/><SAFReport/></SIP>";
            return sCommand;
        }
        /// <summary>
        /// Reset always uses RequestId 1 and takes nothing from the request.
        /// </summary>
        private string EFT_Reset(IVelbeTecRequest request)
        {

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "Reset" + "</Request><RequestId>1</RequestId></SIP>";
            return sCommand;
        }
        /// <summary>
        /// Card verification always asks for the Credit group and ignores request.CardGroup.
        /// </summary>
        private string EFT_CardVerify(IVelbeTecRequest request)
        {

            string cardGroup = GetCardGroup(1, request.LogPath);
            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "CardVerify" + "</Request><CardGroup>" + cardGroup + "</CardGroup><RequestId>1</RequestId></SIP>";
            return sCommand;
        }
        /// <summary>
        /// Refund sends only TotalAmount from the request's Amount; RequestId and InvoiceNbr are
        /// both NoCheck.
        /// </summary>
        private string EFT_Refund(IVelbeTecRequest request)
        {

            string cardGroup = GetCardGroup(request.CardGroup, request.LogPath);

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "Refund" + "</Request><RequestId>" + request.NoCheck.ToString() + "</RequestId>"
                + "<TotalAmount>" + request.Amount.ToString() + "</TotalAmount>" + "<CardGroup>" + cardGroup + "</CardGroup>" + "<InvoiceNbr>" + request.NoCheck.ToString() + "</InvoiceNbr><ConfirmAmount>0</ConfirmAmount></SIP>";
            return sCommand;
        }
        /// <summary>
        /// Void identifies the original transaction by request.NoTransaction.
        /// </summary>
        private string EFT_Void(IVelbeTecRequest request)
        {

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "Void" + "</Request><RequestId>" + request.NoCheck.ToString() + "</RequestId>"
                + "<TransactionId>" + request.NoTransaction + "</TransactionId></SIP>";
            return sCommand;
        }
        /// <summary>
        /// VoiceAuth places request.NoTransaction in the ApprovalCode element.
        /// </summary>
        private string EFT_VoiceAuth(IVelbeTecRequest request)
        {

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "VoiceAuth" + "</Request><ApprovalCode>" + request.NoTransaction + "</ApprovalCode>"
                + "<TotalAmount>" + request.Amount.ToString() + "</TotalAmount></SIP>";
            return sCommand;
        }
        /// <summary>
        /// Pre-auth is fixed to the Credit group; its receipt later gets hand-fill tip and total
        /// lines.
        /// </summary>
        private string EFT_CreditAuth(IVelbeTecRequest request)
        {

            string cardGroup = "Credit";

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "CreditAuth" + "</Request><RequestId>" + request.NoCheck.ToString() + "</RequestId>"
            + "<ConfirmAmount>" + "0" + "</ConfirmAmount>" + "<InvoiceNbr>" + request.NoCheck.ToString() + "</InvoiceNbr>"
                + "<TotalAmount>" + request.Amount.ToString() + "</TotalAmount>" + "<CardGroup>" + cardGroup + "</CardGroup>" + "</SIP>";

            return sCommand;
        }
        /// <summary>
        /// Force entry completes a prior authorization by TransactionId, also fixed to Credit and
        /// with TipAmount 0.
        /// </summary>
        private string EFT_CreditAuthComplete(IVelbeTecRequest request)
        {

            string cardGroup = "Credit";

            string sCommand = "<SIP><Version>1.0</Version><ECRId>1</ECRId><Request>" + "CreditAuthComplete" + "</Request><TransactionId>" + request.NoTransaction + "</TransactionId>"
                + "<ConfirmAmount>" + "0" + "</ConfirmAmount>" + "<InvoiceNbr>" + request.NoCheck.ToString() + "</InvoiceNbr>"
                + "<TotalAmount>" + request.Amount.ToString() + "</TotalAmount>" + "<TipAmount>" + "0" + "</TipAmount>" + "<CardGroup>" + cardGroup + "</CardGroup>" + "</SIP>";
            return sCommand;
        }
    }
}
