using MessagePack;
using System;

/// <summary>
/// Keys 0 to 6 fix wire order; Items nests a SignedPayload, so its own key layout must also stay
/// stable.
/// </summary>
[MessagePackObject]
public sealed class SyncRequest
{
    private readonly Guid _requestId;
    private readonly Guid _sessionId;
    private readonly byte[] _payload;
    private readonly SignedPayload<SyncItem> _items;
    private readonly Guid _ownerId;
    /// <summary>
    /// Version is a 64-bit count carried as given; this class imposes no ordering rule on it.
    /// </summary>
    private readonly long _version;
    private readonly string _name;

    public SyncRequest(Guid requestId, Guid sessionId, byte[] payload, SignedPayload<SyncItem> items, Guid ownerId, long version, string name)
    {
        _requestId = requestId;
        _sessionId = sessionId;
        _payload = payload;
        _items = items;
        _ownerId = ownerId;
        _version = version;
        _name = name;
    }

    [Key(0)]
    public Guid RequestId
    {
        get { return _requestId; }
    }

    [Key(1)]
    public Guid SessionId
    {
        get { return _sessionId; }
    }

    [Key(2)]
    public byte[] Payload
    {
        get { return _payload; }
    }

    [Key(3)]
    public SignedPayload<SyncItem> Items
    {
        get { return _items; }
    }

    [Key(4)]
    public Guid OwnerId
    {
        get { return _ownerId; }
    }

    [Key(5)]
    public long Version
    {
        get { return _version; }
    }

    [Key(6)]
    public string Name
    {
        get { return _name; }
    }
}
