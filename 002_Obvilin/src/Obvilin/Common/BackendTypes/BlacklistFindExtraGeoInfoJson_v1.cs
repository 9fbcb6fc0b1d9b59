/*
 * Request body naming a license key and a set of IP addresses, each property marked for Json.NET
 * under its own name.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    public class BlacklistFindExtraGeoInfoJson_v1 {
        string _licenseKey;
        string[] _ipAddresses;

        public BlacklistFindExtraGeoInfoJson_v1() {
        }

        [JsonProperty]
        public string LicenseKey {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        /// <summary>
        /// The setter keeps the caller's array reference, so later edits to that array show through
        /// here.
        /// </summary>
        [JsonProperty]
        public string[] IPAddresses {
            get { return _ipAddresses; }
            set { _ipAddresses = value; }
        }
    }
}
