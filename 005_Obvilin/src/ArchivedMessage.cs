#nullable enable
using MessagePack;
using System;

/// <summary>
/// Keys 0 to 6 set wire positions, so new fields must take new keys. Token may be null.
/// </summary>
[MessagePackObject]
public sealed class ArchivedMessage : MessageBase2
{
    private readonly string? _token;
    private readonly string _label;
    private readonly byte[] _body;
    private readonly DateTime _createdAt;
    private readonly DateTime _expiresAt;
    /// <summary>
    /// Null when the message has not been revoked; CreatedAt and ExpiresAt are always present.
    /// </summary>
    private readonly DateTime? _revokedAt;
    private readonly byte[] _signature;

    public ArchivedMessage(string? token, string label, byte[] body, DateTime createdAt, DateTime expiresAt, DateTime? revokedAt, byte[] signature)
    {
        _token = token;
        _label = label;
        _body = body;
        _createdAt = createdAt;
        _expiresAt = expiresAt;
        _revokedAt = revokedAt;
        _signature = signature;
    }

    [Key(0)]
    public string? Token
    {
        get { return _token; }
    }

    [Key(1)]
    public string Label
    {
        get { return _label; }
    }

    [Key(2)]
    public byte[] Body
    {
        get { return _body; }
    }

    [Key(3)]
    public DateTime CreatedAt
    {
        get { return _createdAt; }
    }

    [Key(4)]
    public DateTime ExpiresAt
    {
        get { return _expiresAt; }
    }

    [Key(5)]
    public DateTime? RevokedAt
    {
        get { return _revokedAt; }
    }

    /// <summary>
    /// Signature bytes are stored as given; nothing here checks them against Body.
    /// </summary>
    [Key(6)]
    public byte[] Signature
    {
        get { return _signature; }
    }
}
