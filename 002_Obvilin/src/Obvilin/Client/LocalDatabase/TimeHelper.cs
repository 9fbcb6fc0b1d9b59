using System;
using System.Globalization;
using System.Text;

namespace Obvilin.Client.LocalDatabase
{
    /// <summary>
    /// Provides some timing helper methods.
    /// </summary>
    public static class TimeHelper
    {
        /// <summary>
        /// Converts the timespanAsTicks (as ticks from 1900-01-01=0:000 to today) to datetime.
        /// </summary>
        public static DateTime ToDT(TimeSpan ts)
        {
            // The result has Kind Unspecified. Example: a span of 1 day 6 hours gives 1900-01-02
            // 06:00.
            var dt = new DateTime(1900, 1, 1);
            return dt.Add(ts);
        }

        /// <summary>
        /// Converts the DateTime (as date and time of day) To a TimeSpan (from 1900-01-01=0:000 to today).
        /// </summary>
        public static TimeSpan ToTS(DateTime dt)
        {
            // Kind is ignored, and earlier dates give a negative span. Example: 1900-01-02 06:00
            // gives 1.06:00:00.
            var dtBase = new DateTime(1900, 1, 1);
            return dt - dtBase;
        }

        /// <summary>
        /// Formats a DateTime as a round-trip string in universal time.
        /// </summary>
        public static string FormatDT(DateTime? dt)
        {
            if (!dt.HasValue)
                return string.Empty;

            // Make sure that the date is meaningful within the local timezone first. THEN convert to UTC for persistence.
            DateTime dtPersistOut = DateTime.Now;
            // The round trip through "O" keeps the instant of a value carrying an offset or Z, but
            // reads an Unspecified value as local time.
            if (!DateTime.TryParseExact(dt.Value.ToString("O"), "O", 
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dtPersistOut))
            {
                return string.Empty;
            }

            // Convert to universal time
            var dtFormatted = dtPersistOut.ToUniversalTime().ToString("O", DateTimeFormatInfo.InvariantInfo);
            return dtFormatted;
        }

        /// <summary>
        /// Strips the seconds from the timespan.
        /// </summary>
        public static TimeSpan RemoveSeconds(this TimeSpan timeSpan)
        {
            // Milliseconds are dropped too. Example: 1.02:03:45.5 becomes 1.02:03:00.
            return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, 0);
        }

        /// <summary>
        /// Returns a string representation of the TimeSpan, but without seconds.
        /// </summary>
        public static string ToStringNoSeconds(this TimeSpan timeSpan)
        {
            var sb = new StringBuilder();
            // Example: 1.02:03:45 gives "1D 02:03". The hh and mm parts carry no sign, so only a
            // negative Days shows a minus.
            sb.Append(timeSpan.Days + "D ");
            sb.Append(timeSpan.ToString(@"hh") + ":");
            sb.Append(timeSpan.ToString(@"mm"));
            return sb.ToString();
        }
    }
}
