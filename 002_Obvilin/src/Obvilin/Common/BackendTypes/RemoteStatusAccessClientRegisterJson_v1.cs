/*
 * Holds what a client sends to register for remote status access. Newtonsoft.Json serializes it
 * and uses each property name as its JSON key.
 */
using System.Reflection;

using Newtonsoft.Json;

namespace Obvilin.Common.BackendTypes
{
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    public class RemoteStatusAccessClientRegisterJson_v1
    {
        [JsonProperty]
        public string ObvilinAccount { get; set; }

        [JsonProperty]
        public string Password { get; set; }

        /// <summary>
        /// Serialized as a nested JSON object, or written as null when it is not set.
        /// </summary>
        [JsonProperty]
        public RemoteStatusCertificateJson_v1 AccessCertificate { get; set; }

        [JsonProperty]
        public string ClientProduct { get; set; }

        [JsonProperty]
        public string ClientVersion { get; set; }
    }
}
