/*
 * Hosts the plugin's entry points for a POS and a pinpad. The constructor sets up NLog with a
 * rolling text log and a per-instance JSON batch file, installs handlers for unhandled exceptions
 * and for loading embedded assemblies, and loads parameters through PosReceiver. DoAction hands
 * POS XML to PosReceiver, and MockDoAction parses the XML itself and drives PinpadClientSocket.
 * PinpadMessageAction talks to the pinpad directly over a SocketAdapter, using a five-digit length
 * prefix. The two pinpad paths share PosReceiver's static parameter dictionary and reload it on
 * every call.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using java.util;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using EFT_LORDATIX.Utilities;
using EFT_LORDATIX;
using EFT_LORDATIX.Models;
using EFT_LORDATIX.Socket;
using NLog.Layouts;

namespace EFT_RENLAREX
{
    public class EFTMain
    {
        public const string AssemblyVersion = "1.35.00";
        /// <summary>
        /// Folder whose *.json files are wiped on each construction; the text log target below
        /// writes into the same folder through its own literal path.
        /// </summary>
        private const string LOGS_FOLDER = "C:/EFT-RENLAREX/log";
        /// <summary>
        /// Only LogMessageToFile reads this flag; NLog output is not affected by it.
        /// </summary>
        public static Boolean SuppressLog = false;
        /// <summary>
        /// Starts equal to AssemblyVersion, but it is a mutable static, so pluginVersion returns
        /// whatever was last assigned here.
        /// </summary>
        public static string Version = AssemblyVersion;
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();

        public EFTMain()
        {
            // Registered before any other setup step, so an unhandled exception from later code in
            // this process still reaches UnhandledExceptionHandler.
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            LoggingBatchManager.CreateBatchesFolderIfNotExists();
            // A new GUID per EFTMain instance gives each instance its own JSON batch file; the
            // path must be set before jsonFileTarget below reads it.
            LoggingBatchManager.CurrentBatchFilePath = LoggingBatchManager.GetBatchFolderPath() + "/" + Guid.NewGuid() + ".json";

            // Directory.GetFiles throws DirectoryNotFoundException if the log folder does not
            // exist, which would abort the constructor here.
            foreach (var file in Directory.GetFiles(LOGS_FOLDER, "*.json"))
            {
                File.Delete(file);
            }

            var config = new LoggingConfiguration();

            // Text log rolls over once it passes about 3,000,000 bytes, and at most 5 numbered
            // archives are kept; KeepFileOpen = false reopens the file on every write.
            var fileTarget = new FileTarget("logfile")
            {
                FileName = "C:/EFT-RENLAREX/log/eft.log",
                Layout = "[${longdate}] [${level:uppercase=true}|${logger}]: ${message}${onexception:${newline}EXCEPTION\\: ${exception:format=ToString}}",
                KeepFileOpen = false,
                ArchiveFileName = @"C:/EFT-RENLAREX/log/eft.{##}.log",
                ArchiveNumbering = ArchiveNumberingMode.Rolling,
                ArchiveAboveSize = 3000000,
                MaxArchiveFiles = 5
            };

            // Each entry is one JSON object with a UTC millisecond timestamp, the level, the
            // message and an optional nested exception object holding the type and message.
            var jsonFileTarget = new FileTarget("jsonfile")
            {
                FileName = LoggingBatchManager.CurrentBatchFilePath,
                Layout = new JsonLayout()
                {
                    Attributes =
                    {
                        new JsonAttribute("date", "${date:universalTime=True:format=yyyy-MM-ddTHH\\:mm\\:ss.fff}"),
                        new JsonAttribute("level", "${level:upperCase=true}"),
                        new JsonAttribute("message", "${message}"),
                        new JsonAttribute("exception", new JsonLayout()
                        {
                            Attributes = {
                                new JsonAttribute("type", "${exception:format=:innerFormat=Type:MaxInnerExceptionLevel=1:InnerExceptionSeparator=}"),
                                new JsonAttribute("message", "${exception:format=Message}")
                            },
                            RenderEmptyObject = false
                        }, false),
                    }
                },
                KeepFileOpen = false,
                ArchiveAboveSize = 3000000,
                MaxArchiveFiles = 5
            };
            
            var consoleTarget = new ConsoleTarget("logconsole");

            // Only Info through Fatal reach either file, so Debug and Trace calls are discarded.
            config.AddRule(LogLevel.Info, LogLevel.Fatal, fileTarget);
            // The JSON target is registered by name first, because the rule on the next line
            // refers to it by that name.
            config.AddTarget("jsonfile", jsonFileTarget);
            config.AddRule(LogLevel.Info, LogLevel.Fatal, "jsonfile");
            // Assigning the configuration activates both rules; Logger calls made earlier in this
            // constructor would have no targets.
            LogManager.Configuration = config;
            
            Logger.Info("Starting up the EFT-RENLAREX v" + AssemblyVersion + " plugin..");

            // Logs only the IPv4 addresses of the local host, which helps match the machine to the
            // pinpad settings.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            Logger.Info("Local IP addresses:");
            foreach (var ip in host.AddressList)
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    Logger.Info(ip.ToString());
            var resourceNames = GetType().Assembly.GetManifestResourceNames(); // for debugging
            // IKVM assemblies are embedded as resources named "EFT_LORDATIX.IKVM.<name>.dll" and loaded
            // from memory when the runtime cannot find them on disk. A name with no matching
            // resource gives a null stream, and the handler then returns null.
            AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
            {
                // Only the simple assembly name is used, so version, culture and key in the
                // requested name are ignored when the resource is matched.
                var resourceName = "EFT_LORDATIX.IKVM." + new AssemblyName(args.Name).Name + ".dll";

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                        return null;
                    var assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };
            // Runs after the resolver is registered, so any embedded assembly it needs can still
            // be loaded.
            PosReceiver.initializeParams();
        }

        // Return plugin version
        public string pluginVersion()
        {
            return Version;
        }

        // Process request from the POS
        public string DoAction(string xml)
        {
            // A fresh PosReceiver is created per call, so the only state kept between requests
            // lives in its statics.
            PosReceiver plug = new PosReceiver();
            string output = plug.Process(xml, null, null);
            
            // Null or empty output is passed back unchanged; only the log level differs between
            // the two cases.
            if(null != output && output.Length > 0)
                Logger.Info(string.Format("Sending response to POS... \n{0}", output));
            else
                Logger.Warn(string.Format("POS response not set."));

            return output;
        }

        /// <summary>
        /// Method to run a transaction from the OPT or an emulator
        /// </summary>
        /// <param name="xml">XML received from the OPT</param>
        /// <param name="socket">Socket can be passed explicitly by an emulator</param>
        /// <returns>POS XML </returns>
        public string MockDoAction(string xml, ISocket socket)
        {
            try
            {
                // Parameters are reloaded on every call, so config file edits take effect without
                // restarting.
                PosReceiver.initializeParams(); // Load params from config file
                ProcessPOSXML processXML = new ProcessPOSXML();
                EFTValues valueStorage = processXML.processIncomingXML(xml);
                GeneratePOSXML xmlgen = new GeneratePOSXML();
                // The pinpad reply string and the parsed values together feed GeneratePOSXML; a
                // null socket is handed through as given.
                string pinpad_message = new PinpadClientSocket(valueStorage, socket).StartClient(valueStorage, false);

                string outputXML = xmlgen.PosXml(pinpad_message, valueStorage).ToString();
                return outputXML;
            }
            catch(Exception e)
            {
                // Any failure in parsing, pinpad I/O or XML generation is collapsed into a null
                // return, and only the message is logged.
                Logger.Error("Error in the EFT-LORDATIX plugin.." + e.Message);
                return null;
            }
        }


        public string PinpadMessageAction(string message)
        {
            try
            {
                PosReceiver.initializeParams(); // Load params from config file
                
                // Address, port and timeout all come from PosReceiver.data, which initializeParams
                // has just refilled.
                SocketAdapter sA = new SocketAdapter(PosReceiver.data["ipAddress"], PosReceiver.data["port"]);

                sA.Connect();
                sA.SetReceiveTimeout(PosReceiver.data["timeout"]);
                
                int status = sA.Send(message);

                // The reply begins with a five-character ASCII decimal length: for example "00042"
                // parses to 42, and the next Receive then reads exactly 42 bytes.
                string resultBuffer5 = Encoding.ASCII.GetString(sA.Receive(5), 0, 5);
                Logger.Info("Length to receive: " + resultBuffer5);
                // A header that is not numeric makes int.Parse throw, which the catch below turns
                // into a null return.
                int stringSizeNum = int.Parse(resultBuffer5);

                string strDataReceive = Encoding.ASCII.GetString(sA.Receive(stringSizeNum), 0, stringSizeNum);
                Logger.Info("\n-----------------------PINPAD----------------------------\n");
                Logger.Info("Received incoming data from the pinpad..");
                Logger.Info(strDataReceive);
                Logger.Info("\n-----------------------PINPAD----------------------------\n");
                Logger.Info("Sending ack/nack to the pinpad");
                // Byte 0x06 is the ASCII ACK control character, and it is always sent once a full
                // message has been read.
                byte[] nack = { Convert.ToByte('\u0006') };
                
                sA.Send(nack);

                // Shutdown and Close run only on success; the catch block returns without closing
                // the adapter.
                sA.Shutdown(SocketShutdown.Both);
                sA.Close();
                return strDataReceive;
            }

            catch (Exception e)
            {
                Logger.Error("Error in the EFT-LORDATIX plugin.." + e.Message);
                return null;
            }
        }


        // Writes the msg incoming from RENLAREX router to a logfile
        // This method can be updated to change the debug level, though it shouldn't be needed.
        public static void LogMessageToFile(string msg)
        {
            // When SuppressLog is true, the call does nothing at all.
            if (!SuppressLog)
            {
                System.IO.StreamWriter sw = null;
                try
                {
                    // Resolved from the executing assembly's location, not from the current
                    // directory.
                    DirectoryInfo d = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
             
                    // This log lives in a log folder next to the DLL, separate from the NLog files
                    // under the fixed C:/EFT-RENLAREX path.
                    if (!File.Exists(d.FullName + @"\log\eft.log"))
                    { 
                        Directory.CreateDirectory(d.FullName + @"\log");
                        File.Create(d.FullName + @"\log\eft.log").Close();
                        Console.WriteLine("Created \\log\\eft.log file.");
                    }
                    sw = System.IO.File.AppendText(d.FullName + @"\log\eft.log");
                    // The G format is the current culture's general date and time, and a period is
                    // appended after every message.
                    string logLine = string.Format("[{0:G}]: {1}.", System.DateTime.Now, msg);
                    sw.WriteLine(logLine);
                }
                
                finally
                {
                    // The writer is closed even when the write throws; the exception itself is not
                    // caught and reaches the caller.
                    if (sw != null)
                        sw.Close();
                }
            }
        }

        public static void CopyStream(Stream input, Stream output)
        {
            // Copies from each stream's current position in 8192-byte chunks until Read returns 0;
            // neither stream is flushed, rewound or closed.
            byte[] buffer = new byte[8192];

            int bytesRead;
            while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, bytesRead);
            }
        }

        // Reads the supported MID and the expiry date from a decrypted license file
        public static string parseLicenseFile(string fileName)
        {
            string expiryDate = null;
            string supportedMID = null;
            using (var stream = File.OpenRead(fileName))
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 128))
            {
                String line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first line containing "*," sets the MID, taken as the field after
                    // its first comma: "*,12345,x" yields "12345".
                    if (line.Contains("*,") && string.IsNullOrEmpty(supportedMID))
                    {
                        var mod = line.Split(',');
                        supportedMID = mod[1];
                    }

                    // The first line mentioning expiry in any letter case ends the scan, so a MID
                    // line after it is never read; the value is the text after its first '='.
                    if (line.ToLower().Contains("expiry"))
                    {
                        var splitLine = line.Split('=');
                        expiryDate = splitLine[1];
                        break;
                    }
                }
            }
            // A missing part becomes an empty string, so a file with neither part returns ",", and
            // the caller splits on that comma.
            return supportedMID + "," + expiryDate;
        }

        // Deprecated: Check EFT license and decrypt. This option is relevant for generating a license using PGP
        public string checkLicenseOld()
        {
            //Locate license. 
            string strPublicKeyFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            //Decrypt license
            try
            {
                // Every step below uses the DLL's own folder for lic.txt, the extracted public key
                // and the decrypted output.
                LogMessageToFile(" (" + GetType().Name + ") Current path: " + strPublicKeyFile);
                if (!File.Exists(strPublicKeyFile + @"\lic.txt"))
                {
                    LogMessageToFile(" (" + GetType().Name + ") License file is missing, please copy the 'lic.txt' file to the same folder as this DLL and try again, exiting..");
                    // Exit code 0 ends the whole host process, not just this plugin.
                    Environment.Exit(0);
                }
                CryptoManager cm = new CryptoManager();
                // The embedded public key is written to disk because CryptoManager.Decrypt takes
                // file paths.
                File.WriteAllBytes(strPublicKeyFile + @"\public.key", EFT_LORDATIX.Properties.Resources._public);

                cm.Decrypt(strPublicKeyFile + @"\Lic.txt", strPublicKeyFile + @"\public.key", strPublicKeyFile + @"\Plain.txt");
            }

            catch (Exception e)
            {
                LogMessageToFile(" (" + GetType().Name + ") Error in decrypting license file.." + e.Message);
                LogMessageToFile(" (" + GetType().Name + ") Exiting, please update lic.txt with a working version.");
                Environment.Exit(0);
            }

            //Unset temp files
            try
            {
                // The extracted key file is removed right after decryption; if it cannot be
                // deleted, the process exits.
                File.Delete(strPublicKeyFile + @"\public.key");
                LogMessageToFile(" (" + GetType().Name + ") License processed.");
            }

            catch (Exception e)
            {
                LogMessageToFile(" (" + GetType().Name + ") DLL needs Windows permission to delete temporary files from its folder, please make sure the DLL can modify this folder.. " + e.Message);
                Environment.Exit(0);
            }

            try
            {
                String[] licenseParams = parseLicenseFile(strPublicKeyFile + @"\plain.txt").Split(',');
                // The first field is the MID from parseLicenseFile, even though the variable is
                // named supportedTID.
                String supportedTID = licenseParams[0];
                string expiryDate = licenseParams[1];

                LogMessageToFile(" (" + GetType().Name + ") Supported MID is: " + supportedTID);
                LogMessageToFile(" (" + GetType().Name + ") Current RENLAREX license expires on: " + expiryDate);
                // DateTime.Parse uses the current culture, so the expiry text must match the
                // machine's date format.
                DateTime expiryDateCheck = DateTime.Parse(expiryDate);
                DateTime curDate = DateTime.Now;

                // Only whole dates are compared, so a license is still accepted on its expiry day
                // itself.
                if (expiryDateCheck.Date < curDate.Date)
                {
                    LogMessageToFile(" (" + GetType().Name + ") License expired on: " + expiryDate + ". Please generate a new license. Exiting RENLAREX..");
                    Environment.Exit(0);
                }
                return supportedTID;          
            }

            catch (Exception e)
            {
                // A parse failure here returns null instead of exiting, unlike the earlier failure
                // paths.
                LogMessageToFile(" (" + GetType().Name + ") Error extracting MID and TID from license file: " + e.Message);
                return null;
            }
           
        }

        void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject != null)
            {
                // ExceptionObject is typed as object, so it is cast before its Message and
                // StackTrace are logged.
                var exception = (Exception)e.ExceptionObject;
                Logger.Error("An unhandled exception was caught (1). " + exception.Message + "\n" + exception.StackTrace);
            }
            else
            {
                // The "(1)" and "(2)" markers show which branch ran: with or without an exception
                // object.
                Logger.Error("An unhandled exception was caught (2).");
            }
        }
    }
}
