/*
 * Converts a text label into a ReprintType value. It accepts invoice, sequence and last
 * transaction in any letter case and with outer spaces; null, empty or unmatched input throws.
 */
using System;

namespace EFT_LORDATIX.Models
{
    public class ReprintTypeParser
    {
        private const string invoice = "invoice";
        private const string sequence = "sequence";
        private const string lasttransaction = "last transaction";

        public static ReprintType Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ReportTypeParserException(s);
            }

            // LAST TRANSACTION becomes last transaction and maps to LAST_TRANSACTION.
            // lasttransaction without the space matches nothing and throws.
            switch (s.ToLower().Trim())
            {
                case invoice:
                    return ReprintType.INVOICE;
                case sequence:
                    return ReprintType.SEQUENCE;
                case lasttransaction:
                    return ReprintType.LAST_TRANSACTION;
                default:
                    throw new ReportTypeParserException(s);
            }
        }
    }

    [Serializable]
    public class ReprintTypeParserException : Exception
    {
        public ReprintTypeParserException() { }

        public ReprintTypeParserException(string s)
            : base(String.Format("Could not parse string: '{0}'. Not a valid reprint type.", s))
        {
        }
    }
}
