using MessagePack;
using System;

/// <summary>
/// MessagePack serializes this type by its keyed member, so the key index must stay stable across
/// sender and receiver.
/// </summary>
[MessagePackObject]
public sealed class NodeIdHolder : MessageBase2
{
    public NodeIdHolder( Guid NodeID )
    {
        _NodeID = NodeID;
    }

    readonly Guid _NodeID;

    [Key(0)]
    public Guid NodeID
    { get { return _NodeID; } }
}
