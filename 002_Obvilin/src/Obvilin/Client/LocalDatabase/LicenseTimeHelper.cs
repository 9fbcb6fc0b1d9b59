/*
 * Turns license dates into the text forms that License's checksum methods hash, and adds small
 * TimeSpan helpers. Each Format method renders a nullable DateTime in round-trip "o" form, parses
 * it back with a chosen DateTimeStyles and formats the parsed value. Null input or a failed parse
 * gives an empty string.
 */
using System;
using System.Linq;
using System.Text;
using Obvilin.ClientCommon;
using System.Globalization;

namespace Obvilin.Client.LocalDatabase
{
    /// <summary>
    /// Holds the same "license" section name that License passes as a literal to
    /// wLog2.LogIfSection.
    /// </summary>
    internal class LicenseSection
    {
        internal const string LicenseSpecialLogSection = "license";
    }

    internal static class LicenseTimeHelper
    {
        // https://en.wikipedia.org/wiki/ISO_8601
        // https://msdn.microsoft.com/de-de/library/8kb3ddd4%28v=vs.110%29.aspx#Y0

        public static DateTime ToDT(TimeSpan ts) => new DateTime(1900, 1, 1).Add(ts);
        /// <summary>
        /// Inverse of ToDT: the offset from 1900-01-01, so 1900-01-02 gives one day.
        /// </summary>
        public static TimeSpan ToTS(DateTime dt) => (dt - new DateTime(1900, 1, 1));

        public static string FormatDTAssumeLocal(DateTime? dt)
        {
            if (dt == null)
                return string.Empty;

            DateTime dt2 = DateTime.Now;
            // A string without an offset is taken as local time and then converted to UTC. For
            // example, an Unspecified 12:00 on a UTC+2 machine becomes 10:00Z.
            if (!DateTime.TryParseExact(dt.Value.ToString("o"), "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dt2))
                return string.Empty;

            string result = dt2.ToUniversalTime().ToString("o", DateTimeFormatInfo.InvariantInfo);
            return result;
        }

        public static string FormatDTAsDateOnly(DateTime? dt)
        {
            if (dt == null)
                return string.Empty;

            DateTime dt2 = DateTime.Now;
            if (!DateTime.TryParseExact(dt.Value.ToString("o"), "o", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt2))
                return string.Empty;

            // Only the calendar date remains: 2021-03-15 08:00 yields "20210315".
            string result = dt2.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo);
            return result;
        }

        public static string FormatDTAsUTC(DateTime? dt)
        {
            if (dt == null)
                return string.Empty;

            DateTime dt2 = DateTime.Now;
            // AssumeUniversal makes a value without an offset count as UTC rather than local time.
            if (!DateTime.TryParseExact(dt.Value.ToString("o"), "o", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out dt2))
                return string.Empty;

            string result = dt2.ToString("o", DateTimeFormatInfo.InvariantInfo);
            return result;
        }

        public static TimeSpan RemoveSeconds(this TimeSpan timeSpan)
        {
            return new TimeSpan(timeSpan.Days, timeSpan.Hours, timeSpan.Minutes, 0);
        }

        /// <summary>
        /// One day, two hours and three minutes prints as "1d, 02.03".
        /// </summary>
        public static string ToStringNoSeconds(this TimeSpan timeSpan)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(timeSpan.Days + @"d, ");
            sb.Append(timeSpan.ToString(@"hh") + ".");
            sb.Append(timeSpan.ToString(@"mm"));
            return sb.ToString();
        }
    }
}
