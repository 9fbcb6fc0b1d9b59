/*
 * Serializable observation built from a parsed SMTP event. It is always marked unsuccessful, with
 * an empty user, a UTC timestamp, the parsed IP, the event ID and the connector name. The
 * parameterless constructor leaves all values at their defaults.
 */
using Obvilin.ProviderInterface;
using System;
using System.Net.Sockets;

namespace Obvilin.ClientCommon.Core {
    [Serializable]
    public class SMTPExchangeDetectorObservation : BaseObservation {
        public SMTPExchangeDetectorObservation(SMTPFailureEvent2008 ae) {
            int eventId = ae.ID;
            bool success = false;
            DateTime timestamp = ae.TimeCreated.ToUniversalTime();
            string connector = ae.SMTPConnector;
            var ipaddr = IPInterning.TryParse(ae.IPAddress);

            base.IPAddress = ipaddr;
            base.Success = success;
            base.UTCTimestamp = timestamp;
            base.User = string.Empty;
            this.ID = eventId;
            this.SMTPConnector = connector;
        }

        public SMTPExchangeDetectorObservation() {
        }

        [ExtraInfo("id")]
        public long? ID { get; set; }

        [ExtraInfo("SMTP Connector", "smtpConnector")]
        public string SMTPConnector { get; set; }

        public override string ToString() {
            // Connector first, then IP, the timestamp in the sortable "u" format with Z appended,
            // yes or no for success, and the user.
            string target = string.Format("{0}, {1}, {2}, {3}", this.IPAddress, this.UTCTimestamp.ToString("u")+"Z", this.Success ? "yes" : "no", this.User);
            return string.Format("{0} ({1})", this.SMTPConnector, target);
        }
    }
}
