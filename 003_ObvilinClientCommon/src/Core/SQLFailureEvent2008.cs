/*
 * Parses a Windows event record's XML into an ISQLFailureEvent. Provider, channel, event ID and
 * creation time come from the System element, and the EventData values pass through
 * SQLEventMatching for the user and IPv4 address. Nothing is caught here: a missing element, an
 * unparsable number or date, or too few data values throws out of the constructor. IPAddress is
 * null when no IPv4 client is found.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Obvilin.ClientCommon.Core {
    internal class SQLFailureEvent2008 : ISQLFailureEvent {
        private readonly string _provider;
        private readonly string _channel;
        private readonly long _id;
        private readonly DateTime _timeCreated;
        private readonly string _targetUserName;
        private readonly string _ipAddress;

        public SQLFailureEvent2008(string xmlEventRecord) {
            var doc = XElement.Parse(xmlEventRecord);
            // Lookups must use the event schema namespace, or they return null and the next access
            // throws.
            XNamespace ns = "http://schemas.microsoft.com/win/2004/08/events/event";
            var eventElement = doc.Element(ns + "System");
            var providerElement = eventElement.Element(ns + "Provider");
            this._provider = providerElement.Attribute("Name").Value;
            this._channel = eventElement.Element(ns + "Channel").Value;
            // Kept as long to match the ID type that SQLEventMatching compares against 18456.
            this._id = long.Parse(eventElement.Element(ns + "EventID").Value);
            // Parses the ISO 8601 SystemTime attribute.
            this._timeCreated = DateTime.Parse(eventElement.Element(ns + "TimeCreated").Attribute("SystemTime").Value);
            // Values are kept in document order, since SQLEventMatching reads them by position.
            var eventDataItems = doc.Element(ns + "EventData").Elements(ns + "Data").ToArray();
            var data = eventDataItems.Select(x => x.Value).ToArray();
            // For event 18456 this reads data[2], so at least three Data elements are needed.
            var eventDetails = SQLEventMatching.GetEventDetails(this._id, data);
            string targetUserName = eventDetails.User;
            string ipAddress = eventDetails.IPAddress;
            this._targetUserName = targetUserName;
            this._ipAddress = ipAddress;
        }

        public string Provider {
            get { return this._provider; }
        }

        public string Channel {
            get { return this._channel; }
        }

        public long ID {
            get { return this._id; }
        }

        public DateTime TimeCreated {
            get { return this._timeCreated; }
        }

        public string TargetUserName {
            get { return this._targetUserName; }
        }

        public string IPAddress {
            get { return this._ipAddress; }
        }

        public string EventSourceVersion {
            get { return "2008 or 2008-R2"; }
        }
    }
}
