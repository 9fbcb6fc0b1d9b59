/*
 * Collects build-wide values: version and release strings, product and installer names, event IDs
 * and message templates for firewall block and license alerts, plus feature switches and date
 * string helpers. FeatureToggles derives several flags from Constants._Version. VersionConstants
 * builds one combined build identifier and chooses the installer kind from BuildFor.
 * RoundtripDateString writes and reads DateTime values in the round-trip "o" format, keeping their
 * Kind.
 */
using System;
using System.Linq;
using System.Runtime;

namespace Obvilin.Service.Utilities
{
    public static class Constants
    {
        private const string UpgradeTestUpgradeFrom = /* %%UPGRADETESTFROM */ "3.4.1";
        private const string UpgradeTestUpgradeTo = /* %%UPGRADETESTTO */ "3.5.2";

        public const string _Version = /* %%VERSION */ "4.3.501";
        public const string _ReleaseType = /* %%RELEASE_TYPE */ "stable";

        public const string ReleasesChannel = /* %%RELEASES_CHANNEL */ "stable";
        public const string _VersionTagSuffix = /* %%VERSIONTAGSUFFIX */ "";

        public const string ReleasesProductName = /* %%RELEASES_PRODUCT_NAME */ "obvilin.service";
        public const string ProductName = /* %%PRODUCT_NAME */ "Obvilin";
        public const string SpecificProductNameNoSpaces = /* %%SPECIFIC_NAME_NO_SPACES */ "ObvilinService";
        public const string AssemblyProductName = /* %%ASSEMBLY_PRODUCT_NAME */ "Obvilin Service";
        public const string AssemblyDescription = /* %%ASSEMBLY_DESCRIPTION */ "Provides Obvilin intrusion detection/prevention";
        public const string CompanyName = /* %%COMPANY_NAME */ "Brightfield Software Ltd";

        public const string VersionWithTag = /* %%VERSION_WITH_TAG */ "4.3.501";
        public const string VersionWithoutTag = /* $%VERSION_WITHOUT_TAG */ "4.3.501";

        public const string CopyrightStartYear = /* %%COPYRIGHT_START_YEAR */ "2012";
        public const string CopyrightEndYear = /* %%COPYRIGHT_END_YEAR */ "2022";

        public const string CopyrightYearRange = /* %%COPYRIGHT_YEAR_RANGE */ "2012-2022";
        public const string CopyrightString = /* %%COPYRIGHT_STRING */ "Copyright © " + CompanyName + " " + CopyrightYearRange;
        public const string Motto = /* %%COMPANY_MOTTO */ "Let the silence do the talking";

        public const string VisitURL = /* %%VISIT_URL */ "https://obvilin.example/";

        internal const string MsiProductName = /* %%MSI_PRODUCT_NAME */ "Obvilin Service";
        internal const string MsiMainExecutable = /* %%MSI_MAIN_EXECUTABLE */ "Obvilin.Service.exe";
        internal const string MsiUpgradeCode = /* %%MSI_UPGRADE_CODE */ "b43e9529-0d9a-4dff-bbb0-772adc572c46";

        internal const int RelayVersionOfNode = /* %%FIX_RELAY_VERSION */ 0;

        public static int OBVILIN_START_EID = 1;
        public static int OBVILIN_STOP_EID = 2;

        public static int FW_ADD_NORMAL_BLOCK_OF_INTRUDER_EID = 10; // Block added
        /// <summary>
        /// Takes six format arguments, {0} to {5}; a string.Format call with fewer throws
        /// FormatException. The doubled backslash gives one literal backslash between {0} and {1}.
        /// </summary>
        public static string FW_RULE_ADDED_SUBJECT = "Obvilin Service Alert from {0}\\{1}, IP {2} ({3}) [{4}] blocked until {5}";
        /// <summary>
        /// Takes five arguments; the last one goes on its own line after \r\n.
        /// </summary>
        public static string FW_RULE_ADDED_BODY = "Blocked address {0} ({1}) [{2}] until {3}\r\n{4}";
        public static int FW_REMOVE_NORMAL_BLOCK_OF_INTRUDER_EID = 11; // Block removed
        public static string FW_RULE_REMOVED_SUBJECT = "Obvilin Service Alert from {0}\\{1}, Block removed";
        public static string FW_RULE_REMOVED_BODY = "Removed block '{0}'";
        public static string LIC_MAIL_SUBJECT_STR = "Obvilin Service License message at {0}";
        /// <summary>
        /// Cannot be const because Environment.NewLine is a runtime property, not a compile-time
        /// constant.
        /// </summary>
        public static string LIC_NO_VALID_LICENSE_FOUND_WILL_STOP = "No valid License found in system. Cannot continue\r\n" + Environment.NewLine + "Will stop!";
        public static int LIC_NO_VALID_LICENSE_FOUND_WILL_STOP_EID = 20;
        public static string LIC_PURCHASE_URL = @"https://license.obvilin.example/";

        /// <summary>
        /// The TimeSpan constructor takes days, hours, minutes and seconds, so this is five days.
        /// </summary>
        public static TimeSpan LIC_START_SENDING_WARNINGS_BEFORE_STOP_DEPENDING_ON_LICENSE_SERVER_UNAVAILIBILITY = new TimeSpan(5, 0, 0, 0);
    }

    internal static class FeatureToggles
    {
        public const bool EnableIPActivity = true;
        public const bool EnableServiceUpgrade = true;

        /// <summary>
        /// Returns false only when the version starts with "4.2."; with the shown "4.3.501" it
        /// returns true.
        /// </summary>
        private static bool FalseIf4_2()
        {
            if (Constants._Version.StartsWith("4.2."))
                return false;
            else
                return true;
        }

        /// <summary>
        /// These are static readonly rather than const because most of them come from a method
        /// call. Static initializers run in textual order, so IsBucketFeatureEnabled must stay
        /// below the flags it reads, or it would see their default false.
        /// </summary>
        public static readonly bool EnableDistributedBlock = false;
        public static readonly bool EnableSharedBlock =                                      FalseIf4_2();
        public static readonly bool EnableAccountIPLists =                                   FalseIf4_2();
        public static readonly bool EnableNodeIdentityExtra =                                FalseIf4_2();
        /// <summary>
        /// With the shown values this is false || true || true, so true.
        /// </summary>
        public static readonly bool IsBucketFeatureEnabled = EnableDistributedBlock || EnableSharedBlock || EnableAccountIPLists;
    }

    public static class RoundtripDateString
    {
        /// <summary>
        /// Throws on null or unparseable input. RoundtripKind keeps the Kind: a "Z" suffix gives
        /// Utc, an offset gives Local (converted), and no suffix gives Unspecified.
        /// </summary>
        public static DateTime FromRoundtripDateString(string str) =>
             DateTime.Parse(str, null, System.Globalization.DateTimeStyles.RoundtripKind);
        /// <summary>
        /// Same parsing as above, but returns null instead of throwing on null or bad input.
        /// </summary>
        public static DateTime? TryFromRoundtripDateString(string str) =>
               DateTime.TryParse(str, null, System.Globalization.DateTimeStyles.RoundtripKind, out var res)
             ? res as DateTime?
             : null;
        /// <summary>
        /// Writes seven fractional digits plus a Kind marker, so FromRoundtripDateString gets back
        /// the same value and Kind.
        /// </summary>
        public static string ToRoundtripDateString(this DateTime dt) =>
            dt.ToString("o");
    }

    internal static class VersionConstants
    {
        public const string GitHash        = /* %%VERSIONINFO_GIT_HASH */ "adbc96e323ff83b9da4467c6ae1a328b3affd0c0";
        public const string TFSBuildID     = /* %%VERSIONINFO_TFSBUILDID */ "11198";
        /// <summary>
        /// Joined at compile time as version, "__", git hash, "-", build ID; with the shown values
        /// it ends in "-11198".
        /// </summary>
        public const string CombinedBuildID= /* %%VERSIONINFO_COMBINEDBUILDID */ Constants._Version + "__" + GitHash + "-" + TFSBuildID;
        public const string BuildFor       = /* %%BUILDFOR */ "exe";
        public const bool PopulatedAutomatically = true;
        public const string PopulatedAt    = /* %%VERSIONINFO_POPULATED_AT */ "2023-02-07 13:05:24";
        public const string DefiniteVersion = Constants._Version;
        public const string DefiniteReleaseType = Constants._ReleaseType;

        /// <summary>
        /// The comparison is exact and case-sensitive, and the two properties are always opposites.
        /// With "exe", BuildForMSI is false and BuildForInnoSetup is true.
        /// </summary>
        public static bool BuildForMSI => BuildFor == "MSI";
        public static bool BuildForInnoSetup => BuildFor != "MSI";
    }
}
