// Stand-in for the Ingenico Concert library (com.ingenico.cli.comconcert.dll, the managed wrapper
// over the native ComConcert.dll, not served by NuGet) together with the serial Ingenico terminal
// it drives. It is a plain stand-in terminal: ConcertStart_ opens a session (no serial I/O) through
// ComConcert.dll (stubs/ComConcert, the native library's stand-in, which holds the link), and
// each ConcertTransaction_ is answered at once as an idle terminal would: a payment is approved
// for the amount and currency sent, "TICKET" returns the receipts of the last payment, and the
// administrative requests (EOD, XBAL, STATE, ...) return a Concert response record. Only the
// members MiriRen (EftGlobalUKProcess) calls are here.
using System;
using System.Globalization;
using System.Text;

namespace com.ingenico.cli.comconcert
{
    public enum ConcertErrMsg
    {
        ConcertErrMsgOK = 0,
        ConcertErrMsgTimeout,
        ConcertErrMsgSendFailed,
        ConcertErrMsgSendAborted,
        ConcertErrMsgReceiveFailed,
        ConcertErrMsgPortNotOpen,
        ConcertErrMsgCorruptedData,
        ConcertErrMsgWrongParameter,
        ConcertErrMsgCannotOpenPort,
        ConcertErrMsgCancelled
    }

    public enum ConcertTxnStatus
    {
        TransactionStatusNoTransaction = 0,
        TransactionCancelled,
        TransactionStatusApproved
    }

    /// <summary>
    /// A Concert request: POS number, amount in minor units, payment mode/type bytes, ISO currency
    /// number and the private data (a command word such as "TICKET" or "EOD" for non-payments).
    /// </summary>
    public struct SerialPortSend
    {
        public int pos;
        public int amount;
        public bool needResponse;
        public byte paymentMode;
        public byte paymentType;
        public int currencyCode;
        public string privateData;
        public bool immediateAnswer;
        public bool forceOnline;

        public SerialPortSend(int pos, int amount, bool needResponse, byte paymentMode, byte paymentType, int currencyCode, string privateData, bool immediateAnswer, bool forceOnline)
        {
            this.pos = pos;
            this.amount = amount;
            this.needResponse = needResponse;
            this.paymentMode = paymentMode;
            this.paymentType = paymentType;
            this.currencyCode = currencyCode;
            this.privateData = privateData ?? "";
            this.immediateAnswer = immediateAnswer;
            this.forceOnline = forceOnline;
        }
    }

    /// <summary>
    /// A Concert response. The numeric fields are digit strings; responseCode is the status
    /// (0 success, 7 failure, 9 function done). nonConcertData carries the raw response record or,
    /// for "TICKET"/"REPORT", the receipts as &lt;RECEIPT&gt;/&lt;LF&gt; markup.
    /// </summary>
    public struct SerialPortReceive
    {
        public string amount;
        public string currency;
        public string eposNumber;
        public string responseCode;
        public string privateData;
        public string nonConcertData;

        public ConcertTxnStatus getTransactionStatus()
        {
            switch (responseCode)
            {
                case "0":
                    return ConcertTxnStatus.TransactionStatusApproved;
                case "7":
                    return ConcertTxnStatus.TransactionCancelled;
                default:
                    return ConcertTxnStatus.TransactionStatusNoTransaction;
            }
        }
    }

    public static class COMConcertLibrary
    {
        private static readonly object sync = new object();
        private static int transactionNumber;
        private static int lastAmount;
        private static bool lastRefund;

        public static void ConcertLog_SetPath_(string path)
        {
        }

        public static void ConcertLog_(uint enabled)
        {
        }

        public static ConcertErrMsg ConcertStart_(uint port, uint baudRate, uint byteSize, uint parity, uint stopBits, uint flowControl)
        {
            lock (sync)
            {
                return ComConcert.SerialLink.Open(port, baudRate, byteSize, parity, stopBits, flowControl) ? ConcertErrMsg.ConcertErrMsgOK : ConcertErrMsg.ConcertErrMsgWrongParameter;
            }
        }

        public static ConcertErrMsg ConcertStop_()
        {
            lock (sync)
            {
                return ComConcert.SerialLink.Close() ? ConcertErrMsg.ConcertErrMsgOK : ConcertErrMsg.ConcertErrMsgPortNotOpen;
            }
        }

        public static ConcertErrMsg ConcertTransaction_(ref SerialPortSend send, ref SerialPortReceive receive, uint timeoutMs)
        {
            lock (sync)
            {
                if (!ComConcert.SerialLink.IsOpen)
                {
                    return ConcertErrMsg.ConcertErrMsgPortNotOpen;
                }

                string command = (send.privateData ?? "").Trim().ToUpperInvariant();
                string status = "0";
                string text = "";
                string data = null;

                switch (command)
                {
                    case "TICKET":
                    case "DUPLIC":
                        data = Receipts(send.currencyCode);
                        text = (command == "DUPLIC") ? "DUPLICATE PRINTED" : "";
                        break;
                    case "REPORT":
                        data = Report();
                        break;
                    case "EOD":
                    case "XBAL":
                    case "ZBAL":
                    case "BANKING":
                    case "CALLTMS":
                    case "LOGON":
                        status = "9";
                        text = command + " COMPLETED";
                        if (command == "EOD" || command == "ZBAL") transactionNumber = 0;
                        break;
                    case "RESET":
                        text = "TERMINAL RESET";
                        break;
                    case "STATE":
                    case "CANCEL":
                        break;
                    case "":
                        transactionNumber++;
                        lastAmount = send.amount;
                        lastRefund = (send.paymentType == 0x31);
                        break;
                    default:
                        // REVnnnn (reversal of transaction nnnn) and any other word: accepted.
                        break;
                }

                receive.eposNumber = send.pos.ToString("00");
                receive.responseCode = status;
                receive.amount = send.amount.ToString("00000000");
                receive.currency = send.currencyCode.ToString("000");
                receive.privateData = text;
                receive.nonConcertData = data ?? Record(send, status, text);
                return ConcertErrMsg.ConcertErrMsgOK;
            }
        }

        /// <summary>
        /// The Concert response record: POS number (2), status (1), amount (8), payment mode (1),
        /// 55 characters of repository data (offsets 12-66; offset 13 is the terminal's ready flag,
        /// always 1 here), currency (3), then the text.
        /// </summary>
        private static string Record(SerialPortSend send, string status, string text)
        {
            StringBuilder record = new StringBuilder();
            record.Append(send.pos.ToString("00"));
            record.Append(status);
            record.Append(send.amount.ToString("00000000"));
            record.Append((char)('0' + (send.paymentMode % 10)));
            record.Append('0');
            record.Append('1');
            record.Append(' ', 53);
            record.Append(send.currencyCode.ToString("000"));
            record.Append(text);
            return record.ToString();
        }

        private static string Receipts(int currencyCode)
        {
            string amount = (lastAmount / 100m).ToString("0.00", CultureInfo.InvariantCulture);
            string number = transactionNumber.ToString("000000");
            string title = lastRefund ? "REFUND" : "SALE";
            StringBuilder sb = new StringBuilder();
            foreach (string copy in new[] { "MERCHANT COPY", "CUSTOMER COPY" })
            {
                sb.Append("<RECEIPT  STYPE=\"").Append(copy.Substring(0, 1)).Append("\">\n");
                sb.Append("<LF ID=\"MERCHANT NAME\" B=\"1\">STAND-IN TERMINAL</LF>\n");
                sb.Append("<LF ID=\"TRANSACTION TYPE\" >").Append(title).Append("</LF>\n");
                sb.Append("<LF ID=\"ISSUER NAME\" >VISA</LF>\n");
                sb.Append("<LF ID=\"AMOUNT\" >AMOUNT ").Append(amount).Append("</LF>\n");
                sb.Append("<LF ID=\"TRANSACTION NUMBER\" >").Append(number).Append("</LF>\n");
                sb.Append("<LF ID=\"FINAL MESSAGE\" >APPROVED</LF>\n");
                sb.Append("<LF ID=\"COPY\" >").Append(copy).Append("</LF>\n");
                sb.Append("</RECEIPT>\n");
            }
            return sb.ToString();
        }

        private static string Report()
        {
            return "<RECEIPT  STYPE=\"R\">\n"
                + "<LF ID=\"MERCHANT NAME\" B=\"1\">STAND-IN TERMINAL</LF>\n"
                + "<LF ID=\"REPORT\" >TRANSACTIONS " + transactionNumber.ToString("0000") + "</LF>\n"
                + "</RECEIPT>\n";
        }
    }
}
