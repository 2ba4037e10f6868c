/*
 * Shared constants: HTTP method names, URL scheme prefixes, three width values, a byte limit and
 * two separators.
 */
namespace ZenmeTec
{
    public static class Const
    {
        public const string POST = "POST";
        public const string GET = "GET";
        public const string DELETE = "DELETE";
        public const string PUT = "PUT";

        public const int MAX_BYTES_SEND = 41500;
        /// <summary>
        /// Two fields of LINE_WIDTH_SPLIT fit in LINE_WIDTH with room to spare: 2 × 18 = 36, which
        /// leaves 4 of 40.
        /// </summary>
        public const int LINE_WIDTH = 40;
        public const int LINE_WIDTH_EXT = 32;
        public const int LINE_WIDTH_SPLIT = 18;

        public const string HTTPS = "https://";
        public const string HTTP = "http://";

        /// <summary>
        /// SHORT_SEPARATOR '#' also occurs inside SEPARATOR, so splitting on '#' first would break
        /// SEPARATOR apart.
        /// </summary>
        public const string SEPARATOR = ";#$";
        public const string SHORT_SEPARATOR = "#";
    }
}
