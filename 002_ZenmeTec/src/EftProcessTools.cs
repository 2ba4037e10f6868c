/*
 * Collects shared helpers for framed messages and receipts. They cover control-byte constants with
 * LRC checksum creation and checking, French and English message text, column padding for
 * fixed-width receipt lines, masking of sensitive values before logging, accent removal,
 * percent-code replacement, timestamp strings, and append-only file logging with retries. Most
 * helpers are static and hold no state. The instance methods read or write the static Globals
 * merchant fields, and every log line carries the assembly version, which is read once into a
 * static field. Ticket lines are built either as comma-terminated JSON-style fragments through
 * BlankLine and AddLineToTicket, or as square-bracket tags through the nested
 * TaggedReceiptBuilder, whose ToJson slices the finished markup into chunks of at most 500
 * characters for serialization.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using static ZenmeTec.EftProcessTools.TaggedReceiptBuilder;

namespace ZenmeTec
{
    public class EftProcessTools
    {
        /// <summary>
        /// ASCII control bytes shared by the checksum, conversion and logging helpers below.
        /// ReplaceControlChar gives printable labels only to ACK, NAK, STX, ETX, FS, GS and RS, so
        /// the other bytes pass through it unchanged.
        /// </summary>
        public const byte NUL = 0x00;
        public const byte ACK = 0x06;
        public const byte NAK = 0x15;
        public const byte STX = 0x02;
        public const byte ETX = 0x03;
        public const byte EOT = 0x04;
        public const byte FS = 0x1C;
        public const byte GS = 0x1D;
        public const byte RS = 0x1E;
        public const byte HeartBeat = (byte)0x11;
        public const byte FDFS = (byte)'^';
        public const byte LF = (byte)'\n';
        public const byte ETB = (byte)0x17;
        public const byte SUB = (byte)0x1A;
        public const byte ESC = (byte)0x1B;
        public const byte QUOTE = (byte)'\"';
        public const int MAX_TIP_PRESET = 3;
        /// <summary>
        /// Read once, when the type is first used, and written as major.minor.build into every line
        /// LogToFile produces. The revision number is left out.
        /// </summary>
        private static Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Maps a known error code to a fixed upper-case message in the chosen language. Codes are
        /// matched exactly and case-sensitively. Any unknown code, and any language value other
        /// than French or English, returns the input string unchanged, so the result is never empty
        /// unless the input was.
        /// </summary>
        public string AckrooFormattedErrorMessage(int language, string message, string logPath)
        {
            string ackMessage = "";
            try
            {
                // language is compared with the integer values of the Language enum, so callers
                // pass the enum member cast to int.
                switch (language)
                {
                    case ((int)Language.French):
                        switch (message)
                        {
                            case "MissingParameter":
                                {
                                    ackMessage = "UN PARAMETRE EST MANQUANT";
                                }
                                break;
                            case "DeviceInvalid":
                                {
                                    ackMessage = "L'APPAREIL EST INVALIDE / N'EXISTE PAS";
                                }
                                break;
                            case "DeviceInvalidForBusiness":
                                {
                                    ackMessage = "L'APPAREIL N'EST PAS AUTORISE POUR CETTE ENTREPRISE PARTICIPANTE";
                                }
                                break;
                            case "DeviceSuspended":
                                {
                                    ackMessage = "L'UTLISATION DE CET APPAREIL EST SUSPENDU";
                                }
                                break;
                            case "CardInvalid":
                                {
                                    ackMessage = "LA CARTE EST INVALIDE / N'EXISTE PAS";
                                }
                                break;
                            case "CardInvalidForBusiness":
                                {
                                    ackMessage = "LA CARTE NE PEUT PAS ETRE UTILISEE DANS CETTE ENTREPRISE PARTICIPANTE";
                                }
                                break;
                            case "CardRestricted":
                                {
                                    ackMessage = "LA CARTE EST RESTREINTE / NE PEUT PAS ETRE UTILISEE POUR CE TYPE DE TRANSACTION";
                                }
                                break;
                            case "CardNotActive":
                                {
                                    ackMessage = "LA CARTE N'EST PAS ACTIVE";
                                }
                                break;
                            case "CardAlreadyActive":
                                {
                                    ackMessage = "LA CARTE A DEJA ETE ACTIVEE";
                                }
                                break;
                            case "AckrIDInvalid":
                                {
                                    ackMessage = "L'IDENTIFIANT ACKROO NE CORRESPOND PAS A CELUI SUR LA CARTE";
                                }
                                break;
                            case "TxnAmountNegative":
                                {
                                    ackMessage = "LE MONTANT DE LA TRANSACTION EST NEGATIF";
                                }
                                break;
                            case "CannotFundFixedValueCard":
                                {
                                    ackMessage = "LE MONTANT DE LA CARTE CADEAU NE CORRESPOND PAS À LA VALEUR FIXE DE LA CARTE";
                                }
                                break;
                            case "TxnAmountNegligible":
                                {
                                    ackMessage = "LE MONTANT DE LA TRANSACTION EST NUL";
                                }
                                break;
                            case "TxnAmountTooBig":
                                {
                                    ackMessage = "LE MONTANT DE LA TRANSACTION EST TROP ELEVE";
                                }
                                break;
                            case "InsufficientFunds":
                                {
                                    ackMessage = "LE SOLDE SUR LA CARTE EST INSUFFISANT POUR CE MONTANT DE RACHAT";
                                }
                                break;
                            case "CardInvalidForTxn":
                                {
                                    ackMessage = "LA TRANSACTION NEST PAS RELIEE A CETTE CARTE";
                                }
                                break;
                            case "TxnNotFound":
                                {
                                    ackMessage = "LA TRANSACTION NE PEUT PAS ETRE TROUVEE";
                                }
                                break;
                            case "TxnAlreadyReversed":
                                {
                                    ackMessage = "LA TRANSACTION A DEJA ETE ANNULEE";
                                }
                                break;
                            case "PromoReversalNotPossible":
                                {
                                    ackMessage = "LA PROMOTION NE PEUT ETRE ANNULEE";
                                }
                                break;
                            case "Unauthorized":
                                {
                                    ackMessage = "NON AUTORISE";
                                }
                                break;
                            // An unrecognised code falls back to the raw code text rather than to
                            // an empty string.
                            default:
                                {
                                    ackMessage = message;
                                }
                                break;
                        }
                        break;

                    case ((int)Language.English):
                        switch (message)
                        {
                            case "MissingParameter":
                                {
                                    ackMessage = "A PARAMETER IS MISSING";
                                }
                                break;
                            case "DeviceInvalid":
                                {
                                    ackMessage = "THE DEVICE IS INVALID / DOES NOT EXIST";
                                }
                                break;
                            case "DeviceInvalidForBusiness":
                                {
                                    ackMessage = "THE DEVICE IS NOT AUTHORIZED FOR THIS PARTICIPATING BUSINESS";
                                }
                                break;
                            case "DeviceSuspended":
                                {
                                    ackMessage = "THE DEVICE IS SUSPENDED";
                                }
                                break;
                            case "CardInvalid":
                                {
                                    ackMessage = "THE CARD IS INVALID / DOES NOT EXIST";
                                }
                                break;
                            case "CardInvalidForBusiness":
                                {
                                    ackMessage = "THE CARD CANNOT BE USED AT THIS PARTICIPATING BUSINESS";
                                }
                                break;
                            case "CardRestricted":
                                {
                                    ackMessage = "THE CARD IS RESTRICTED / CANNOT BE USED FOR THIS TRANSACTION TYPE";
                                }
                                break;
                            case "CardNotActive":
                                {
                                    ackMessage = "THE CARD IS NOT ACTIVE";
                                }
                                break;
                            case "CardAlreadyActive":
                                {
                                    ackMessage = "CARD HAS ALREADY BEEN ACTIVATED";
                                }
                                break;
                            case "AckrIDInvalid":
                                {
                                    ackMessage = "THE ACKROO ID DOEST NOT MATCH THAT ON CARD";
                                }
                                break;
                            case "TxnAmountNegative":
                                {
                                    ackMessage = "THE TRANSACTION AMOUNT IS NEGATIVE";
                                }
                                break;
                            case "CannotFundFixedValueCard":
                                {
                                    ackMessage = "THE GIFT FUND AMOUNT DOES NOT MATCH FIXED VALUE OF CARD";
                                }
                                break;
                            case "TxnAmountNegligible":
                                {
                                    ackMessage = "THE TRANSACTION AMOUNT IS NEGLIGIBLE";
                                }
                                break;
                            case "TxnAmountTooBig":
                                {
                                    ackMessage = "THE TRANSACTION AMOUNT IS TOO BIG";
                                }
                                break;
                            case "InsufficientFunds":
                                {
                                    ackMessage = "THE BALANCE ON CARD IS INSUFFICIENT FOR THIS REDEMPTION AMOUNT";
                                }
                                break;
                            case "CardInvalidForTxn":
                                {
                                    ackMessage = "THE TRANSACTION IS NOT OWNED BY THIS CARD";
                                }
                                break;
                            case "TxnNotFound":
                                {
                                    ackMessage = "THE TRANSACTION COULD NOT BE FOUND";
                                }
                                break;
                            case "TxnAlreadyReversed":
                                {
                                    ackMessage = "THE TRANSACTION HAS ALREADY BEEN REVERSED";
                                }
                                break;
                            case "PromoReversalNotPossible":
                                {
                                    ackMessage = "PROMOTION CAN NOT BE REVERSED";
                                }
                                break;
                            case "Unauthorized":
                                {
                                    ackMessage = "UNAUTHORIZED";
                                }
                                break;
                            default:
                                {
                                    ackMessage = message;
                                }
                                break;
                        }
                        break;

                    default:
                        {
                            ackMessage = message;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // On an exception the error is appended to the log and the raw code is returned,
                // so the method still yields a string.
                LogToFile("***Erreur avec " + message + ": " + e.ToString(), logPath);
                ackMessage = message;
            }

            return ackMessage;
        }

        /// <summary>
        /// Searches every non-neutral culture known to the machine for a region whose ISO currency
        /// code equals the argument, and returns that region's local symbol. Matching is exact and
        /// case-sensitive, so lower-case codes find nothing. Several regions can share one code, so
        /// the symbol comes from whichever matching region is enumerated first, and the result
        /// depends on the cultures installed on the host.
        /// </summary>
        public bool TryGetCurrencySymbol(string ISOCurrencySymbol, out string symbol)
        {
            symbol = Enumerable.FirstOrDefault<string>(Enumerable.Select<RegionInfo, string>(Enumerable.Where<RegionInfo>(Enumerable.Select<CultureInfo, RegionInfo>(Enumerable.Where<CultureInfo>(CultureInfo.GetCultures(CultureTypes.AllCultures), (CultureInfo c) => !c.IsNeutralCulture), delegate (CultureInfo culture)
            {
                try
                {
                    // Some cultures cannot produce a RegionInfo and throw here; the invariant
                    // culture's LCID is one example. Those cultures become null, and the next
                    // predicate filters them out.
                    return new RegionInfo(culture.LCID);
                }
                catch
                {
                    return null;
                }
            }), (RegionInfo ri) => ri != null && ri.ISOCurrencySymbol == ISOCurrencySymbol), (RegionInfo ri) => ri.CurrencySymbol));
            // When false is returned, no region matched and symbol is null.
            return symbol != null;
        }

        /// <summary>
        /// Mutateur: Nom du commerce
        /// </summary>
        public void SetMerchantNameAndAddress(string MerchantName, string MerchantAddress1, string MerchantAddress2)
        {
            // The values are stored in static Globals fields, so they are shared by every instance
            // and are read back by GetMerchantNameAndAddress.
            Globals.MerchantName = MerchantName;
            Globals.MerchantAddress1 = MerchantAddress1;
            Globals.MerchantAddress2 = MerchantAddress2;
        }

        /// <summary>
        /// Accesseur: Nom du commerce
        /// </summary>
        public void GetMerchantNameAndAddress(ref string MerchantName, ref string MerchantAddress1, ref string MerchantAddress2)
        {
            // The ref arguments are overwritten with whatever Globals currently holds, not
            // combined with their old values.
            MerchantName = Globals.MerchantName;
            MerchantAddress1 = Globals.MerchantAddress1;
            MerchantAddress2 = Globals.MerchantAddress2;
        }

        /// <summary>
        /// Calculer la valeur de LRC (Longitudinal Redundancy Check a partir d'une String en parametre
        /// </summary>
        public char GetLRC(string request)
        {
            // XORs the ASCII code of every character, so the checksum covers the whole string and
            // skips no framing byte. Characters outside ASCII are encoded as '?' (0x3F) before the
            // XOR. Example: "AB" gives 0x41 ^ 0x42 = 0x03, and an empty string returns char 0.
            int lrc = 0;
            for (int j = 0; j < request.Length; j++)
            {
                lrc ^= Encoding.ASCII.GetBytes(request.Substring(j, 1))[0];
            }
            return (char)lrc;
        }

        /// <summary>
        /// Excludes the first byte, XORs every byte from index 1 through the next-to-last, and
        /// compares the result with the last byte. Example: STX, 0x41, ETX, 0x42 passes because
        /// 0x41 ^ 0x03 = 0x42. Running GetLRC on the same bytes without the first and last
        /// therefore gives the expected final byte.
        /// </summary>
        public static bool ValidateLRC(List<byte> msg)
        {
            int lrc = 0;
            // Fewer than three bytes cannot hold a leading byte, a covered byte and a checksum, so
            // such messages are rejected at once.
            if (msg.Count < 3)
            {
                return false;
            }
            for (int j = 1; j < msg.Count - 1; j++)
            {
                lrc ^= msg[j];
            }
            string s = "";
            msg.ForEach(x => s += " " + x.ToString());
            return lrc == msg[msg.Count - 1];
        }

        /// <summary>
        /// Replace control char with wanted string
        /// </summary>
        public static string ReplaceControlChar(string message)
        {
            // Each listed control byte becomes a starred label, so the frame STX A ETX reads
            // *STX*A*ETX*. The labels are made only of printable characters, so later replacements
            // in the chain never match text inserted by earlier ones.
            string s = message.Replace(Convert.ToChar(EftProcessTools.ACK).ToString(), "*ACK*").Replace(Convert.ToChar(EftProcessTools.NAK).ToString(), "*NAK*").Replace(Convert.ToChar(EftProcessTools.STX).ToString(), "*STX*").Replace(Convert.ToChar(EftProcessTools.ETX).ToString(), "*ETX*").Replace(Convert.ToChar(EftProcessTools.FS).ToString(), "*FS*").Replace(Convert.ToChar(EftProcessTools.GS).ToString(), "*GS*").Replace(Convert.ToChar(EftProcessTools.RS).ToString(), "*RS*");
            return s;
        }



        /// <summary>
        /// Ajoute des espaces a la fin du text pour avoir une longueur = a totalSize de caracteres
        /// </summary>
        public static string TextWithSpaceAtTheEnd(string text, int totalSize)
        {
            // Default left alignment: padding goes on the right only.
            return TextWithSpaceAtTheEnd(text, totalSize, false);
        }

        /// <summary>
        /// Overload pour pouvoir centrer si besoin
        /// </summary>
        public static string TextWithSpaceAtTheEnd(string text, int totalSize, bool centered)
        {
            // Fits text to totalSize columns. Text that is too long is cut to totalSize first. A
            // totalSize of zero or less returns the text untouched, and null text throws on the
            // Length check.
            string s = "";
            int numberOfSpaces = 0;
            if (totalSize > 0)
            {
                if (text.Length > totalSize)
                {
                    text = text.Substring(0, totalSize);
                }
                if (centered == false)
                {
                    numberOfSpaces = totalSize - text.Length;
                    if (numberOfSpaces > 0)
                    {
                        s = text + new string(' ', numberOfSpaces);
                    }
                    else
                    {
                        s = text;
                    }
                }
                else
                {
                    // Integer division puts the smaller half on the left. Example: "AB" in 7
                    // columns gets (7-2)/2 = 2 spaces before it and then 7-4 = 3 after, giving "
                    // AB   ". When only one column is spare the half is 0 and the text comes back
                    // unpadded, so 6 characters in 7 columns stay 6 wide.
                    numberOfSpaces = (totalSize - text.Length) / 2;
                    if (numberOfSpaces > 0)
                    {
                        text = new string(' ', numberOfSpaces) + text;
                        numberOfSpaces = totalSize - text.Length;
                        s = text + new string(' ', numberOfSpaces);
                    }
                    else
                    {
                        s = text;
                    }
                }
            }
            else
            {
                s = text;
            }
            return s;
        }

        /// <summary>
        /// Aligne text1 à gauche, text2 à droite et insere le nombre de space necessaire
        /// </summary>
        public static string TextWithSpaceBetween(string text1, string text2, int totalSize)
        {
            // Fills the gap so the line is exactly totalSize wide. Example: "TOTAL" and "12.00" in
            // 20 columns get 10 spaces between them. When the two texts together reach or exceed
            // totalSize, or totalSize is not positive, they are joined with no space and nothing
            // is cut, so the line can be wider than totalSize.
            string s = "";
            int numberOfSpaces = 0;

            if (totalSize > 0) //faut pas dépasser alloné
            {
                // The comparison is strict. Texts that exactly fill the width take the joining
                // branch, which gives the same text that zero padding would.
                if (text1.Length + text2.Length < totalSize)
                {
                    numberOfSpaces = totalSize - (text1.Length + text2.Length);
                    s = text1 + new string(' ', numberOfSpaces) + text2;
                }
                else
                {
                    s = text1 + text2;
                    return s;
                }
            }
            else
            {
                s = text1 + text2;
                return s;
            }

            return s;
        }

        /// <summary>
        /// retourne la date courante
        /// </summary>
        public static string DateCourante()     //retourne la date courante
        {
            // The slashes are inserted by hand so they stay literal; a '/' inside a custom format
            // string is replaced by the current culture's date separator. The result always reads
            // MM/dd/yyyy in local time.
            string date = DateTime.Now.ToString("MMddyyyy");
            date = date.Substring(0, 2) + "/" + date.Substring(2, 2) + "/" + date.Substring(4, 4);
            return date;
        }

        /// <summary>
        /// retourne l'heure courante
        /// </summary>
        public static string HeureCourante()      //retourne l'heure courante
        {
            // Local clock, 24-hour format, with two digits per field.
            return DateTime.Now.ToString("HH:mm:ss");
        }

        /// <summary>
        /// Format Longueur + Chaine
        /// </summary>
        public string LongueurChaine(string Message, int longueurPadding)
        {
            // Returns only the length of Message as zero-padded decimal, so a 7-character message
            // with padding 3 gives "007". If the length has more digits than longueurPadding, the
            // negative repeat count makes the string constructor throw.
            string s = Convert.ToString(Message.Length);
            s = new string('0', longueurPadding - s.Length) + s;
            return s;
        }

        /// <summary>
        /// Format Longueur + Chaine
        /// </summary>
        public string ConcateneLongueurChaine(string message, int longueurPadding)
        {
            // Builds the same zero-padded length as LongueurChaine, followed by the message
            // itself, so "HELLO" with padding 4 gives "0005HELLO".
            string s = Convert.ToString(message.Length);
            s = new string('0', longueurPadding - s.Length) + s;
            s = s + message;
            return s;
        }

        /// <summary>
        /// Ajoute des espaces au ticket pour creer un ligne blanche
        /// </summary>
        public void BlankLine(ref string ticket, ref int nbLignes, int lineType = 0)
        {
            // Appends one JSON-style object holding 40 spaces (centering an empty string pads 20
            // on each side) with the given font code, and counts it in nbLignes. Every fragment
            // ends with a comma, so the accumulated ticket is a comma-separated sequence rather
            // than a complete JSON document.
            ticket = ticket + "{ \"Font\": " + lineType + ", \"Text\": \"" + EftProcessTools.TextWithSpaceAtTheEnd("", 40, true) + "\" },";
            nbLignes = nbLignes + 1;
        }

        /// <summary>
        /// Ajoute une ligne au ticket
        /// </summary>
        public void AddLineToTicket(ref string ticket, ref int nbLignes, ref int lineType, ref string desc)
        {
            // desc is placed between the quotes of the Text value exactly as given. lineType and
            // desc are passed by reference but are only read.
            ticket = ticket + "{ \"Font\": " + lineType + ", \"Text\": \"" + desc + "\" },";
            nbLignes = nbLignes + 1;
        }

        /// <summary>
        /// Message a afficher/inserer sur le ticket si transaction approuvee
        /// </summary>
        public string SuccessMessage(int language)
        {
            // Any language code other than French or English returns an empty string, and
            // ConnectionErrorMessage and ZeroAmountMessage below behave the same way.
            string message = "";
            if (language == ((int)Language.French))
            {
                message = "SUCCÈS";
            }
            else if (language == ((int)Language.English))
            {
                message = "SUCCESS";
            }
            return message;
        }

        public string ConnectionErrorMessage(int language)
        {
            string message = "";
            if (language == ((int)Language.French))
            {
                message = "ERREUR DE CONNEXION";
            }
            else if (language == ((int)Language.English))
            {
                message = "CONNECTION ERROR";
            }
            return message;
        }

        /// <summary>
        /// Message a afficher/inserer sur le ticket si le montant a zero
        /// </summary>
        public string ZeroAmountMessage(int language)
        {
            string message = "";
            if (language == ((int)Language.French))
            {
                message = "MONTANT A ZÉRO";
            }
            else if (language == ((int)Language.English))
            {
                message = "ZERO AMOUNT";
            }
            return message;
        }

        /// <summary>
        /// shows password as a char 'x' repeated for the length of password
        /// </summary>
        public static string GetMaskedPassword(string noPassword)
        {
            // The output keeps the input's length, so a log still shows how many characters were
            // entered; an empty password gives an empty string.
            return new string('x', noPassword.Length);
        }

        /// <summary>
        /// Retirer les mentions sensibles pour ajouter au log
        /// </summary>
        public static string GetMaskedLogMessage(string messageForLog, string logPath, params string[] infos)
        {
            try
            {
                // Masks each value in infos in turn by replacing every occurrence with the same
                // number of x characters. Example: "USER=ab PIN=1234" with infos "ab" and "1234"
                // becomes "USER=xx PIN=xxxx". An empty message is returned without scanning.
                if (messageForLog != "")
                {
                    foreach (string info in infos)
                    {
                        messageForLog = ModifyMessageForLog(messageForLog, info, logPath);
                    }
                }
            }
            catch (Exception e) { LogToFile("***Error: " + e.Message, logPath); }
            return messageForLog;
        }

        /// <summary>
        /// Replace a string inside a message string by x characters
        /// </summary>
        public static string ModifyMessageForLog(string message, string info, string logPath)
        {
            try
            {
                // String.Replace throws on an empty search string, so empty values are skipped
                // here. A null value passes this test, throws inside Replace, and is logged by the
                // catch, leaving the message as it was.
                if (info != "")
                {
                    var scramble = new string('x', info.Length);
                    message = message.Replace(info, scramble);
                }
            }
            catch (Exception e) { LogToFile("***Error: " + e.Message, logPath); }

            return message;
        }

        public static string EnleverAccents(string chaine)
        {
            // Form D splits an accented letter into its base letter plus combining marks. Dropping
            // the NonSpacingMark characters and recomposing leaves the base letters, so "Élève"
            // becomes "Eleve". Letters with no decomposition, such as æ or ø, are kept as they
            // are.
            string normalized = chaine.Normalize(NormalizationForm.FormD);
            StringBuilder stringBuilder = new StringBuilder();
            foreach (char c in normalized)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(c);
                }
            }
            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string RemplaceCaracteresChaineXml(string chaine)
        {
            // Replaces a fixed list of upper-case percent codes with characters or plain letters,
            // one full pass per code in the order written. Matching is ordinal and case-sensitive,
            // so lower-case hex such as %e9 is left alone, and codes missing from the list stay
            // encoded.
            chaine = chaine.Replace("%20", " ");
            chaine = chaine.Replace("%21", "!");
            chaine = chaine.Replace("%22", "\"");
            chaine = chaine.Replace("%23", "#");
            chaine = chaine.Replace("%24", "$");
            // %25 turns into % partway through the list, so a sequence it creates can be decoded
            // by a later step: "%252A" becomes "%2A" here and then "*" at the %2A step.
            chaine = chaine.Replace("%25", "%");
            chaine = chaine.Replace("%26", "&");
            chaine = chaine.Replace("%27", "\'");
            chaine = chaine.Replace("%28", "(");
            chaine = chaine.Replace("%29", ")");
            chaine = chaine.Replace("%2A", "*");
            chaine = chaine.Replace("%2B", "+");
            chaine = chaine.Replace("%2C", ",");
            chaine = chaine.Replace("%2D", "-");
            chaine = chaine.Replace("%2E", ".");
            chaine = chaine.Replace("%2F", "/");
            chaine = chaine.Replace("%3A", ":");
            chaine = chaine.Replace("%3B", ";");
            chaine = chaine.Replace("%3C", "<");
            chaine = chaine.Replace("%3D", "=");
            chaine = chaine.Replace("%3E", ">");
            chaine = chaine.Replace("%3F", "?");
            chaine = chaine.Replace("%40", "@");
            chaine = chaine.Replace("%5B", "[");
            chaine = chaine.Replace("%5C", "\\");
            chaine = chaine.Replace("%5D", "]");
            chaine = chaine.Replace("%5E", "^");
            chaine = chaine.Replace("%5F", "_");
            chaine = chaine.Replace("%60", "`");
            chaine = chaine.Replace("%7B", "{");
            chaine = chaine.Replace("%7C", "|");
            chaine = chaine.Replace("%7D", "}");
            chaine = chaine.Replace("%7E", "~");
            chaine = chaine.Replace("%92", "'");
            chaine = chaine.Replace("%96", "-");
            // The letter codes lose their accents and map to plain base letters, capital or small
            // as listed; two codes become the pairs AE and ae.
            chaine = chaine.Replace("%C0", "A");
            chaine = chaine.Replace("%C1", "A");
            chaine = chaine.Replace("%C2", "A");
            chaine = chaine.Replace("%C3", "A");
            chaine = chaine.Replace("%C4", "A");
            chaine = chaine.Replace("%C5", "A");
            chaine = chaine.Replace("%C6", "AE");
            chaine = chaine.Replace("%C7", "C");
            chaine = chaine.Replace("%C8", "E");
            chaine = chaine.Replace("%C9", "E");
            chaine = chaine.Replace("%CA", "E");
            chaine = chaine.Replace("%CB", "E");
            chaine = chaine.Replace("%CC", "I");
            chaine = chaine.Replace("%CD", "I");
            chaine = chaine.Replace("%CE", "I");
            chaine = chaine.Replace("%CF", "I");
            chaine = chaine.Replace("%D0", "O");
            chaine = chaine.Replace("%D1", "N");
            chaine = chaine.Replace("%D2", "O");
            chaine = chaine.Replace("%D3", "O");
            chaine = chaine.Replace("%D4", "O");
            chaine = chaine.Replace("%D5", "O");
            chaine = chaine.Replace("%D6", "O");
            chaine = chaine.Replace("%D9", "U");
            chaine = chaine.Replace("%DA", "U");
            chaine = chaine.Replace("%DB", "U");
            chaine = chaine.Replace("%DC", "U");
            chaine = chaine.Replace("%E0", "a");
            chaine = chaine.Replace("%E1", "a");
            chaine = chaine.Replace("%E2", "a");
            chaine = chaine.Replace("%E3", "a");
            chaine = chaine.Replace("%E4", "a");
            chaine = chaine.Replace("%E5", "a");
            chaine = chaine.Replace("%E6", "ae");
            chaine = chaine.Replace("%E7", "c");
            chaine = chaine.Replace("%E8", "e");
            chaine = chaine.Replace("%E9", "e");
            chaine = chaine.Replace("%EA", "e");
            chaine = chaine.Replace("%EB", "e");
            chaine = chaine.Replace("%EC", "i");
            chaine = chaine.Replace("%ED", "i");
            chaine = chaine.Replace("%EE", "i");
            chaine = chaine.Replace("%EF", "i");
            chaine = chaine.Replace("%F0", "o");
            chaine = chaine.Replace("%F1", "n");
            chaine = chaine.Replace("%F2", "o");
            chaine = chaine.Replace("%F3", "o");
            chaine = chaine.Replace("%F4", "o");
            chaine = chaine.Replace("%F5", "o");
            chaine = chaine.Replace("%F6", "o");
            chaine = chaine.Replace("%F9", "u");
            chaine = chaine.Replace("%FA", "u");
            chaine = chaine.Replace("%FB", "u");
            chaine = chaine.Replace("%FC", "u");
            // These steps run after %C3 has already become A, so input %C3%A8 arrives here as A%A8
            // and ends as e. The a-prefixed group below handles sequences whose first code was
            // turned into a by the %E2 step, so %E2%80%93 ends as "-".
            chaine = chaine.Replace("A%A8", "e");
            chaine = chaine.Replace("A%A9", "e");
            chaine = chaine.Replace("A%A0", "a");
            chaine = chaine.Replace("A%B4", "o");
            chaine = chaine.Replace("A%80%93", "-");
            chaine = chaine.Replace("A%80%99", "'");

            chaine = chaine.Replace("a%A8", "e");
            chaine = chaine.Replace("a%A9", "e");
            chaine = chaine.Replace("a%A0", "a");
            chaine = chaine.Replace("a%B4", "o");
            chaine = chaine.Replace("a%80%93", "-");
            chaine = chaine.Replace("a%80%99", "'");

            return chaine;
        }

        /// <summary>
        /// Uses the same decompose, drop-marks and recompose steps as EnleverAccents and gives
        /// identical results, for example "ç" becomes "c".
        /// </summary>
        public static string RemplaceAccents(string chaine)
        {
            // Accents
            string normalized = chaine.Normalize(NormalizationForm.FormD);

            StringBuilder stringBuilder = new StringBuilder();

            for (int i = 0; i < normalized.Length; i++)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(normalized[i]) != UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(normalized[i]);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string ReplaceCommaByDot(string chaine)
        {
            // Turns both commas and apostrophes into dots, so "12,50" becomes "12.50". Nothing is
            // removed, so a string with several separators keeps several dots.
            chaine = chaine.Replace(",", ".");
            chaine = chaine.Replace("'", ".");
            return chaine;
        }

        /// <summary>
        /// Ecriture dans le fichier log
        /// </summary>
        public static void LogToFile(string message = "", string logPath = "")
        {
            // An empty path turns logging off. Each line starts with the short date in the current
            // culture, then a 12-hour time with six fractional digits and no AM/PM marker, then
            // the version, and it ends with a new line.
            if (logPath != "")
            {
                WriteToFile(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("hh.mm.ss.ffffff") + " " + "v" + version.Major.ToString() + "." + version.Minor.ToString() + "." + version.Build.ToString() + " " + message + Environment.NewLine, logPath);
            }
        }

        public static void WriteToFile(string message = "", string logPath = "")
        {
            if (logPath != "")
            {
                bool success = false;
                int attempts = 0;
                // Retries with no delay until the append succeeds, up to a fixed number of
                // attempts. A path that can never be written, such as a missing folder or a denied
                // file, drops the message after the last attempt.
                while (success == false && attempts < 10)
                {
                    attempts++;
                    try
                    {
                        System.IO.File.AppendAllText(logPath, message);
                        success = true;
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Convert list of bytes to a string
        /// </summary>
        public static string BytesConvertedToString(List<byte> listByte)
        {
            // Each byte maps to the char with the same code point (0-255), so values above 127
            // become Latin-1 characters rather than being decoded as a multi-byte encoding.
            string s = "";
            for (int i = 0; i < listByte.Count; i++)
            {
                s += Convert.ToChar(listByte[i]).ToString();
            }
            return s;
        }


        public byte[] addByteToArray(byte[] bArray, byte newByte)
        {

            // Prepends rather than appends: the copy starts at index 1, leaving slot 0 for
            // newByte. Example: {0x41, 0x42} with STX gives {0x02, 0x41, 0x42}. The input array is
            // not modified.
            byte[] newArray = new byte[bArray.Length + 1];

            bArray.CopyTo(newArray, 1);

            newArray[0] = newByte;

            return newArray;
        }

        /// <summary>
        /// Pour les fichiers Logs
        /// </summary>
        public static string DateAndTimeForLogs()
        {
            // Produces the same timestamp prefix that LogToFile writes, without the version and
            // ending in a space.
            return DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToString("hh.mm.ss.ffffff") + " ";
        }

        public static string DateAndTimeGeneric(string dateSeparator = "-")
        {
            string dateGeneric = "";

            // Only the date part contains '-', so another separator changes yyyy-MM-dd and leaves
            // the time alone. With "/" the result reads yyyy/MM/dd HH:mm:ss.
            dateGeneric = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (dateSeparator != "-")
            {
                dateGeneric = dateGeneric.Replace("-", dateSeparator);
            }
            return dateGeneric;
        }

        /// <summary>
        /// Retourne le temps courant au format yyMMddHHmmss
        /// </summary>
        public static string TimeForTransaction()
        {
            // Twelve digits in local time, with a two-digit year first and a 24-hour clock.
            return DateTime.Now.ToString("yyMMddHHmmss");
        }

        /// <summary>
        /// Check if the value can be a decimal/integer
        /// Can accept negative/positive/decimal without characters: -+123
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            double retNum;
            // NumberStyles.Any with invariant settings accepts surrounding spaces, a leading or
            // trailing sign, parentheses for negatives, a dot decimal point, comma group
            // separators, an exponent and the generic currency sign, so "(1,234.5)" counts as
            // numeric. Null becomes an empty string and returns false.
            bool isNum = double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
            return isNum;
        }

        public static string GetBetween(string strSource, string strStart, string strEnd)
        {
            // Returns the text between the first strStart and the first strEnd that follows it.
            // Example: "<a>12</a>" with "<a>" and "</a>" gives "12". When strEnd appears only
            // before strStart, the Contains test still passes but the search after Start fails, so
            // that case also returns "".
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                End = strSource.IndexOf(strEnd, Start);
                if (End != -1)
                {
                    return strSource.Substring(Start, End - Start);
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Accumulates square-bracket receipt markup in one StringBuilder. Each Add call appends a
        /// complete line ending in [CR], and ToJson splits the finished text into chunks.
        /// </summary>
        public class TaggedReceiptBuilder
        {
            private StringBuilder _builder;

            public enum ReceiptPartAlignment
            {
                NORMAL,
                CENTERED,
                LEFT_RIGHT,
            }

            public enum ReceiptPartSize
            {
                NORMAL,
                LARGE,
                MAXSIZE,
                COMPRESSED,
                DBLHEIGHT,
            }

            public enum ReceiptPartColor
            {
                NORMAL,
                INVERTED,
                BOLD,
            }

            public TaggedReceiptBuilder()
            {
                _builder = new StringBuilder();
            }

            /// <summary>
            /// Maps a size to its opening or closing tag. NORMAL gives no tag, so normal-size lines
            /// carry only content tags.
            /// </summary>
            private string _strSize(ReceiptPartSize size, bool open)
            {
                switch (size)
                {
                    case ReceiptPartSize.LARGE:
                        return open ? "[LARGE]" : "[/LARGE]";
                    case ReceiptPartSize.MAXSIZE:
                        return open ? "[MAXSIZE]" : "[/MAXSIZE]";
                    case ReceiptPartSize.COMPRESSED:
                        return open ? "[CPRESS]" : "[/CPRESS]";
                    case ReceiptPartSize.DBLHEIGHT:
                        return open ? "[DBLHEIGHT]" : "[/DBLHEIGHT]";
                    default:
                        return "";
                }
            }

            /// <summary>
            /// Only INVERTED produces a tag, written as ROUGE. NORMAL and BOLD both produce none,
            /// so BOLD text comes out the same as NORMAL text.
            /// </summary>
            private string _strColor(ReceiptPartColor color, bool open)
            {
                switch (color)
                {
                    case ReceiptPartColor.INVERTED:
                        return open ? "[ROUGE]" : "[/ROUGE]";
                    default:
                        return "";
                }
            }

            private string _strSanitise(string str)
            {
                // Brackets in content become braces so the text cannot open or close a tag, and
                // null becomes empty; "[A]" comes out as "{A}".
                return str?.Replace('[', '{').Replace(']', '}') ?? "";
            }

            /// <summary>
            /// The left text is always wrapped in ST tags. In LEFT_RIGHT mode the right text
            /// follows the closing ST tag without its own wrapper; in the other modes right is
            /// ignored.
            /// </summary>
            private string _strContent(ReceiptPartAlignment align, string left, string right)
            {
                switch (align)
                {
                    case ReceiptPartAlignment.CENTERED:
                        return "[CENTER][ST]" + _strSanitise(left) + "[/ST][/CENTER]";
                    case ReceiptPartAlignment.LEFT_RIGHT:
                        return "[ST]" + _strSanitise(left) + "[/ST]" + _strSanitise(right);
                    default:
                        return "[ST]" + _strSanitise(left) + "[/ST]";
                }
            }

            public void AddBarcode(string content)
            {
                // A barcode line wraps the sanitised content in BARCODERAW and ST tags and ends
                // with [CR] like the other lines. No size or colour tags are applied.
                _builder.Append(
                    $"[BARCODERAW]" +
                    $"[ST]{_strSanitise(content)}[/ST]" +
                    $"[/BARCODERAW]" +
                    $"[CR]");
            }

            /// <summary>
            /// Copies the other builder's text as it is now; anything added to it afterwards is not
            /// reflected here.
            /// </summary>
            public void Add(TaggedReceiptBuilder t) => _builder.Append(t.ToString());

            public void Add(string left, string right, ReceiptPartAlignment align, ReceiptPartSize size, ReceiptPartColor color)
            {
                // Tags nest as colour, then size, then content, and close in reverse order.
                // Example: AddCenter("TOTAL", LARGE) gives
                // [LARGE][CENTER][ST]TOTAL[/ST][/CENTER][/LARGE][CR].
                _builder.Append(_strColor(color, true));
                _builder.Append(_strSize(size, true));
                _builder.Append(_strContent(align, left, right));
                _builder.Append(_strSize(size, false));
                _builder.Append(_strColor(color, false));
                _builder.Append("[CR]");
            }

            public void AddLeft(string s, ReceiptPartSize size = ReceiptPartSize.NORMAL, ReceiptPartColor color = ReceiptPartColor.NORMAL)
                => Add(s, "", ReceiptPartAlignment.NORMAL, size, color);

            public void AddCenter(string s, ReceiptPartSize size = ReceiptPartSize.NORMAL, ReceiptPartColor color = ReceiptPartColor.NORMAL)
                => Add(s, "", ReceiptPartAlignment.CENTERED, size, color);

            /// <summary>
            /// Right alignment reuses LEFT_RIGHT with an empty left part, so the line holds an
            /// empty [ST][/ST] before the text.
            /// </summary>
            public void AddRight(string s, ReceiptPartSize size = ReceiptPartSize.NORMAL, ReceiptPartColor color = ReceiptPartColor.NORMAL)
                => AddLeftRight("", s, size, color);

            public void AddLeftRight(string left, string right, ReceiptPartSize size = ReceiptPartSize.NORMAL, ReceiptPartColor color = ReceiptPartColor.NORMAL)
                => Add(left, right, ReceiptPartAlignment.LEFT_RIGHT, size, color);

            public void AddEmptyLine()
                => _builder.Append("[CR]");

            public override string ToString() => _builder.ToString();
            /// <summary>
            /// Counts markup characters, not printed columns.
            /// </summary>
            public int Length => _builder.Length;

            public string ToJson()
            {
                try
                {
                    // An empty builder makes FromString return null, which serializes as the JSON
                    // literal null. A failure is passed to LogToFile with no path, so nothing is
                    // written, and an empty string is returned.
                    return JsonConvert.SerializeObject(TaggedReceipt.FromString(ToString()));
                }
                catch (Exception e)
                {
                    LogToFile("Erreur: receipt jsonification - " + e.Message);
                    return "";
                }
            }

            public struct TaggedReceipt
            {
                /// <summary>
                /// Upper bound on characters per chunk. Splitting ignores tag boundaries, so a tag
                /// can be cut across two chunks.
                /// </summary>
                private const int MAX_CHUNK_LENGTH = 500;

                public static TaggedReceipt? FromString(string s)
                {
                    // Null or empty input yields no receipt at all rather than a receipt with zero
                    // chunks.
                    if (string.IsNullOrEmpty(s))
                        return null;
                    // Ceiling division: 1201 characters give 1201/500 = 2, plus 1 for the 201 left
                    // over, so 3 chunks; exactly 1000 characters give 2.
                    var r = new TaggedReceipt
                    {
                        ChunkCount = s.Length / MAX_CHUNK_LENGTH + (s.Length % MAX_CHUNK_LENGTH == 0 ? 0 : 1)
                    };
                    r.Chunks = new string[r.ChunkCount];
                    for (int i = 0; i < r.ChunkCount; i++)
                    {
                        int offset = i * MAX_CHUNK_LENGTH;
                        // The last chunk takes only the characters that remain, so offset 1000 in
                        // a 1201-character string takes 201.
                        r.Chunks[i] = s.Substring(offset, Math.Min(s.Length - offset, MAX_CHUNK_LENGTH));
                    }
                    return r;
                }

                /// <summary>
                /// For receipts built by FromString, ChunkCount equals Chunks.Length.
                /// </summary>
                public int ChunkCount { get; set; }
                public string[] Chunks { get; set; }
            }
        }
    }
}
