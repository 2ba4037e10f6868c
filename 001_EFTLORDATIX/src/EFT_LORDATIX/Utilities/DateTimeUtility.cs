using System;

namespace EFT_LORDATIX.Utilities
{
    /// <summary>
    /// System clock for IDateTime, and the conversions the licence files store.
    /// </summary>
    public class DateTimeUtility : IDateTime
    {
        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public DateTime getUtcNow()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// Whole seconds since 1970-01-01 UTC; a local time is converted to UTC first.
        /// </summary>
        public static int getSecondsSinceEpoch(DateTime date)
        {
            return (int)(date.ToUniversalTime() - EPOCH).TotalSeconds;
        }

        public static long getTimeInTicks(DateTime date)
        {
            return date.Ticks;
        }
    }
}
