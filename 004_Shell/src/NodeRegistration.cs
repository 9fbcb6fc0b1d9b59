/*
 * Immutable MessagePack message that registers a node ID together with its owner's authentication
 * ticket and its externalized endpoint, under keys 0 to 2.
 */
using System;
using MessagePack;
using Obvilin.RelayCommunicationCommon;

[MessagePackObject]
public sealed class NodeRegistration : MessageBase2
{
    [Key(0)]
    public AuthenticationTicket Owner { get; }

    [Key(1)]
    public Guid NodeId { get; }

    [Key(2)]
    public BlipExternalization Endpoint { get; }

    public NodeRegistration(
        AuthenticationTicket owner,
        Guid nodeId,
        BlipExternalization endpoint)
    {
        this.Owner = owner;
        this.NodeId = nodeId;
        this.Endpoint = endpoint;
    }
}
