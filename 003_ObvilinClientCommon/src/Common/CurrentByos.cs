namespace Obvilin.ClientCommon.Common
{
    internal static class CurrentByos
    {
        /// <summary>
        /// The address that stands for "&lt;local machine&gt;" in event records.
        /// </summary>
        public const string LOCAL_MACHINE_AS_IPADDRESS = "127.0.0.1";
    }
}
