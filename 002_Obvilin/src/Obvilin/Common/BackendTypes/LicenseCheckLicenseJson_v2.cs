/*
 * Second license check request carrying the v1 fields plus a Windows version text and 64-bit and
 * server flags. Unlike the other v2 types here it does not derive from its v1, so it repeats every
 * field, and a v1 instance cannot be passed where v2 is expected; a conversion must copy the
 * fields by hand.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;
    using Newtonsoft.Json;

    public class LicenseCheckLicenseJson_v2 {
        string _licenseKey;
        string _computerName;
        string _clientVersion;
        string _ipAddress;
        long _dbSize;
        /// <summary>
        /// A free-form string; nothing here parses or compares it.
        /// </summary>
        string _windowsVersion;
        /// <summary>
        /// Both flags default to false, so an unset flag serializes the same as a real false.
        /// </summary>
        bool _windowsIs64Bit;
        bool _windowsIsServer;

        public LicenseCheckLicenseJson_v2() {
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

        [JsonProperty]
        public string WindowsVersion {
            get { return _windowsVersion; }
            set { _windowsVersion = value; }
        }

        [JsonProperty]
        public bool WindowsIs64Bit {
            get { return _windowsIs64Bit; }
            set { _windowsIs64Bit = value; }
        }

        [JsonProperty]
        public bool WindowsIsServer {
            get { return _windowsIsServer; }
            set { _windowsIsServer = value; }
        }
    }
}
