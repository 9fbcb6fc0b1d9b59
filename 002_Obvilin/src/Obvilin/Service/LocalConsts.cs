namespace Obvilin.Service
{
    /// <summary>
    /// Local names the service and its desktop apps share: the named-pipe prefix, the service's
    /// fixed event endpoint under it, and the Windows service name.
    /// </summary>
    internal static class LocalConsts
    {
        public const string NetNamedPipePrefix = "net.pipe://localhost/";
        public const string MonitoringTransportEndpointURLPart = "ObvilinService/Events";
        public const string ObvilinClientWindowsServiceName = "ObvilinService";
    }
}
