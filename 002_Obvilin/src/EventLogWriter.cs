using Obvilin.ClientCommon;
using System;
using Diagnostics = System.Diagnostics;

internal sealed class EventLogWriter
{
    /// <summary>
    /// Add an entry to the Windows event log.
    /// The user must have the rights to create an event source in the registry.
    /// Otherwise the entry is not written.
    /// </summary>
    public static void WriteEventLog(
      string a, 
      Diagnostics.EventLogEntryType b, 
      int c)
    {
        try
        {
            string source  = "Obvilin PC Monitor";
            string logName = "Obvilin";

            // Creating a source needs registry rights. Any failure here or below is swallowed, so
            // callers never learn whether the entry was written.
            if (!Diagnostics.EventLog.SourceExists(source))
            {
                Diagnostics.EventLog.CreateEventSource(source, logName);
            }

            // Logged before the write, so this trace appears even when WriteEntry fails.
            wLog2.Log("EventLog.WriteEntry("
              + "\"" + a + "\", "
              + b + ", "
              + c + ")"
              , 0
              );

            Diagnostics.EventLog.WriteEntry(source, a, b, c);
        }
        catch (Exception)
        {
            // Ignore when this privileged operation fails.
        }
    }
}
