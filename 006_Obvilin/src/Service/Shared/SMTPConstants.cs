/*
 * Maps between the SMTPTLSMode values and their fixed string names in both directions by scanning
 * one shared table.
 */
namespace Obvilin.Service.Shared
{
    public static class SMTPConstants
    {
        public const string TLSModeNoTLS = "NoTLS";
        public const string TLSModeImplicitTLS = "ImplicitTLS";
        public const string TLSModeStartTLS = "StartTLS";

        /// <summary>
        /// Each mode appears once, so either lookup returns the first and only match.
        /// </summary>
        private static (string, SMTPTLSMode)[] _mapping = new[]
        {
            (TLSModeNoTLS, SMTPTLSMode.NoTLS),
            (TLSModeImplicitTLS, SMTPTLSMode.ImplicitTLS),
            (TLSModeStartTLS, SMTPTLSMode.StartTLS),
        };

        /// <summary>
        /// Uses an exact, case-sensitive match, so "starttls" gives null.
        /// </summary>
        public static SMTPTLSMode? TryParse(string tlsMode)
        {
            foreach ((var modeStr, var mode) in _mapping)
            {
                if (modeStr == tlsMode)
                {
                    return mode;
                }
            }
            return null;
        }
        /// <summary>
        /// Returns null for any enum value that is not listed in the table.
        /// </summary>
        public static string? ToString(SMTPTLSMode mode)
        {
            foreach ((var modeStr, var modeSelf) in _mapping)
            {
                if (modeSelf == mode)
                {
                    return modeStr;
                }
            }
            return null;
        }
    }
}
