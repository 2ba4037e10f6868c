using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EFT_LORDATIX.Models;
using EFT_LORDATIX.Terminal;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// Helpers for building the POS answer from a Tyro transaction.
    /// </summary>
    public static class TyroUtilities
    {
        /// <summary>
        /// The child elements of the additional-data XML as name/text pairs; empty or missing XML
        /// gives an empty map.
        /// </summary>
        public static Dictionary<string, string> ParseAdditionalDataXml(string xml)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(xml)) return result;

            foreach (XElement e in XElement.Parse(xml).Elements())
                result[e.Name.LocalName] = e.Value;
            return result;
        }

        /// <summary>
        /// Tyro card-type names (e.g. "MasterCard", "Visa Debit") to the POS card types.
        /// </summary>
        public static string MapCardType(string cardType)
        {
            string t = cardType.ToUpperInvariant().Replace(" ", "");
            if (t.Contains("DEBIT")) return TerminalResponseModel.CT_DEBIT;
            if (t.StartsWith("MASTER")) return TerminalResponseModel.CT_MASTER;
            if (t.StartsWith("AMEX") || t.StartsWith("AMERICANEXPRESS")) return TerminalResponseModel.CT_AMEX;
            string[] known = { TerminalResponseModel.CT_VISA, TerminalResponseModel.CT_DISCOVER, TerminalResponseModel.CT_JCB, TerminalResponseModel.CT_EFTPOS, TerminalResponseModel.CT_DINERS, TerminalResponseModel.CT_UNIONPAY, TerminalResponseModel.CT_ZIP };
            return known.FirstOrDefault(k => t.StartsWith(k)) ?? TerminalResponseModel.CT_OTHER;
        }

        /// <summary>
        /// The lines of the merchant copy (first receipt) or customer copy (second, else the only
        /// one). A result other than SUCCESS is added as a closing line.
        /// </summary>
        public static List<string> FormatReceipt(List<string> receipts, string result, bool customerCopy)
        {
            string receipt = customerCopy && receipts.Count > 1 ? receipts[1] : receipts[0];
            List<string> lines = (receipt ?? "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Select(l => l.TrimEnd()).ToList();
            if (!PosResponseXmlModel.RESULT_SUCCESS.Equals(result)) lines.Add("*** " + result + " ***");
            return lines;
        }
    }
}
