/*
 * Wraps a classic EventLogEntry as an ISQLFailureEvent with time, event ID, user and IPv4 address.
 * Make is the only way to build one. It gets the ID from Windows2003EventUtilities, passes the
 * replacement strings to SQLEventMatching and returns null instead of throwing when any step
 * fails.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;

namespace Obvilin.ClientCommon.Core {
    internal class SQLFailureEvent2003 : ISQLFailureEvent {
        private readonly long _id;
        private readonly DateTime _timeCreated;
        private readonly string _targetUserName;
        private readonly string _ipAddress;

        private SQLFailureEvent2003(DateTime timeGenerated, long id, string targetUserName, string ipAddress) {
            this._timeCreated = timeGenerated;
            this._id = id;
            this._targetUserName = targetUserName;
            this._ipAddress = ipAddress;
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
            get { return "2003"; }
        }

        public static SQLFailureEvent2003 Make(EventLogEntry entry) {
            try {
                // EventLogEntry.TimeGenerated is in local time.
                DateTime timeGenerated = entry.TimeGenerated;
                int eventID = Windows2003EventUtilities.GetEventID(entry);
                // Replacement strings arrive in message order; the matching code reads indices 0
                // and 1 or 2, and too few strings throw inside the try.
                string[] eventData = entry.ReplacementStrings;                
                SQLEventMatching.EventDetails eventDetails = SQLEventMatching.GetEventDetails(eventID, eventData);
                string targetUserName = eventDetails.User;
                string ipAddress = eventDetails.IPAddress;
                return new SQLFailureEvent2003(timeGenerated, eventID, targetUserName, ipAddress);
            } catch {
            }

            // Null signals an entry that could not be read, so callers must handle it.
            return null;
        }
    }
}
