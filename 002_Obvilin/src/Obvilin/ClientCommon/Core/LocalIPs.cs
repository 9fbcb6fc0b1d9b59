namespace Obvilin.ClientCommon.Core
{
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;

    /// <summary>
    /// This machine's own addresses: the unicast addresses of its network interfaces. They are
    /// read once and kept (the first call may be slow, so Program makes it early on a background
    /// thread).
    /// </summary>
    public static class LocalIPs
    {
        private static readonly object _lock = new object();
        private static IPAddress[] _localIPs;

        public static IPAddress[] GetLocalIPs()
        {
            lock (_lock)
            {
                if (_localIPs == null)
                {
                    _localIPs = NetworkInterface.GetAllNetworkInterfaces()
                        .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                        .Select(u => IPInterning.TryParse(u.Address.ToString()))
                        .Where(a => a != null)
                        .Distinct()
                        .ToArray();
                }
                return _localIPs;
            }
        }
    }
}
