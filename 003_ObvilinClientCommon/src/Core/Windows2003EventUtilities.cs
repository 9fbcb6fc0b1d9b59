/*
 * Derives an event ID from an event log entry's InstanceId.
 */
namespace Obvilin.ClientCommon.Core
{
    using System.Diagnostics;

    public static class Windows2003EventUtilities
    {
        public static int GetEventID(this EventLogEntry eventLogEntry)
        {
            // The mask keeps the low 30 bits and drops the top two, so 0x40000010 gives 16.
            return (int)(eventLogEntry.InstanceId & 0x3FFFFFFF);
        }
    }
}
