namespace Obvilin.ClientCommon.WPF
{
    using System;
    using System.Net;

    /// <summary>
    /// A pardon for one address, given at Timestamp.
    /// </summary>
    [Serializable]
    public class BanPardon
    {
        public BanPardon(IPAddress ipAddress, DateTime timestamp)
        {
            IPAddress = ipAddress;
            Timestamp = timestamp;
        }

        public IPAddress IPAddress { get; private set; }
        public DateTime Timestamp { get; private set; }
    }
}
