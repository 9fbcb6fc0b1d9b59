/*
 * Service names, status server addresses and the failure codes shared by the update code.
 */
using System.Reflection;

namespace Obvilin.UpdateCommon
{
    internal static class UpdateSharedConstants
    {
        /// <summary>
        /// The service name and the process name are different strings, so use each one where it
        /// belongs.
        /// </summary>
        public const string WindowsServiceName = "Obvilin4Service";
        public const string WindowsProcessName = "Obvilin.Service";

        /// <summary>
        /// There is no trailing slash, which matches StatusUpdater adding paths that begin with
        /// "/".
        /// </summary>
        public const string ProductionEnvironmentBucketServer = "https://status.updates.example";
        public const string TestEnvironmentBucketServer = "https://status-test.updates.example";

        [Obfuscation(Feature = "all", ApplyToMembers = true, Exclude = true)]
        public enum FailureCode
        {
            /// <summary>
            /// Being first, None is also default(FailureCode).
            /// </summary>
            None,
            InsufficientDiskSpace,
            DownloadingConnectionFailure,
            ReleaseDidNotVerifyHashes,
            NotLicensed,
            UnknownFailure
        }
    }
}
