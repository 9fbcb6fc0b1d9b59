/*
 * Report body tying a blocked IP address to the license key and the client computer that sent it,
 * plus a traceroute text. All four values are plain strings that are stored as given, with no
 * parsing or checks. Each property is marked for Json.NET under its own name.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;
    using Newtonsoft.Json;

    public class BlacklistReportJson_v1 {
        string _licenseKey;
        string _blockIPAddress;
        string _clientComputerName;
        string _traceroute;

        public BlacklistReportJson_v1() {
        }

        [JsonProperty]
        public string LicenseKey {
            get { return _licenseKey; }
            set { _licenseKey = value; }
        }

        [JsonProperty]
        public string BlockIPAddress {
            get { return _blockIPAddress; }
            set { _blockIPAddress = value; }
        }

        [JsonProperty]
        public string ClientComputerName {
            get { return _clientComputerName; }
            set { _clientComputerName = value; }
        }

        /// <summary>
        /// Kept as one unparsed string, so any hop structure is left to whoever reads it.
        /// </summary>
        [JsonProperty]
        public string Traceroute {
            get { return _traceroute; }
            set { _traceroute = value; }
        }
    }
}
