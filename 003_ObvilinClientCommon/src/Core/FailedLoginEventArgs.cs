/*
 * Carries the address, port and time stamp of a failed login to event handlers as EventArgs.
 */
using System;
using System.Net;

namespace Obvilin.ClientCommon.Core
{
    public class FailedLoginEventArgs : EventArgs
    {
        public FailedLoginEventArgs() { }

        public IPAddress IPAddress { get; set; }
        public ushort Port { get; set; }
        public DateTime TimeStamp { get; set; }
    }

}
