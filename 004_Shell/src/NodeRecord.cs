/*
 * Immutable MessagePack record describing one node: its ID, group, raw payload, signed entries,
 * session, revision number and label. Each value is fixed by the constructor and written under
 * keys 0 to 6 in constructor order.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using MessagePack;

[MessagePackObject(false)]
public sealed class NodeRecord
{
    private readonly Guid nodeId;
    private readonly Guid groupId;
    private readonly byte[] payload;
    private readonly SignedPayload<ByteBlob> entries;
    private readonly Guid sessionId;
    private readonly long revision;
    private readonly string label;

    /// <summary>
    /// The payload array and the signed entries are kept by reference, so later changes by the
    /// caller show up in serialization; no argument is checked for null.
    /// </summary>
    public NodeRecord(Guid nodeId, Guid groupId, byte[] payload, SignedPayload<ByteBlob> entries, Guid sessionId, long revision, string label)
    {
        this.nodeId = nodeId;
        this.groupId = groupId;
        this.payload = payload;
        this.entries = entries;
        this.sessionId = sessionId;
        this.revision = revision;
        this.label = label;
    }

    [MessagePack.Key((byte)0)]
    public Guid NodeID
    {
        get
        {
            return this.nodeId;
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

    [MessagePack.Key((byte)2)]
    public byte[] Payload
    {
        get
        {
            return this.payload;
        }
    }

    [MessagePack.Key((byte)3)]
    public SignedPayload<ByteBlob> Entries
    {
        get
        {
            return this.entries;
        }
    }

    [MessagePack.Key((byte)4)]
    public Guid SessionID
    {
        get
        {
            return this.sessionId;
        }
    }

    /// <summary>
    /// A 64-bit revision number that this class only stores and returns, without comparing or
    /// changing it.
    /// </summary>
    [MessagePack.Key((byte)5)]
    public long Revision
    {
        get
        {
            return this.revision;
        }
    }

    [MessagePack.Key((byte)6)]
    public string Label
    {
        get
        {
            return this.label;
        }
    }
}
