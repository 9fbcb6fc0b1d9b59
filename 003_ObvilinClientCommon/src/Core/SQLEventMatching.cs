/*
 * Extracts the target user name and a client IPv4 address from SQL logon event data strings, for
 * both the 2003 and 2008 event parsers. The user is always data[0]. The message holding "[CLIENT:
 * ...]" is data[2] for event 18456 and data[1] for others.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Obvilin.ClientCommon.Core {
    internal static class SQLEventMatching {
        
        private static readonly Regex _ipAddressFinder = new Regex(@"\[CLIENT: (?<ip>[^\]]+)\]");

        public static EventDetails GetEventDetails(long eventID, string[] eventData) {
            var targetUserName = eventData[0];
            string description = null;
            // Fewer data items than the chosen index throws; callers catch this or let it
            // propagate.
            if (eventID == 18456) {
                description = eventData[2];
            } else {
                description = eventData[1];
            }

            var matchResult = _ipAddressFinder.Match(description);
            string ipaddr = string.Empty;
            if (matchResult.Success) {
                ipaddr = matchResult.Groups["ip"].Value;
            }
            string ipAddress = null;
            // The IP stays null for no match, an IPv6 address or unparsable text. The literal
            // "<local machine>" is checked only after parsing fails, and it maps to the
            // local-machine constant.
            var tmpIPAddress = IPInterning.TryParse(ipaddr);
            if (tmpIPAddress != null) {
                if (tmpIPAddress.AddressFamily == AddressFamily.InterNetwork) {
                    ipAddress = tmpIPAddress.ToString();
                }
            } else {
                if (ipaddr == "<local machine>") {
                    ipAddress = Common.CurrentByos.LOCAL_MACHINE_AS_IPADDRESS;
                }
            }
            return new EventDetails(targetUserName, ipAddress);
        }

        internal class EventDetails {
            private string _user;
            private string _ipAddress;

            public EventDetails(string user, string ipAddress) {
                this._user = user;
                this._ipAddress = ipAddress;
            }

            public string IPAddress {
                get { return this._ipAddress; }
            }

            public string User {
                get { return this._user; }
            }
        }
    }
}
