/*
 * Helpers shared by the payment-terminal code: ASCII framing constants, LRC checksum creation and
 * checking, readable dumps of control characters, fixed-width text padding, mapping of card issuer
 * names and ISO currency codes, and per-pipe settings. Pipe settings and serial ports live in
 * static Globals slots numbered 1 to 5, so any instance of the class sees the same values.
 * SetValuesForThisPipeNumber and SetPortForThisPipeNumber write those slots and their Get
 * counterparts read them back. Both sides send any pipe number outside 1 to 5 to slot 1, so the
 * pair stays consistent for out-of-range numbers. GetLRC builds a checksum from a string, and
 * ValidateLRC checks one at the end of a received byte list.
 */
using Ingenico.CLI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Windows.Forms;
using static Ingenico.CLI.CLI_Constants;

namespace ZenmeTec
{
    /// <summary>
    /// Holds no instance state; every non-static method reads or writes only its arguments and the
    /// shared Globals fields, so a new instance behaves exactly like any other.
    /// </summary>
    public class EftProcess
    {
        
        /// <summary>
        /// Standard ASCII control bytes used to frame, separate and acknowledge terminal messages;
        /// ReplaceControlChar turns every one of them except HeartBeat into a readable token.
        /// </summary>
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte FS = 0x1C;
        public const byte GS = 0x1D;
        public const byte RS = 0x1E;
        public const byte HeartBeat = 0x11;

        /// <summary>
        /// Scans every specific culture for a region whose ISO currency code equals the argument
        /// and returns that region's local symbol; the first match in framework enumeration order
        /// wins, so a code used by several regions yields whichever region is listed first.
        /// </summary>
        public bool TryGetCurrencySymbol(string ISOCurrencySymbol, out string symbol)
        {
            // Neutral cultures are filtered out first because they name a language with no region,
            // so they cannot supply a currency.
            symbol = CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => !c.IsNeutralCulture)
                .Select(culture =>
                {
                    // Building a RegionInfo from an LCID can throw for some cultures; such entries
                    // become null and the next Where drops them instead of aborting the whole
                    // search.
                    try
                    {
                        return new RegionInfo(culture.LCID);
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(ri => ri != null && ri.ISOCurrencySymbol == ISOCurrencySymbol)
                .Select(ri => ri.CurrencySymbol)
                .FirstOrDefault();
            // When nothing matches, FirstOrDefault leaves symbol null and the method returns
            // false.
            return symbol != null;
        }
        /// <summary>
        /// Maps an issuer name to a CardBrand value through exact, case-sensitive string matching.
        /// Debit and credit variants collapse into a single brand, and several names share one
        /// value. Any other text, including null or lower-case input, falls to UNKNOWN.
        /// </summary>
        public int GetCardBrandFromName(string IssuerName)
        {
            int BrandID = 0;
            switch (IssuerName)
            {
                case "DEBIT":
                    BrandID = (int)CardBrand.DEBIT;
                    break;
                case "VISA":
                case "VISA DEBIT":
                case "VISA CREDIT":

                    BrandID = (int)CardBrand.VISA;
                    break;
                case "MASTERCARD":
                case "MASTERCARD DEBIT":
                case "MASTERCARD CREDIT":

                    BrandID = (int)CardBrand.MASTERCARD;
                    break;
                case "AMERICAN EXPRESS":
                    BrandID = (int)CardBrand.AMEX;
                    break;
                case "DISCOVER":
                    BrandID = (int)CardBrand.DISCOVER;
                    break;
                case "DINERS":
                    BrandID = (int)CardBrand.DINERS;
                    break;
                case "ELECTRON":
                    BrandID = (int)CardBrand.VISADEBIT;
                    break;
                case "MAESTRO":
                    BrandID = (int)CardBrand.MAESTRO;
                    break;
                case "CHINA UNIONPAY":
                    BrandID = (int)CardBrand.UNIONPAY;
                    break;
                case "JCB":
                    BrandID = (int)CardBrand.DINERS;
                    break;
                case "PRIVATE":
                    BrandID = (int)CardBrand.PRIVATE;
                    break;
                case "GAS":
                    BrandID = (int)CardBrand.GAS;
                    break;
                case "SEARS":
                    BrandID = (int)CardBrand.SEARS;
                    break;
                case "BLANCHE":
                    BrandID = (int)CardBrand.BLANCHE;
                    break;
                case "SAVVY":
                case "GIVEX":
                    BrandID = (int)CardBrand.NOVUS;
                    break;
                default:
                    BrandID = (int)CardBrand.UNKNOWN;
                    break;
            }
            return BrandID;
        }
        /// <summary>
        /// Copies the eleven connection and display settings stored for one pipe from Globals into
        /// the request. Only properties are assigned, so the caller's request object itself is not
        /// replaced despite the ref parameter. Any pipe number other than 1 to 5, such as 0 or 6,
        /// reads pipe 1's settings.
        /// </summary>
        public void GetValuesForThisPipeNumber(int PipeNumber, ref IVelbeTecRequest request)
        {
            switch (PipeNumber)
            {
                case 1:
                    request.Timeout = Globals.TimeoutPipe1;
                    request.BaudRate = Globals.BaudRate1;
                    request.ByteSize = Globals.ByteSize1;
                    request.Parity = Globals.Parity1;
                    request.StopBits = Globals.StopBits1;
                    request.FlowControl = Globals.FlowControl1;
                    request.NoPort = Globals.NoPort1;
                    request.CommunicationType = Globals.CommunicationType1;
                    request.IpAddress = Globals.IpAddress1;
                    request.Language = Globals.Language1;
                    request.PrintOnPOS = Globals.PrintOnPOS1;
                    break;
                case 2:
                    request.Timeout = Globals.TimeoutPipe2;
                    request.BaudRate = Globals.BaudRate2;
                    request.ByteSize = Globals.ByteSize2;
                    request.Parity = Globals.Parity2;
                    request.StopBits = Globals.StopBits2;
                    request.FlowControl = Globals.FlowControl2;
                    request.NoPort = Globals.NoPort2;
                    request.CommunicationType = Globals.CommunicationType2;
                    request.IpAddress = Globals.IpAddress2;
                    request.Language = Globals.Language2;
                    request.PrintOnPOS = Globals.PrintOnPOS2;
                    break;
                case 3:
                    request.Timeout = Globals.TimeoutPipe3;
                    request.BaudRate = Globals.BaudRate3;
                    request.ByteSize = Globals.ByteSize3;
                    request.Parity = Globals.Parity3;
                    request.StopBits = Globals.StopBits3;
                    request.FlowControl = Globals.FlowControl3;
                    request.NoPort = Globals.NoPort3;
                    request.CommunicationType = Globals.CommunicationType3;
                    request.IpAddress = Globals.IpAddress3;
                    request.Language = Globals.Language3;
                    request.PrintOnPOS = Globals.PrintOnPOS3;
                    break;
                case 4:
                    request.Timeout = Globals.TimeoutPipe4;
                    request.BaudRate = Globals.BaudRate4;
                    request.ByteSize = Globals.ByteSize4;
                    request.Parity = Globals.Parity4;
                    request.StopBits = Globals.StopBits4;
                    request.FlowControl = Globals.FlowControl4;
                    request.NoPort = Globals.NoPort4;
                    request.CommunicationType = Globals.CommunicationType4;
                    request.IpAddress = Globals.IpAddress4;
                    request.Language = Globals.Language4;
                    request.PrintOnPOS = Globals.PrintOnPOS4;
                    break;
                case 5:
                    request.Timeout = Globals.TimeoutPipe5;
                    request.BaudRate = Globals.BaudRate5;
                    request.ByteSize = Globals.ByteSize5;
                    request.Parity = Globals.Parity5;
                    request.StopBits = Globals.StopBits5;
                    request.FlowControl = Globals.FlowControl5;
                    request.NoPort = Globals.NoPort5;
                    request.CommunicationType = Globals.CommunicationType5;
                    request.IpAddress = Globals.IpAddress5;
                    request.Language = Globals.Language5;
                    request.PrintOnPOS = Globals.PrintOnPOS5;
                    break;
                // Same fallback as the setter and the port methods, so an out-of-range pipe number
                // reads the values that the setter wrote for it.
                default:
                    request.Timeout = Globals.TimeoutPipe1;
                    request.BaudRate = Globals.BaudRate1;
                    request.ByteSize = Globals.ByteSize1;
                    request.Parity = Globals.Parity1;
                    request.StopBits = Globals.StopBits1;
                    request.FlowControl = Globals.FlowControl1;
                    request.NoPort = Globals.NoPort1;
                    request.CommunicationType = Globals.CommunicationType1;
                    request.IpAddress = Globals.IpAddress1;
                    request.Language = Globals.Language1;
                    request.PrintOnPOS = Globals.PrintOnPOS1;
                    break;
            }
        }

        /// <summary>
        /// Inverse of GetValuesForThisPipeNumber: stores the request's eleven settings into the
        /// Globals slot for the pipe. A number outside 1 to 5 overwrites pipe 1's settings.
        /// </summary>
        public void SetValuesForThisPipeNumber(int PipeNumber, IVelbeTecRequest request)
        {
            switch (PipeNumber)
            {
                case 1:
                    Globals.TimeoutPipe1 = request.Timeout;
                    Globals.BaudRate1 = request.BaudRate;
                    Globals.ByteSize1 = request.ByteSize;
                    Globals.Parity1 = request.Parity;
                    Globals.StopBits1 = request.StopBits;
                    Globals.FlowControl1 = request.FlowControl;
                    Globals.NoPort1 = request.NoPort;
                    Globals.CommunicationType1 = request.CommunicationType;
                    Globals.IpAddress1 = request.IpAddress;
                    Globals.Language1 = request.Language;
                    Globals.PrintOnPOS1 = request.PrintOnPOS;
                    break;
                case 2:
                    Globals.TimeoutPipe2 = request.Timeout;
                    Globals.BaudRate2 = request.BaudRate;
                    Globals.ByteSize2 = request.ByteSize;
                    Globals.Parity2 = request.Parity;
                    Globals.StopBits2 = request.StopBits;
                    Globals.FlowControl2 = request.FlowControl;
                    Globals.NoPort2 = request.NoPort;
                    Globals.CommunicationType2 = request.CommunicationType;
                    Globals.IpAddress2 = request.IpAddress;
                    Globals.Language2 = request.Language;
                    Globals.PrintOnPOS2 = request.PrintOnPOS;
                    break;
                case 3:
                    Globals.TimeoutPipe3 = request.Timeout;
                    Globals.BaudRate3 = request.BaudRate;
                    Globals.ByteSize3 = request.ByteSize;
                    Globals.Parity3 = request.Parity;
                    Globals.StopBits3 = request.StopBits;
                    Globals.FlowControl3 = request.FlowControl;
                    Globals.NoPort3 = request.NoPort;
                    Globals.CommunicationType3 = request.CommunicationType;
                    Globals.IpAddress3 = request.IpAddress;
                    Globals.Language3 = request.Language;
                    Globals.PrintOnPOS3 = request.PrintOnPOS;
                    break;
                case 4:
                    Globals.TimeoutPipe4 = request.Timeout;
                    Globals.BaudRate4 = request.BaudRate;
                    Globals.ByteSize4 = request.ByteSize;
                    Globals.Parity4 = request.Parity;
                    Globals.StopBits4 = request.StopBits;
                    Globals.FlowControl4 = request.FlowControl;
                    Globals.NoPort4 = request.NoPort;
                    Globals.CommunicationType4 = request.CommunicationType;
                    Globals.IpAddress4 = request.IpAddress;
                    Globals.Language4 = request.Language;
                    Globals.PrintOnPOS4 = request.PrintOnPOS;
                    break;
                case 5:
                    Globals.TimeoutPipe5 = request.Timeout;
                    Globals.BaudRate5 = request.BaudRate;
                    Globals.ByteSize5 = request.ByteSize;
                    Globals.Parity5 = request.Parity;
                    Globals.StopBits5 = request.StopBits;
                    Globals.FlowControl5 = request.FlowControl;
                    Globals.NoPort5 = request.NoPort;
                    Globals.CommunicationType5 = request.CommunicationType;
                    Globals.IpAddress5 = request.IpAddress;
                    Globals.Language5 = request.Language;
                    Globals.PrintOnPOS5 = request.PrintOnPOS;
                    break;
                default:
                    Globals.TimeoutPipe1 = request.Timeout;
                    Globals.BaudRate1 = request.BaudRate;
                    Globals.ByteSize1 = request.ByteSize;
                    Globals.Parity1 = request.Parity;
                    Globals.StopBits1 = request.StopBits;
                    Globals.FlowControl1 = request.FlowControl;
                    Globals.NoPort1 = request.NoPort;
                    Globals.CommunicationType1 = request.CommunicationType;
                    Globals.IpAddress1 = request.IpAddress;
                    Globals.Language1 = request.Language;
                    Globals.PrintOnPOS1 = request.PrintOnPOS;
                    break;
            }
        }

        /// <summary>
        /// Stores the port in the Globals slot for the pipe, using pipe 1 for out-of-range numbers,
        /// and returns the same reference it was given unchanged.
        /// </summary>
        public SerialPort SetPortForThisPipeNumber(int PipeNumber, SerialPort Port)
        {
            SerialPort Port_Out = Port;
            switch (PipeNumber)
            {
                case 1:
                    Globals.PortPipe1 = Port;
                    break;
                case 2:
                    Globals.PortPipe2 = Port;
                    break;
                case 3:
                    Globals.PortPipe3 = Port;
                    break;
                case 4:
                    Globals.PortPipe4 = Port;
                    break;
                case 5:
                    Globals.PortPipe5 = Port;
                    break;
                default:
                    Globals.PortPipe1 = Port;
                    break;
            }
            return Port_Out;
        }
        /// <summary>
        /// Returns whatever port was last stored for the pipe by SetPortForThisPipeNumber, reading
        /// pipe 1 for numbers outside 1 to 5.
        /// </summary>
        public SerialPort GetPortForThisPipeNumber(int PipeNumber)
        {
            SerialPort Port;
            switch (PipeNumber)
            {
                case 1:
                    Port= Globals.PortPipe1;
                    break;
                case 2:
                    Port = Globals.PortPipe2;
                    break;
                case 3:
                    Port = Globals.PortPipe3;
                    break;
                case 4:
                    Port = Globals.PortPipe4;
                    break;
                case 5:
                    Port = Globals.PortPipe5;
                    break;
                default:
                    Port = Globals.PortPipe1;
                    break;
            }
            return Port;
        }
        /// <summary>
        /// Computes a longitudinal redundancy check by XOR-ing the ASCII byte of every character,
        /// in order. For "AB", 0x41 ^ 0x42 gives 0x03. An empty string returns char 0.
        /// </summary>
        public char GetLRC(string request)
        {
            int LRC = 0;
            for (int i = 0; i < request.Length; i++)
            {
                // Each character is encoded on its own, and ASCIIEncoding turns any non-ASCII
                // character into '?', so every byte is below 0x80 and so is the result.
                LRC = LRC ^ ((byte[])ASCIIEncoding.ASCII.GetBytes(request.Substring(i, 1)))[0];
            }
            return (char)LRC;
        }
        /// <summary>
        /// Checks a received frame whose last byte is its LRC. The first byte, typically the STX,
        /// is left out of the XOR, and the check covers everything from index 1 through the byte
        /// before the LRC.
        /// </summary>
        public static bool ValidateLRC(List<byte> msg)
        {
            // A frame needs at least a leading byte, one covered byte and the LRC byte; shorter
            // lists fail instead of comparing against an empty XOR.
            if (msg.Count < 3)
                                        return false;

            int LRC = 0;
            // Trace for [STX, 0x41, ETX, 0x42]: the loop XORs 0x41 with 0x03, giving 0x42, which
            // equals the last byte, so the frame is valid. This matches GetLRC applied to the text
            // after STX, ETX included.
            for (int i = 1; i < msg.Count - 1; i++)
            {
                LRC = LRC ^ msg[i];
            }
            return LRC == msg[msg.Count - 1];
        }
        /// <summary>
        /// Produces a printable copy of a message, for example for logs, by replacing each framing
        /// control character with a token such as *STX*. A null message throws on the first
        /// Replace.
        /// </summary>
        public static string ReplaceControlChar(string message)
        {
            string response="";
            response = message;
            // The order of replacements does not matter, because the tokens contain only printable
            // characters and no replacement can create a control byte that a later one would
            // catch.
            response = response.Replace(Convert.ToChar(EftProcess.ACK).ToString (), "*ACK*");
            response = response.Replace(Convert.ToChar(EftProcess.NAK).ToString(), "*NAK*");
            response = response.Replace(Convert.ToChar(EftProcess.STX).ToString(), "*STX*");
            response = response.Replace(Convert.ToChar(EftProcess.ETX).ToString(), "*ETX*");
            response = response.Replace(Convert.ToChar(EftProcess.FS).ToString(), "*FS*");
            response = response.Replace(Convert.ToChar(EftProcess.GS).ToString(), "*GS*");
            response = response.Replace(Convert.ToChar(EftProcess.RS).ToString(), "*RS*");
            return response;
        }
        /// <summary>
        /// Left-justified form: pads with trailing spaces up to totalSize.
        /// </summary>
        public static string TextWithSpaceAtTheEnd(string text, int totalSize)
        {
            return TextWithSpaceAtTheEnd(text, totalSize, false);
        }
        /// <summary>
        /// Pads text to totalSize, either left-justified or centered. Text that is already as long
        /// as totalSize or longer is returned unchanged and never truncated.
        /// </summary>
        public static string TextWithSpaceAtTheEnd(string text, int totalSize, bool centered)
        {
            string textWithSpace = "";
            int numberOfSpaces = 0;
            if (!centered)
            {
                // Example: "AB" with size 5 gives 3 spaces, so the result is "AB   ". A negative
                // count just skips padding.
                numberOfSpaces = totalSize - text.Length;
                if (numberOfSpaces > 0)
                    textWithSpace = text + new string(' ', numberOfSpaces);
                else
                    textWithSpace = text;
                return textWithSpace;
            }
            else //centered
            {                
                // Integer division puts the odd extra space on the right. For "AB" with size 5:
                // (5-2)/2 = 1 leading space, giving " AB", and then 5-3 = 2 trailing spaces,
                // giving " AB  ".
                numberOfSpaces = (totalSize - text.Length) / 2;
                // When the gap is only one character, for example "AB" with size 3, (3-2)/2 is 0,
                // so this branch is skipped and "AB" comes back with length 2, not 3.
                if (numberOfSpaces > 0)
                {
                    text = new string(' ', numberOfSpaces) + text;
                    // Recomputed from the text that now has its leading spaces, so the trailing
                    // padding brings the total to exactly totalSize.
                    numberOfSpaces = totalSize - text.Length;
                    textWithSpace = text + new string(' ', numberOfSpaces);
                }
                else
                    textWithSpace = text;
                return textWithSpace;
                
            }
        }
    }
}
