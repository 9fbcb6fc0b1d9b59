/*
 * Describes one available product version, the Windows version bounds it names and the machine
 * architectures it lists, all mapped to JSON by property name.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;


namespace Obvilin.Common.BackendTypes
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class RemoteStatusAvailableVersion
    {
        [JsonProperty]
        public String ProductName { get; set; }

        [JsonProperty]
        public String ProductVersion { get; set; }

        [JsonProperty]
        public String MinWindowsVersion { get; set; }

        [JsonProperty]
        public String MaxWindowsVersionExclusive { get; set; }

        /// <summary>
        /// Read and written as a JSON array; a null value in the JSON leaves the array null.
        /// </summary>
        [JsonProperty]
        public RemoteStatusMachineArchitecture[] SupportedMachineArchitectures { get; set; }
    }
}
