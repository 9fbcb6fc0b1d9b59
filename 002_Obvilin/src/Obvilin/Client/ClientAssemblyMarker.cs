namespace Obvilin.Client
{
    /// <summary>
    /// Names this assembly (typeof(ClientAssemblyMarker).Assembly), for files kept beside it.
    /// </summary>
    internal static class ClientAssemblyMarker
    {
    }

    internal static class IPAddressExtensions
    {
        /// <summary>
        /// The first byte of the range's first address (the leading octet for IPv4).
        /// </summary>
        public static byte FirstByteOfFirstAddress(Obvilin.ProviderInterface.IPRange range)
        {
            return range.FirstAddress.GetAddressBytes()[0];
        }
    }
}
