/*
 * Decrypts the bundled licence file with RSA, reports it to a licence server over TLS 1.2, and
 * acts on the server's one-byte verdict. LicenseFileCheck decrypts Lic.txt in its constructor
 * through CryptoManager, which hands each call to a fresh RSAUtil. execute then runs
 * formatRequest, send and validate in that order. The built message passes between them in
 * messageBytes and the open connection in sslStream. RSAUtil works block by block with
 * RSA/ECB/PKCS1Padding through the Java security classes. validateServerCertificate accepts a
 * server only by comparing its chain against the bundled CA file.
 */
using EFT_LORDATIX.License;
using java.io;
using java.math;
using java.security;
using java.security.spec;
using javax.crypto;
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using EFT_RENLAREX;
using NLog;
using System.Net.Security;
using System.Net.Sockets;
using System.Linq;
using System.Collections;
using System.Security.Cryptography.X509Certificates;

namespace EFT_LORDATIX
{
    /// <summary>
    /// Each method builds a new RSAUtil and forwards its arguments, reordered to RSAUtil's source,
    /// destination, key parameter order. Failures come back as false or null because RSAUtil
    /// catches them.
    /// </summary>
    public class CryptoManager
    {
        public bool Encrypt(string filePath, string keyPath, string destFilePath)
        {
            RSAUtil rsaUtil = new RSAUtil();
            return rsaUtil.encrypt(filePath, destFilePath, keyPath);
        }

        /// <summary>
        /// Writes the decrypted result to destFilePath. It returns true only if reading, decrypting
        /// and writing all finished without an exception.
        /// </summary>
        public bool Decrypt(string filePath, string keyPath, string destFilePath)
        {
            RSAUtil rsaUtil = new RSAUtil();
            return rsaUtil.decrypt(filePath, destFilePath, keyPath);
        }

        /// <summary>
        /// Returns the decrypted text as a UTF-8 string instead of writing a file, or null on any
        /// failure.
        /// </summary>
        public string Decrypt(string filePath, string keyPath)
        {
            RSAUtil rsaUtil = new RSAUtil();
            return rsaUtil.decrypt(filePath, keyPath);
        }
    }

    /// <summary>
    /// The constructor must run first because it supplies licenseContents. When that is null,
    /// execute reports false without contacting the server.
    /// </summary>
    public class LicenseFileCheck : ILicenseCheck
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private string licenseNumber;
        private string merchantId;
        private string terminalId;

        /// <summary>
        /// Decrypted licence text, or null when Lic.txt or public.key could not be read or
        /// decrypted. Its UTF-8 byte length also sizes the replacement licence read in validate.
        /// </summary>
        private string licenseContents;
        /// <summary>
        /// Built by formatRequest and written by send.
        /// </summary>
        private byte[] messageBytes;
        /// <summary>
        /// Opened in send, then read and closed in validate, so each execute call makes one round
        /// trip on its own connection.
        /// </summary>
        private SslStream sslStream;

        // The same PEM file serves as the client certificate in the handshake and as the trust
        // anchor in validateServerCertificate (which the licence server check shares).
        private static readonly string certPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "STPI_CA.pem");

        /// <summary>
        /// Empty or null identifiers are allowed; formatRequest replaces each one with its
        /// 16-character placeholder.
        /// </summary>
        public LicenseFileCheck(string licenseNumber = "", string merchantId = "", string terminalId = "")
        {
            string baseDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            this.licenseNumber = licenseNumber;
            this.merchantId = merchantId;
            this.terminalId = terminalId;

            try
            {
                // RSAUtil.decrypt already returns null on failure. So licenseContents is null
                // either when the catch below runs or when decryption fails without throwing.
                CryptoManager cryptoManager = new CryptoManager();
                //Read and get the lic
                licenseContents = cryptoManager.Decrypt(baseDir + "\\Lic.txt", Path.Combine(baseDir, "public.key"));
            }
            catch (Exception e)
            {

                System.Console.WriteLine(e.Message);
                Logger.Error(e.Message);

                licenseContents = null;
            }
        }

        public bool execute()
        {
            if (licenseContents == null)
            {
                return false;
            }
            else
            {
                // Order matters: send writes the messageBytes that formatRequest built, and
                // validate reads from the sslStream that send opened. Exceptions from send (an
                // unparsable licensePort, a failed connection or a failed handshake) are not
                // caught here and reach the caller.
                return formatRequest().send().validate();
            }
        }

        /// <summary>
        /// Message layout: four header bytes, then 16 random characters, then the licence, merchant
        /// and terminal identifiers at 16 characters each. Next come four hex digits giving the
        /// licence length, then the licence bytes. With a 300-byte licence the total is 4 + 64 + 4
        /// + 300 = 372 bytes.
        /// </summary>
        private LicenseFileCheck formatRequest()
        {
            //Normal
            BitArray standardMsgTypeBits = new BitArray(8);
            // BitArray.CopyTo puts index 0 in the lowest bit, so setting index 7 gives 0x80. The
            // type byte below is left at 0x00.
            standardMsgTypeBits.Set(7, true);

            //Type
            BitArray initialReqTypeBits = new BitArray(8);

            //Subtype
            BitArray checkLicenseSubTypeBits = new BitArray(8);
            // Indices 0 to 3 give the subtype byte 0x0F.
            checkLicenseSubTypeBits.Set(0, true);
            checkLicenseSubTypeBits.Set(1, true);
            checkLicenseSubTypeBits.Set(2, true);
            checkLicenseSubTypeBits.Set(3, true);

            // Indices 7 and 1 give 0x82.
            BitArray noEncrytionTypeBits = new BitArray(8);
            noEncrytionTypeBits.Set(7, true);
            noEncrytionTypeBits.Set(1, true);

            // Random
            string randomString = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 16);
            // A GUID without dashes is 32 hex digits. The first 16 make a 16-byte ASCII field.
            byte[] tmp101Bytes = Encoding.UTF8.GetBytes(randomString);

            // License Number
            string licenseNumberFixed = (licenseNumber != null && licenseNumber.Length > 0) ? licenseNumber.PadLeft(16, '0') : "LIC_NOTAVAILABLE";
            // PadLeft only widens: '1234' becomes '0000000000001234', while a value longer than 16
            // characters is sent at full length. Each placeholder is exactly 16 characters.
            byte[] tmpLicenseNumberBytes = Encoding.UTF8.GetBytes(licenseNumberFixed);

            // MerchantId
            string merchantIdFixed = (merchantId != null && merchantId.Length > 0) ? merchantId.PadLeft(16, '0') : "MID_NOTAVAILABLE";
            byte[] tmpMerchantIdBytes = Encoding.UTF8.GetBytes(merchantIdFixed);

            // TerminalId
            string terminalIdFixed = (terminalId != null && terminalId.Length > 0) ? terminalId.PadLeft(16, '0') : "TID_NOTAVAILABLE";
            byte[] tmpTerminalIdBytes = Encoding.UTF8.GetBytes(terminalIdFixed);

            // License contents
            byte[] licenseBytes = Encoding.UTF8.GetBytes(licenseContents);

            // The length counts UTF-8 bytes, not characters, and is written as uppercase hex: 300
            // bytes becomes '012C'. Lengths above 0xFFFF produce more than four digits.
            byte[] tmpLicenseLengthBytes = Encoding.UTF8.GetBytes(licenseBytes.Length.ToString("X4"));

            messageBytes = new byte[]{ bitToByte(standardMsgTypeBits), bitToByte(initialReqTypeBits), bitToByte(checkLicenseSubTypeBits), bitToByte(noEncrytionTypeBits) }.Concat(tmp101Bytes).Concat(tmpLicenseNumberBytes).Concat(tmpMerchantIdBytes).Concat(tmpTerminalIdBytes).Concat(tmpLicenseLengthBytes).Concat(licenseBytes).ToArray();
            return this;
        }

        private LicenseFileCheck send()
        {
            // licenseUrl is used as the host name for TcpClient. The port falls back to 8888 when
            // licensePort is null; an unparsable value is logged and rethrown, which ends execute.
            string licenseUrl = PosReceiver.data["licenseUrl"];
            int port = 8888;
            if (PosReceiver.data["licensePort"] != null)
            {
                try
                {
                    port = Int32.Parse(PosReceiver.data["licensePort"]);
                }
                catch (System.FormatException ex)
                {
                    Logger.Error("[error] licensePort property is not formatted properly: " + "'" + port + "'");
                    throw ex;
                }
            }
            else
            {
                Logger.Error("[warning] licensePort property was not specified, port defaulting to 8888");
            }

            // The TcpClient constructor connects immediately, so an unreachable host throws here.
            TcpClient tcpClient = new TcpClient(licenseUrl, port);

            // leaveInnerStreamOpen is true, so closing sslStream does not close the TcpClient's
            // network stream. The callback decides whether the server certificate is accepted.
            sslStream = new SslStream(tcpClient.GetStream(),
                                               true,
                                               new RemoteCertificateValidationCallback(validateServerCertificate),
                                               null);

            X509CertificateCollection certCollection = new X509CertificateCollection();
            // Offered to the server as the client certificate during the handshake.
            X509Certificate certificate = X509Certificate.CreateFromCertFile(certPath);
            certCollection.Add(certificate);

            try
            {
                Logger.Info("Try authenticate as client method");
                System.Security.Authentication.SslProtocols protocol = System.Security.Authentication.SslProtocols.Tls12;
                // 'RENLAREX' is the name the server certificate is matched against; a mismatch
                // reaches validateServerCertificate as a policy error. TLS 1.2 is the only
                // protocol allowed, and false turns off revocation checking.
                sslStream.AuthenticateAsClient("RENLAREX", certCollection, protocol, false);
            }
            catch (System.Security.Authentication.AuthenticationException ex)
            {
                Logger.Error("Authenticate failed: " + ex.Message);
                if (ex.InnerException != null)
                {
                    Logger.Error("Authenticate failed (inner): " + ex.InnerException.Message);

                }
                // The connection is closed before rethrowing, so a failed handshake does not leave
                // the socket open.
                tcpClient.Close();

                throw ex;
            }

            // Flush pushes the whole request out before validate starts reading the reply.
            sslStream.Write(messageBytes);
            sslStream.Flush();
            return this;
        }

        /// <summary>
        /// Reads up to 72 bytes and uses only byte 2 as the verdict. BitConverter.ToString gives
        /// two uppercase hex digits, so 0x4F becomes '4F'. '2F' and '4F' count as valid; '3F' and
        /// any other code give false.
        /// </summary>
        private bool validate()
        {
            //3F Failure. No License update is required.
            //4F Success. License update is required.
            bool isValid = false;

            Logger.Info("Validating...");

            byte[] byteHeader = new byte[72];
            int bytes = sslStream.Read(byteHeader, 0, byteHeader.Length);

            string responseCode = BitConverter.ToString(new byte[] { byteHeader[2] });

            switch (responseCode)
            {
                case "2F":
                    isValid = true;
                    break;
                case "3F":
                    isValid = false;
                    break;
                case "4F":
                    isValid = true;
                    // Only code 4F reads anything after the header.
                    string baseDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    
                    //Saving latest license file to file system
                    byte[] licenseBytes = new byte[Encoding.UTF8.GetBytes(licenseContents).Length];
                    // The replacement licence is read in one call into a buffer sized by the
                    // current licence's UTF-8 length. It is saved over Lic.txt, the file the
                    // constructor decrypts on the next run.
                    bytes = sslStream.Read(licenseBytes, 0, licenseBytes.Length);

                    Logger.Info("Saving new license file...");

                    if (bytes > 0)
                    {
                        System.IO.File.WriteAllBytes(Path.Combine(baseDir, "Lic.txt"), licenseBytes);
                        Logger.Info("New license file saved.");
                    }
                    else
                    {
                        Logger.Info("Could not save license new file.");
                    }

                    break;
            }

            // Closing here ends the round trip; another execute call opens a fresh connection in
            // send.
            sslStream.Close();

            return isValid;
        }

        /// <summary>
        /// Packs exactly eight bits into one byte, with index 0 as the lowest bit; any other count
        /// throws ArgumentException.
        /// </summary>
        private byte bitToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }

            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }

        /// <summary>
        /// Called by SslStream during the handshake. A certificate with no policy errors passes at
        /// once, and a missing certificate fails.
        /// </summary>
        internal static bool validateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
                return true;

            if (certificate == null || (sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
                return false;

            try
            {
                // Accept the server only if its chain ends at the bundled CA certificate.
                X509Certificate2 caCertificate = new X509Certificate2(certPath);
                // Revocation is not checked and an unknown root is tolerated, so Build can succeed
                // with the bundled CA supplied only through ExtraStore. The thumbprint comparison
                // below then decides.
                X509Chain customChain = new X509Chain();
                customChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                customChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                customChain.ChainPolicy.ExtraStore.Add(caCertificate);

                if (!customChain.Build(new X509Certificate2(certificate)))
                    return false;

                // The last chain element is the root. Matching its thumbprint against the bundled
                // CA rejects chains that end at any other authority.
                X509ChainElement root = customChain.ChainElements[customChain.ChainElements.Count - 1];
                return root.Certificate.Thumbprint == caCertificate.Thumbprint;
            }
            catch (Exception e)
            {
                // Any error while loading the PEM or building the chain rejects the certificate.
                Logger.Error("Certificate validation failed: " + e.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// Encryption/Decryption with RSA
    /// </summary>
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class RSAUtil
    {
        /// <summary>
        /// Runs one block through a new RSA/ECB/PKCS1Padding cipher. type follows Java's Cipher
        /// constants, ENCRYPT_MODE 1 and DECRYPT_MODE 2. Any other value leaves the cipher
        /// uninitialised, and doFinal then throws.
        /// </summary>
        private byte[] encdec(byte[] text, Key key, int type)
        {
            byte[] dectyptedText = null;
            // get an RSA cipher object and print the provider  
            Cipher cipher = Cipher.getInstance("RSA/ECB/PKCS1Padding");
            System.Console.WriteLine("nProvider is: " + cipher.getProvider().getInfo());
            // encrypt or decrypt the text with the given key 
            if (type == 1)
                cipher.init(Cipher.ENCRYPT_MODE, key);

            if (type == 2)
                cipher.init(Cipher.DECRYPT_MODE, key);

            dectyptedText = cipher.doFinal(text);

            return dectyptedText;
        }

        // Read the key from the key file  
        public Key readKeyFromFileGen(string keyFileName, int type)
        {
            // Builds an RSA key from the modulus and exponent below: type 1 gives a PrivateKey,
            // type 2 a PublicKey, and any other type returns null. public.key in the assembly
            // folder and keyFileName must both be readable, or the call throws before a key is
            // built. keyFileName is also opened as an ObjectInputStream, whose constructor reads a
            // serialization header.
            String baseDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            String[] lines = System.IO.File.ReadAllLines(baseDir + "\\public.key");

            InputStream inp = new FileInputStream(keyFileName);
            using (ObjectInputStream key_os = new ObjectInputStream(new BufferedInputStream(inp)))
            {
                BigInteger exponent = null;
                BigInteger modulus = null;

                modulus = new BigInteger("92236922983035231189741069360516293121851675788661288729759519421674382904809771578490596665575850773594086613817406107834012365704348912059021807324456463573320156739869641306785710858108095147678558960121130394652635155723229874743850205090471178961474250867690335499968304989227681770439903897295541109103");
                exponent = new BigInteger("65537");

                if (type == 1)
                {
                    RSAPrivateKeySpec keySpec = new RSAPrivateKeySpec(modulus, exponent);
                    KeyFactory fact = KeyFactory.getInstance("RSA");
                    PrivateKey priKey = fact.generatePrivate(keySpec);

                    return priKey;
                }
                else if (type == 2)
                {
                    RSAPublicKeySpec keySpec = new RSAPublicKeySpec(modulus, exponent);
                    KeyFactory fact = KeyFactory.getInstance("RSA");
                    java.security.PublicKey pubKey = fact.generatePublic(keySpec);

                    return pubKey;
                }
            }

            return null;
        }

        // Encrypt/Decrypt files  
        public void encryptDecryptFile(string srcFileName, string destFileName, Key key, int cipherMode)
        {
            // Streams srcFileName through the cipher block by block and writes each output block
            // to destFileName, replacing any previous content.
            OutputStream outputStream = null;
            InputStream inputStream = null;

            try
            {
                Cipher cipher = Cipher.getInstance("RSA/ECB/PKCS1Padding");
                // Plaintext is read in 100-byte chunks and ciphertext in 128-byte chunks, and each
                // chunk is one RSA operation. PKCS#1 v1.5 padding lets a block carry at most the
                // key length in bytes minus 11. Decryption treats each 128-byte chunk as one whole
                // ciphertext block. Example: a 250-byte file encrypts as chunks of 100, 100 and
                // 50.
                byte[] inputBytes = (cipherMode == Cipher.ENCRYPT_MODE) ? new byte[100] : new byte[128];
                cipher.init(cipherMode, key);

                java.io.File file = new java.io.File(destFileName);
                if (!System.IO.File.Exists(destFileName))
                    file.createNewFile();

                outputStream = new FileOutputStream(destFileName);
                inputStream = new FileInputStream(srcFileName);

                int readLength;
                // read returns -1 at end of file. copyBytes trims a short final read, so stale
                // bytes left from the previous chunk are not processed.
                while ((readLength = inputStream.read(inputBytes)) != -1)
                {
                    byte[] outPutBytes = null;
                    if (cipherMode == Cipher.ENCRYPT_MODE)
                    {
                        outPutBytes = encdec(copyBytes(inputBytes, readLength), key, Cipher.ENCRYPT_MODE);
                    }
                    else
                    {
                        outPutBytes = encdec(copyBytes(inputBytes, readLength), key, Cipher.DECRYPT_MODE);
                    }
                    outputStream.write(outPutBytes);
                }

                outputStream.flush();
            }
            finally
            {
                // Both streams are closed even when a block fails; the exception then propagates
                // to encrypt or decrypt.
                if (outputStream != null)
                    outputStream.close();

                if (inputStream != null)
                    inputStream.close();
            }
        }

        /// <summary>
        /// Uses the same block loop as the file overload but returns bytes instead of writing a
        /// file. An empty source returns null.
        /// </summary>
        public byte[] encryptDecryptFile(string srcFileName, Key key, int cipherMode)
        {
            byte[] outPutBytes = null;
            InputStream inputStream = null;

            try
            {
                Cipher cipher = Cipher.getInstance("RSA/ECB/PKCS1Padding");
                byte[] inputBytes = (cipherMode == Cipher.ENCRYPT_MODE) ? new byte[100] : new byte[128];
                cipher.init(cipherMode, key);

                inputStream = new FileInputStream(srcFileName);

                int readLength;
                
                while ((readLength = inputStream.read(inputBytes)) != -1)
                {
                    if (cipherMode == Cipher.ENCRYPT_MODE)
                    {
                        outPutBytes = encdec(copyBytes(inputBytes, readLength), key, Cipher.ENCRYPT_MODE);
                    }
                    else
                    {
                        outPutBytes = encdec(copyBytes(inputBytes, readLength), key, Cipher.DECRYPT_MODE);
                    }
                }
            }
            finally
            {
                if (inputStream != null)
                    inputStream.close();
            }

            return outPutBytes;
        }

        /// <summary>
        /// Returns the buffer itself when it was filled, otherwise a trimmed copy: a 50-byte read
        /// into a 100-byte buffer yields a new 50-byte array. encdec consumes the shared buffer
        /// fully before the next read overwrites it.
        /// </summary>
        private byte[] copyBytes(byte[] arr, int length)
        {
            byte[] outArr = null;
            if (arr.Length == length)
            {
                outArr = arr;
            }
            else
            {
                outArr = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    outArr[i] = arr[i];
                }
            }
            return outArr;
        }

        /// <summary>
        /// Any exception, including an unreadable key file or a failed cast, is reported as false.
        /// </summary>
        public bool encrypt(String licPath, String licEncPath, String privateKeyPath)
        {
            try
            {
                PrivateKey privateKey = (PrivateKey)readKeyFromFileGen(privateKeyPath, 1);

                encryptDecryptFile(licPath, licEncPath, privateKey, Cipher.ENCRYPT_MODE);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only when every block was decrypted and written; any exception gives false.
        /// </summary>
        public bool decrypt(string licEncPath, string licDecPath, string publicKeyPath)
        {
            try
            {
                java.security.PublicKey publicKeyDec = (java.security.PublicKey)readKeyFromFileGen(publicKeyPath, 2);

                encryptDecryptFile(licEncPath, licDecPath, publicKeyDec, Cipher.DECRYPT_MODE);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Returns null on any failure, which LicenseFileCheck treats as no licence.
        /// </summary>
        public string decrypt(string licEndPath, string publicKeyPath)
        {
            try
            {
                java.security.PublicKey publicKeyDec = (java.security.PublicKey)readKeyFromFileGen(publicKeyPath, 2);
                return Encoding.UTF8.GetString(encryptDecryptFile(licEndPath, publicKeyDec, Cipher.DECRYPT_MODE));
            }
            catch (Exception e)
            {
                return null;
            }
        }
    }


}
