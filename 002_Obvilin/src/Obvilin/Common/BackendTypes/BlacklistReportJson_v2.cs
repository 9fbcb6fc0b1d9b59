/*
 * Blacklist report with no members beyond v1. Its copy constructor copies the four string
 * properties from a v1 report and throws NullReferenceException when given null.
 */
namespace Obvilin.Common.BackendTypes {
    using MsgPack.Serialization;
    using Newtonsoft.Json;

    public class BlacklistReportJson_v2 : BlacklistReportJson_v1 {

        public BlacklistReportJson_v2() {
        }

        public BlacklistReportJson_v2(BlacklistReportJson_v1 json) {
            LicenseKey = json.LicenseKey;
            BlockIPAddress = json.BlockIPAddress;
            ClientComputerName = json.ClientComputerName;
            Traceroute = json.Traceroute;
        }
    }
}
