/*
 * Builds certificate common names from one shared base string, with an optional variant suffix,
 * and holds the object identifier used for the license policy.
 */
using System;

namespace Obvilin.BackendTypes
{
    public static class CertificateConstants
    {
        ///<summary>
        /// Holds the Obvilin OID Policy Identifier for the subject unique identifier
        ///</summary>
        public const string OIDLicenseID = "2.25.461982.64639.1544";


        private static string GetBaseName(string variant = null)
        {
            // Appends " -" and the variant only when the variant has non-whitespace content. For
            // example, variant "Test" gives the base followed by " -Test", while null or "  "
            // gives the base alone.
            return $"Obvilin Radar Management" + (string.IsNullOrWhiteSpace(variant) ? "" : (" -" + variant));
        }

        public static string GetCommonNameRootCertificate(string variant = null)
        {
            return $"{GetBaseName(variant)} Root";
        }
        public static string GetCommonNameLicenseCertificate(Guid licenseID, string variant = null)
        {
            // The GUID is written in its default hyphenated form and lowercased, so one license
            // always yields the same name text.
            return string.Format("{0} Intermediate Certificate for {1}", GetBaseName(variant), licenseID.ToString().ToLowerInvariant());
        }
        public static string GetCommonNameConcreteLicenseCertificate(Guid licenseID, string variant = null)
        {
            return string.Format("{0} of {1} Concrete Certificate", GetBaseName(variant), licenseID.ToString().ToLowerInvariant());
        }
    }
}
