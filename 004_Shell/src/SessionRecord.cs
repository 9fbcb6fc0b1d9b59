/*
 * Immutable MessagePack record of a device session: device name and id, IP address, first and last
 * seen times, public key, country code, tenant id, signature and an optional note. These are
 * written at keys 0 to 9 in constructor order. Only the note is declared nullable.
 */
using System;

#nullable enable
[MessagePack.MessagePackObjectAttribute(false)]
public sealed class SessionRecord
{
    // Fields
    private readonly string m_deviceName;

    private readonly Guid m_deviceId;

    private readonly string m_ipAddress;

    /// <summary>
    /// DateTime values keep whatever Kind the caller supplied, since the record does no conversion.
    /// </summary>
    private readonly DateTime m_firstSeen;

    private readonly DateTime m_lastSeen;

    /// <summary>
    /// The byte arrays are stored as passed and returned without copying, so a caller that later
    /// changes an array changes this record too.
    /// </summary>
    private readonly byte[] m_publicKey;

    private readonly string m_countryCode;

    private readonly Guid m_tenantId;

    private readonly byte[] m_signature;

    private readonly string? m_note;

    // Constructors
    public SessionRecord(string deviceName, Guid deviceId, string ipAddress, DateTime firstSeen, DateTime lastSeen, byte[] publicKey, string countryCode, Guid tenantId, byte[] signature, string? note)
    {
        m_deviceName = deviceName;
        m_deviceId = deviceId;
        m_ipAddress = ipAddress;
        m_firstSeen = firstSeen;
        m_lastSeen = lastSeen;
        m_publicKey = publicKey;
        m_countryCode = countryCode;
        m_tenantId = tenantId;
        m_signature = signature;
        m_note = note;
    }

    [MessagePack.KeyAttribute(0)]
    public string DeviceName => m_deviceName;

    [MessagePack.KeyAttribute(1)]
    public Guid DeviceId => m_deviceId;

    [MessagePack.KeyAttribute(2)]
    public string IPAddress => m_ipAddress;

    [MessagePack.KeyAttribute(3)]
    public DateTime FirstSeen => m_firstSeen;

    [MessagePack.KeyAttribute(4)]
    public DateTime LastSeen => m_lastSeen;

    [MessagePack.KeyAttribute(5)]
    public byte[] PublicKey => m_publicKey;

    [MessagePack.KeyAttribute(6)]
    public string CountryCode => m_countryCode;

    [MessagePack.KeyAttribute(7)]
    public Guid TenantId => m_tenantId;

    [MessagePack.KeyAttribute(8)]
    public byte[] Signature => m_signature;

    [MessagePack.KeyAttribute(9)]
    public string? Note => m_note;
}
