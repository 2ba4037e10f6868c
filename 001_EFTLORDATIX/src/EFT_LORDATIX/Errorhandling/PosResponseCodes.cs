/*
 * Maps terminal and payment responses to shared Error entries, each holding a number from 86 to 99
 * and an English and a French message. Callers pass either a number or a string. The string
 * overload tries a numeric lookup first and falls back to substring matching on the response text.
 * Every lookup path ends in FATAL_ERROR when nothing matches, so unmatched input still yields an
 * Error entry rather than no result.
 */
using System;
using EFT_LORDATIX.Models;

namespace EFT_LORDATIX.Errorhandling
{
    /// <summary>
    /// Posresponsecodes.
    /// </summary>
    public class PosResponseCodes
    {
        /// <summary>
        /// Lookups return these fields themselves rather than building new Error instances, so
        /// callers get the same object that the field holds.
        /// </summary>
        public static Error PAYMENT_APP_LOCKED = new Error(86, "Terminal Application Locked. Please contact support.", "Application de paiement verrouillée. Contactez le soutien technique.");
        public static Error TERMLINK_MISSING = new Error(87, "Transaction not completed. Termlink application missing on the terminal. Please contact support.", "Transaction non complétée. Application Termlink manquante. Contactez le soutien technique.");
        public static Error TRANSACTION_ALREADY_VOIDED = new Error(88, "Transaction previously voided.", "Transaction déjà annulée.");
        public static Error TRANSACTION_NOT_FOUND = new Error(89, "Transaction not found.", "Transaction introuvable.");
        public static Error TERMINAL_TIMEOUT = new Error(90, "Transaction timed out. Please retry.", "Transaction interrompue. Veuillez réessayer.");
        public static Error CANNOT_CONNECT = new Error(91, "Cannot connect to the terminal. Please retry.", "Impossible de se connecter au terminal. Veuillez réessayer");
        public static Error CONNECTION_LOST = new Error(92, "Cannot connect to the terminal.", "Impossible de se connecter au terminal.");
        public static Error INVALID_TRANSACTION_RESPONSE = new Error(93, "Invalid transaction response received.", "Réponse de transaction non valide reçue.");
        public static Error TRANSACTION_DECLINED = new Error(94, "Transaction declined. Please retry.", "Transaction refusée. Veuillez réessayer.");
        public static Error TRANSACTION_CANCELLED = new Error(95, "Transaction cancelled.", "Transaction annulée.");
        public static Error RENLAREX_TIMEOUT = new Error(96, "Connection to terminal timed out.", "Connexion au terminal interrompue.");
        public static Error RENLAREX_LICENSE = new Error(97, "Invalid license.", "Licence non valide.");
        public static Error RENLAREX_INVALID_TRANS = new Error(98, "Invalid transaction type.", "Type de transaction non valide.");
        public static Error FATAL_ERROR = new Error(99, "Unknown error.", "Erreur inconnue.");

        /// <summary>
        /// Exact lookup over 86 to 98. For example, 93 returns INVALID_TRANSACTION_RESPONSE, while
        /// 85, 99 or 100 fall through to the default branch.
        /// </summary>
        public static Error GetErrorByCode(int code)
        {
            switch (code)
            {
                case 86:
                    return PAYMENT_APP_LOCKED;
                case 87:
                    return TERMLINK_MISSING;

                case 88:
                    return TRANSACTION_ALREADY_VOIDED;
                case 89:
                    return TRANSACTION_NOT_FOUND;

                case 90:
                    return TERMINAL_TIMEOUT;
                case 91:
                    return CANNOT_CONNECT;
                case 92:
                    return CONNECTION_LOST;
                case 93:
                    return INVALID_TRANSACTION_RESPONSE;

                case 94:
                    return TRANSACTION_DECLINED;
                case 95:
                    return TRANSACTION_CANCELLED;
                case 96:
                    return RENLAREX_TIMEOUT;
                case 97:
                    return RENLAREX_LICENSE;
                case 98:
                    return RENLAREX_INVALID_TRANS;

                // Code 99 has no case of its own and reaches FATAL_ERROR here, as does any other
                // unmatched number, including negative ones.
                default:
                    return FATAL_ERROR;
            }
        }

        /// <summary>
        /// Matches raw response text by substring, in the order shown, and the first hit wins: a
        /// text holding both "-4" and "120" yields TRANSACTION_NOT_FOUND. Matches are not anchored,
        /// so "-45" matches "-4" and "1200" matches "120".
        /// </summary>
        public static Error GetErrorByString(String s)
        {
            // Null text skips every check and yields FATAL_ERROR.
            if(s != null)
            {
                if(s.Contains("-4"))
                {
                    return TRANSACTION_NOT_FOUND;
                }
                if(s.Contains("-5"))
                {
                    return TRANSACTION_ALREADY_VOIDED;
                }
                if(s.Contains("-15"))
                {
                    return TERMLINK_MISSING;
                }
                if(s.Contains("120"))
                {
                    return PAYMENT_APP_LOCKED;
                }
            }
            return FATAL_ERROR;
        }

        /// <summary>
        /// Handles codes that arrive as text. A successful integer parse takes priority over text
        /// matching.
        /// </summary>
        public static Error GetErrorByCode(String code)
        {

            // Int32.Parse throws on null, non-numeric or out-of-range input, which sends control
            // on to the text matching below. A string that parses, such as "-4" or "120", goes
            // only through the numeric switch. It yields FATAL_ERROR there, because neither value
            // has a case.
            try
            {
                return GetErrorByCode(Int32.Parse(code));
            }
            catch (Exception)
            {
               //not an int
            }

            try
            {
                return GetErrorByString(code);
            }
            catch (Exception)
            {
                //not an error string
            }

            // Reached only if the text matching throws.
            return FATAL_ERROR;
        }
    }
}
