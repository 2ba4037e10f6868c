/*
 * Shared helpers for the gift-card wire format: single-byte encoding and frame characters,
 * card-number cleanup, and conversion between integer cents and two-decimal text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZenmeTec.Givex.Client
{
    internal static class Help
    {
        /// <summary>
        /// ISO-8859-1 maps each char to one byte, so STX, FS and ETX travel as single control
        /// bytes.
        /// </summary>
        public static Encoding Encoder = Encoding.GetEncoding("ISO-8859-1");
        public static string STX_str = Convert.ToChar(0x02) + "";
        public static string FS_str = Convert.ToChar(0x1C) + "";
        public static string ETX_str = Convert.ToChar(0x03) + "";

        public static int MaxIter = 2;

        public static string SanitiseCardNum(string s)
        {
            // Drops one leading 'm' or 'M'; null and empty input pass through.
            return s?.ToLowerInvariant().FirstOrDefault() == 'm' ? s.Substring(1) : s;
        }

        public static string FormatAmount(int a)
        {
            return (((decimal)a) / 100).ToString("0.00", CultureInfo.InvariantCulture) ?? "";
        }
        /// <summary>
        /// Rounds to the nearest cent with ties to even; unparsable or overflowing text gives null.
        /// </summary>
        public static int? ReadAmount(string a)
        {
            try
            {
                decimal dec;
                if (Decimal.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out dec))
                {
                    return Convert.ToInt32(dec * 100);
                }
            }
            catch (Exception)
            {

            }
            return null;
        }
    }
}
