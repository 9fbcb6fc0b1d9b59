/*
 * MessagePack message pairing a change snapshot of node records with the ID of the group it
 * describes. The snapshot goes under key 0 and the group ID under key 1, and both are set only at
 * construction.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using MessagePack;

[MessagePackObject(false)]
public sealed class GroupSnapshot
{
    private readonly ChangeSnapshot<NodeRecord> nodes;
    private readonly Guid groupId;

    public GroupSnapshot(ChangeSnapshot<NodeRecord> nodes, Guid groupId)
    {
        this.nodes = nodes;
        this.groupId = groupId;
    }

    [MessagePack.Key((byte)0)]
    public ChangeSnapshot<NodeRecord> Nodes
    {
        get
        {
            return this.nodes;
        }
    }

    [MessagePack.Key((byte)1)]
    public Guid GroupID
    {
        get
        {
            return this.groupId;
        }
    }
}
