/*
 * Immutable MessagePack record holding a token, an IP address, issue and expiry times, a country
 * code, an optional region and a provider. The constructor only copies its arguments.
 */
#nullable enable
using MessagePack;
using System;

[MessagePackObject]
public sealed class AddressInfo
{
    public AddressInfo(
        string token,
        string ipAddress,
        DateTime issuedAt,
        DateTime expires,
        string countryCode,
        string? region,
        string provider
        )
    {
        Token = token;
        IPAddress = ipAddress;
        IssuedAt = issuedAt;
        Expires = expires;
        CountryCode = countryCode;
        Region = region;
        Provider = provider;
    }

    /// <summary>
    /// Key indices fix each field's position in the serialized array, so renumbering them breaks
    /// reading data serialized earlier.
    /// </summary>
    [Key(0)]
    public string Token { get; }
    [Key(1)]
    public string IPAddress { get; }
    [Key(2)]
    public DateTime IssuedAt { get; }
    [Key(3)]
    public DateTime Expires { get; }
    [Key(4)]
    public string CountryCode { get; }
    [Key(5)]
    public string? Region { get; }
    [Key(6)]
    public string Provider { get; }
}
