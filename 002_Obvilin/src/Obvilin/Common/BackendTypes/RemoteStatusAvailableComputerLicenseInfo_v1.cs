/*
 * Holds a license status string and three nullable timestamps, which Newtonsoft.Json reads and
 * writes by property name.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;

namespace Obvilin.Common.BackendTypes
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class RemoteStatusAvailableComputerLicenseInfo_v1
    {
        [JsonProperty]
        public String Status { get; set; }

        /// <summary>
        /// Nullable, so a missing or null JSON value leaves it null instead of DateTime.MinValue.
        /// </summary>
        [JsonProperty]
        public DateTime? LastSeenServerUTC { get; set; }

        [JsonProperty]
        public DateTime? LicenseExpirationDate { get; set; }

        [JsonProperty]
        public DateTime? TokenExpiresUTC { get; set; }
    }
}
