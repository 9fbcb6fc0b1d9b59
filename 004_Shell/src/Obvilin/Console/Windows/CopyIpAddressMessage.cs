using System.Net;

namespace Obvilin.Console.Windows;

/// <summary>
/// A labeled item carrying an IP address.
/// </summary>
internal sealed class CopyIpAddressMessage : ILabeledItem
{
    private readonly IPAddress ipAddress;

    public CopyIpAddressMessage(IPAddress ipAddress)
    {
        this.ipAddress = ipAddress;
    }

    public string GetLabel()
    {
        return StringTable.Lookup(-274386782);
    }

    public string GetDetails()
    {
        return StringTable.Lookup(-274412126);
    }

    /// <summary>
    /// This address is the one given at construction. The label and details come only from the
    /// string table and never include it.
    /// </summary>
    public IPAddress IPAddress => ipAddress;
}
