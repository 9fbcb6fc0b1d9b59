using MessagePack;
using System;

/// <summary>
/// Immutable wire record; keys 0 to 4 fix field order, so renumbering or reordering breaks existing
/// peers.
/// </summary>
[MessagePackObject]
public sealed class ClientRecord : MessageBase2
{
    private readonly Guid _id;
    private readonly string _name;
    private readonly ZoneKind _kind;
    private readonly IpOverrideMode _status;
    private readonly Guid? _parentId;

    public ClientRecord(Guid id, string name, ZoneKind kind, IpOverrideMode status, Guid? parentId)
    {
        _id = id;
        _name = name;
        _kind = kind;
        _status = status;
        _parentId = parentId;
    }

    [Key(0)]
    public Guid Id
    {
        get { return _id; }
    }

    [Key(1)]
    public string Name
    {
        get { return _name; }
    }

    [Key(2)]
    public ZoneKind Kind
    {
        get { return _kind; }
    }

    [Key(3)]
    public IpOverrideMode Status
    {
        get { return _status; }
    }

    /// <summary>
    /// Null when the record has no parent.
    /// </summary>
    [Key(4)]
    public Guid? ParentId
    {
        get { return _parentId; }
    }
}
