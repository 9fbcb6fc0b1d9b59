/*
 * Immutable MessagePack envelope, with integer keys 0 to 3, holding a node id, a raw payload, a
 * version number and a list of authentication tickets.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObjectAttribute(false)]
public sealed class NodeSnapshot : EnvelopeBase
{
    private readonly Guid             _nodeId;
    private readonly byte[]           _payload;
    private readonly int              _version;
    private readonly IReadOnlyList<AuthenticationTicket> _entries;

    public NodeSnapshot(
        Guid                      nodeId,
        byte[]                    payload,
        int                       version,
        IReadOnlyList<AuthenticationTicket>    entries)
    {
        // The array and list references are stored as given, so later changes by the caller show
        // through.
        this._nodeId  = nodeId;
        this._payload = payload;
        this._version = version;
        this._entries = entries;
    }

    [Key(0)]
    public Guid NodeID => this._nodeId;
    
    [Key(1)]
    public byte[] Payload => this._payload;
    
    [Key(2)]
    public int Version => this._version;

    [Key(3)]
    public IReadOnlyList<AuthenticationTicket> Entries => this._entries;
}
