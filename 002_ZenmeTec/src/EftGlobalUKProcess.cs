/*
 * Drives a card terminal through the static COMConcertLibrary API and turns its replies into
 * IVelbeTecResponse fields. OpenPort starts a serial session and stores the connection settings in
 * pipeValues, and ClosePort stops it. SendTransaction reopens the port and sends a payment. For an
 * approved or no-transaction status it then fetches ticket data, parses the amounts and builds
 * merchant, customer and reversal receipts as JSON line lists. AdministrativeTask sends a command
 * word over the session already started, checks the fixed-width reply, and for some types fetches
 * a report or a duplicate ticket. Messages are English for Language 1 and French for 0.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using com.ingenico.cli.comconcert;
using System.Windows.Forms;
using Newtonsoft.Json;
using static com.ingenico.cli.comconcert.COMConcertLibrary;


namespace ZenmeTec
{
    /// <summary>
    /// Holds no fields. The only state shared between calls is the COMConcertLibrary session, which
    /// OpenPort starts and ClosePort stops. Callers also pass in request, response and pipeValues
    /// objects, and these methods modify them. LogToFile and TextWithSpaceAtTheEnd are static
    /// helpers reached through EftProcessTools.
    /// </summary>
    public class EftGlobalUKProcess : EftProcessTools
    {
        /// <summary>
        /// Restarts the terminal session with the serial settings in request and reports the
        /// outcome in response. Returns true only when ConcertStart_ answers ConcertErrMsgOK and
        /// request.Language is 0 or 1, because result is set only inside those two language
        /// branches. DontVerifyLog = true keeps the current library log settings; SendTransaction
        /// passes it to reopen the port before each payment without touching logging.
        /// </summary>
        public Boolean OpenPort(IVelbeTecRequest request, IVelbeTecResponse response,IVelbeTecRequest pipeValues, Boolean DontVerifyLog = false)
        {
            Boolean result = false;
            string message;
            string logDir = "";
            UInt32 needLogs = 0;
            ConcertErrMsg res;

            // Any session left open is stopped first, so ConcertStart_ below begins from a stopped
            // state. An exception here, for example when nothing was open, is only appended to the
            // file at request.LogPath and does not prevent the open.
            try
            { COMConcertLibrary.ConcertStop_(); } catch (Exception e) { EftProcessTools.LogToFile("***Erreur: " + e.ToString(), request.LogPath); } 

            // Logging is configured only when the caller asks for it. It is done before
            // ConcertStart_, so the new session starts with these settings.
            if (!DontVerifyLog)
            {
                // A non-empty request.LogPath turns the flag on, but the library is pointed at the
                // application's startup folder, not at LogPath itself. With an empty LogPath, the
                // path passed stays "" and 0 is passed to ConcertLog_.
                if (request.LogPath != "")
                {
                    logDir = Application.StartupPath;
                    needLogs = 1;
                }

                // The path is handed to the library before ConcertLog_ receives the on/off flag.
                COMConcertLibrary.ConcertLog_SetPath_(logDir);
                COMConcertLibrary.ConcertLog_(needLogs);

            }
             // Opens the serial port with the port number, speed, data bits, parity, stop bits and
             // flow control taken straight from request. The returned code alone decides success
             // below.
             res  = COMConcertLibrary.ConcertStart_(request.NoPort, request.BaudRate, request.ByteSize, request.Parity, request.StopBits, request.FlowControl);
            message = "";

            // Maps the start code to a message per language. Only OK, CannotOpenPort and
            // WrongParameter get specific text; every other code falls to the unknown-error text.
            // A Language other than 0 or 1 matches no case, leaving message empty and result false
            // even when the port opened.
            switch (request.Language)
            {
                case 1:
                    switch (res)
                    {
                        case ConcertErrMsg.ConcertErrMsgOK:
                            result = true;
                            message = "OPEN COM OK";
                            break;
                        case ConcertErrMsg.ConcertErrMsgCannotOpenPort:
                            message = "CANNOT OPEN PORT";
                            break;
                        case ConcertErrMsg.ConcertErrMsgWrongParameter:
                            message = "WRONG PARAMETER";
                            break;
                        default:
                            message = "UNKNOWN ERROR";
                            break;
                    }
                    break;
                case 0:
                    switch (res)
                    {
                        case ConcertErrMsg.ConcertErrMsgOK:
                            result = true;
                            message = "OUVERTURE COM OK";
                            break;
                        case ConcertErrMsg.ConcertErrMsgCannotOpenPort:
                            message = "NE PEUT PAS OUVRIR LE PORT";
                            break;
                        case ConcertErrMsg.ConcertErrMsgWrongParameter:
                            message = "MAUVAIS PARAMETRE";
                            break;
                        default:
                            message = "ERREUR INCONNUE";
                            break;
                    }
                    break;
            }
            // Convert.ToInt32 on a Boolean gives 1 for true and 0 for false, so response.Result is
            // 1 only after a successful open.
            response.Result = Convert.ToInt32(result);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
          
            // Connection and transaction settings are copied into pipeValues only after a
            // successful open, so a failed attempt leaves the values stored earlier in place.
            // Per-payment fields such as Amount and PrivateData are not part of this copy.
            if (result)
            {
                pipeValues.Acquirer = request.Acquirer;
                pipeValues.NoDevice = request.NoDevice;
                pipeValues.NoMerchant = request.NoMerchant;
                pipeValues.Timeout = request.Timeout;
                pipeValues.BaudRate = request.BaudRate;
                pipeValues.ByteSize = request.ByteSize;
                pipeValues.Parity = request.Parity;
                pipeValues.StopBits = request.StopBits;
                pipeValues.FlowControl = request.FlowControl;
                pipeValues.NoPort = request.NoPort;
                pipeValues.CommunicationType = request.CommunicationType;
                pipeValues.IpAddress = request.IpAddress;
                pipeValues.Language = request.Language;
                pipeValues.PrintOnPOS = request.PrintOnPOS;
            }
            return result;
        }

        /// <summary>
        /// Stops the terminal session and reports the outcome. Returns true only for
        /// ConcertErrMsgOK with Language 0 or 1. Any other code gives the unknown-error text, and
        /// an exception from ConcertStop_ is logged and reported as no open port, with result
        /// false.
        /// </summary>
        public Boolean ClosePort(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            Boolean result = false;
            string message = "";

            try
            {
                // Kept inside the try so that an exception from ConcertStop_ reaches the catch
                // below, which reports it as there being no port to close.
                ConcertErrMsg res = COMConcertLibrary.ConcertStop_();

                switch (request.Language)
                {
                    case 0:
                        if (res == ConcertErrMsg.ConcertErrMsgOK)
                        {
                            result = true;
                            message = "FERMETURE COM OK";
                        }
                        else
                        {
                            message = "ERREUR INCONNUE";
                        }
                        break;
                    case 1:
                        if (res == ConcertErrMsg.ConcertErrMsgOK)
                        {
                            result = true;
                            message = "CLOSE COM OK";
                        }
                        else
                        {
                            message = "UNKNOWN ERROR";
                        }
                        break;
                }
            }
            catch
            (Exception e)
            {
                // The exception text is appended to the file at request.LogPath, and result stays
                // false.
                EftProcessTools.LogToFile("***Erreur: " + e.ToString(), request.LogPath);

                switch (request.Language)
                {
                    case 1:
                        message = "NO OPEN PORT";
                        break;
                    case 0:
                        message = "AUCUN PORT OUVERT";
                        break;
                }
            }

            // Unlike OpenPort and SendTransaction, this method does not write NoPort to response.
            response.Result = Convert.ToInt32(result);
            response.Message = message;
            response.Acquirer = request.Acquirer;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return result;
        }

        /// <summary>
        /// Runs one payment. It reopens the port, sends the amount and payment settings, and maps
        /// the library code and the terminal's transaction status to result and message. For an
        /// approved or no-transaction status it fetches the ticket data and fills the amounts, card
        /// brand, transaction number and JSON receipts. It writes request.PaymentType and, on the
        /// ticket path, request.PrivateData, so the caller's request object comes back altered.
        /// </summary>
        public Boolean SendTransaction(IVelbeTecRequest request, IVelbeTecResponse response, IVelbeTecRequest pipeValues)
        {
            Boolean result = false;
            Boolean portOpened;
            string message;
            uint responseTimeout = 0;

            // A Timeout of 0 means none was given, and 180 * 1000 = 180000 ms is used instead. The
            // same value bounds both the payment exchange and the ticket exchange.
            responseTimeout = request.Timeout;
            if (responseTimeout == 0)
            {
                responseTimeout = 180 * 1000; //timeout in msec
            }

            // Reopening with DontVerifyLog = true stops and restarts the session with request's
            // serial settings but keeps the existing log configuration. On success OpenPort also
            // refreshes pipeValues and writes its own Result and Message, which this method
            // overwrites at the end.
            portOpened = OpenPort(request, response, pipeValues, true);
            message = "";

            // TransactionType 2 (marked VOID) gets PaymentType 0x31, and every other type is sent
            // with 0x30. The value is stored on request so both exchanges below send it.
            if (request.TransactionType ==2)////VOID
            {
                request.PaymentType = 0x31;
            }
            else
            {
                request.PaymentType = 0x30;
            }

            // When the port did not open, no payment is attempted and only the cannot-open message
            // in the else branch is reported.
            if (portOpened)
            {
                // The payment frame is built from request fields. The leading 1 is the same value
                // that AdministrativeTask compares recv.eposNumber against.
                SerialPortSend send = new SerialPortSend(1, request.Amount, request.NeedResponse, request.PaymentMode, request.PaymentType, request.CurrencyCode, request.PrivateData, request.ImmediateAnswer, request.ForceOnline);
                SerialPortReceive recv = new SerialPortReceive();
                // Blocks until the terminal answers or responseTimeout ms pass. recv is filled by
                // reference and read below for the transaction status.
                ConcertErrMsg res = COMConcertLibrary.ConcertTransaction_(ref send, ref recv, responseTimeout);
                message = "";
                ConcertTxnStatus paymentStatus;

                // The first pass lets the library code set result and message, and only
                // ConcertErrMsgOK sets result true. The English table lists
                // ConcertErrMsgCancelled, while in the French table that code goes to the default
                // text. Any other Language leaves message empty and result false.
                switch (request.Language)
                {
                    case 1:
                        switch (res)
                        {
                            case ConcertErrMsg.ConcertErrMsgOK:
                                result = true;
                                message = "TRANSACTION COMPLETE";
                                break;
                            case ConcertErrMsg.ConcertErrMsgPortNotOpen:
                                message = "PORT NOT OPEN";
                                break;
                            case ConcertErrMsg.ConcertErrMsgCorruptedData:
                                message = "CORRUPTED DATA";
                                break;
                            case ConcertErrMsg.ConcertErrMsgSendFailed:
                                message = "SEND FAILED";
                                break;
                            case ConcertErrMsg.ConcertErrMsgSendAborted:
                                message = "SEND ABORTED";
                                break;
                            case ConcertErrMsg.ConcertErrMsgReceiveFailed:
                                message = "RECEIVE FAILED";
                                break;
                            case ConcertErrMsg.ConcertErrMsgTimeout:
                                message = "TIMEOUT ERROR";
                                break;
                            case ConcertErrMsg.ConcertErrMsgCancelled:
                                message = "CANCELLED BY USER";
                                break;
                            default:
                                message = "UNKNOWN ERROR";
                                break;
                        }
                        break;

                    case 0:
                        switch (res)
                        {
                            case ConcertErrMsg.ConcertErrMsgOK:
                                result = true;
                                message = "TRANSACTION COMPLETEE";
                                break;
                            case ConcertErrMsg.ConcertErrMsgPortNotOpen:
                                message = "PORT NON OUVERT";
                                break;
                            case ConcertErrMsg.ConcertErrMsgCorruptedData:
                                message = "DONNEES CORROMPUES";
                                break;
                            case ConcertErrMsg.ConcertErrMsgSendFailed:
                                message = "ENVOI ECHOUE";
                                break;
                            case ConcertErrMsg.ConcertErrMsgSendAborted:
                                message = "ENVOI ANNULE";
                                break;
                            case ConcertErrMsg.ConcertErrMsgReceiveFailed:
                                message = "RECEPTION ECHOUEE";
                                break;
                            case ConcertErrMsg.ConcertErrMsgTimeout:
                                message = "DELAI DE TEMPS DEPASSE";
                                break;
                            default:
                                message = "ERREUR INCONNUE";
                                break;
                        }
                        break;
                }

                // The second pass lets the terminal's own status override the first. Cancelled or
                // no-transaction forces result false with a status message, even when the library
                // code was OK. Any other status keeps the first pass's result and message.
                paymentStatus = recv.getTransactionStatus();

                switch (request.Language)
                {
                    case 0:
                        if (paymentStatus.Equals(ConcertTxnStatus.TransactionCancelled))
                        {
                            result = false;
                            message = "ANNULE PAR L'USAGER";
                        }
                        else if (paymentStatus.Equals(ConcertTxnStatus.TransactionStatusNoTransaction))
                        {
                            result = false;
                            message = "TRANSACTION NON REUSSIE";
                        }
                        break;
                    case 1:
                        if (paymentStatus.Equals(ConcertTxnStatus.TransactionCancelled))
                        {
                            result = false;
                            message = "CANCELLED BY USER";
                        }
                        else if (paymentStatus.Equals(ConcertTxnStatus.TransactionStatusNoTransaction))
                        {
                            result = false;
                            message = "TRANSACTION NOT SUCCESSFUL";
                        }
                        break;
                }

                // Ticket data is requested for approved payments and also for the no-transaction
                // status, so an unsuccessful attempt still yields receipts and the terminal's
                // message. Any other status, such as cancelled, skips all parsing below and leaves
                // the amount and receipt fields of response unset.
                if (paymentStatus.Equals(ConcertTxnStatus.TransactionStatusApproved) || paymentStatus.Equals(ConcertTxnStatus.TransactionStatusNoTransaction))
                {
                    // The ticket request reuses every payment field and changes only PrivateData
                    // to TICKET, which overwrites the caller's request.PrivateData.
                    request.PrivateData = "TICKET";

                    send = new SerialPortSend(1, request.Amount, request.NeedResponse, request.PaymentMode, request.PaymentType, request.CurrencyCode, request.PrivateData, request.ImmediateAnswer, request.ForceOnline);
                    recv = new SerialPortReceive();
                    res = COMConcertLibrary.ConcertTransaction_(ref send, ref recv, responseTimeout);

                    // The ticket reply's non-Concert data is searched as tagged text made of <LF
                    // ...>text</LF> rows and <RECEIPT ...> blocks. Every field below is cut from
                    // it by plain string search.
                    string RawPaymentData = recv.nonConcertData;
                    string Receiptoutput = "";
                    string Receiptoutput2 = "";
                    int amount = 0;
                    int tipPos = 0;
                    int tipEft = 0;
                    int cashback = 0;
                    int tran_amt = 0;
                    int total = 0;
                    string cardbrand = "";
                    string pinPosition = "";
                    bool signatureBox = false;
                    int GetPosition = 0;
                    int GetPosition2 = 0;
                    int GetPosition3 = 0;
                    int i = 0;

                    string NoTransaction = "";
                    string pinPosition2 = "";


                    //get amount 
                    GetPosition = RawPaymentData.IndexOf(">AMOUNT") + 1;
                    // IndexOf returns -1 when the tag is missing, so adding 1 turns "not found"
                    // into 0. Otherwise GetPosition points just past the '>' at the start of
                    // AMOUNT. A missing AMOUNT row leaves amount at 0.
                    if (GetPosition != 0)
                    {
                        // Takes a fixed 24-character window starting at the tag name, which must
                        // fit inside RawPaymentData, and keeps only its digits. Scanning from
                        // index 23 down to 0 and prepending each digit keeps them in their
                        // original order. For example, if the window holds AMOUNT, some spaces and
                        // 12.50, the digits give "1250" and amount becomes 1250. Any digit
                        // anywhere in the window joins the number, and at least one digit must be
                        // present for Convert.ToInt32 to succeed.
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        amount = Convert.ToInt32(pinPosition2);
                    }

                    //get Cashback
                    GetPosition = RawPaymentData.IndexOf(">CASHBACK") + 1;
                    // Uses the same digit extraction as AMOUNT, this time for the CASHBACK row. A
                    // missing row leaves cashback at 0.
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        cashback = Convert.ToInt32(pinPosition2);
                    }

                    //get gratuity
                    GetPosition = RawPaymentData.IndexOf(">GRATUITY") + 1;
                    // Uses the same extraction for the GRATUITY row, stored as tipPos. It is 0
                    // when the row is absent.
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        tipPos = Convert.ToInt32(pinPosition2);
                    }

                    // tran_amt is the sum of gratuity and cashback, and tipEft is 1 only when
                    // gratuity is strictly larger. Gratuity 200 with cashback 0 gives tran_amt 200
                    // and tipEft 1. Gratuity 0 with cashback 500 gives tran_amt 500 and tipEft 0.
                    // Equal amounts also give tipEft 0.
                    tran_amt = tipPos + cashback;
                    if (tipPos > cashback)
                    {
                        tipEft = 1;
                    }


                    // get transaction total amount
                    GetPosition = RawPaymentData.IndexOf(">TOTAL") + 1;
                    // A TOTAL row is read the same way. Without one, total falls back to the
                    // AMOUNT value; for example, AMOUNT 1250 with no TOTAL row gives total 1250.
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        total = Convert.ToInt32(pinPosition2);
                    }
                    else if (GetPosition == 0)
                    {
                        total = amount;
                    }


                    // The issuer name starts 14 characters after the start of the ISSUER NAME
                    // label: its 11 characters plus 3 more. Up to 24 characters are taken and cut
                    // at the first '<', so the name must end with a tag inside that window. For
                    // example, VISA DEBIT followed by '<' gives "VISA DEBIT", which
                    // GetCardBrandFromName maps to 3.
                    GetPosition = RawPaymentData.IndexOf("ISSUER NAME");
                    if (GetPosition != -1)
                    {
                        GetPosition = GetPosition + 14;
                        cardbrand = RawPaymentData.Substring(GetPosition, 24);
                        GetPosition = cardbrand.IndexOf("<");
                        cardbrand = cardbrand.Substring(0, GetPosition);
                    }

                    // Only for a no-transaction status does the terminal's own message text
                    // replace the not-successful message chosen earlier.
                    if (paymentStatus == ConcertTxnStatus.TransactionStatusNoTransaction)
                    {
                        GetPosition = RawPaymentData.IndexOf("\"MESSAGE\"");
                        if (GetPosition != -1)
                        {
                            // The text starts 11 characters after the opening quote of "MESSAGE",
                            // which is the 9-character label plus 2. It runs to the next <LF and
                            // is then cut at its first '<', keeping only the text before the
                            // closing tag. Both a later <LF and a '<' inside the slice are
                            // required for these substrings to be valid.
                            GetPosition = GetPosition + 11;
                            GetPosition2 = RawPaymentData.IndexOf("<LF", GetPosition);
                            message = RawPaymentData.Substring(GetPosition, GetPosition2 - GetPosition);
                            GetPosition = message.IndexOf("<");
                            message = message.Substring(0, GetPosition);
                        }
                    }

                    // The transaction number starts 21 characters after the TRANSACTION NUMBER
                    // label start, which is 18 label characters plus 3. It is cut at the first '<'
                    // within 24 characters and then reduced to its last four characters. For
                    // example, 000123456 followed by '<' gives "3456". The text before the '<'
                    // needs at least four characters.
                    GetPosition = RawPaymentData.IndexOf("TRANSACTION NUMBER");
                    if (GetPosition != -1)
                    {
                        GetPosition = GetPosition + 21;
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        GetPosition = pinPosition.IndexOf("<");

                        pinPosition = pinPosition.Substring(0, GetPosition);
                        pinPosition = pinPosition.Substring(pinPosition.Length - 4);
                        NoTransaction = pinPosition;
                    }
                    // A SIGNATURE BOX anywhere in the data sets VerifySignature to 1 below. It
                    // also causes a reversal receipt to be emitted alongside the customer receipt.
                    GetPosition = RawPaymentData.IndexOf("SIGNATURE BOX");
                    signatureBox = !(GetPosition == -1);

                    // The first <RECEIPT  STYPE block, with its two spaces, becomes the merchant
                    // receipt. Its length runs to the first </RECEIPT> plus 11, which is the 10
                    // characters of the closing tag and one more. Without this block Receiptoutput
                    // stays empty and no merchant receipt is built.
                    GetPosition = RawPaymentData.IndexOf("<RECEIPT  STYPE");
                    if (GetPosition != -1)
                    {
                        GetPosition2 = RawPaymentData.IndexOf("</RECEIPT>") - GetPosition + 11;
                        Receiptoutput = RawPaymentData.Substring(GetPosition, GetPosition2);
                    }
                    // Everything after the first </RECEIPT>, again skipping 11 characters, becomes
                    // the customer receipt text parsed by the first loop below.
                    GetPosition = RawPaymentData.IndexOf("</RECEIPT>");
                    if (GetPosition != -1)
                    {
                        GetPosition = GetPosition + 11;
                        GetPosition2 = RawPaymentData.Length - GetPosition;
                        Receiptoutput2 = RawPaymentData.Substring(GetPosition, GetPosition2);
                    }

                    // The amounts are the digit-only integers parsed above. Tip carries the tipEft
                    // flag rather than the gratuity value, and Amount2 carries the gratuity plus
                    // cashback sum. In this method VerifySignature is only ever set to 1, not
                    // reset.
                    response.Amount = amount;
                    response.Tip = tipEft;
                    response.Amount2 = tran_amt;
                    response.Total = total;
                    response.NoTransaction = NoTransaction;
                    if (signatureBox) //Only for print
                    {
                        response.VerifySignature = 1;
                    }
                    // The brand code comes from the issuer name. It is then forced to 3 when there
                    // is a non-zero extra amount that is not mainly gratuity (tipEft 0), for
                    // example cashback 500 with gratuity 0. That replaces whatever brand the
                    // issuer name gave.
                    response.CardBrand = GetCardBrandFromName(cardbrand);

                    if (tran_amt != 0 && tipEft == 0)
                    {
                        response.CardBrand = 3;
                    }

                    // State for building the receipt JSON. jsonReceipt collects the customer
                    // entries and jReceipt the reversal entries. Each entry is a { "Font": n,
                    // "Text": "..." } fragment followed by a comma. TheText buffers DCC issuer
                    // message text across rows, and SpacePos, RPresize and RTsize track its word
                    // wrapping. The same variables are reused for the merchant receipt.
                    int NbLig = 0;
                    string jsonReceipt = "";
                    string jReceipt = "";
                    int reversalLines = 0;
                    int linePosition = 1;
                    bool isBold = false; 
                    bool isHeigh = false; 
                    string TheText = "";
                    string GetLine = "";
                    int RHsize = 0;
                    int RPresize = 0;
                    int RTsize = 0;
                    int SpacePos = 0;
                    int SingleFont = 0; //0:No font 1:Heigh  2:Bold 3:Heigh&Bold
                    string total_Pline = "";
                    string total_Sline = "";
                    bool isVoided = false;
                    bool isAddedCheckLine = false;
                    bool isInvoiceAdded = false;

                    //customer receipt
                    if (Receiptoutput2 != "")
                    {
                        // isVoided decides which row gets the VOID or DECLINE marker. It is the
                        // TOTAL row when the receipt has one, otherwise the AMOUNT row.
                        isVoided = Receiptoutput2.Contains(">TOTAL");
                        // Walks the receipt one <LF ...>text</LF> row at a time. GetPosition is
                        // the '<' of <LF, GetPosition2 the first character after its '>', and
                        // GetPosition3 the start of </LF>, which must exist. Setting linePosition
                        // to GetPosition3 makes the next search begin at the closing tag, which
                        // does not itself match <LF, so each row is read once. When no <LF
                        // remains, linePosition jumps to the end and the loop stops.
                        while (linePosition < Receiptoutput2.Length)
                        {
                            GetPosition = Receiptoutput2.IndexOf("<LF", linePosition);
                            if (GetPosition != -1)
                            {
                                GetPosition2 = Receiptoutput2.IndexOf(">", GetPosition) + 1;
                                GetPosition3 = Receiptoutput2.IndexOf("</LF>", GetPosition);
                                total_Pline = Receiptoutput2.Substring(GetPosition, GetPosition3 - GetPosition);
                                GetLine = Receiptoutput2.Substring(GetPosition2, GetPosition3 - GetPosition2);
                                // The font code comes from the row's attributes: B= alone gives 2,
                                // H= alone 1, both 3, and neither 0. The tests search the whole
                                // tag plus text, so B= or H= inside the text also counts.
                                isBold = !((total_Pline.IndexOf("B=") == -1));
                                isHeigh = !((total_Pline.IndexOf("H=") == -1));
                                if ((!isBold && !isHeigh))
                                {
                                    SingleFont = 0;
                                }
                                else if (isBold && !isHeigh)
                                {
                                    SingleFont = 2;
                                }
                                else if ((!isBold & isHeigh))
                                {
                                    SingleFont = 1;
                                }
                                else if ((isBold & isHeigh))
                                {
                                    SingleFont = 3;
                                }

                                // isHeigh is reused with a different meaning: whether the row is
                                // one of the named label rows. Those rows are trimmed and the flag
                                // is passed to TextWithSpaceAtTheEnd as its third argument. The
                                // font result is already held in SingleFont.
                                isHeigh = total_Pline.Contains("MERCHANT NAME") || total_Pline.Contains("CVM RESULT") || total_Pline.Contains("COURTESY MESSAGE") || total_Pline.Contains("FINAL MESSAGE");
                                if (isHeigh)
                                {
                                    GetLine = GetLine.Trim();
                                }

                                // On money rows, the first space is replaced by whatever
                                // TextWithSpaceAtTheEnd returns for an empty string at width 7.
                                // This assignment also changes SpacePos, which the pending DCC
                                // flush below starts from.
                                if (total_Pline.Contains(">AMOUNT") || total_Pline.Contains(">GRATUITY") || total_Pline.Contains(">CASHBACK") || total_Pline.Contains(">TOTAL"))
                                {
                                    SpacePos = GetLine.IndexOf(" ", 0);
                                    if (SpacePos != -1)
                                    {
                                        GetLine = GetLine.Substring(0, SpacePos) + EftProcessTools.TextWithSpaceAtTheEnd("", 7) + GetLine.Substring(SpacePos + 1);
                                    }
                                }

                                // Rows in font 3 are padded to 30 columns, and all other fonts to
                                // 40.
                                if ((SingleFont != 3))
                                {
                                    GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, isHeigh);

                                }
                                else
                                {
                                    GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 30, isHeigh);
                                }

                                // Rows tagged DCC ISSUER MESSAGE are not written directly. Their
                                // text is gathered in TheText and re-wrapped. Any other row first
                                // flushes text still pending from such rows.
                                RHsize = total_Pline.IndexOf("DCC ISSUER MESSAGE");
                                if (RHsize == -1)
                                {
                                    // Pending DCC text remains when the DCC rows ended without an
                                    // empty row. It is wrapped into lines of at most 40 characters
                                    // before this row is written, and each wrapped line goes to
                                    // both the customer and reversal buffers.
                                    if (TheText != "")
                                    {
                                        // write the pending DCC text before this line
                                        while (SpacePos < TheText.Length)
                                        {
                                            // RPresize is where the current output line begins,
                                            // and RTsize is the last space found within 40
                                            // characters of it. When the next space is more than
                                            // 40 away, the text from RPresize to RTsize is written
                                            // and wrapping resumes from RTsize. When no space
                                            // remains, the rest is written. For example, with
                                            // SpacePos 0 and TheText "AB CD ", spaces at 2 and 5
                                            // fit, the next search returns -1, SpacePos becomes 6
                                            // and "AB CD " is written, and the loop ends.
                                            SpacePos = TheText.IndexOf(" ", SpacePos + 1);
                                            if ((SpacePos == -1))
                                            {
                                                SpacePos = TheText.Length;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                            if (((SpacePos - RPresize) <= 40))
                                            {
                                                RTsize = SpacePos;
                                            }
                                            else if (((SpacePos - RPresize) > 40))
                                            {
                                                SpacePos = RTsize;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                        }

                                        // A blank separator follows the flushed block. BlankLine
                                        // receives each buffer and a counter by ref; the reversal
                                        // buffer is paired with reversalLines rather than NbLig.
                                        BlankLine(ref jsonReceipt, ref NbLig, SingleFont);
                                        BlankLine(ref jReceipt, ref reversalLines, SingleFont);

                                        // Clearing the buffer and the wrap indexes lets a later
                                        // DCC block start fresh.
                                        TheText = "";
                                        SpacePos = 0;
                                        RPresize = 0;
                                        RTsize = 0;
                                        // The flush used GetLine as scratch space, so the current
                                        // row's text is cut again from the receipt. This copy is
                                        // the raw inner text, without the trimming and padding
                                        // applied above.
                                        GetLine = Receiptoutput2.Substring(GetPosition2, GetPosition3 - GetPosition2);
                                    }

                                    // For the reversal copy, the CVM RESULT row's text is replaced
                                    // by VOID - SIGNATURE INVALID, and every other row keeps its
                                    // text. The reversal text is padded to 40 for font 0 and to 30
                                    // for any other font.
                                    RHsize = total_Pline.IndexOf("CVM RESULT");
                                    if ((RHsize != -1))
                                    {
                                        total_Sline = "VOID - SIGNATURE INVALID";
                                    }
                                    else
                                    {
                                        total_Sline = GetLine;
                                    }

                                    if ((SingleFont == 0))
                                    {
                                        total_Sline = EftProcessTools.TextWithSpaceAtTheEnd(total_Sline, 40, true);
                                    }
                                    else
                                    {
                                        total_Sline = EftProcessTools.TextWithSpaceAtTheEnd(total_Sline, 30, true);
                                    }

                                    // Both buffers receive one entry per row in the same order.
                                    // The customer entry uses GetLine as is, and the reversal
                                    // entry uses the re-padded total_Sline.
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                    jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    NbLig++;

                                    // VOID & DECLINE
                                    if (isVoided)
                                    {
                                        // A VOID or DECLINE marker is added right after the TOTAL
                                        // row, and only when the receipt text contains
                                        // >VOIDBOX</LO> or >DECLINE</LO>. Both markers appear if
                                        // both tags exist. Each marker sets SingleFont to 2, and
                                        // the next row recomputes the font from its own tag.
                                        if (total_Pline.Contains(">TOTAL") && Receiptoutput2.Contains(">VOIDBOX</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "VOID";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }

                                        if (total_Pline.Contains(">TOTAL") && Receiptoutput2.Contains(">DECLINE</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "DECLINE";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                    }
                                    else
                                    {
                                        // When the receipt has no TOTAL row, the markers attach to
                                        // the AMOUNT row instead.
                                        if (total_Pline.Contains(">AMOUNT") && Receiptoutput2.Contains(">VOIDBOX</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "VOID";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }

                                        if (total_Pline.Contains(">AMOUNT") && Receiptoutput2.Contains(">DECLINE</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "DECLINE";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                    }
                                }
                                else if ((RHsize != -1))
                                {
                                    // The first DCC row of the receipt adds one blank separator.
                                    // isAddedCheckLine records this so later DCC rows do not add
                                    // another.
                                    if (isAddedCheckLine !=true)
                                    {
                                        BlankLine(ref jsonReceipt, ref NbLig, SingleFont);
                                        BlankLine(ref jReceipt, ref reversalLines, SingleFont);
                                        isAddedCheckLine = true;
                                    }

                                    GetLine = GetLine.Trim();
                                    if ((GetLine != ""))
                                    {
                                        // Each non-empty trimmed DCC row is appended with a
                                        // trailing space, building one paragraph. An empty row
                                        // ends the paragraph and wraps it to 40 columns with the
                                        // same loop as the pending flush above.
                                        TheText = TheText + GetLine + " ";
                                    }
                                    else if ((GetLine == ""))
                                    {
                                        while (SpacePos < TheText.Length)
                                        {
                                            SpacePos = TheText.IndexOf(" ", SpacePos + 1);
                                            if ((SpacePos == -1))
                                            {
                                                SpacePos = TheText.Length;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                            if (((SpacePos - RPresize) <= 40))
                                            {
                                                RTsize = SpacePos;

                                            }
                                            else if (((SpacePos - RPresize) > 40))
                                            {
                                                SpacePos = RTsize;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                        }

                                        BlankLine(ref jsonReceipt, ref NbLig, SingleFont);
                                        BlankLine(ref jReceipt, ref reversalLines, SingleFont);

                                        TheText = "";
                                        SpacePos = 0;
                                        RPresize = 0;
                                        RTsize = 0;

                                    }

                                }

                                //Checkline
                                RHsize = total_Pline.IndexOf("FINAL MESSAGE");
                                // On the FINAL MESSAGE row, when the request has a non-zero
                                // NoCheck, an INVOICE# line and an empty padded line are added
                                // after the row, once per receipt. For example, NoCheck 1042 adds
                                // "INVOICE#1042" padded to 40 columns.
                                if (RHsize != -1 && !isInvoiceAdded && request.NoCheck != 0)
                                {
                                    total_Sline = EftProcessTools.TextWithSpaceAtTheEnd("INVOICE#" + request.NoCheck.ToString(), 40);
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    NbLig++;
                                    total_Sline = EftProcessTools.TextWithSpaceAtTheEnd("", 40);
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    jReceipt = jReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    NbLig++;
                                    isInvoiceAdded = true;
                                }

                                //increase pos
                                linePosition = GetPosition3;

                            }
                            else if ((GetPosition == -1))
                            {
                                linePosition = Receiptoutput2.Length;
                            }

                        }

                        // The comma after the last entry is dropped and the entries are wrapped as
                        // { "LineCount": n, "Lines": [ ... ] }. PrintReceipt is set to 1 only when
                        // at least one entry exists.
                        if ((jsonReceipt != ""))
                        {
                            jsonReceipt = jsonReceipt.Substring(0, jsonReceipt.Length - 1);
                            jsonReceipt = "{ \"LineCount\": " + NbLig.ToString() + ", \"Lines\": [" + jsonReceipt + "] }";
                            response.CustomerReceipt = jsonReceipt;
                            response.PrintReceipt = 1;
                        }

                        //print reversal receipt
                        if ((signatureBox))
                        {
                            // The reversal receipt is emitted only for signature-verified
                            // payments. It uses NbLig, the customer count, as its LineCount.
                            jReceipt = jReceipt.Substring(0, jReceipt.Length - 1);
                            jReceipt = "{ \"LineCount\": " + NbLig.ToString() + ", \"Lines\": [" + jReceipt + "] }";
                            response.ReversalReceipt = jReceipt;
                        }
                    }

                    //Merchant
                    linePosition = 1;
                    // The merchant receipt reuses the same variables. The counter, the buffer and
                    // the one-time flags are reset here, but TheText, SpacePos, RPresize and
                    // RTsize are not.
                    NbLig = 0;
                    jsonReceipt = "";
                    isInvoiceAdded = false;
                    isAddedCheckLine = false;

                        // The merchant pass follows the customer pass with three differences. Rows
                        // containing a run of 24 dots get a blank line before them and six dots
                        // appended. There is no reversal copy. NbLig also rises once more per
                        // source row.
                        if ((Receiptoutput != ""))
                    {
                      
                        isVoided = Receiptoutput.Contains(">TOTAL");
                        while (linePosition < Receiptoutput.Length)
                        {
                            GetPosition = Receiptoutput.IndexOf("<LF", linePosition);
                            if (GetPosition != -1)
                            {
                                GetPosition2 = Receiptoutput.IndexOf(">", GetPosition) + 1;
                                GetPosition3 = Receiptoutput.IndexOf("</LF>", GetPosition);
                                total_Pline = Receiptoutput.Substring(GetPosition, GetPosition3 - GetPosition);
                                GetLine = Receiptoutput.Substring(GetPosition2, GetPosition3 - GetPosition2);
                                isBold = !((total_Pline.IndexOf("B=") == -1));
                                isHeigh = !((total_Pline.IndexOf("H=") == -1));
                                if ((!isBold && !isHeigh))
                                {
                                    SingleFont = 0;
                                }
                                else if (isBold && !isHeigh)
                                {
                                    SingleFont = 2;
                                }
                                else if ((!isBold & isHeigh))
                                {
                                    SingleFont = 1;
                                }
                                else if ((isBold & isHeigh))
                                {
                                    SingleFont = 3;
                                }

                                // A 24-dot run marks a dotted row. A padded empty entry is written
                                // and counted first, then six more dots are added to the row's
                                // text.
                                RHsize = total_Pline.IndexOf("........................");
                                if ((RHsize != -1))
                                {
                                    //Blank line
                                    total_Sline = EftProcessTools.TextWithSpaceAtTheEnd("", 40);
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    NbLig = NbLig + 1;
                                    GetLine = GetLine + "......";

                                }

                                isHeigh = total_Pline.Contains("MERCHANT NAME") || total_Pline.Contains("CVM RESULT") || total_Pline.Contains("COURTESY MESSAGE") || total_Pline.Contains("FINAL MESSAGE");
                                if (isHeigh)
                                {
                                    GetLine = GetLine.Trim();
                                }

                                if (total_Pline.Contains(">AMOUNT") || total_Pline.Contains(">GRATUITY") || total_Pline.Contains(">CASHBACK") || total_Pline.Contains(">TOTAL"))
                                {
                                    SpacePos = GetLine.IndexOf(" ", 0);
                                    if (SpacePos != -1)
                                    {
                                        GetLine = GetLine.Substring(0, SpacePos) + EftProcessTools.TextWithSpaceAtTheEnd("", 7) + GetLine.Substring(SpacePos + 1);

                                    }
                                }

                                if ((SingleFont != 3))
                                {
                                    GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, isHeigh);
                                }
                                else
                                {
                                    GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 30, isHeigh);
                                }

                                RHsize = total_Pline.IndexOf("DCC ISSUER MESSAGE");
                                if ((RHsize == -1))
                                {
                                    if ((TheText != ""))
                                    {
                                        // write the pending DCC text before this line
                                        while (SpacePos < TheText.Length)
                                        {
                                            SpacePos = TheText.IndexOf(" ", SpacePos + 1);
                                            if ((SpacePos == -1))
                                            {
                                                SpacePos = TheText.Length;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                            if ((SpacePos - RPresize <= 40))
                                            {
                                                RTsize = SpacePos;
                                            }
                                            else if ((SpacePos - RPresize > 40))
                                            {
                                                SpacePos = RTsize;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                        }

                                        BlankLine(ref jsonReceipt, ref NbLig, SingleFont);

                                        TheText = "";
                                        SpacePos = 0;
                                        RPresize = 0;
                                        RTsize = 0;
                                        GetLine = Receiptoutput.Substring(GetPosition2, GetPosition3 - GetPosition2);
                                    }

                                    // Merchant rows are appended as they are, with no CVM RESULT
                                    // substitution.
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                    NbLig++;

                                    // VOID & DECLINE
                                    if (isVoided)
                                    {
                                        if (total_Pline.Contains(">TOTAL") && Receiptoutput.Contains(">VOIDBOX</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "VOID";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                        if (total_Pline.Contains(">TOTAL") && Receiptoutput.Contains(">DECLINE</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "DECLINE";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }

                                    }
                                    else
                                    {
                                        if (total_Pline.Contains(">AMOUNT") && Receiptoutput.Contains(">VOIDBOX</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "VOID";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                        if (total_Pline.Contains(">AMOUNT") && Receiptoutput.Contains(">DECLINE</LO>"))
                                        {
                                            SingleFont = 2;
                                            GetLine = "DECLINE";
                                            GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                            jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                    }
                                }

                                else if ((RHsize != -1))
                                {
                                    // The one-time blank line before DCC text and the paragraph
                                    // wrapping work as in the customer pass, writing only to the
                                    // merchant buffer.
                                    if (!isAddedCheckLine)
                                    {
                                        BlankLine(ref jsonReceipt, ref NbLig, SingleFont);
                                        isAddedCheckLine = true;
                                    }

                                    GetLine = GetLine.Trim();
                                    if ((GetLine != ""))
                                    {
                                        TheText = TheText + GetLine + " ";
                                    }
                                    else if ((GetLine == ""))
                                    {
                                        while (SpacePos < TheText.Length)
                                        {
                                            SpacePos = TheText.IndexOf(" ", SpacePos + 1);
                                            if ((SpacePos == -1))
                                            {
                                                SpacePos = TheText.Length;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                            if ((SpacePos - RPresize <= 40))
                                            {
                                                RTsize = SpacePos;
                                            }
                                            else if ((SpacePos - RPresize > 40))
                                            {
                                                SpacePos = RTsize;
                                                GetLine = TheText.Substring(RPresize, SpacePos - RPresize);
                                                GetLine = EftProcessTools.TextWithSpaceAtTheEnd(GetLine, 40, true);
                                                RPresize = SpacePos;
                                                jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + GetLine + "\" },";
                                                NbLig = NbLig + 1;
                                            }
                                        }

                                        BlankLine(ref jsonReceipt, ref NbLig, SingleFont);

                                        TheText = "";
                                        SpacePos = 0;
                                        RPresize = 0;
                                        RTsize = 0;
                                    }
                                }

                                //Checkline
                                RHsize = total_Pline.IndexOf("FINAL MESSAGE");
                                // Invoice lines are added the same way as on the customer receipt,
                                // once per receipt and only for a non-zero NoCheck.
                                if (RHsize != -1 && !isInvoiceAdded && request.NoCheck != 0)
                                {
                                    total_Sline = EftProcessTools.TextWithSpaceAtTheEnd("INVOICE#" + request.NoCheck.ToString(), 40);
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    NbLig++;
                                    isInvoiceAdded = true;
                                    total_Sline = EftProcessTools.TextWithSpaceAtTheEnd("", 40);
                                    jsonReceipt = jsonReceipt + "{ \"Font\": " + SingleFont.ToString() + ", \"Text\": \"" + total_Sline + "\" },";
                                    NbLig++;
                                }

                                //increase pos
                                linePosition = GetPosition3;
                                // NbLig is raised once per source row here, in addition to the
                                // increments for each appended entry, and LineCount reports that
                                // combined count.
                                NbLig = NbLig + 1;
                            }
                            else if ((GetPosition == -1))
                            {
                                linePosition = Receiptoutput.Length;
                            }

                        }

                        // Finished like the customer receipt. PrintReceipt becomes 1 if either
                        // receipt produced entries.
                        if ((jsonReceipt != ""))
                        {
                            jsonReceipt = jsonReceipt.Substring(0, jsonReceipt.Length - 1);
                            jsonReceipt = "{ \"LineCount\": " + NbLig.ToString() + ", \"Lines\": [" + jsonReceipt + "] }";
                            response.MerchantReceipt = jsonReceipt;
                            response.PrintReceipt = 1;
                        }
                    }

                } //Is print receipt request/ Paid with success
            }
            else
            {
                // The port could not be reopened, so only this message is reported. Any Language
                // other than 0 or 1 leaves it empty.
                if (request.Language == 1)
                {
                    message = "CANNOT OPEN PORT";
                }
                else if (request.Language == 0)
                {
                    message = "OUVERTURE DU PORT IMPOSSIBLE";
                }

                result = false;
            }

            // The final message and result overwrite what OpenPort wrote. Acquirer, NoPort,
            // TransactionType and DeviceModel are echoed from request.
            response.Message = message;
            response.Result = Convert.ToInt32(result);
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;
           

            return result;
        }

        /// <summary>
        /// Maps an issuer name from the ticket to a numeric brand code by exact, case-sensitive
        /// match. Unknown names give 0, and so does the empty string left when no ISSUER NAME row
        /// was found. Several names share a code: the three DEBIT spellings give 3, both VISA
        /// spellings give 1, both MASTERCARD spellings give 2, DINERS and JCB give 5, and SAVVY and
        /// GIVEX give 19.
        /// </summary>
        public int GetCardBrandFromName(string IssuerName)
        {
            int res = 0;


            // The whole string is compared, so any leading or trailing space left from the
            // 24-character cut makes the name fall to the default.
            switch (IssuerName)
            {
                case "DEBIT":
                case "VISA DEBIT":
                case "MASTERCARD DEBIT":
                    res = 3;
                    break;
                case "VISA":
                case "VISA CREDIT":
                    res = 1;
                    break;
                case "MASTERCARD":
                case "MASTERCARD CREDIT":
                    res = 2;
                    break;
                case "AMERICAN EXPRESS":
                    res = 4;
                    break;
                case "DISCOVER":
                    res = 10;
                    break;
                case "DINERS":
                    res = 5;
                    break;
                case "ELECTRON":
                    res = 21;
                    break;
                case "MAESTRO":
                    res = 22;
                    break;
                case "CHINA UNIONPAY":
                    res = 23;
                    break;
                case "JCB":
                    res = 5;
                    break;
                case "PRIVATE":
                    res = 6;
                    break;
                case "GAS":
                    res = 8;
                    break;
                case "SEARS":
                    res = 9;
                    break;
                case "BLANCHE":
                    res = 11;
                    break;
                case "SAVVY":
                case "GIVEX":
                    res = 19;
                    break;
                default:
                    res = 0;
                    break;
            }

            return res;
        }


        /// <summary>
        /// Sends a non-payment command over the session OpenPort already started, without opening
        /// or closing the port itself. Without a session, the library code maps to the
        /// port-not-open message. TransactionType chooses the command word placed in
        /// request.PrivateData, and Amount and CurrencyCode are replaced by fixed values that the
        /// reply checks compare against. Depending on the type, the reply sets the message, and a
        /// further REPORT or TICKET exchange fills ReportDetail or a duplicate customer receipt.
        /// </summary>
        public Boolean AdministrativeTask(IVelbeTecRequest request, IVelbeTecResponse response)
        {
            Boolean result = false;
            string message = "";
            string customerReceiptData = "";
            string RawPaymentData;
            string ReportOutput = "";
            int NbLig = 0;
            int linePosition = 0;
            bool isAddedCheckLine = false;
            int singleFont = 0; //0:No font 1:Heigh  2:Bold 3:Heigh&Bold
            string merchantRecord = "";
            int returnArgs = 0;
            uint responseTimeout = 0;

            // Works like the default in SendTransaction but shorter: a zero Timeout becomes 60000
            // ms. That value bounds every exchange in this method.
            responseTimeout = request.Timeout;
            if (responseTimeout == 0)
            {
                responseTimeout = 60000; //timeout in msec
            }
            // Chooses the command word from TransactionType. A type not listed keeps whatever
            // PrivateData the caller supplied.
            switch (request.TransactionType)
            {
                case 3:
                    request.PrivateData = "REVERSE";
                        break;
                case 4:
                    request.PrivateData = "DUPLIC";
                    break;
                case 8:
                    request.PrivateData = "REPORT";
                        break; 
                case 11:
                    request.PrivateData = "CANCEL";
                    break;
                case 12:
                    request.PrivateData = "BANKING";
                    break;
                case 13:
                    request.PrivateData = "EOD";
                    break;
                case 14:
                    request.PrivateData = "XBAL";
                    break;
                case 15:
                    request.PrivateData = "ZBAL";
                    break;
                case 16:
                    request.PrivateData = "CALLTMS";
                    break;
                case 17:
                    request.PrivateData = "LOGON";
                    break;
                case 18:
                    request.PrivateData = "RESET";
                    break;
                case 19:
                    request.PrivateData = "STATE";
                    break;
                case 22:
                    // Type 22 sends REV followed by NoTransaction padded with leading zeros to
                    // four digits. For example, NoTransaction 42 gives "42", two zeros are
                    // prefixed, and PrivateData becomes "REV0042". The number must have at most
                    // four digits, since a longer one makes the zero count negative and new String
                    // throws.
                    string REF_NUM = Convert.ToString(request.NoTransaction);
                    REF_NUM = new String('0', 4 - REF_NUM.Length) + REF_NUM;
                    request.PrivateData = "REV" + REF_NUM;
                    break;
            }

            // The fixed amount and currency overwrite the caller's values on request. The reply
            // checks below accept a record only when its amount and currency equal these values.
            // The REPORT and TICKET exchanges later send them again.
            request.Amount = 12345678;
            request.CurrencyCode = 123;

            SerialPortSend send = new SerialPortSend(1, request.Amount, request.NeedResponse, request.PaymentMode, request.PaymentType, request.CurrencyCode, request.PrivateData, request.ImmediateAnswer, request.ForceOnline);
            SerialPortReceive recv = new SerialPortReceive();
            // The command goes out in a payment frame with the same leading 1 as SendTransaction,
            // and recv is filled by reference.
            ConcertErrMsg res = COMConcertLibrary.ConcertTransaction_(ref send, ref recv, responseTimeout);

            // Maps codes to messages as SendTransaction does, with no cancelled entry in either
            // language. Only ConcertErrMsgOK sets result true, and any other Language leaves
            // message empty.
            switch (request.Language)
            {
                case 1:
                    switch (res)
                    {
                        case ConcertErrMsg.ConcertErrMsgOK:
                            result = true;
                            message = "TRANSACTION COMPLETE";
                            break;
                        case ConcertErrMsg.ConcertErrMsgPortNotOpen:
                            message = "PORT NOT OPEN";
                            break;
                        case ConcertErrMsg.ConcertErrMsgCorruptedData:
                            message = "CORRUPTED DATA";
                            break;
                        case ConcertErrMsg.ConcertErrMsgSendFailed:
                            message = "SEND FAILED";
                            break;
                        case ConcertErrMsg.ConcertErrMsgSendAborted:
                            message = "SEND ABORTED";
                            break;
                        case ConcertErrMsg.ConcertErrMsgReceiveFailed:
                            message = "RECEIVE FAILED";
                            break;
                        case ConcertErrMsg.ConcertErrMsgTimeout:
                            message = "TIMEOUT ERROR";
                            break;
                        default:
                            message = "UNKNOWN ERROR";
                            break;
                    }
                    break;
                case 0:
                    switch (res)
                    {
                        case ConcertErrMsg.ConcertErrMsgOK:
                            result = true;
                            message = "TRANSACTION COMPLETEE";
                            break;
                        case ConcertErrMsg.ConcertErrMsgPortNotOpen:
                            message = "PORT NON OUVERT";
                            break;
                        case ConcertErrMsg.ConcertErrMsgCorruptedData:
                            message = "DONNEES CORROMPUES";
                            break;
                        case ConcertErrMsg.ConcertErrMsgSendFailed:
                            message = "ENVOI ECHOUE";
                            break;
                        case ConcertErrMsg.ConcertErrMsgSendAborted:
                            message = "ENVOI ANNULE";
                            break;
                        case ConcertErrMsg.ConcertErrMsgReceiveFailed:
                            message = "RECEPTION ECHOUEE";
                            break;
                        case ConcertErrMsg.ConcertErrMsgTimeout:
                            message = "DELAI DE TEMPS DEPASSE";
                            break;
                        default:
                            message = "ERREUR INCONNUE";
                            break;
                    }
                    break;
            }

            // The type-specific checks below read this raw reply as a fixed-width record.
            RawPaymentData = recv.nonConcertData;

            // Reply checks run only when the library reported OK. They may replace the generic
            // complete message and, for some statuses, set result back to false.
            if (result) // Is Success
            {
                // For the BANKING, EOD, XBAL, ZBAL, CALLTMS and LOGON commands (types 12 to 17),
                // the record's text becomes the message when the record echoes the request.
                if (request.TransactionType == 12 || request.TransactionType == 13 || request.TransactionType == 14 || request.TransactionType == 15 || request.TransactionType == 16 || request.TransactionType == 17)
                {
                    // The record layout read here is: characters 0-1 a type number, 2 a status
                    // digit, 3-10 an eight-digit amount, 67-69 the currency, and 70 onward the
                    // text. The reply must be at least 70 characters long and those fields must be
                    // numeric, or Substring or Convert.ToInt32 throws.
                    int desc_type = Convert.ToInt32(RawPaymentData.Substring(0, 2));
                    int record_status = Convert.ToInt32(RawPaymentData.Substring(2, 1));
                    int record_amount = Convert.ToInt32(RawPaymentData.Substring(3, 8));
                    int currency = Convert.ToInt32(RawPaymentData.Substring(67, 3));
                    string record_text = RawPaymentData.Substring(70, RawPaymentData.Length - 70);

                    // All four conditions must hold: type 1, status 9, and the fixed amount and
                    // currency echoed back. For example, a record beginning "01912345678" with
                    // "123" at position 67 makes the text from 70 onward the message.
                    if ((desc_type == 1 && record_status == 9 && record_amount == request.Amount && currency == request.CurrencyCode))
                    {
                        message = record_text;
                    }
                }
                // Type 22 uses the same layout, and the status digit decides the outcome. Status 0
                // gives the reversal-complete message, and status 7 sets result false with the
                // reversal-impossible message. Any other status keeps the generic complete message
                // and result true.
                if(request.TransactionType == 22)
                {
                    int desc_type = Convert.ToInt32(RawPaymentData.Substring(0, 2));
                    int record_status = Convert.ToInt32(RawPaymentData.Substring(2, 1));
                    int record_amount = Convert.ToInt32(RawPaymentData.Substring(3, 8));
                    int currency = Convert.ToInt32(RawPaymentData.Substring(67, 3));
                    string record_text = RawPaymentData.Substring(70, RawPaymentData.Length - 70);

                    if ((desc_type == 1 && record_amount == request.Amount && currency == request.CurrencyCode))
                    {
                        switch (request.Language)
                        {
                            case 0:
                                switch (record_status)
                                {
                                    case 0:
                                        message = "RENVERSEMENT COMPLETE";
                                        break;
                                    case 7:
                                        result = false;
                                        message = "RENVERSEMENT IMPOSSIBLE";
                                        break;
                                }
                                break;
                            case 1:
                                switch (record_status)
                                {
                                    case 0:
                                        message = "REVERSAL SUCCESSFUL";
                                        break;
                                    case 7:
                                        result = false;
                                        message = "REVERSAL NOT POSSIBLE";
                                        break;
                                }
                                break;
                        }
                    }
                }
                else if(request.TransactionType == 4 ||request.TransactionType == 18)
                {
                    // Types 4 (DUPLIC) and 18 (RESET) use recv's parsed fields instead of the raw
                    // record. When the terminal number is 1 and the amount and currency echo the
                    // request, the reply's private data becomes the message.
                    int record_num = Convert.ToInt32(recv.eposNumber);
                    int record_resp = Convert.ToInt32(recv.responseCode);
                    int record_amount = Convert.ToInt32(recv.amount);
                    int currency = Convert.ToInt32(recv.currency);
                    string record_text = recv.privateData;

                    if ((record_num == 1 && record_amount == request.Amount && currency == request.CurrencyCode))
                    {
                        message = record_text;
                    }
                }
                else if(request.TransactionType == 19)
                {
                    // Type 19 (STATE) reads character 13 of the record as a readiness flag. A 0
                    // sets result false with the not-ready message, a 1 gives the ready message,
                    // and any other value keeps the generic message.
                    int desc_type = Convert.ToInt32(RawPaymentData.Substring(0, 2));
                    int record_status = Convert.ToInt32(RawPaymentData.Substring(2, 1));
                    int record_amount = Convert.ToInt32(RawPaymentData.Substring(3, 8));
                    int read_available = Convert.ToInt32(RawPaymentData.Substring(13, 1));

                    // Unlike the other types, any one of the three conditions is enough here: type
                    // 1, status 0, or the echoed amount.
                    if ((desc_type == 1 || record_status == 0 || record_amount == request.Amount))
                    {
                        switch (request.Language)
                        {
                            case 0:
                                switch (read_available)
                                {
                                    case 0:
                                        result = false;
                                        message = "PAS PRET";
                                        break;
                                    case 1:
                                        message = "PRET";
                                        break;
                                }
                                break;
                            case 1:
                                switch (read_available)
                                {
                                    case 0:
                                        result = false;
                                        message = "NOT READY";
                                        break;
                                    case 1:
                                        message = "READY";
                                        break;
                                }
                                break;
                        }
                    }
                }
                else if (request.TransactionType == 11)
                {
                    // Added for standalone success
                    if (recv.privateData == "")
                    {
                        // When the CANCEL reply (type 11) carries no private data, the raw record
                        // is read, and type 1 or the echoed amount is enough to proceed. Status 0
                        // then reports the cancel as done, and status 7 sets result false with
                        // cancel failed. Other statuses keep the generic message.
                        int desc_type = Convert.ToInt32(RawPaymentData.Substring(0, 2));
                        int record_status = Convert.ToInt32(RawPaymentData.Substring(2, 1));
                        int record_amount = Convert.ToInt32(RawPaymentData.Substring(3, 8));
                        if ((desc_type == 1 || record_amount == request.Amount))
                        {
                            switch (request.Language)
                            {
                                case 0:
                                    switch (record_status)
                                    {
                                        case 0:
                                            message = "ANNULATION FAITE";
                                            break;
                                        case 7:
                                            result = false;
                                            message = "ANNULATION ECHOUEE";
                                            break;
                                    }
                                    break;
                                case 1:
                                    switch (record_status)
                                    {
                                        case 0:
                                            message = "CANCEL DONE";
                                            break;
                                        case 7:
                                            result = false;
                                            message = "CANCEL FAILED";
                                            break;
                                    }
                                    break;
                            }
                        }
                    }
                    else if (recv.privateData != "")
                    {
                        // With private data present, the parsed fields must echo terminal 1, the
                        // amount and the currency. Response code 57 reports the cancel as done,
                        // and every other code sets result false with cancel failed.
                        int record_num = Convert.ToInt32(recv.eposNumber);
                        int record_resp = Convert.ToInt32(recv.responseCode);
                        int record_amount = Convert.ToInt32(recv.amount);
                        int currency = Convert.ToInt32(recv.currency);
                        if ((record_num == 1 && record_amount == request.Amount && currency == request.CurrencyCode))
                        {
                            switch (request.Language)
                            {
                                case 0:
                                    switch (record_resp)
                                    {
                                        case 57:
                                            message = "ANNULATION FAITE";
                                            break;
                                        default:
                                            result = false;
                                            message = "ANNULATION ECHOUEE";
                                            break;
                                    }
                                    break;
                                case 1:
                                    switch (record_resp)
                                    {
                                        case 57:
                                            message = "CANCEL DONE";
                                            break;
                                        default:
                                            result = false;
                                            message = "CANCEL FAILED";
                                            break;
                                    }
                                    break;
                            }
                        }
                    }

                }
            } //Transaction is a Status Request & Result

            if (result)
            {
                // For REPORT and types 12 to 15, a second exchange fetches report text and stores
                // it as JSON lines in ReportDetail. It runs only while result is still true, so a
                // failed command or a status that cleared result skips it.
                if (request.TransactionType == 8 || request.TransactionType == 12 || request.TransactionType == 13 || request.TransactionType == 14 || request.TransactionType == 15)
                {
                    request.PrivateData = "REPORT";

                    send = new SerialPortSend(1, request.Amount, request.NeedResponse, request.PaymentMode, request.PaymentType, request.CurrencyCode, request.PrivateData, request.ImmediateAnswer, request.ForceOnline);
                    recv = new SerialPortReceive();
                    // Only the reply's non-Concert data is used. When it is empty, ReportDetail is
                    // left unset.
                    res = COMConcertLibrary.ConcertTransaction_(ref send, ref recv, responseTimeout);

                    ReportOutput = recv.nonConcertData;
                    returnArgs = 0;
                    merchantRecord = "";
                    linePosition = 1;
                    bool getThirdStat = false;
                    bool getAuxStat = false;
                    string getAuxLine = "";
                    string merchantPartialStrng = "";
                    int merchantHeaderCol = 0;
                    int merchantHeaderRow = 0;
                    int merchantHeaderCheck = 0;
                    if (ReportOutput != "")
                    {
                        // Rows are read with the same <LF ...>text</LF> walk as the receipts.
                        // merchantHeaderCol is the row start, merchantHeaderRow the first text
                        // character, and merchantHeaderCheck the closing tag. returnArgs counts
                        // one entry per row.
                        while (linePosition < ReportOutput.Length)
                        {
                            merchantHeaderCol = ReportOutput.IndexOf("<LF", linePosition);
                            if (merchantHeaderCol != -1)
                            {
                                merchantHeaderRow = ReportOutput.IndexOf(">", merchantHeaderCol) + 1;
                                merchantHeaderCheck = ReportOutput.IndexOf("</LF>", merchantHeaderCol);
                                merchantPartialStrng = ReportOutput.Substring(merchantHeaderCol, merchantHeaderCheck - merchantHeaderCol);
                                getAuxLine = ReportOutput.Substring(merchantHeaderRow, merchantHeaderCheck - merchantHeaderRow);

                                // getAuxStat and getThirdStat hold the B= and H= tests and produce
                                // the same font codes 0 to 3 as the receipts.
                                getAuxStat = !((merchantPartialStrng.IndexOf("B=") == -1));
                                getThirdStat = !((merchantPartialStrng.IndexOf("H=") == -1));
                                if ((!getAuxStat && !getThirdStat))
                                {
                                    singleFont = 0;
                                }
                                else if (getAuxStat && !getThirdStat)
                                {
                                    singleFont = 2;
                                }
                                else if ((!getAuxStat & getThirdStat))
                                {
                                    singleFont = 1;
                                }
                                else if ((getAuxStat & getThirdStat))
                                {
                                    singleFont = 3;
                                }

                                // isAddedCheckLine marks the Ticket Name, MERCHANT NAME and FINAL
                                // MESSAGE rows here. Those rows are trimmed and the flag is passed
                                // on for their padding.
                                isAddedCheckLine = merchantPartialStrng.Contains("Ticket Name") || merchantPartialStrng.Contains("MERCHANT NAME") || merchantPartialStrng.Contains("FINAL MESSAGE");
                                if ((isAddedCheckLine))
                                {
                                    getAuxLine = getAuxLine.Trim();
                                }
                                // Outside font 3, ordinary rows are indented by two spaces and
                                // padded to 40. Label rows are padded to 30 with the flag and then
                                // to 40 without it. Rows in font 3 are padded to 25.
                                if ((singleFont != 3))
                                {
                                    if ((!isAddedCheckLine))
                                    {
                                        getAuxLine = "  " + getAuxLine;
                                        getAuxLine = EftProcessTools.TextWithSpaceAtTheEnd(getAuxLine, 40, isAddedCheckLine);
                                    }
                                    else
                                    {
                                        getAuxLine = EftProcessTools.TextWithSpaceAtTheEnd(getAuxLine, 30, isAddedCheckLine);
                                        getAuxLine = EftProcessTools.TextWithSpaceAtTheEnd(getAuxLine, 40);
                                    }
                                }
                                else
                                {
                                    getAuxLine = EftProcessTools.TextWithSpaceAtTheEnd(getAuxLine, 25, isAddedCheckLine);
                                }
                                merchantRecord = merchantRecord + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + getAuxLine + "\" },";
                                linePosition = merchantHeaderCheck;
                                returnArgs++;
                            }
                            else if ((merchantHeaderCol == -1))
                            {
                                linePosition = ReportOutput.Length;
                            }
                        }

                        // Drops the comma after the last entry and wraps the entries with
                        // returnArgs as LineCount. At least one row is expected to have been
                        // appended at this point.
                        merchantRecord = merchantRecord.Substring(0, merchantRecord.Length - 1);
                        merchantRecord = "{ \"LineCount\": " + returnArgs.ToString() + ", \"Lines\": [" + merchantRecord + "] }";
                        response.ReportDetail = merchantRecord;
                    }
                }
            } //Transaction is a Status Request & Result

            if (result)
            {
                // For REVERSE (3) and DUPLIC (4), the ticket is fetched after the command. The
                // response then carries the amounts, brand and transaction number plus a customer
                // receipt headed DUPLICATE.
                if (request.TransactionType == 3 || request.TransactionType == 4 )
                {
                    // As in SendTransaction, the ticket request changes only PrivateData. It keeps
                    // the fixed amount and currency set above.
                    request.PrivateData = "TICKET";

                    send = new SerialPortSend(1, request.Amount, request.NeedResponse, request.PaymentMode, request.PaymentType, request.CurrencyCode, request.PrivateData, request.ImmediateAnswer, request.ForceOnline);
                    recv = new SerialPortReceive();
                    res = COMConcertLibrary.ConcertTransaction_(ref send, ref recv, responseTimeout);

                    RawPaymentData = recv.nonConcertData;
                    string Receiptoutput = "";
                    int amount = 0;
                    int tipPos = 0;
                    int tipEft = 0;
                    int cashback = 0;
                    int tran_amt = 0;
                    int total = 0;
                    string cardbrand = "";
                    string pinPosition = "";
                    bool signatureBox = false;
                    int GetPosition = 0;
                    int GetPosition2 = 0;
                    int GetPosition3 = 0;
                    int i = 0;

                    string NoTransaction = "";
                    string pinPosition2 = "";


                    //get amount 
                    GetPosition = RawPaymentData.IndexOf(">AMOUNT") + 1;
                    // Amount, cashback, gratuity, total, issuer name, transaction number and the
                    // signature flag are extracted exactly as in SendTransaction, with the same
                    // 24-character windows, offsets and preconditions.
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        amount = Convert.ToInt32(pinPosition2);
                    }

                    //get Cashback
                    GetPosition = RawPaymentData.IndexOf(">CASHBACK") + 1;
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        cashback = Convert.ToInt32(pinPosition2);
                    }

                    //get gratuity
                    GetPosition = RawPaymentData.IndexOf(">GRATUITY") + 1;
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        tipPos = Convert.ToInt32(pinPosition2);
                    }

                    tran_amt = tipPos + cashback;
                    if (tipPos > cashback)
                    {
                        tipEft = 1;
                    }


                    // get transaction total amount
                    GetPosition = RawPaymentData.IndexOf(">TOTAL") + 1;
                    if (GetPosition != 0)
                    {
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        pinPosition2 = "";
                        for (i = 23; i >= 0; i--)
                        {
                            if (pinPosition.Substring(i, 1) == "0" || pinPosition.Substring(i, 1) == "1" || pinPosition.Substring(i, 1) == "2" || pinPosition.Substring(i, 1) == "3" || pinPosition.Substring(i, 1) == "4" || pinPosition.Substring(i, 1) == "5" || pinPosition.Substring(i, 1) == "6" || pinPosition.Substring(i, 1) == "7" || pinPosition.Substring(i, 1) == "8" || pinPosition.Substring(i, 1) == "9")
                            {
                                pinPosition2 = pinPosition.Substring(i, 1) + pinPosition2;
                            }
                        }
                        total = Convert.ToInt32(pinPosition2);
                    }
                    else if (GetPosition == 0)
                    {
                        total = amount;
                    }


                    GetPosition = RawPaymentData.IndexOf("ISSUER NAME");
                    if (GetPosition != -1)
                    {
                        GetPosition = GetPosition + 14;
                        cardbrand = RawPaymentData.Substring(GetPosition, 24);
                        GetPosition = cardbrand.IndexOf("<");
                        cardbrand = cardbrand.Substring(0, GetPosition);
                    }

                    GetPosition = RawPaymentData.IndexOf("TRANSACTION NUMBER");
                    if (GetPosition != -1)
                    {
                        GetPosition = GetPosition + 21;
                        pinPosition = RawPaymentData.Substring(GetPosition, 24);
                        GetPosition = pinPosition.IndexOf("<");

                        pinPosition = pinPosition.Substring(0, GetPosition);
                        pinPosition = pinPosition.Substring(pinPosition.Length - 4);
                        NoTransaction = pinPosition;
                    }
                    GetPosition = RawPaymentData.IndexOf("SIGNATURE BOX");
                    signatureBox = !(GetPosition == -1);

                    // Only the first RECEIPT block is kept, and it becomes the customer receipt of
                    // this response.
                    GetPosition = RawPaymentData.IndexOf("<RECEIPT  STYPE");
                    if (GetPosition != -1)
                    {
                        GetPosition2 = RawPaymentData.IndexOf("</RECEIPT>") - GetPosition + 11;
                        Receiptoutput = RawPaymentData.Substring(GetPosition, GetPosition2);
                    }

                    // Response fields are filled as in SendTransaction, except that CardBrand
                    // comes only from the issuer name.
                    response.Amount = amount;
                    response.Tip = tipEft;
                    response.Amount2 = tran_amt;
                    response.Total = total;
                    response.NoTransaction = NoTransaction;
                    if (signatureBox) //Only for print
                    {
                        response.VerifySignature = 1;
                    }
                    response.CardBrand = GetCardBrandFromName(cardbrand);

                    NbLig = 0;
                    customerReceiptData = "";
                    linePosition = 1;
                    bool isBold = false;
                    bool isHeigh = false;
                    bool isVoided = false;
                    bool isAddedBlankLine = false;
                    string incomingD = "";
                    string getAuxLine = "";
                    string accumulatedT = "";
                    int getoriginalReceipt = 0;
                    int SpacePos = 0;
                    int RPresize = 0;
                    int RTsize = 0;

                    // Without a RECEIPT block, neither CustomerReceipt nor PrintReceipt is set,
                    // though the amounts above are still reported.
                    if (Receiptoutput != "")
                    {
                        isVoided = Receiptoutput.Contains(">TOTAL");

                        // The duplicate starts with a DUPLICATE heading in font 3 padded to 30,
                        // followed by a blank line in font 0. Both count toward NbLig.
                        singleFont = 3;
                        incomingD = EftProcessTools.TextWithSpaceAtTheEnd("DUPLICATE", 30, true);
                        customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                        NbLig++;

                        BlankLine(ref customerReceiptData, ref NbLig, 0);

                        // The row loop matches the customer pass of SendTransaction without the
                        // reversal copy and the invoice line. It uses the same font codes, label
                        // trimming, money-row spacing, DCC wrapping and VOID/DECLINE markers.
                        while (linePosition < Receiptoutput.Length)
                        {
                            GetPosition = Receiptoutput.IndexOf("<LF", linePosition);
                            if (GetPosition != -1)
                            {
                                GetPosition2 = Receiptoutput.IndexOf(">", GetPosition) + 1;
                                GetPosition3 = Receiptoutput.IndexOf("</LF>", GetPosition);
                                getAuxLine = Receiptoutput.Substring(GetPosition, GetPosition3 - GetPosition);
                                incomingD = Receiptoutput.Substring(GetPosition2, GetPosition3 - GetPosition2);
                                isBold = !((getAuxLine.IndexOf("B=") == -1));
                                isHeigh = !((getAuxLine.IndexOf("H=") == -1));
                                if ((!isBold && !isHeigh))
                                {
                                    singleFont = 0;
                                }
                                else if (isBold && !isHeigh)
                                {
                                    singleFont = 2;
                                }
                                else if ((!isBold & isHeigh))
                                {
                                    singleFont = 1;
                                }
                                else if ((isBold & isHeigh))
                                {
                                    singleFont = 3;
                                }

                                // isAddedCheckLine is reused here for the label-row test, so the
                                // one-time DCC blank line is tracked with isAddedBlankLine
                                // instead.
                                isAddedCheckLine = getAuxLine.Contains("MERCHANT NAME") || getAuxLine.Contains("CVM RESULT") || getAuxLine.Contains("COURTESY MESSAGE") || getAuxLine.Contains("FINAL MESSAGE");
                                if (isAddedCheckLine)
                                {
                                    incomingD = incomingD.Trim();
                                }
                                if (getAuxLine.Contains(">AMOUNT") || getAuxLine.Contains(">GRATUITY") || getAuxLine.Contains(">CASHBACK") || getAuxLine.Contains(">TOTAL"))
                                {
                                    SpacePos = incomingD.IndexOf(" ", 0);
                                    if (SpacePos != -1)
                                    {
                                        incomingD = incomingD.Substring(0, SpacePos) + EftProcessTools.TextWithSpaceAtTheEnd("", 7) + incomingD.Substring(SpacePos + 1);

                                    }
                                }

                                if ((singleFont != 3))
                                {
                                    incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, isAddedCheckLine);
                                }
                                else
                                {
                                    incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 30, isAddedCheckLine);
                                }
                                // DCC ISSUER MESSAGE rows are buffered in accumulatedT and wrapped
                                // to 40 columns as in SendTransaction. Any other row first flushes
                                // text still pending.
                                getoriginalReceipt = getAuxLine.IndexOf("DCC ISSUER MESSAGE");
                                if (getoriginalReceipt == -1)
                                {
                                    if (accumulatedT != "")
                                    {
                                        // write the pending DCC text before this line
                                        while (SpacePos < accumulatedT.Length)
                                        {
                                            SpacePos = accumulatedT.IndexOf(" ", SpacePos + 1);
                                            if ((SpacePos == -1))
                                            {
                                                SpacePos = accumulatedT.Length;
                                                incomingD = accumulatedT.Substring(RPresize, SpacePos - RPresize);
                                                incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                                RPresize = SpacePos;
                                                customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                                NbLig++;
                                            }
                                            if (((SpacePos - RPresize) <= 40))
                                            {
                                                RTsize = SpacePos;
                                            }
                                            else if (((SpacePos - RPresize) > 40))
                                            {
                                                SpacePos = RTsize;
                                                incomingD = accumulatedT.Substring(RPresize, SpacePos - RPresize);
                                                incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                                RPresize = SpacePos;
                                                customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                                NbLig++;
                                            }
                                        }

                                        BlankLine(ref customerReceiptData, ref NbLig, singleFont);

                                        accumulatedT = "";
                                        SpacePos = 0;
                                        RPresize = 0;
                                        RTsize = 0;
                                        // The flush used incomingD as scratch space, so the row's
                                        // raw text is cut again before it is appended.
                                        incomingD = Receiptoutput.Substring(GetPosition2, GetPosition3 - GetPosition2);
                                    }

                                    customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                    NbLig++;

                                    // VOID & DECLINE
                                    if (isVoided)
                                    {
                                        if (getAuxLine.Contains(">TOTAL") && Receiptoutput.Contains(">VOIDBOX</LO>"))
                                        {
                                            singleFont = 2;
                                            incomingD = "VOID";
                                            incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                            customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                            NbLig = NbLig + 1;
                                        }

                                        if (getAuxLine.Contains(">TOTAL") && Receiptoutput.Contains(">DECLINE</LO>"))
                                        {
                                            singleFont = 2;
                                            incomingD = "DECLINE";
                                            incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                            customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                    }
                                    else
                                    {
                                        if (getAuxLine.Contains(">AMOUNT") && Receiptoutput.Contains(">VOIDBOX</LO>"))
                                        {
                                            singleFont = 2;
                                            incomingD = "VOID";
                                            incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                            customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                            NbLig = NbLig + 1;
                                        }

                                        if (getAuxLine.Contains(">AMOUNT") && Receiptoutput.Contains(">DECLINE</LO>"))
                                        {
                                            singleFont = 2;
                                            incomingD = "DECLINE";
                                            incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                            customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                            NbLig = NbLig + 1;
                                        }
                                    }
                                }
                                else if ((getoriginalReceipt != -1))
                                {
                                    // The first DCC row adds a single blank separator. Its text
                                    // then builds accumulatedT until an empty row wraps it.
                                    if (!isAddedBlankLine)
                                    {
                                        BlankLine(ref customerReceiptData, ref NbLig, singleFont);
                                        isAddedBlankLine = true;
                                    }

                                    incomingD = incomingD.Trim();
                                    if ((incomingD != ""))
                                    {
                                        accumulatedT = accumulatedT + incomingD + " ";
                                    }
                                    else if ((incomingD == ""))
                                    {
                                        while (SpacePos < accumulatedT.Length)
                                        {
                                            SpacePos = accumulatedT.IndexOf(" ", SpacePos + 1);
                                            if ((SpacePos == -1))
                                            {
                                                SpacePos = accumulatedT.Length;
                                                incomingD = accumulatedT.Substring(RPresize, SpacePos - RPresize);
                                                incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                                RPresize = SpacePos;
                                                customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                                NbLig++;
                                            }
                                            if (((SpacePos - RPresize) <= 40))
                                            {
                                                RTsize = SpacePos;
                                            }
                                            else if (((SpacePos - RPresize) > 40))
                                            {
                                                SpacePos = RTsize;
                                                incomingD = accumulatedT.Substring(RPresize, SpacePos - RPresize);
                                                incomingD = EftProcessTools.TextWithSpaceAtTheEnd(incomingD, 40, true);
                                                RPresize = SpacePos;
                                                customerReceiptData = customerReceiptData + "{ \"Font\": " + singleFont.ToString() + ", \"Text\": \"" + incomingD + "\" },";
                                                NbLig++;
                                            }
                                        }

                                        BlankLine(ref customerReceiptData, ref NbLig, singleFont);

                                        accumulatedT = "";
                                        SpacePos = 0;
                                        RPresize = 0;
                                        RTsize = 0;
                                    }
                                }

                                linePosition = GetPosition3;
                                // NbLig rises once more per source row, in addition to each
                                // appended entry, as in the merchant pass of SendTransaction.
                                NbLig++;
                            }
                            else if ((GetPosition == -1))
                            {
                                linePosition = Receiptoutput.Length;
                            }
                        }

                        // The DUPLICATE heading guarantees at least one entry, so the trailing
                        // comma can always be removed here. PrintReceipt is then set to 1.
                        customerReceiptData = customerReceiptData.Substring(0, customerReceiptData.Length - 1);
                        customerReceiptData = "{ \"LineCount\": " + NbLig.ToString() + ", \"Lines\": [" + customerReceiptData + "] }";
                        response.CustomerReceipt = customerReceiptData;
                        response.PrintReceipt = 1;
                    }
                }
            }

            // Every path ends by writing the final message and result, overwriting earlier values,
            // and echoing Acquirer, NoPort, TransactionType and DeviceModel from request.
            response.Message = message;
            response.Result = Convert.ToInt32(result);
            response.Acquirer = request.Acquirer;
            response.NoPort = request.NoPort;
            response.TransactionType = request.TransactionType;
            response.DeviceModel = request.DeviceModel;

            return result;
        }
    }


}
