using System;
using System.Net.Sockets;
using System.Text;
using EFT_LORDATIX;
using EFT_LORDATIX.Errorhandling;
using EFT_LORDATIX.Models;
using EFT_LORDATIX.Socket;
using NLog;

namespace EFT_RENLAREX
{
    /// <summary>
    /// Runs one request on the TCP pinpad: sends the length-prefixed caret message, reads the
    /// five-digit length and the reply body, acknowledges with ACK (0x06) and returns the body.
    /// Link failures come back as an error reply ("…^responsecode^NN") for GeneratePOSXML.
    /// </summary>
    public class PinpadClientSocket
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ISocket socket;

        public PinpadClientSocket(EFTValues eft) : this(eft, null)
        {
        }

        /// <summary>
        /// A null socket gives a TCP connection to the request's (or properties.ini's) IP address
        /// and the configured port.
        /// </summary>
        public PinpadClientSocket(EFTValues eft, ISocket socket)
        {
            this.socket = socket ?? new SocketAdapter(eft.settings.getIpAddress(), PosReceiver.data["port"]);
        }

        /// <summary>
        /// With connect false, a socket handed over already connected (emulator) is used as is.
        /// </summary>
        public string StartClient(EFTValues eft, bool connect = true)
        {
            string message = BuildMessage(eft);
            if (message == null)
                return ErrorReply(eft.type == null ? PosResponseCodes.FATAL_ERROR : PosResponseCodes.RENLAREX_INVALID_TRANS);

            try
            {
                if (connect || !socket.isConnected()) socket.Connect();
            }
            catch (SocketException e)
            {
                Logger.Error("Cannot connect to the pinpad: " + e.Message);
                return ErrorReply(PosResponseCodes.CANNOT_CONNECT);
            }

            try
            {
                socket.SetReceiveTimeout(eft.settings.getTimeout());
                socket.Send(message);

                string length = Encoding.ASCII.GetString(socket.Receive(5), 0, 5);
                int size = int.Parse(length);
                string reply = Encoding.ASCII.GetString(socket.Receive(size), 0, size);
                Logger.Info("Received incoming data from the pinpad: " + reply);

                socket.Send(new byte[] { 0x06 });
                return reply;
            }
            catch (SocketException e)
            {
                Logger.Error("Pinpad connection error: " + e.Message);
                return ErrorReply(e.SocketErrorCode == SocketError.TimedOut ? PosResponseCodes.RENLAREX_TIMEOUT : PosResponseCodes.CONNECTION_LOST);
            }
        }

        public void Close()
        {
            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
        }

        /// <summary>
        /// The pinpad message for the request type (any case); report and reprint, and anything
        /// unknown, go to buildPinpadRequest, which gives null for an unknown type.
        /// </summary>
        internal static string BuildMessage(EFTValues eft)
        {
            switch (eft.type == null ? null : eft.type.ToLower())
            {
                case "emvsale": return GeneratePinpadMessage.buildPinpadSaleRequest(eft);
                case "emvreturn": return GeneratePinpadMessage.buildPinpadRefundRequest(eft);
                case "emvvoidsale": return GeneratePinpadMessage.buildPinpadVoidSaleRequest(eft, "1".Equals(eft.forced) || "true".Equals(eft.forced, StringComparison.OrdinalIgnoreCase));
                case "emvvoidreturn": return GeneratePinpadMessage.buildPinpadVoidReturnRequest(eft);
                case "emvpreauth": return GeneratePinpadMessage.buildPinpadPreAuthRequest(eft);
                case "emvfinalize": return GeneratePinpadMessage.buildPinpadFinalizeRequest(eft);
                case "emvmodifytips": return GeneratePinpadMessage.buildPinpadTipAdjustRequest(eft);
                case "emvvoidpreauth": return GeneratePinpadMessage.buildPinpadVoidPreauthRequest(eft);
                case "emvvoidfinalize": return GeneratePinpadMessage.buildPinpadVoidFinalizeRequest(eft);
                case "emvadjustpreauth": return GeneratePinpadMessage.buildPinpadAdjustPreauthRequest(eft);
                case "emvadjustfinalize": return GeneratePinpadMessage.buildPinpadAdjustFinalizeRequest(eft);
                case "gettoken": return GeneratePinpadMessage.buildPinpadGetTokenRequest(eft);
                case "ping": return GeneratePinpadMessage.buildPinpadPingRequest(eft);
                case "closebatch": return GeneratePinpadMessage.buildPinpadCloseBatchRequest(eft);
                case "summary": return GeneratePinpadMessage.buildPinpadSummaryRequest(eft);
                case "settlement": return GeneratePinpadMessage.buildPinpadSettlementRequest(eft);
                default: return GeneratePinpadMessage.buildPinpadRequest(eft);
            }
        }

        /// <summary>
        /// A reply in the pinpad's format carrying only the plug-in's error code.
        /// </summary>
        internal static string ErrorReply(Error error)
        {
            return "cardaccount^^cardissuercode^^totalamount^0^responsecode^" + error.Code;
        }
    }
}
