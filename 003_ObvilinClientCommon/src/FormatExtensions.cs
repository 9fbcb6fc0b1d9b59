using System;
using System.Globalization;

namespace Obvilin.ClientCommon
{
    internal static class FormatExtensions
    {
        /// <summary>
        /// String.Format with the text as the format, in the invariant culture.
        /// </summary>
        public static string FormatInvariant(this string format, params object[] args)
        {
            return String.Format(CultureInfo.InvariantCulture, format, args);
        }
    }
}
