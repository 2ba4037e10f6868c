/*
 * Converts a text label into a ReportType value. It accepts detail, summary and last settlement in
 * any letter case and with outer spaces; any other input raises an exception whose message quotes
 * the input.
 */
using System;

namespace EFT_LORDATIX.Models
{
    public class ReportTypeParser
    {
        private const string detail = "detail";
        private const string summary = "summary";
        private const string lastsettlement = "last settlement";

        public static ReportType Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                throw new ReportTypeParserException(s);
            }

            // The label is lowercased and trimmed, so " Summary " maps to SUMMARY_REPORT. The
            // inner space of last settlement must still be exactly one.
            switch (s.ToLower().Trim())
            {
                case detail:
                    return ReportType.DETAIL_REPORT;
                case summary:
                    return ReportType.SUMMARY_REPORT;
                case lastsettlement:
                    return ReportType.LAST_SETTLEMENT;
                default:
                    throw new ReportTypeParserException(s);
            }
        }
    }

    [Serializable]
    public class ReportTypeParserException : Exception
    {
        public ReportTypeParserException() { }

        public ReportTypeParserException(string s)
            : base(String.Format("Could not parse string: '{0}'. Not a valid report type.", s))
        {
        }
    }
}
