/*
 * Writes a message to the Windows event log under a fixed source, first creating that source in
 * its own log if it doesn't exist. Every exception, such as lacking rights to create the source,
 * is swallowed, so writing to the event log never fails the caller.
 */
using System;
using System.Diagnostics;
using Obvilin.ClientCommon;
using System.Collections.Concurrent;

namespace Obvilin.Client.Core
{
    internal class WriteToEventLog
    {
        public static void Write(string message, EventLogEntryType eventLogEntryType, int eventID)
        {
            try
            {
                var eventLogSourceName = "Obvilin";
                var eventLogName = "ObvilinLog";
                if (!EventLog.SourceExists(eventLogSourceName))
                    EventLog.CreateEventSource(eventLogSourceName, eventLogName);
                wLog2.Log("Will write " + message + " : " + eventLogEntryType + " : " + eventID + " to event log");
                EventLog.WriteEntry(eventLogSourceName, message, eventLogEntryType, eventID);
            }
            catch (Exception)
            {
            }
        }
    }
}
