using System.Net;

/// <summary>
/// Gives a name (country code) for an address, or null when it knows none.
/// </summary>
internal interface INameResolver
{
    string? ResolveName(IPAddress address, ArvWrapper arvWrapper);
}
