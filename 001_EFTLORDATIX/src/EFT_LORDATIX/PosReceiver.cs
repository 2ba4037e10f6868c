/*
 * Turns a POS XML request into a pinpad transaction and returns a POS XML response. Both Process
 * overloads load properties.ini into the shared static dictionary through initializeParams, parse
 * the request into EFTValues, run the pinpad exchange, and wrap the caret-separated result string
 * with GeneratePOSXML. The first overload adds a licence and IP check, picks the client by
 * communicationMode, and turns each failure into a response carrying an error code. The second
 * always uses the socket client and returns null on any error.
 */
namespace EFT_LORDATIX
{
    using EFT_RENLAREX;
    using EFT_LORDATIX.Errorhandling;
    using EFT_LORDATIX.Models;
    using EFT_LORDATIX.Socket;
    using EFT_LORDATIX.License;
    using EFT_LORDATIX.Utilities;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;

    public class PosReceiver
    {
        /// <summary>
        /// Filled from properties.ini and shared by every instance; initializeParams skips loading
        /// once it holds any entry.
        /// </summary>
        public static Dictionary<string, string> data = new Dictionary<string, string>();

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Licence-gated path. An explicit pinpad socket and grace-period file system may be passed;
        /// null keeps the defaults (own TCP socket, disk).
        /// </summary>
        public string Process(string xml, ISocket pinpadSocket = null, IFileSystem fileSystem = null)
        {
            // Assigned only inside the second try; the compiler accepts the later use because that
            // try's catch returns.
            EFTValues eftvalues;
	        string xmlMessageFromSever;
	        PinpadClientSocket socket = null;
            try
            {
                PosReceiver.initializeParams();
            }
            catch(Exception e)
            {
                // No request has been parsed yet, so the error response is built from an empty
                // EFTValues.
                Logger.Error("Could not parse properties.ini");
                Logger.Error("Fatal exception: " + e.Message);
                GeneratePOSXML gg = new GeneratePOSXML();
                // The string alternates field names and values: cardaccount and cardissuercode
                // empty, totalamount 0, responsecode the error code.
                xmlMessageFromSever = gg.PosXml("cardaccount^^cardissuercode^^totalamount^0^responsecode^"
                    + PosResponseCodes.FATAL_ERROR.Code + "", new EFTValues()).ToString();
                return xmlMessageFromSever;
            }
            try
            {
                ProcessPOSXML posXML = new ProcessPOSXML();
                eftvalues = posXML.processIncomingXML(xml);


            }
            catch (Exception e)
            {
                Logger.Error("Could not process incoming POS XML.");
                Logger.Error("Fatal exception: " + e.Message);
                GeneratePOSXML gg = new GeneratePOSXML();
                xmlMessageFromSever = gg.PosXml("cardaccount^^cardissuercode^^totalamount^0^responsecode^"
                    + PosResponseCodes.FATAL_ERROR.Code + "", new EFTValues()).ToString();
                return xmlMessageFromSever;
            }

            
            try
	        {
                GeneratePOSXML responsexml = new GeneratePOSXML();
                string toSend = "";
                string ipAddress = eftvalues.settings.getIpAddress();
                // A null fileSystem leaves LicenseCheck with whatever file system it already uses.
                if (fileSystem != null) LicenseCheck.injectFileSystem(fileSystem);
                // The licence check runs before the IP test and short-circuits it; a failed
                // licence and a null or empty IP address both produce CANNOT_CONNECT.
                if (LicenseCheck.IsValidAndCheck(eftvalues) && ipAddress != null && ipAddress.Length > 0)
                {
                    // A missing communicationMode key throws KeyNotFoundException, which the
                    // general catch maps to FATAL_ERROR; ToLower lets "COMM" match too.
                    if (PosReceiver.data["communicationMode"].ToLower().Equals("comm"))
                    {
                        PinpadClient client = new PinpadClient();
                        toSend = client.runClient(eftvalues);
                    }
                    else
                    {
                        // Kept in the outer variable so the finally block can close it; a null
                        // pinpadSocket is passed through to PinpadClientSocket.
                        socket = new PinpadClientSocket(eftvalues, pinpadSocket);
                        toSend = socket.StartClient(eftvalues);

                    }

                }
                else
                {
                    toSend = "cardaccount^^cardissuercode^^totalamount^0^responsecode^"
                    + PosResponseCodes.CANNOT_CONNECT.Code + "";
                }
                xmlMessageFromSever = responsexml.PosXml(toSend, eftvalues).ToString();
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Connection failures map to CANNOT_CONNECT, while any other exception maps to
                // FATAL_ERROR.
                Logger.Error("Socket exception: "  + e.Message); 
                GeneratePOSXML responsexml = new GeneratePOSXML();
                xmlMessageFromSever = responsexml.PosXml("cardaccount^^cardissuercode^^totalamount^0^responsecode^" 
                    + PosResponseCodes.CANNOT_CONNECT.Code + "", eftvalues).ToString();
            }
	        catch (Exception e)
	        {
                Logger.Error("Fatal exception: " + e.Message);
                GeneratePOSXML responsexml = new GeneratePOSXML();
		        xmlMessageFromSever = responsexml.PosXml("cardaccount^^cardissuercode^^totalamount^0^responsecode^"
                    + PosResponseCodes.FATAL_ERROR.Code + "", eftvalues).ToString();
	        }
	        finally
	        {
		        // Only the socket client is closed here; the PinpadClient used in comm mode is
		        // not.
		        if (socket != null)
		        {
			        socket.Close();
		        }		
	        }
	        return xmlMessageFromSever;
        }

        /// <summary>
        /// A two-argument call binds to this overload rather than the first, because C# prefers a
        /// candidate that needs no default arguments.
        /// </summary>
        public string Process(string xml, ISocket socket)
        {
            string xmlMessageFromSever = null;
            PinpadClientSocket client = null;
            try
            {
                PosReceiver.initializeParams();
                ProcessPOSXML posXML = new ProcessPOSXML();
                EFTValues valuesIn = posXML.processIncomingXML(xml);
                GeneratePOSXML responsexml = new GeneratePOSXML();
                client = new PinpadClientSocket(valuesIn, socket);
                string result = client.StartClient(valuesIn);

                xmlMessageFromSever = responsexml.PosXml(result, valuesIn).ToString();

            }
            catch (Exception e)
            {
                Logger.Error("Error in the EFT-LORDATIX plugin.." + e.Message);
                // Callers see failure as null rather than as an error XML.
                xmlMessageFromSever = null;
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }
            return xmlMessageFromSever;
        }

        public static void initializeParams()
        {
             // properties.ini is read from the folder of the executing assembly, not the working
             // directory.
             string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
             Logger.Info("Loading properties.ini..");
             if (data.Count == 0)
             {

                 foreach (var item in File.ReadAllLines(directory + "\\properties.ini"))
                 {
                     if (String.IsNullOrWhiteSpace(item))
                     {
                         continue;
                     }
                     // The key is the text before the first '=' and the rest is rejoined, so
                     // "url=a=b" gives key "url" and value "a=b"; a line with no '=' gets an empty
                     // value, and a repeated key makes Add throw ArgumentException.
                     data.Add(item.Split('=')[0],
                         String.Join("=", item.Split('=').Skip(1).ToArray()));
                 }

             }


        }
    }
}
