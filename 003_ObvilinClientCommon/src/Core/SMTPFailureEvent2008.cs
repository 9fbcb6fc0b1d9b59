/*
 * Parses a Windows event record's XML into provider, event ID, creation time and, for SMTPSubmit
 * records, connector and client IP. A missing element or attribute, an unparsable number or date,
 * or an empty data list throws; the SMTP listener catches this and ignores the record.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Obvilin.ClientCommon.Core {
    public class SMTPFailureEvent2008 {
        private readonly string _provider;
        private readonly int _id;
        private readonly DateTime _timeCreated;
        private readonly string _smtpConnector;
        private readonly string _ipAddress;

        public SMTPFailureEvent2008(string xmlEventRecord, string formatDescription) {
            var doc = XElement.Parse(xmlEventRecord);
            // The standard Windows event schema namespace; lookups without it return null.
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";
            var eventElement = doc.Element(ns + "System");
            var providerElement = eventElement.Element(ns + "Provider");
            this._provider = providerElement.Attribute("Name").Value;
            this._id = int.Parse(eventElement.Element(ns + "EventID").Value);
            // SystemTime is an ISO 8601 string; the observation later converts the parsed value
            // with ToUniversalTime.
            this._timeCreated = DateTime.Parse(eventElement.Element(ns + "TimeCreated").Attribute("SystemTime").Value);
            var data = doc.Element(ns + "EventData").Elements(ns + "Data").Select(xxe => xxe.Value).ToArray();
            var dataItem0 = data[0];

            // Only when the first data item is exactly "SMTPSubmit" are data[1] and data[3] taken
            // as connector and IP, which needs at least four items. Otherwise both stay null.
            if (dataItem0 == "SMTPSubmit") {
                var connectorId = data[1];
                var ip = data[3];
                this._smtpConnector = connectorId;
                this._ipAddress = ip;
            }
        }

        public string Provider {
            get { return this._provider; }
        }

        public int ID {
            get { return this._id; }
        }

        public DateTime TimeCreated {
            get { return this._timeCreated; }
        }

        public string IPAddress {
            get { return this._ipAddress; }
        }

        public string SMTPConnector {
            get { return this._smtpConnector; }
        }
    }
}
