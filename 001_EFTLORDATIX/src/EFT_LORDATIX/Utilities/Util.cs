using System;

namespace EFT_LORDATIX.Utilities
{
    public static class Util
    {
        /// <summary>
        /// Case-insensitive equality of two type names; null matches only null.
        /// </summary>
        public static bool matches(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
