using System;
using System.Collections.Concurrent;
using MessagePack;

/// <summary>
/// Owner, target and address are stored at keys 0, 1 and 2.
/// </summary>
[MessagePackObject(false)]
public sealed class ReferenceRecord : MessageBase2
{
    private readonly NodeRef owner;
    private readonly Guid targetId;
    private readonly string address;

    public ReferenceRecord(NodeRef owner, Guid targetId, string address)
    {
        this.owner = owner;
        this.targetId = targetId;
        this.address = address;
    }

    [MessagePack.Key((byte)0)]
    public NodeRef Owner
    {
        get
        {
            return this.owner;
        }
    }

    [MessagePack.Key((byte)1)]
    public Guid TargetID
    {
        get
        {
            return this.targetId;
        }
    }

    [MessagePack.Key((byte)2)]
    public string Address
    {
        get
        {
            return this.address;
        }
    }
}
