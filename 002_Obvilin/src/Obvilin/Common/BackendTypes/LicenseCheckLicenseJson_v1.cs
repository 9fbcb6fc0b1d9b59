/*
 * Request body a client sends for a license check, holding license key, computer name, client
 * version, IP address and a size value, each marked for Json.NET under its own name.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;
    using Newtonsoft.Json;

    public class LicenseCheckLicenseJson_v1 {
        string _licenseKey;
        string _computerName;
        string _clientVersion;
        string _ipAddress;
        /// <summary>
        /// A long rather than an int, so values above 2,147,483,647 fit without overflow; the unit
        /// is not fixed here.
        /// </summary>
        long _dbSize;

        public LicenseCheckLicenseJson_v1() {
        }

        [JsonProperty]
        public string LicenseKey {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        [JsonProperty]
        public string ComputerName {
            get { return _computerName; }
            set { _computerName = value; }
        }

        [JsonProperty]
        public string ClientVersion {
            get { return _clientVersion; }
            set { _clientVersion = value; }
        }

        [JsonProperty]
        public string IPAddress {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }

        [JsonProperty]
        public long DBSize {
            get { return _dbSize; }
            set { _dbSize = value; }
        }
    }
}
