using System;
using MessagePack;

/// <summary>
/// Immutable login record serialized by MessagePack.
/// </summary>
[MessagePackObject]
public sealed class LoginRecord
{
    public LoginRecord(
        string username,
        Guid sessionId,
        string ipAddress,
        DateTime loginTime,
        DateTime logoutTime,
        string countryCode,
        Guid deviceId,
        string? note,
        string userAgent,
        byte[] signature,
        byte[] publicKey)
    {
        Username = username;
        SessionId = sessionId;
        IPAddress = ipAddress;
        LoginTime = loginTime;
        LogoutTime = logoutTime;
        CountryCode = countryCode;
        DeviceId = deviceId;
        Note = note;
        UserAgent = userAgent;
        Signature = signature;
        PublicKey = publicKey;
    }

    /// <summary>
    /// Key indexes fix the wire layout; renumbering or reusing one breaks data that is already
    /// stored.
    /// </summary>
    [Key(0)]
    public string Username { get; }

    [Key(1)]
    public Guid SessionId { get; }

    [Key(2)]
    public string IPAddress { get; }

    [Key(3)]
    public DateTime LoginTime { get; }

    [Key(4)]
    public DateTime LogoutTime { get; }

    [Key(5)]
    public string CountryCode { get; }

    [Key(6)]
    public Guid DeviceId { get; }

    [Key(7)]
    public string? Note { get; }

    [Key(8)]
    public string UserAgent { get; }

    /// <summary>
    /// The byte arrays are kept as passed, so changes to the caller's arrays show through.
    /// </summary>
    [Key(9)]
    public byte[] Signature { get; }

    [Key(10)]
    public byte[] PublicKey { get; }
}
