/*
 * Talks to a payment terminal over TCP or a serial port to reset it, fetch receipts and load BIN
 * ranges taken from a cloud HTTP endpoint. Each command method builds a request string, logs it
 * and writes it with WriteDataP400Pospad. It then polls ReadDataP400Pospad until any bytes arrive
 * or the request timeout passes, with a timeout of 0 meaning 180000 ms. The reply's leading
 * three-digit code decides the outcome: "098" for a reset, "099" for a BIN range, and 99 before a
 * receipt is cut out of separator-delimited fields. BIN loading fetches a JSON list of BINResponse
 * items, expands each into an 11-digit low/high pair and sends the pairs one by one. Most methods
 * catch and log their errors, so failures reach callers as false or empty results rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO.Ports;
using System.Threading;
using ZenmeTec.VelCloud.Utils.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace ZenmeTec
{
    public partial class EftMonerisCANProcess : EftProcessTools
    {
        readonly Dictionary<SPSI_Moneris, string> mValues = new Dictionary<SPSI_Moneris, string>();

        /// <summary>
        /// Returns "" at once when the socket is no longer connected; otherwise returns one read
        /// from the stream, logged to activeLogPath.
        /// </summary>
        private string ReadDataP400Ethernet(TcpClient client)
        {
            string ans = "";

            if (!client.Connected)
            {
                return "";
            }

            try
            {
                ans = ReadData(client.GetStream(), activeLogPath);
                if (ans != "")
                {
                    // Only one leading ACK or NACK character is stripped. Here a NACK is not
                    // treated as failure, unlike in the serial reader below.
                    if (ans[0] == Convert.ToChar((byte)DATA.ACK) || ans[0] == Convert.ToChar((byte)DATA.NACK))
                    {
                        ans = ans.Substring(1);
                    }
                }
            }
            catch (Exception e) { LogToFile("***Erreur: " + e.ToString(), activeLogPath); };

            return ans;
        }

        /// <summary>
        /// Reads one framed reply byte by byte, drops ACK bytes and stops at the first kept 0x04
        /// byte. It then sends an ACK back to the terminal.
        /// </summary>
        private static string ReadDataP400PospadSerial(IVelbeTecRequest request, SerialPort port)
        {
            // Each ReadByte waits at most 5000 ms. A silent terminal raises a timeout that the
            // catch below logs, so the bytes gathered so far are still returned, and no ACK is
            // sent.
            port.ReadTimeout = 5000;
            List<byte> ans = new List<byte>();

            try
            {
                byte c = 0;
                int nb = 0;

                do
                {
                    c = (byte)port.ReadByte();
                    switch (c)
                    {
                        case (byte)DATA.ACK:
                        case (byte)DATA.NACK:
                            // A NACK aborts the whole read with "" and no ACK is written back.
                            if (c == (byte)DATA.NACK)
                            {
                                return "";
                            }
                            // In a do-while, continue jumps to the condition with nb unchanged, so
                            // an ACK byte is skipped without ending the loop.
                            continue;
                        default:
                            ans.Add(c);
                            break;
                    }

                    // For example, the bytes ACK '0' '9' '8' 0x04 leave ans = '0' '9' '8' 0x04.
                    // The last byte is 0x04, so the loop exits.
                    nb = ans.Count;
                }
                while ((nb < 1) || (ans[nb - 1] != 0x04));

                // Answer ACK to terminal
                port.Write(Convert.ToChar((byte)DATA.ACK).ToString());
                EftProcessTools.LogToFile("Terminal <- " + Convert.ToChar((byte)DATA.ACK).ToString(), request.LogPath);
            }
            catch (Exception e) { LogToFile("***Erreur: " + e.ToString(), request.LogPath); };

            return BytesConvertedToString(ans);
        }

        /// <summary>
        /// The result is true only if the terminal answers the state request with code "098" before
        /// the deadline.
        /// </summary>
        private bool SendTerminalReset(IVelbeTecRequest request, TcpClient client, SerialPort port)
        {
            bool ret = false;            

            string str = "";
            List<byte> ans = new List<byte>();
            string val = "";
            
            // Single init
            str = EFT_State(request);
            LogToFile("Terminal <- " + str, request.LogPath);

            ret = WriteDataP400Pospad(request, str, client, port);
            
            string paquets = "";
            bool end = false;
            // Loops until some bytes arrive or the request timeout elapses.
            int iTimeout = request.Timeout == 0 ? 180000 : (int)request.Timeout;
            // The deadline is wall-clock time, so a Timeout of 0 allows 180000 ms (three minutes)
            // from this point.
            DateTime deadline = DateTime.Now.AddMilliseconds(iTimeout);
            while (!end && DateTime.Now < deadline)
            {
                try
                {
                    string rt1 = ReadDataP400Pospad(request, client, port);
                    paquets += rt1;
                    if (rt1 != string.Empty)
                    {
                        // Text received so far is turned back into bytes so that
                        // FormatFromPospadToMoneris can extract the code into val.
                        ans.AddRange(Encoding.UTF8.GetBytes(rt1));
                    }
                }
                catch (Exception e)
                {
                    LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                }
                if (ans.Count > 0)
                {
                    LogToFile("Terminal -> " + paquets, request.LogPath);
                    end = true;
                    FormatFromPospadToMoneris(ans, out val);
                    Thread.Sleep(100);
                    // This overwrites the write result from above, so a successful write followed
                    // by any code other than "098" gives false.
                    ret = (val == "098");
                }
                else
                {
                    Thread.Sleep(10);
                }
            }
            // With no reply before the deadline the result is false, even if the write succeeded.
            if (!end)
            {
                ret = false;
            }
            return ret;
        }


        /// <summary>
        /// Sends a receipt request (customer or merchant copy) and parses the first reply received
        /// into receipt text.
        /// </summary>
        private bool GetReceiptFromPospad(IVelbeTecRequest request, TcpClient client, SerialPort port, bool bCustomerCopy, out string receipt)
        {
            string str = "";
            string retVal = "";
            List<byte> ans = new List<byte>();

            str = EFT_GetReceipt(request, bCustomerCopy);            
            LogToFile("Terminal <- " + str, request.LogPath);
            
            WriteDataP400Pospad(request, str, client, port);
            
            string paquets = "";
            bool end = false;
            int iTimeout = request.Timeout == 0 ? 180000 : (int)request.Timeout;
            DateTime deadline = DateTime.Now.AddMilliseconds(iTimeout);
            while (!end && DateTime.Now < deadline)
            {
                try
                {
                    string rt1 = ReadDataP400Pospad(request, client, port);
                    paquets += rt1;
                    if (rt1 != string.Empty)
                    {
                        // ISO-8859-1 maps each character 0–255 to exactly one byte, so accented
                        // receipt characters keep their single-byte values. UTF-8 would expand
                        // them to two bytes and shift field positions.
                        ans.AddRange(Encoding.GetEncoding("ISO-8859-1").GetBytes(rt1));
                    }
                }
                catch (Exception e)
                {
                    LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                }
                if (ans.Count > 0)
                {
                    end = true;
                    LogToFile("Terminal -> " + paquets, request.LogPath);

                    ManageReceiptResponse(request, ans, out retVal);
                }
                // This also sleeps once after the answer; the loop then exits because end is true.
                Thread.Sleep(10);
            }
            // The result is always true, so a timeout or a failed parse shows up only as an empty
            // receipt.
            var ret = true;
            receipt = retVal;
            return ret;
        }

        /// <summary>
        /// Splits the receipt into lines, brings each to a width of 42, and appends them through
        /// AddLineToTicket. The counter i2 that AddLineToTicket maintains becomes the line count.
        /// </summary>
        private string ConvertReceipt(string receipt, out int nbLines, string logPath)
        {
            string ans = "";
            string s = "";

            int i2 = 0;
            int i3 = 0;

            i3 = 0;

            try
            {
                // Only "\r\n" splits lines; a lone "\n" stays inside a line. A null receipt throws
                // here, and the catch leaves nbLines at 0.
                string[] lines = receipt.Split(new[] { "\r\n" }, StringSplitOptions.None);
                foreach (var item in lines)
                {
                    s = Convert.ToString(item);
                    s = EftProcessTools.TextWithSpaceAtTheEnd(s, 42, true);
                    AddLineToTicket(ref ans, ref i2, ref i3, ref s);
                }
            }
            catch (Exception e) { LogToFile("***Erreur: " + e.Message, logPath); };

            // If an exception stops the loop part way, nbLines is the count reached by then and
            // ans holds the lines added so far.
            nbLines = i2;

            return ans;
        }

        /// <summary>
        /// Maps a three-digit host code to an internal code: "000"–"009" and "023"–"029" give 99,
        /// "010" gives 10, and anything else, including null, gives 9999.
        /// </summary>
        private int GetResponseCodeFromHostCode(string hostCode)
        {
            int ret = 0;

            try
            {
                switch (hostCode)
                {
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
                    case "023":
                    case "024":
                    case "025":
                    case "026":
                    case "027":
                    case "028":
                    case "029":
                        ret = 99;
                        break;
                    case "010":
                        ret = 10;
                        break;
                    default:
                        ret = 9999;
                        break;
                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur avec " + hostCode + ": " + e.ToString(), activeLogPath);
                ret = 9999;
            }
            return ret;
        }

        /// <summary>
        /// Parses a receipt reply. The first three bytes form the response code, and on 99 the
        /// receipt is the third separator-delimited field.
        /// </summary>
        public void ManageReceiptResponse(IVelbeTecRequest request, List<byte> ans, out string receipt)
        {
            int nbRep = 0;
            int i = 0;
            string val = "";
            string receiptText = "";
            var retVal = 0;

            try
            {
                int finish = 0;

                // For example, bytes '0' '9' '9' give "099" and so 99. Fewer than three bytes or
                // any non-digit throw, and the catch leaves the receipt empty.
                retVal = Convert.ToInt32(Convert.ToChar(ans[0]).ToString() + Convert.ToChar(ans[1]).ToString() + Convert.ToChar(ans[2]).ToString());

                if (retVal == 99)
                {
                    for (i = 0; i < ans.Count; i++)
                    {
                        // Both 0x1C and EOT close a field, and each closing byte becomes the start
                        // of the next field.
                        if ((ans[i] == 0x1C) || (ans[i] == (byte)DATA.EOT))
                        {
                            var tmp = finish;

                            finish = i;
                            nbRep += 1;

                            val = "";
                            List<byte> lstRet = new List<byte>();

                            // A field spans from the byte after the previous separator up to this
                            // one. The first field starts at index 1 because finish starts at 0.
                            for (var j = tmp + 1; j < finish; j++)
                            {
                                val += Convert.ToChar(ans[j]).ToString();
                                lstRet.Add(ans[j]);
                            }
                            
                            // For "099␜X␜Y␜Z␄" the separators sit at 3, 5, 7 and 9. The third one,
                            // at 7, yields "Y", the text between the second and third separators.
                            if (nbRep == 3)
                            {
                                receiptText = val;
                            }
                        }

                    }
                }
                else
                {
                    // Any code other than 99 becomes an exception whose message is localised by
                    // the request language. The catch below logs it to activeLogPath and leaves
                    // the receipt "".
                    throw new Exception(GetMessageFromResponseCode(request.Language, retVal));
                }
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.ToString(), activeLogPath);
            };

            receipt = receiptText;
        }


        /// <summary>
        /// Sends one low/high BIN pair to the terminal. The result is true only if the reply code
        /// is "099" before the deadline.
        /// </summary>
        private bool AddBinRangeP400Pospad(IVelbeTecRequest request, string lowBinRange, string highBinRange, TcpClient client, SerialPort port)
        {
            bool ret = false;
            string val = "";
            string str = "";
            List<byte> ans = new List<byte>();
            string maskedLog = "";

            try
            {
                // Single init
                str = EFT_AddDeleteBINRange(request, lowBinRange, highBinRange);
                // Both BIN values are masked before logging, so the log never shows them in full.
                maskedLog = GetMaskedLogMessage(str, request.LogPath, new string[] { lowBinRange, highBinRange });
                LogToFile("Terminal <- " + maskedLog, request.LogPath);

                ret = WriteDataP400Pospad(request, str, client, port);

                string paquets = "";
                bool end = false;
                int iTimeout = request.Timeout == 0 ? 180000 : (int)request.Timeout;
                DateTime deadline = DateTime.Now.AddMilliseconds(iTimeout);
                while (!end && DateTime.Now < deadline)
                {
                    try
                    {
                        var rt1 = ReadDataP400Pospad(request, client, port);
                        paquets += rt1;
                        if (rt1 != string.Empty)
                        {
                            ans.AddRange(Encoding.UTF8.GetBytes(rt1));
                        }
                    }
                    catch (Exception e)
                    {
                        LogToFile("***Erreur: " + e.ToString(), request.LogPath);
                    }

                    if (ans.Count > 0)
                    {
                        LogToFile("Terminal -> " + paquets, request.LogPath);
                        end = true;
                        FormatFromPospadToMoneris(ans, out val);
                        Thread.Sleep(100);
                        ret = (val == "099");


                        if (!ret)
                        {
                            // Any code other than "099" throws with a localised message. A
                            // non-numeric val throws from ToInt32 instead. In both cases the outer
                            // catch logs the error and ret is already false.
                            throw new Exception(GetMessageFromResponseCode(request.Language, Convert.ToInt32(val)));
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                if (!end)
                {
                    ret = false;
                }
            }
            catch (Exception e) { LogToFile("***Erreur: " + e.ToString(), activeLogPath); };

            return ret;
        }

        /// <summary>
        /// Right-pads the BIN to 11 digits, with '0' for the low end and '9' for the high end. For
        /// example, 453201 gives "45320100000" and "45320199999". Values already 11 or more
        /// characters long come back unchanged.
        /// </summary>
        private string FormatBinRange(int BinRange, bool lowPrefix)
        {
            string val = string.Empty;
            int BINLen = 11;

            val = Convert.ToString(BinRange);
            for (int i = BINLen - val.Length, j = 0; j < i; j++)
                val += (lowPrefix ? '0' : '9').ToString();

            return val;
        }

        /// <summary>
        /// Loads BIN ranges from the cloud and sends each one to the terminal. It returns false
        /// when the list is null or empty.
        /// </summary>
        private bool RefreshBINRangeP400Pospad(IVelbeTecRequest request, TcpClient client, SerialPort port)
        {
            bool ret = false;
            try
            {                
                List<BINResponse> slBINRanges = null;

                slBINRanges = RetrieveBINConfigFromCloud(request);

                if (slBINRanges != null && slBINRanges.Count > 0)
                {
                    foreach (var item in slBINRanges)
                    {
                        string lowBinRange = FormatBinRange(item.BinRange, true);
                        string highBinRange = FormatBinRange(item.BinRange, false);                        
                        // Each call overwrites ret, so the result reflects only the last range
                        // sent. An earlier failure does not stop the loop.
                        ret = AddBinRangeP400Pospad(request, lowBinRange, highBinRange, client, port);                        
                    }
                }
            }
            catch (Exception e) { LogToFile("***Erreur: " + e.ToString(), activeLogPath); };

            return ret;
        }

        /// <summary>
        /// Fetches the BIN range list for PosPad devices only; any other model gets null.
        /// </summary>
        private List<BINResponse> RetrieveBINConfigFromCloud(IVelbeTecRequest request)
        {
            if (request.DeviceModel != (int)Constants.Eft_Device_Type.PosPad)
            {
                return null;
            }


            int iTimeout = request.Timeout == 0 ? 180000 : (int)request.Timeout;
            string ret = string.Empty;
            string res = string.Empty;
            List<BINResponse> response = null;

            try
            {
                // MakeRequest already turns its own failures into an empty list, so callers
                // usually see Count 0 rather than null.
                response = MakeRequest(Build_GetBINRange_Query(request), request.BIN_Token, request.BIN_Licence, request.BIN_Secure, request.LogPath, iTimeout);
            }
            catch (Exception e)
            {
                LogToFile("***Erreur: " + e.Message, request.LogPath); ;
                response = null;
            }

            return response;
        }
        /// <summary>
        /// Deserialises JSON into T. An empty input gives a new T rather than null.
        /// </summary>
        private static T _download_serialized_json_data<T>(string json_data, string logPath)
            where T : new()
        {
            var jsonError = "";

            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Error = (sender, args) =>
                {
                    jsonError = args.ErrorContext.Error.Message;
                    // Marking each error as handled makes the serializer skip the bad member and
                    // carry on, so malformed parts give a partly filled result instead of an
                    // exception.
                    args.ErrorContext.Handled = true;
                }
            };

            if (string.IsNullOrEmpty(json_data))
            {
                return new T();
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json_data, settings);
            }
            catch (Exception e)
            {
                EftProcessTools.LogToFile("***Erreur: " + e.Message, logPath); ;
                return new T();
            }
        }
        public static string Build_GetBINRange_Query(IVelbeTecRequest request)
        {
            var host = request.BIN_Host;

            return $@"{host}/partners/binRanges";
        }

        /// <summary>
        /// Performs an authenticated GET and deserialises the body into BINResponse items. The raw
        /// URL and the response are both logged.
        /// </summary>
        public static List<BINResponse> MakeRequest(string requestUrl, string oauth_token, int licence, int secure, string logPath, int timeout)
        {
            try
            {
                // Only the value AppEnums.Bool.True selects https; every other value falls back to
                // http.
                if (secure == (int)AppEnums.Bool.True)
                {
                    requestUrl = "https://" + requestUrl;
                }
                else
                {
                    requestUrl = "http://" + requestUrl;
                }

                EftProcessTools.LogToFile("VelCloud <- " + requestUrl, logPath);

                var result = VelCloud.Utils.Http.Client.HttpGet(requestUrl, oauth_token, licence, secure, logPath, timeout);

                EftProcessTools.LogToFile("VelCloud -> " + result, logPath);
                return _download_serialized_json_data<List<BINResponse>>(result, logPath);
            }
            catch (Exception err)
            {
                EftProcessTools.LogToFile("***Erreur: " + err.Message, logPath);
                // Any failure returns an empty list, never null.
                return new List<BINResponse>();
            }
        }

        /// <summary>
        /// This is the log target for the Ethernet reader and for several catch blocks, rather than
        /// the request's own LogPath.
        /// </summary>
        private string activeLogPath = "";
    }
}
