using EFT_LORDATIX.Errorhandling;
using EFT_LORDATIX.Models;
using NLog;

namespace EFT_RENLAREX
{
    /// <summary>
    /// Runs one request on the serial pinpad (communicationMode=comm) through SerialPortHandler:
    /// the caret body goes out framed as STX body ETX LRC (no length prefix), the reply comes back
    /// in the same frame, and an ACK is sent. Returns the reply body, or an error reply.
    /// </summary>
    public class PinpadClient
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private const char STX = '\u0002';
        private const char ETX = '\u0003';
        private const char ACK = '\u0006';

        public string runClient(EFTValues eft)
        {
            string message = PinpadClientSocket.BuildMessage(eft);
            if (message == null)
                return PinpadClientSocket.ErrorReply(eft.type == null ? PosResponseCodes.FATAL_ERROR : PosResponseCodes.RENLAREX_INVALID_TRANS);

            SerialPortHandler handler = new SerialPortHandler();
            if (!handler.openPort())
                return PinpadClientSocket.ErrorReply(PosResponseCodes.CANNOT_CONNECT);

            try
            {
                if (!handler.sendData(STX + message.Substring(5) + ETX))
                    return PinpadClientSocket.ErrorReply(PosResponseCodes.CONNECTION_LOST);

                string frame = handler.receiveData();
                if (frame == null)
                    return PinpadClientSocket.ErrorReply(PosResponseCodes.CONNECTION_LOST);

                handler.sendCharData(ACK);

                // The frame ends with ETX and the LRC character; the body lies between STX and ETX.
                int start = frame.IndexOf(STX) + 1;
                string reply = frame.Substring(start, frame.LastIndexOf(ETX) - start);
                Logger.Info("Serial pinpad reply: " + reply);
                return reply;
            }
            finally
            {
                handler.closePort();
            }
        }
    }
}
